/*
 * A dialog announcing an available version. The label stays empty until the caller sets
 * RetrievedVersionString, whose setter writes the whole message into it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QuickSleep
{
    /// <summary>
    /// Tells that a newer version of Quicksleep is available.
    /// </summary>
    public class FrmUpdate : Form
    {
        private Label lblVersion;
        private Button btnClose;
        private string retrievedVersionString = string.Empty;

        public FrmUpdate(string machineGUID)
        {
            InitializeComponent();
        }

        public string RetrievedVersionString
        {
            get { return retrievedVersionString; }
            set
            {
                retrievedVersionString = value;
                lblVersion.Text = "Quicksleep version " + value + " is available.";
            }
        }

        private void InitializeComponent()
        {
            this.lblVersion = new Label();
            this.btnClose = new Button();
            this.SuspendLayout();
            this.lblVersion.Location = new Point(12, 12);
            this.lblVersion.Size = new Size(276, 40);
            this.lblVersion.Name = "lblVersion";
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(213, 60);
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "Close";
            this.ClientSize = new Size(300, 95);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Quicksleep update";
            this.ResumeLayout(false);
        }
    }
}
