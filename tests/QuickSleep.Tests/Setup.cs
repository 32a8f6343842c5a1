using System;
using System.Data.SQLite;
using System.IO;
using ESSaverBase;
using ESSaverProcess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickSleep.Tests
{
    /// <summary>
    /// Every test runs in one collection, after a fresh installation in the tests' own home.
    /// </summary>
    public class Installation
    {
        public Installation()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            Assert.Contains("quicksleep-tests", home);
            foreach (string folder in new[] { ".mono", ".config" })
            {
                if (Directory.Exists(Path.Combine(home, folder))) Directory.Delete(Path.Combine(home, folder), true);
            }
            Program.Install();
            ESSaverSingleton.Instance.SetIniValues();
        }
    }

    [CollectionDefinition("QuickSleep")]
    public class QuickSleepCollection : ICollectionFixture<Installation>
    {
    }

    /// <summary>
    /// Reads and clears the program's database for the checks.
    /// </summary>
    public static class Db
    {
        public static string File
        {
            get { return Path.Combine(Path.GetDirectoryName(ESSaverSingleton.Instance.DatabaseLocation), "essaver.sqlite"); }
        }

        /// <summary>
        /// The values are bound as @p0, @p1 and so on.
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + File))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static long Count(string sql, params object[] values)
        {
            return Convert.ToInt64(Scalar(sql, values));
        }

        /// <summary>
        /// Runs the calls under a culture that writes a decimal comma, as the Language setting can
        /// set on the program's threads.
        /// </summary>
        public static void WithDecimalComma(Action calls)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("nl-NL");
            try
            {
                calls();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
