using System;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Text;
using ESSaverBase;
using ESSaverProcess;

namespace ESSaverservice
{
    /// <summary>
    /// Client of the vendor's web service: plain HTTP posts to the base address in the setting
    /// CONFIGURATION/WebServiceUrl. An empty setting means no service: nothing is called and the
    /// answers are empty or false. Errors are logged and give the same answers.
    /// </summary>
    public class WebServiceCaller
    {
        public string RetrievedVersionString = string.Empty;

        private readonly string baseUrl = RegistryReader.GetStringRegistryValue("CONFIGURATION", "WebServiceUrl", string.Empty).Trim();

        public bool IsAbleToCommunicate()
        {
            return Call("ping", new NameValueCollection()) == "OK";
        }

        /// <summary>
        /// Rows "cpuwatt|cpuusage|watt@" of the CPU type, as Characteristics.GetCharacteristics reads them.
        /// </summary>
        public string GetCharacteristics(string serial, string machineGUID, string kind, string cpuType)
        {
            return Call("characteristics", new NameValueCollection
            {
                { "serial", serial }, { "machine", machineGUID }, { "kind", kind }, { "cputype", cpuType }
            });
        }

        /// <summary>
        /// True when the service names a version newer than the running one.
        /// </summary>
        public bool CheckVersion(string serial)
        {
            RetrievedVersionString = Call("version", new NameValueCollection { { "serial", serial } }).Trim();
            Version retrieved;
            return Version.TryParse(RetrievedVersionString, out retrieved) && retrieved > Assembly.GetExecutingAssembly().GetName().Version;
        }

        public void ReportEssaverUse()
        {
            ESSaverSingleton settings = ESSaverSingleton.Instance;
            Call("report", new NameValueCollection
            {
                { "serial", settings.ESSaverSerialNumber }, { "machine", Environment.MachineName }, { "user", settings.UserName },
                { "organisation", settings.Organisation }, { "version", Assembly.GetExecutingAssembly().GetName().Version.ToString() }
            });
        }

        private string Call(string method, NameValueCollection values)
        {
            if (baseUrl.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    return Encoding.UTF8.GetString(client.UploadValues(baseUrl.TrimEnd('/') + "/" + method, values));
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "WebServiceCaller " + method);
                return string.Empty;
            }
        }
    }
}
