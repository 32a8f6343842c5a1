/*
 * A borderless start-up window held in one static field. ShowSplashScreen creates and shows it,
 * SetStatus rewrites its status line, and CloseForm closes it and clears the field. SetStatus and
 * CloseForm do nothing when no window is open. Refresh forces an immediate repaint, because the
 * window is shown before Application.Run starts the message loop.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QuickSleep
{
    /// <summary>
    /// A small window with a status line, shown while the program starts.
    /// </summary>
    public class SplashScreen : Form
    {
        private static SplashScreen splash;
        private Label lblTitle;
        private Label lblStatus;

        private SplashScreen()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblStatus = new Label();
            this.SuspendLayout();
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.lblTitle.Location = new Point(12, 12);
            this.lblTitle.Size = new Size(276, 28);
            this.lblTitle.Text = "Quicksleep";
            this.lblStatus.Location = new Point(12, 50);
            this.lblStatus.Size = new Size(276, 20);
            this.lblStatus.Text = "Starting";
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(300, 80);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Quicksleep";
            this.ResumeLayout(false);
        }

        public static void ShowSplashScreen()
        {
            splash = new SplashScreen();
            splash.Show();
            splash.Refresh();
        }

        public static void SetStatus(string status)
        {
            if (splash != null)
            {
                splash.lblStatus.Text = status;
                splash.Refresh();
            }
        }

        public static void CloseForm()
        {
            if (splash != null)
            {
                splash.Close();
                splash = null;
            }
        }
    }
}
