// STAND-IN for the vendor's web service, which does not exist here. A small HTTP server on
// 127.0.0.1 that answers QuickSleep's WebServiceCaller from its own data folder:
//   POST /ping             "OK"
//   POST /characteristics  the rows "cpuwatt|cpuusage|watt@" stored for the form field cputype in
//                          characteristics.txt ("cpu name;rows", # comments), else the generic rows ("*")
//   POST /version          the newest version, from version.txt
//   POST /report           appends the reported fields to reports.txt
// Usage: mono WebServiceStub.exe PORT [DATAFOLDER]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace WebServiceStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Web service stand-in listening on " + listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, data);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string data)
        {
            NameValueCollection form;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            string answer = string.Empty;
            switch (context.Request.Url.AbsolutePath.Trim('/'))
            {
                case "ping":
                    answer = "OK";
                    break;
                case "characteristics":
                    string generic = string.Empty;
                    foreach (string line in File.ReadAllLines(Path.Combine(data, "characteristics.txt")).Where(l => !l.StartsWith("#")))
                    {
                        int separator = line.IndexOf(';');
                        string cpu = separator > 0 ? line.Substring(0, separator) : string.Empty;
                        if (cpu == form["cputype"]) answer = line.Substring(separator + 1);
                        if (cpu == "*") generic = line.Substring(separator + 1);
                    }
                    answer = answer.Length > 0 ? answer : generic;
                    break;
                case "version":
                    answer = File.ReadAllText(Path.Combine(data, "version.txt")).Trim();
                    break;
                case "report":
                    File.AppendAllText(Path.Combine(data, "reports.txt"),
                        string.Join("|", form.AllKeys.Select(key => key + "=" + form[key])) + Environment.NewLine);
                    answer = "OK";
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
