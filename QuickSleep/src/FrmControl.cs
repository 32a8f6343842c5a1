/*
 * Shows a fixed dialog with today's monitored time and three kWh figures from Usages, followed by
 * three lifetime totals read from the totals registry section as stored strings. AddRow lays out
 * each row as a caption beside a named value label, one step below the previous row.
 * CalculateTotals runs before the three totals are read.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ESSaverBase;
using ESSaverProcess;

namespace QuickSleep
{
    /// <summary>
    /// The dashboard: today's figures and the lifetime savings totals.
    /// </summary>
    public class FrmControl : Form
    {
        private int rows;

        public FrmControl()
        {
            InitializeComponent();
            LoadFigures();
        }

        private void InitializeComponent()
        {
            Button btnClose = new Button();
            this.SuspendLayout();
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(213, 200);
            btnClose.Size = new Size(75, 23);
            btnClose.Text = "Close";
            this.ClientSize = new Size(300, 235);
            this.Controls.Add(btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Quicksleep Dashboard";
            this.ResumeLayout(false);
        }

        private void LoadFigures()
        {
            Usages usages = Usages.Instance;
            UsagesStruct today = usages.GetTodaysUsage();
            // MonitorTime is in seconds, so a value of 3725 is shown as 01:02:05.
            AddRow("lblMonitorTime", "Monitored today", TimeSpan.FromSeconds(today.MonitorTime).ToString());
            // The invariant culture with four decimals keeps a dot separator whatever the user's
            // locale is, so 1.5 is shown as 1.5000.
            AddRow("lblUsageHardware", "Hardware today", today.UsageHardware.ToString("0.0000", CultureInfo.InvariantCulture) + " kWh");
            AddRow("lblUsageProcess", "Processes today", today.UsageProcess.ToString("0.0000", CultureInfo.InvariantCulture) + " kWh");
            AddRow("lblUsageUsers", "Idle users today", today.UsageUsers.ToString("0.0000", CultureInfo.InvariantCulture) + " kWh");

            usages.CalculateTotals();
            AddRow("lblKWHTotal", "Saved in all", ReadTotal(ESSaverSingleton.REGVALUE_KWH) + " kWh");
            AddRow("lblCarbonTotal", "Carbon saved in all", ReadTotal(ESSaverSingleton.REGVALUE_CARBON) + " kg");
            AddRow("lblEuroTotal", "Money saved in all", ReadTotal(ESSaverSingleton.REGVALUE_EURO) + " euro");
        }

        private static string ReadTotal(string name)
        {
            // A missing value shows as "0".
            return RegistryReader.GetStringRegistryValue(ESSaverSingleton.REGSECTION_TOTALS, name, "0");
        }

        private void AddRow(string name, string caption, string value)
        {
            // The first row sits at 12 and each later row 25 lower, so the seventh row is at 162,
            // just above the Close button at 200.
            int top = 12 + rows++ * 25;
            this.Controls.Add(new Label { Text = caption, Location = new Point(12, top), Size = new Size(130, 20) });
            this.Controls.Add(new Label { Name = name, Text = value, Location = new Point(150, top), Size = new Size(140, 20) });
        }
    }
}
