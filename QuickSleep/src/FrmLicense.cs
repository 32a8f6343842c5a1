/*
 * A dialog that shows the current registration key. On OK it trims the entered text, stores it in
 * the settings instance and writes it to the Key entry of CONFIGURATION. Cancel leaves the key
 * untouched. The link opens the reseller address through the shell, and a failure there is only
 * logged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ESSaverBase;

namespace QuickSleep
{
    /// <summary>
    /// Takes the registration key; OK stores it in the settings. The link leads to the reseller.
    /// </summary>
    public class FrmLicense : Form
    {
        private Label lblKey;
        private TextBox txtKey;
        private LinkLabel lnkBuy;
        private Button btnOK;
        private Button btnCancel;

        public FrmLicense()
        {
            InitializeComponent();
            txtKey.Text = ESSaverSingleton.Instance.Key;
        }

        private void InitializeComponent()
        {
            this.lblKey = new Label();
            this.txtKey = new TextBox();
            this.lnkBuy = new LinkLabel();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblKey.Location = new Point(12, 15);
            this.lblKey.Size = new Size(80, 20);
            this.lblKey.Text = "Registration key";
            this.txtKey.Location = new Point(100, 12);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new Size(238, 20);
            this.lnkBuy.Location = new Point(12, 45);
            this.lnkBuy.Size = new Size(326, 20);
            this.lnkBuy.Text = "Get the licensed version of Quicksleep";
            this.lnkBuy.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkBuy_LinkClicked);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(182, 75);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(263, 75);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(350, 110);
            this.Controls.AddRange(new Control[] { this.lblKey, this.txtKey, this.lnkBuy, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Register Quicksleep";
            this.ResumeLayout(false);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ESSaverSingleton essaversingleton = ESSaverSingleton.Instance;
            // The trimmed key is set first, so the file receives the same value the settings
            // instance now holds.
            essaversingleton.Key = txtKey.Text.Trim();
            essaversingleton.IniWriteValue("CONFIGURATION", "Key", essaversingleton.Key);
        }

        private void lnkBuy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(ESSaverSingleton.ResellerLinkQuicksleep);
            }
            catch (Exception ex)
            {
                ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
                logger.WriteToErrorLog(ex.Message, ex.StackTrace, "FrmLicense link");
            }
        }
    }
}
