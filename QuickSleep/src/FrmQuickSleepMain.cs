/*
 * Runs a hidden tray-resident monitor that tracks process and idle power use and books it to a
 * local database. OnLoad creates the tray icon first, because every balloon needs it. It then
 * checks for the licence file and re-detects the hardware only when the stored CPU name differs
 * from the WMI one. After that it starts System.Timers timers whose handlers sample processes,
 * suspend user processes and follow user idle time to apply the energy scheme and add up savings.
 * Those handlers share the singletons and monitors assigned in OnLoad, and SaveValuesToDB reads
 * their totals and then resets them. On application exit the timers are stopped, the totals saved
 * and the tray icon disposed, and the TooltipShow flag decides throughout whether a new balloon
 * may appear.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using ESSaverProcess;
using ESSaverBase;
using ESSaverInfo;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using ESSaverservice;
using Timer = System.Timers.Timer;

namespace QuickSleep
{
	/// <summary>
	/// Borderless, minimized form kept out of the taskbar; OnLoad hides it once monitoring starts,
	/// so the user reaches the program through trayIcon and trayMenu rather than this window.
	/// </summary>
	public class FrmQuickSleepMain : Form
	{
		public double CurrentWattUsage { get; set; }



		#region Variables

		/// <summary>
		/// SaveValuesToDB compares the Upload setting with these values ignoring case; any other
		/// value is checked with IsTextValidated and read as a short.
		/// </summary>
		public const string UPLOAD_NEVER = "Never";
		public const string UPLOAD_DAILY = "Daily";

		/// <summary>
		/// Passed as the machine id to the web service calls, to FrmUpdate and to the saved report
		/// fields.
		/// </summary>
		private string machineGUID = string.Empty;
		private string strResourcesPath = Application.StartupPath + "/Resources";

		/// <summary>
		/// Background thread started from the Shown handler to report program use to the web
		/// service.
		/// </summary>
		private Thread trd;

		private static System.Resources.ResourceManager rm;

		/// <summary>
		/// Start of the current booking period; SaveValuesToDB measures monitor time from it and
		/// sets it to the save moment afterwards.
		/// </summary>
		private DateTime StartDateTime;

		private UsagesStruct TodaysUsages;

		/// <summary>
		/// Balloon gate: while true, the one- and two-argument ShowBalloontip overloads do nothing.
		/// A closed balloon, a collapsed tray menu or an opened menu dialog sets it false again.
		/// </summary>
		private bool TooltipShow;

		public EnergySchemeMonitor energyscheme;

		public ESSaverSingleton  essaversingleton;

		private DateTime m_dt;

		public ProcessMonitor processmonitor;

		private SessionChangeHandler sch;

		/// <summary>
		/// Each of these five timers is created by StartTimer in OnLoad and stays null until then;
		/// OnApplicationExit disables all of them before saving.
		/// </summary>
		private Timer timerenergyscheme;

		private Timer timerproces;

		private Timer timerscheduler;

		private Timer timersenddata;

		private Timer timeruserprocesses;

		private NotifyIcon trayIcon;

		private ContextMenu trayMenu;

		public UserIdleTime useridletime;

		public UserProcessMonitor userprocessmonitor;

		private WMIEvent wmiEvent;

		#endregion


		#region WindowsFormDesignerGenerated
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private OpenFileDialog openFileDialog;
		private System.Windows.Forms.Timer timer1;
		private BackgroundWorker backgroundWorker;
		/// <summary>
		/// Started once from the Shown handler, so the update check runs on a worker thread after
		/// the form first appears.
		/// </summary>
		private BackgroundWorker backgroundWorkerUpdate;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmQuickSleepMain));
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.backgroundWorkerUpdate = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "sqlite";
			this.openFileDialog.FileName = "essaver.sqlite";
			this.openFileDialog.Filter = "SQLite files|*.sqlite";
			this.openFileDialog.Title = "Specify ESSaver database.";
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// backgroundWorkerUpdate
			// 
			this.backgroundWorkerUpdate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerUpdate_DoWork);
			// 
			// FrmQuickSleepMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(140, 65);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmQuickSleepMain";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "QuickSleep";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Shown += new System.EventHandler(this.FrmQuickSleepMain_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmQuickSleepMain_KeyDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FrmQuickSleepMain_MouseMove);
			this.ResumeLayout(false);
		}

		#endregion WindowsFormDesignerGenerated

		public FrmQuickSleepMain()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Registering autostart on every launch keeps the QuickSleep.exe entry in place.
			Closing += Form_Closing;

			// Application.Exit, called from the tray menu's Exit item, raises this event, so the
			// final save happens in OnApplicationExit rather than in a closing handler.
			Application.ApplicationExit += OnApplicationExit;
			Autostart autostart = new Autostart();
			autostart.SetAutoStart("\\QuickSleep.exe");
		}

		/// <summary>
		/// Disables every timer before SaveValuesToDB so no further Elapsed ticks change the totals
		/// that the save reads and then resets. Any exception, such as a timer still being null,
		/// skips the remaining steps, including the save and the cursor reset.
		/// </summary>
		private void OnApplicationExit(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				if (File.Exists( Path.Combine(Application.StartupPath, "awake.ico")))
				{
					// The size arguments make Icon pick the image in the .ico file closest to
					// 40×40.
					trayIcon.Icon = new Icon(Path.Combine(Application.StartupPath, "awake.ico"),40,40);
				}
				timerproces.Enabled = false;
				timeruserprocesses.Enabled = false;
				timersenddata.Enabled = false;
				timerenergyscheme.Enabled = false;
				timerscheduler.Enabled = false;
				SaveValuesToDB();
				// The icon leaves the tray at once; under Mono a tray icon left to the finalizer
				// keeps the process from ending.
				trayIcon.Dispose();
				this.Cursor = Cursors.Default;
			}
			catch (Exception)
			{


			}
		}

		/// <summary>
		/// Builds the tray menu and icon. It reads essaversingleton.AuthorizationLevel, so the
		/// singleton must be assigned first, and it creates trayIcon, so it must run before any
		/// ShowBalloontip call. Register appears only when no license.license file sits next to the
		/// executable, and a separator before Exit is added for any authorization level other than
		/// "USER".
		/// </summary>
		public void SysTrayApp()
		{
			//Create a new context menu
			trayMenu = new ContextMenu();


			if (!File.Exists(Path.Combine(Application.StartupPath,"license.license")))
			{
				trayMenu.MenuItems.Add("Register", OnClickRegister);
			}
			trayMenu.MenuItems.Add("-");
			trayMenu.MenuItems.Add("About Quicksleep", OnClickAbout);
			trayMenu.MenuItems.Add("Reports", OnClickReports);
			trayMenu.MenuItems.Add("Quicksleep Dashboard", OnClickControlCenter);

			if (essaversingleton.AuthorizationLevel != "USER")
			{
				trayMenu.MenuItems.Add("-");
			}
			trayMenu.MenuItems.Add("Exit", OnExit);
			// Collapsing the menu clears TooltipShow, the same way a closed balloon does.
			trayMenu.Collapse += OnBalloonTipClosed;

			//Create a new NotifyIcon
			trayIcon = new NotifyIcon();

			// Four-part assembly version of the running executable, shown in the icon's hover
			// text.
			var strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			trayIcon.Text = "Quicksleep Monitor (Version: " + strVersion + ")";
			if (File.Exists(Application.StartupPath + "\\awake.ico"))
				trayIcon.Icon = new Icon(Application.StartupPath + "\\awake.ico", 40, 40);

			// Add menu to tray icon and show it.

			trayIcon.MouseMove += OnMouseMove;
			// A closed balloon re-enables balloons by clearing TooltipShow.
			trayIcon.BalloonTipClosed += OnBalloonTipClosed;
			trayIcon.DoubleClick += OnDoubleClick;
			trayIcon.ContextMenu = trayMenu;
			trayIcon.Visible = true;
		}

		private void OnBalloonTipClosed(object sender, EventArgs e)
		{
			TooltipShow = false;
		}

		private void OnDoubleClick(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				ShowControlCenter();
			}

			catch (Exception)
			{
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Hovering over the tray icon sets TooltipShow, which blocks new ordinary balloons until
		/// one closes or the menu collapses.
		/// </summary>
		private void OnMouseMove(object sender, EventArgs e)
		{
			TooltipShow = true;
		}

		/// <summary>
		/// Shows the application name as a balloon titled "Quicksleep", but only when no balloon is
		/// marked as shown; it then marks one as shown.
		/// </summary>
		private void ShowBalloontip(string applicationname)
		{
			if (!TooltipShow)
			{
				TooltipShow = true;
				trayIcon.ShowBalloonTip(10000, "Quicksleep", applicationname, ToolTipIcon.Info);
			}
		}

		/// <summary>
		/// Same gate as the single-argument overload, with kind used as the balloon title; 10000 is
		/// the requested display time in milliseconds.
		/// </summary>
		public void ShowBalloontip(string message, string kind)
		{
			if (!TooltipShow)
			{
				TooltipShow = true;
				trayIcon.ShowBalloonTip(10000, kind, message, ToolTipIcon.Info);
			}
		}

		public void ShowBalloontip(string title, string message, bool fromActiveApplications)
		{
			// fromActiveApplications overrides the gate: with TooltipShow true and the flag false
			// nothing is shown, while with the flag true the balloon is shown anyway.
			if (!TooltipShow | fromActiveApplications)
			{
				TooltipShow = true;
				trayIcon.ShowBalloonTip(10000, title, message, ToolTipIcon.Info);
			}
		}

		/// <summary>
		/// Loads settings, creates the tray UI, checks the licence and then starts monitoring
		/// inside an inner try. Failures there are logged under "OnLoad start monitoring" and
		/// base.OnLoad still runs. A failure before the inner block is logged under "OnLoad", and
		/// base.OnLoad is then skipped.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			try
			{
				SplashScreen.SetStatus("Loading objects");

				essaversingleton = ESSaverSingleton.Instance;

				var fCanProceed = true;

				SysTrayApp();

				SplashScreen.SetStatus("Loading characteristics");

				if (!File.Exists(Path.Combine(Application.StartupPath, "license.license")))
				{
					ShowBalloontip("This Quicksleep trial version is fully functional, however, no company reports are available and some reports are disabled."+
						Environment.NewLine+"Get the licensensed version to review all reports!, by clicking 'Register' in the ESSaver menu","Info");
					this.Text += @" UNREGISTERED";
				}
				else
				{
					// The licence file is checked against the stored key and this machine's name.
					// If they do not match, the user is told and the form is closed.
					if (!Crypt.RegistrationOK(Path.Combine(Application.StartupPath, "license.license"), essaversingleton.Key,
						Environment.MachineName))
					{
						MessageBox.Show(
							@"Licensefile and regcode do not match or are invalid. This program will shut down, please contact sales@vendor.example",
							"Trial limitations", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						Close();
					}
					else
					{
						// The title is "QuickSleep" after InitializeComponent, so on a normal load
						// with a valid licence the else branch appends the marker; the replace
						// only applies if UNREGISTERED is already present.
						if (this.Text.Contains("UNREGISTERED"))
						{
							this.Text = this.Text.Replace("UNREGISTERED", "REGISTERED");
						}
						else
						{
							this.Text += @"  REGISTERED";
						}
					}
				}
				if (fCanProceed)
				{
					try
					{
						Cursor = Cursors.WaitCursor;
						StartDateTime = DateTime.Now;
						useridletime = UserIdleTime.Instance;
						SplashScreen.SetStatus("Checking Internet");
						wmiEvent = WMIEvent.Instance;
						sch = new SessionChangeHandler(this);
						var webservice = new WebServiceCaller();

						// Hardware is re-detected only when the stored CPU name differs from the
						// one WMI reports, for example on a first run or after a CPU change. The
						// benchmark, memory, video and computer-type values are then refreshed and
						// written back with SetIniValues.
						if (essaversingleton.CPUType != wmiEvent.GetCPUName())
						{
							essaversingleton.CPUType = wmiEvent.GetCPUName();
							var cpucharacterisation = new CPUCharacterization();
							essaversingleton.CPUBenchMark = cpucharacterisation.SetPowerIndex(essaversingleton.CPUType);
							essaversingleton.MemoryType = wmiEvent.GetMemoryDeviceName();
							essaversingleton.VideoType = wmiEvent.GetVideoController();
							essaversingleton.ComputerTypeDescription = wmiEvent.GetComputerType();
							essaversingleton.SetIniValues();
							// These balloons are skipped when the serial number or the
							// organisation equals a fixed value, compared ignoring case.
							if (essaversingleton.ESSaverSerialNumber.ToLower() != "cydador" & essaversingleton.Organisation.Trim().ToLower() != "cydador")
							{
								ShowBalloontip("Quicksleep", "Quicksleep has determined that the CPU type of this system = " + essaversingleton.CPUType +
									". The appropriate powerusagesettings have been selected for your system.", false);
								ShowBalloontip("Quicksleep", "Quicksleep has determined that the memory type of this system = " + 
									essaversingleton.MemoryType + ". The appropriate powerusage settings for the memory have been selected for your system.", false);
							}
						}
						//Characteristics
						var characteristics = new Characteristics();
						//If the local DB does not contain the CPU type, retrieve the characteristics from the Webservice
						if (!characteristics.CheckCharacteristics(essaversingleton.CPUType))
						{
							ShowBalloontip("Q", "Retrieving CPU characteristics from server.", false);
							var xmldata = webservice.GetCharacteristics(essaversingleton.ESSaverSerialNumber, machineGUID,
								"CPU", essaversingleton.CPUType);
							// Old rows for this CPU type are removed before the downloaded XML is
							// loaded, so the local store keeps a single set per CPU type.
							characteristics.DeleteOldCharacteristics(essaversingleton.CPUType);
							characteristics.GetCharacteristics(essaversingleton.CPUType, xmldata);
						}
						EnergyCharacterization data = EnergyCharacterization.Instance;
						// Read after the characteristics check so the memory wattage comes from
						// the data that is now current.
						essaversingleton.PowerMemory = data.MemoryWatt;

						SplashScreen.SetStatus("Starting monitoring");
						// The splash screen closes before the timers start; later status messages
						// would have no splash to show on.
						SplashScreen.CloseForm();

						energyscheme = EnergySchemeMonitor.Instance;
						processmonitor = ProcessMonitor.Instance;
						userprocessmonitor = new UserProcessMonitor(essaversingleton.Threshold);
						// ProcessMonitor.UpdateFigures counts one RefreshProcesses per tick.
						WMIProcessCounters.Instance.TimerInterval = essaversingleton.RefreshProcesses;
						// System.Timers intervals are in milliseconds. The scheduler and send-data
						// timers share the RefreshHardware interval.
						timeruserprocesses = StartTimer(essaversingleton.RefreshProcesses, timeruserprocesses_Elapsed);
						timerenergyscheme = StartTimer(essaversingleton.RefreshEnergyScheme, timerenergyscheme_Elapsed);
						timerproces = StartTimer(essaversingleton.RefreshUserProces, timerproces_Elapsed);
						timersenddata = StartTimer(essaversingleton.RefreshHardware, timersenddata_Elapsed);
						timerscheduler = StartTimer(essaversingleton.RefreshHardware, timerscheduler_Elapsed);

						ComputerTypeEnum computerType;
						computerType = essaversingleton.ComputerTypeDescription != ESSaverSingleton.LaptopMobile? ComputerTypeEnum.Desktop : ComputerTypeEnum.Mobile;

						var powerschema = new WinPowerSchema();

						// Hibernate is enabled only when SuspendState is exactly "Hibernate"
						// (case-sensitive); any other value disables it.
						var allowhibernate = essaversingleton.SuspendState == "Hibernate";
						powerschema.EnableHibernate(allowhibernate);
						// The version check and the settings write-back happen only when the web
						// service answers; SetIniValues runs whether or not an update is offered.
						if (webservice.IsAbleToCommunicate())
						{
							if (essaversingleton.CheckUpdates && webservice.CheckVersion(essaversingleton.ESSaverSerialNumber))
							{
								var frmupdate = new FrmUpdate(machineGUID);
								frmupdate.RetrievedVersionString = webservice.RetrievedVersionString;
								var rect = Screen.PrimaryScreen.WorkingArea;
								// Places the dialog at the bottom right of the primary working
								// area, 100 px in from the right edge. For example, a 1920×1040
								// area and a 400×200 form give Top 840 and Left 1420.
								frmupdate.Top = rect.Height - frmupdate.Height;
								frmupdate.Left = rect.Width - frmupdate.Width - 100;
								frmupdate.ShowDialog();
							}
							essaversingleton.SetIniValues();
						}
						// The form stays hidden from here on; monitoring continues through the
						// timers and the tray icon.
						Hide();
						
						Cursor = Cursors.Default;
					}
					catch (Exception ex)
					{
						ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
						// A null InnerException concatenates as empty text, so the third argument
						// is then just the tag.
						logger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "OnLoad start monitoring");
					}

					Cursor = Cursors.Default;
				}
				base.OnLoad(e);
			}
			catch (Exception ex)
			{
				ErrorLogger.ErrorLogger logger = new ErrorLogger.ErrorLogger();
				logger.WriteToErrorLog(ex.Message, ex.StackTrace, ex.InnerException + "OnLoad");
			}
		}

		/// <summary>
		/// Creates a timer, attaches the handler and starts it. AutoReset defaults to true, so the
		/// handler repeats every interval on a thread-pool thread. An interval of zero or less
		/// makes the Timer constructor throw, which OnLoad's inner catch logs.
		/// </summary>
		private static Timer StartTimer(int interval, ElapsedEventHandler handler)
		{
			Timer timer = new Timer(interval);
			timer.Elapsed += handler;
			timer.Start();
			return timer;
		}

		private void timerscheduler_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				DateTime now = DateTime.Now;
				int hour = now.Hour;
				var day = DateTime.Now.DayOfWeek;

				if (essaversingleton == null)
				{
					essaversingleton = ESSaverSingleton.Instance;
				}

				var serviceworker = new WebServiceCaller();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Opens the dashboard only when no FrmControl is already open, so repeated double-clicks
		/// or menu clicks do not stack copies. ShowDialog blocks until the dashboard closes, and
		/// only then is the cursor reset.
		/// </summary>
		private void ShowControlCenter()
		{
			bool fControlcenterRunning = Application.OpenForms.OfType<FrmControl>().Any();

			if (!fControlcenterRunning)
			{
				this.Cursor = Cursors.WaitCursor;
				TooltipShow = false;
				
				FrmControl frmControlCenter = new FrmControl();
				var rect = Screen.PrimaryScreen.WorkingArea;
				frmControlCenter.Top = rect.Height - frmControlCenter.Height;
				frmControlCenter.Left = rect.Width - frmControlCenter.Width - 100;
				frmControlCenter.ShowDialog();
				this.Cursor = Cursors.Default;
				
			}
		}

		private void OnClickControlCenter(object sender, EventArgs e)
		{
			ShowControlCenter();
		}

		/// <summary>
		/// Saves the current totals first and then starts the configured ESSaver application with
		/// "/savesummary", provided that file exists.
		/// </summary>
		private void OnClickSaveSummary(object sender, EventArgs e)
		{
			TooltipShow = false;
			SaveValuesToDB();
			this.Cursor = Cursors.WaitCursor;
			Process  process = new Process();
			var strESSaverApplication = essaversingleton.ESSaverApplication;
			if (File.Exists(strESSaverApplication))
			{
				process.StartInfo.FileName = strESSaverApplication;
				process.StartInfo.Arguments = "/savesummary";
				process.Start();
			}
			this.Cursor = Cursors.Default;
		}




		/// <summary>
		/// Without a licence file, it offers to open the registration page in the default browser
		/// and returns. Otherwise it starts the configured ESSaver application with
		/// "/configuration".
		/// </summary>
		private void OnClickConfiguration(object sender, EventArgs e)
		{

			if (!File.Exists(Path.Combine(Application.StartupPath, "license.license")))
			{
				if (MessageBox.Show("This unlicensed version cannot show reports" + Environment.NewLine +
					"Click OK to visit the register site, cancel to quit.","Unlicensed limitations!", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.OK)
				{
					Process.Start("https://secure.avangate.com/order/checkout.php?PRODS=YOUR_PRODUCT_ID&QTY=1&CART=1");
				}
				return;
			}

			TooltipShow = false;

			this.Cursor = Cursors.WaitCursor;
			Process process = new Process();
			var strESSaverApplication = essaversingleton.ESSaverApplication;
			if (File.Exists(strESSaverApplication))
			{
				process.StartInfo.FileName = strESSaverApplication;
				process.StartInfo.Arguments = "/configuration";
				process.Start();
			}
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Shows the licensed-only notice whether or not a licence file exists; OK opens the
		/// registration page.
		/// </summary>
		private void OnClickReports(object sender, EventArgs e)
		{

			TooltipShow = false;

			this.Cursor = Cursors.WaitCursor;

			if (MessageBox.Show("Reporting only available in licensed version." + Environment.NewLine + "Click <<OK>> to  visit the register site.", "Reports only in full version", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
			{
				Process.Start("https://secure.avangate.com/order/checkout.php?PRODS=YOUR_PRODUCT_ID&QTY=1&CART=1");
			}

			this.Cursor = Cursors.Default;
		}

		private void OnClickAbout(object sender, EventArgs e)
		{

			TooltipShow = false;

			this.Cursor = Cursors.WaitCursor;

			var about = new LanroTra.FrmAbout();
			about.ShowDialog();

			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Opens the licence dialog modally; the cursor is reset once it closes.
		/// </summary>
		private void OnClickRegister(object sender, EventArgs e)
		{
			TooltipShow = false;

			this.Cursor = Cursors.WaitCursor;

			FrmLicense frmlicense = new FrmLicense();
			frmlicense.ShowDialog();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Saves the totals on a background thread while the ESSaver application starts, so the
		/// launch does not wait for the database.
		/// </summary>
		private void OnClickESSaver(object sender, EventArgs e)
		{
			var fLicensed = File.Exists(Path.Combine(Application.StartupPath, "license.license"));
			this.Cursor = Cursors.WaitCursor;
			//Save the counter settings
			Thread trd = new Thread(ThreadSaveValuesTask);
			trd.IsBackground = true;
			trd.Start();

			TooltipShow = false;

			Process process = new Process();
			var strESSaverApplication = essaversingleton.ESSaverApplication;
			// An empty setting falls back to Essaver.exe in the parent of the startup folder, for
			// example C:\App\QuickSleep gives C:\App\Essaver.exe.
			if (strESSaverApplication.Length == 0)
				strESSaverApplication = Path.Combine(Path.GetDirectoryName(Application.StartupPath), "Essaver.exe");
			if (File.Exists(strESSaverApplication))
			{
				process.StartInfo.FileName = strESSaverApplication;
				process.Start();
			}
			this.Cursor = Cursors.Default;
		}
		/// <summary>
		/// Thread entry for OnClickESSaver; a failing save is swallowed so the background thread
		/// cannot end the process with an unhandled exception.
		/// </summary>
		private void ThreadSaveValuesTask()
		{
			try
			{
				SaveValuesToDB();
			}
			catch (Exception)
			{
			}
		}


		public void Form_Closing(object sender, CancelEventArgs cArgs)
		{
			if (sender == this) // cancel only program close
			{
				if (sender != this)
				{
					cArgs.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Asks for confirmation. Application.Exit then raises ApplicationExit, which stops the
		/// timers and saves the totals in OnApplicationExit.
		/// </summary>
		private void OnExit(object sender, EventArgs e)
		{
			var result = MessageBox.Show("Are you sure you want to close Quicksleep?", @"Close QuickSleep?", MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);
			if (result == DialogResult.No)
			{
				return;
			}
			try
			{
				Application.Exit();

			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Runs every RefreshUserProces milliseconds and refreshes, then suspends, user processes.
		/// The savings figure replaces TotalkWhSavedUserProcesses instead of adding to it, and
		/// SaveValuesToDB zeroes it after each save.
		/// </summary>
		private void timerproces_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				userprocessmonitor.Update();
				userprocessmonitor.Suspend();
				processmonitor.TotalkWhSavedUserProcesses = userprocessmonitor.CalculateActiveApplicationSavings();
			}
			catch (Exception)
			{
			}
		}

		private void timeruserprocesses_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				// Setting Visible again on each tick makes the icon shown even if it was hidden in
				// the meantime.
				trayIcon.Visible = true;
				// Runs on each RefreshProcesses tick. Usages are gathered first, then watts
				// calculated, then the running figures and shutdown times updated; exceptions are
				// swallowed so the timer keeps firing.
				processmonitor.GetProcessUsages();
				processmonitor.CalculateWatt();
				processmonitor.UpdateFigures();
                processmonitor.UpdateShutdownProcessTimes();
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Runs on the RefreshHardware interval; errors are swallowed so the timer keeps running.
		/// </summary>
		private void timersenddata_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				SendTheMessageToESSaver();
			}
			catch (Exception)
			{
			}
		}

		private void timerenergyscheme_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
					// The threshold is PowerDownDisplayTime minutes in seconds; for example, 5
					// gives 300 s. UserWasIdle makes ProcessEnergyScheme run once per idle period
					// rather than on every tick.
					if (useridletime.AantalSecondenSindsLaatsteInteractie > essaversingleton.PowerDownDisplayTime*60)
					{
						if (!useridletime.UserWasIdle)
						{
							useridletime.UserWasIdle = true;


							energyscheme.ProcessEnergyScheme();
						}
					}
					else
					{
						if (useridletime.UserWasIdle )
						{
							var rdm = new Random();
							// Random.Next's upper bound is exclusive, so between 0 and 13 seconds
							// are added.
							var rndtime = rdm.Next(0, 14) ;
							TimeSpan  timespan = DateTime.Now - energyscheme.SuspendTime;
							


							var essaverFunctions = ESSaverInfo.ESSaverFunctions.Instance;
							// Savings cover the time since the energy scheme's SuspendTime plus
							// the random seconds, at PowerPCMonitor. For example, suspended at
							// 10:00:00 and back at 10:20:00 gives 1200 s plus the random part.
							essaverFunctions.CalculateSavings(timespan.TotalSeconds + rndtime, essaversingleton.PowerPCMonitor);
							useridletime.UserWasIdle = false;
						}
					}

			}
			catch (Exception)
			{
			}
		}



		/// <summary>
		/// Gathers the period's figures from the idle tracker and the process monitor and converts
		/// kWh to carbon and euro. It adds them to the day's usage and stores the process usages,
		/// then resets the counters. It runs on the UI thread and on background threads, and any
		/// exception after the first step abandons the rest of the save.
		/// </summary>
		private void SaveValuesToDB()
		{
			ShowBalloontip("Usages are stored.", "ESSaver is saving");
			var ts = DateTime.Now.Subtract(StartDateTime);
			//Calculate Usages
			try
			{
				var powerusage = 0d;
				//Add to the DB
				try
				{
					if (powerusage > 0)
					{
						ESSaverInfo.ESSaverFunctions.Instance.ConvertUsages(powerusage);
					}
				}
				catch (Exception)
				{
				}
				var monitortime = 0;

				try
				{
					// Convert.ToInt32 rounds to the nearest whole number (90.6 s gives 91); a
					// value beyond int range throws and leaves monitortime at 0.
					monitortime = Convert.ToInt32(ts.TotalSeconds);
				}
				catch (Exception)
				{
				}

				ESSaverReportFields essaverreportfields = new ESSaverReportFields();

				string timestring = essaversingleton.FormatESSaverDatetime(DateTime.Now, true);

				essaverreportfields.UserName = essaversingleton.UserName;
				essaverreportfields.Organisation = essaversingleton.Organisation;
				essaverreportfields.ESSaverSerialNumber = essaversingleton.ESSaverSerialNumber;
				essaverreportfields.MachineID = this.machineGUID;
								
				essaverreportfields.ESSaverDate = timestring;


				#region ESSaver usages

				essaverreportfields.MonitorTime = monitortime;
				essaverreportfields.SavingsTime = useridletime.SavingsTime;
				essaverreportfields.IdleTime = useridletime.TotaalIdle;


				var essaverFunctions = ESSaverInfo.ESSaverFunctions.Instance;
				var kgandeuro = essaverFunctions.ConvertUsages(essaverreportfields.KWH);
				
				essaverreportfields.Carbon = kgandeuro.Carbon;
				essaverreportfields.Euro = kgandeuro.Euro;
				kgandeuro = essaverFunctions.ConvertUsages(essaverreportfields.KWHSaved);
				essaverreportfields.CarbonSaved = kgandeuro.Carbon;
				essaverreportfields.EuroSaved = kgandeuro.Euro;

				// The setting is scaled by 0.001, so 500 becomes 0.5.
				essaverreportfields.SaveSetting = essaversingleton.SaveValuesAmount*0.001;


				essaverreportfields.KWHProcess = processmonitor.TotalkWhUsage;
				essaverreportfields.KWHUserIdle = processmonitor.TotalkWhUsageUserProcesses;
				essaverreportfields.KWHProcessSaved = processmonitor.TotalkWhSaved;
				essaverreportfields.KWHUserIdleSaved = processmonitor.TotalkWhSavedUserProcesses;
				#endregion

				Usages.Instance.AddUsage(essaverreportfields.KWHHardware, essaverreportfields.KWHProcess, essaverreportfields.KWHUserIdle,
					essaverreportfields.KWHHardwareSaved, essaverreportfields.KWHProcessSaved, essaverreportfields.KWHUserIdleSaved,
					essaverreportfields.MonitorTime, essaverreportfields.IdleTime, essaverreportfields.SavingsTime, essaverreportfields.SaveSetting);
				processmonitor.SaveProcessUsages();
				// AddUsage adds to the day's row, so the next save books only what comes after this one.
				StartDateTime = DateTime.Now;
				useridletime.TotaalIdle = 0;
				useridletime.SavingsTime = 0;
				processmonitor.TotalkWhUsage = 0;
				userprocessmonitor.activeApplications.TotalSuspendedSeconds = 0;
				processmonitor.TotalkWhSavedUserProcesses = 0;
				if (essaversingleton == null)
				{
					essaversingleton = ESSaverSingleton.Instance;
				}

				// Only an Upload value other than Never or Daily, ignoring case, reaches the
				// numeric check.
				if (essaversingleton.Upload.ToLower() != UPLOAD_NEVER.ToLower() && essaversingleton.Upload.ToLower() != UPLOAD_DAILY.ToLower())
					if (essaversingleton.IsTextValidated(essaversingleton.Upload))
					{

						var maxdays = Convert.ToInt16(essaversingleton.Upload);
					}
			}
			catch (Exception)
			{
			}
		}

		private void SendTheMessageToESSaver()
		{
			try
			{
				// FindWindow looks up a top-level window titled "ESSaver" and returns 0 when none
				// exists.
				int essaverWindow = Win32Api.FindWindow(null, "ESSaver");
				if (essaverWindow == 0)
				{
					essaverWindow = Win32Api.FindWindow(null, "ESSaver");
				}
			}
			catch (Exception)
			{
			}
		}


		private void timer1_Tick(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Turns the monitor back on when the mouse moves over this form, but only in the two
		/// WindowsKeyL modes that switch it on again.
		/// </summary>
		private void FrmQuickSleepMain_MouseMove(object sender, MouseEventArgs e)
		{
			if (essaversingleton.WindowsKeyL == ESSaverSingleton.WindowsL.AlwaysDisableMonitor ||
				essaversingleton.WindowsKeyL == ESSaverSingleton.WindowsL.TurnOnMonitorWhenLockScreen)
				energyscheme.TurnOnMonitor();
		}



		private void FrmQuickSleepMain_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.LWin)
			{
				MessageBox.Show(e.KeyData.ToString());
			}
		}

		/// <summary>
		/// Starts the update check and the use report on background threads so neither delays the
		/// form; IsBackground lets the process end without waiting for the report thread.
		/// </summary>
		private void FrmQuickSleepMain_Shown(object sender, EventArgs e)
		{
			backgroundWorkerUpdate.RunWorkerAsync();
			try
			{
				trd = new Thread(ThreadESSaverUseTask);
				trd.IsBackground = true;
				trd.Start();
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Reports one program use to the web service for each launch.
		/// </summary>
		private void ThreadESSaverUseTask()
		{
			try
			{
				var serviceworker = new WebServiceCaller();
				serviceworker.ReportEssaverUse();


			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

		}

		/// <summary>
		/// Runs on a worker thread. Unlike OnLoad, it checks the version with an empty serial
		/// number and only when CheckUpdates is set.
		/// </summary>
		private void backgroundWorkerUpdate_DoWork(object sender, DoWorkEventArgs e)
		{
			if (essaversingleton.CheckUpdates)
			{
				var webservice = new WebServiceCaller();

				if (webservice.CheckVersion(""))
				{
					var frmUpdate = new FrmUpdate(machineGUID);
					frmUpdate.RetrievedVersionString = webservice.RetrievedVersionString;
					var rect = Screen.PrimaryScreen.WorkingArea;
					frmUpdate.Top = rect.Height - frmUpdate.Height;
					frmUpdate.Left = rect.Width - frmUpdate.Width - 100;
					frmUpdate.ShowDialog();
				}
			}
		}
	}
}
