using System;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using ESSaverBase;
using Microsoft.Win32;

namespace QuickSleep
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Install();
            Application.EnableVisualStyles();
            SplashScreen.ShowSplashScreen();
            Application.Run(new FrmQuickSleepMain());
        }

        /// <summary>
        /// Does what the installer did, where it is missing: the settings key, which the settings
        /// are only written under when it exists, and the database with its tables.
        /// </summary>
        public static void Install()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\ESSaver").Close();
            string database = Path.Combine(Path.GetDirectoryName(ESSaverSingleton.Instance.DatabaseLocation), "essaver.sqlite");
            Directory.CreateDirectory(Path.GetDirectoryName(database));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            using (SQLiteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "essaver.sql"));
                command.ExecuteNonQuery();
            }
        }
    }
}
