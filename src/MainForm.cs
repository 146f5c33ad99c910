/*
 * A Windows Forms launcher that builds a flight file from a chosen base flight, airport gate and
 * time, points the simulator's FS9.cfg at that file, and hands the launch settings to an
 * FSDirectPlay object. On load it restores the last-used values from the registry key
 * HKLM\SOFTWARE\FSLaunch. It asks for the Squawkbox executable when the stored path is empty or
 * missing, and fills the plane list from a CSV file in that folder. Closing writes the values back
 * to the same key. Typing an airport code reloads gates from a per-airport text file, and typing a
 * destination fills the route from a plan file. The File menu saves and loads the same fields as a
 * binary situation file.
 */
namespace CSFSLaunch2
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using System.IO;
	using System.Diagnostics;

	/// <summary>
	/// Holds the form's controls plus three pieces of launch state that must outlive a single
	/// click: the Squawkbox path, the relay path and the FSDirectPlay object.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox airport;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox gates;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox baseFlight;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.OpenFileDialog getBaseFlightDlg;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.DateTimePicker ctrlTime;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.OpenFileDialog loadSituationDlg;
		private System.Windows.Forms.SaveFileDialog saveSituationDlg;
		private System.Windows.Forms.Button btnLaunchFS;
		private System.Windows.Forms.CheckBox chkStartSB;
		private System.Windows.Forms.NumericUpDown nudTimeout;
		private System.Windows.Forms.OpenFileDialog findSBRelayDlg;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnNow;
		private System.Windows.Forms.TextBox plnFrom;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox plnDest;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox replaceRoute;
		private System.Windows.Forms.TextBox replaceComments;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TextBox callsign;
		/// <summary>
		/// Path to the Squawkbox executable. Its directory is where CSL_ICAO.csv and the
		/// FROM-DEST.sbp flight plans are looked up, and it is persisted under the SquawkboxPath
		/// registry value.
		/// </summary>
		private String m_SquawkboxPath;
		/// <summary>
		/// Created once in the constructor and reused for every launch; OnLaunchFS copies the
		/// current form values onto its fields before each LaunchFS call.
		/// </summary>
		private FSDirectPlay m_directPlay;
		/// <summary>
		/// Stays empty until OnFormLoad reads SBRelayPath from the registry or the user picks the
		/// file in OnLaunchFS; an empty or missing path triggers the prompt there.
		/// </summary>
		private String m_SBRelayPath = "";
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.ComboBox sbPlane;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_directPlay = new FSDirectPlay();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.btnLaunchFS = new System.Windows.Forms.Button();
			this.airport = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.gates = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.baseFlight = new System.Windows.Forms.TextBox();
			this.getBaseFlightDlg = new System.Windows.Forms.OpenFileDialog();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.ctrlTime = new System.Windows.Forms.DateTimePicker();
			this.loadSituationDlg = new System.Windows.Forms.OpenFileDialog();
			this.saveSituationDlg = new System.Windows.Forms.SaveFileDialog();
			this.chkStartSB = new System.Windows.Forms.CheckBox();
			this.nudTimeout = new System.Windows.Forms.NumericUpDown();
			this.findSBRelayDlg = new System.Windows.Forms.OpenFileDialog();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.sbPlane = new System.Windows.Forms.ComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.replaceComments = new System.Windows.Forms.TextBox();
			this.replaceRoute = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.plnDest = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.plnFrom = new System.Windows.Forms.TextBox();
			this.btnNow = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.callsign = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.nudTimeout)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnLaunchFS
			// 
			this.btnLaunchFS.Location = new System.Drawing.Point(76, 304);
			this.btnLaunchFS.Name = "btnLaunchFS";
			this.btnLaunchFS.Size = new System.Drawing.Size(176, 23);
			this.btnLaunchFS.TabIndex = 0;
			this.btnLaunchFS.Text = "Launch FS";
			this.btnLaunchFS.Click += new System.EventHandler(this.OnLaunchFS);
			// 
			// airport
			// 
			this.airport.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.airport.Location = new System.Drawing.Point(88, 56);
			this.airport.MaxLength = 4;
			this.airport.Name = "airport";
			this.airport.Size = new System.Drawing.Size(72, 20);
			this.airport.TabIndex = 2;
			this.airport.Text = "";
			this.airport.TextChanged += new System.EventHandler(this.OnICAOChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(20, 336);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 40);
			this.label1.TabIndex = 6;
			this.label1.Text = "(C) FSLaunch 1.2 by Dan Foley";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																															 this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																															 this.menuItem2,
																															 this.menuItem3,
																															 this.menuItem4,
																															 this.menuItem5});
			this.menuItem1.Text = "File";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "&Load";
			this.menuItem2.Click += new System.EventHandler(this.OnLoadSituation);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "&Save";
			this.menuItem3.Click += new System.EventHandler(this.OnSaveSituation);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "-";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 3;
			this.menuItem5.Text = "E&xit";
			this.menuItem5.Click += new System.EventHandler(this.OnExit);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "Airport ICAO:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 80);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 23);
			this.label4.TabIndex = 9;
			this.label4.Text = "Select Gate:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// gates
			// 
			this.gates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.gates.Location = new System.Drawing.Point(88, 80);
			this.gates.Name = "gates";
			this.gates.Size = new System.Drawing.Size(240, 21);
			this.gates.TabIndex = 10;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(118, 0);
			this.label5.Name = "label5";
			this.label5.TabIndex = 11;
			this.label5.Text = "Select Base Flight:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// baseFlight
			// 
			this.baseFlight.Location = new System.Drawing.Point(8, 24);
			this.baseFlight.Name = "baseFlight";
			this.baseFlight.ReadOnly = true;
			this.baseFlight.Size = new System.Drawing.Size(296, 20);
			this.baseFlight.TabIndex = 12;
			this.baseFlight.Text = "";
			// 
			// getBaseFlightDlg
			// 
			this.getBaseFlightDlg.Filter = "FLT files|*.flt|All Files|*.*";
			this.getBaseFlightDlg.Title = "Select Base Flight:";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(304, 24);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(24, 20);
			this.btnBrowse.TabIndex = 13;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.OnClickBrowse);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 104);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 14;
			this.label2.Text = "Time:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ctrlTime
			// 
			this.ctrlTime.CustomFormat = "ddd, dd MMM yyyy - HH:mm";
			this.ctrlTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.ctrlTime.Location = new System.Drawing.Point(88, 104);
			this.ctrlTime.Name = "ctrlTime";
			this.ctrlTime.TabIndex = 15;
			// 
			// loadSituationDlg
			// 
			this.loadSituationDlg.Filter = "FSLauncher Situation|*.lnc|All Files|*.*";
			this.loadSituationDlg.FileOk += new System.ComponentModel.CancelEventHandler(this.OnLoadSituationOK);
			// 
			// saveSituationDlg
			// 
			this.saveSituationDlg.Filter = "FSLauncher Situation|*.lnc|All Files|*.*";
			this.saveSituationDlg.FileOk += new System.ComponentModel.CancelEventHandler(this.OnSaveSituationOK);
			// 
			// chkStartSB
			// 
			this.chkStartSB.Location = new System.Drawing.Point(28, 272);
			this.chkStartSB.Name = "chkStartSB";
			this.chkStartSB.Size = new System.Drawing.Size(112, 23);
			this.chkStartSB.TabIndex = 16;
			this.chkStartSB.Text = "Start SquawkBox";
			// 
			// nudTimeout
			// 
			this.nudTimeout.Location = new System.Drawing.Point(220, 274);
			this.nudTimeout.Maximum = new System.Decimal(new int[] {
																															 10,
																															 0,
																															 0,
																															 0});
			this.nudTimeout.Minimum = new System.Decimal(new int[] {
																															 1,
																															 0,
																															 0,
																															 0});
			this.nudTimeout.Name = "nudTimeout";
			this.nudTimeout.Size = new System.Drawing.Size(56, 20);
			this.nudTimeout.TabIndex = 17;
			this.nudTimeout.Value = new System.Decimal(new int[] {
																															 1,
																															 0,
																															 0,
																															 0});
			// 
			// findSBRelayDlg
			// 
			this.findSBRelayDlg.Filter = "SBRelay.exe|SBRelay.exe|All Files|*.*";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(148, 272);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 23);
			this.label6.TabIndex = 18;
			this.label6.Text = "Normal Wait:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(276, 272);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(32, 23);
			this.label7.TabIndex = 19;
			this.label7.Text = "Sec";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																																						this.sbPlane,
																																						this.label13,
																																						this.replaceComments,
																																						this.replaceRoute,
																																						this.label11,
																																						this.label10,
																																						this.label9,
																																						this.plnDest,
																																						this.label8,
																																						this.plnFrom});
			this.groupBox1.Location = new System.Drawing.Point(8, 136);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(320, 128);
			this.groupBox1.TabIndex = 20;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "File Flight Plan:";
			// 
			// sbPlane
			// 
			this.sbPlane.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sbPlane.Location = new System.Drawing.Point(64, 48);
			this.sbPlane.Name = "sbPlane";
			this.sbPlane.Size = new System.Drawing.Size(248, 21);
			this.sbPlane.TabIndex = 11;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(8, 48);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(56, 23);
			this.label13.TabIndex = 10;
			this.label13.Text = "SB Plane:";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// replaceComments
			// 
			this.replaceComments.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.replaceComments.Location = new System.Drawing.Point(120, 96);
			this.replaceComments.Name = "replaceComments";
			this.replaceComments.Size = new System.Drawing.Size(192, 20);
			this.replaceComments.TabIndex = 9;
			this.replaceComments.Text = "//V//";
			// 
			// replaceRoute
			// 
			this.replaceRoute.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.replaceRoute.Location = new System.Drawing.Point(120, 72);
			this.replaceRoute.Name = "replaceRoute";
			this.replaceRoute.Size = new System.Drawing.Size(192, 20);
			this.replaceRoute.TabIndex = 8;
			this.replaceRoute.Text = "";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 96);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(112, 23);
			this.label11.TabIndex = 6;
			this.label11.Text = "Replace Comments:";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 72);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(112, 23);
			this.label10.TabIndex = 5;
			this.label10.Text = "Replace Route:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(200, 28);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 16);
			this.label9.TabIndex = 3;
			this.label9.Text = ".sbp";
			// 
			// plnDest
			// 
			this.plnDest.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.plnDest.Location = new System.Drawing.Point(128, 24);
			this.plnDest.MaxLength = 4;
			this.plnDest.Name = "plnDest";
			this.plnDest.Size = new System.Drawing.Size(64, 20);
			this.plnDest.TabIndex = 2;
			this.plnDest.Text = "";
			this.plnDest.TextChanged += new System.EventHandler(this.OnChangedDest);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(106, 29);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(8, 23);
			this.label8.TabIndex = 1;
			this.label8.Text = "-";
			// 
			// plnFrom
			// 
			this.plnFrom.Enabled = false;
			this.plnFrom.Location = new System.Drawing.Point(32, 24);
			this.plnFrom.MaxLength = 4;
			this.plnFrom.Name = "plnFrom";
			this.plnFrom.Size = new System.Drawing.Size(64, 20);
			this.plnFrom.TabIndex = 0;
			this.plnFrom.Text = "";
			// 
			// btnNow
			// 
			this.btnNow.Location = new System.Drawing.Point(288, 105);
			this.btnNow.Name = "btnNow";
			this.btnNow.Size = new System.Drawing.Size(40, 16);
			this.btnNow.TabIndex = 21;
			this.btnNow.Text = "Now";
			this.btnNow.Click += new System.EventHandler(this.btnNow_Click);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(167, 57);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(48, 16);
			this.label12.TabIndex = 22;
			this.label12.Text = "Callsign:";
			// 
			// callsign
			// 
			this.callsign.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.callsign.Location = new System.Drawing.Point(216, 56);
			this.callsign.Name = "callsign";
			this.callsign.TabIndex = 23;
			this.callsign.Text = "";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 371);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																	this.callsign,
																																	this.label12,
																																	this.btnNow,
																																	this.groupBox1,
																																	this.label7,
																																	this.label6,
																																	this.nudTimeout,
																																	this.chkStartSB,
																																	this.ctrlTime,
																																	this.label2,
																																	this.btnBrowse,
																																	this.baseFlight,
																																	this.airport,
																																	this.label5,
																																	this.gates,
																																	this.label4,
																																	this.label3,
																																	this.label1,
																																	this.btnLaunchFS});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "Launch Flight Simulator";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			((System.ComponentModel.ISupportInitialize)(this.nudTimeout)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Validates inputs in a fixed order and returns early after a message box on the first
		/// failure. It then starts the relay if needed, points FS9.cfg at the generated situation,
		/// writes the FLT file, and finally calls LaunchFS with the copied settings.
		/// </summary>
		private void OnLaunchFS(object sender, System.EventArgs e)
		{
			string planpath;
			Process proc;
			string settingsFile;
			AMS.Profile.Ini iniFile;
			string situationDir;

			if (m_SBRelayPath.Length == 0 ||
				File.Exists(m_SBRelayPath) == false)
			{
				// If the relay dialog is cancelled, m_SBRelayPath is left unchanged, and the launch
				// stops unless the relay is already running.
				findSBRelayDlg.Title = "Please locate SBRelay12.exe (You will have to do this only once)";
				findSBRelayDlg.Filter = "SBRelay12.exe|SBRelay12.exe|All Files|*.*";
				if (findSBRelayDlg.ShowDialog() == DialogResult.OK)
					m_SBRelayPath = findSBRelayDlg.FileName;
				else if (Process.GetProcessesByName("SBRelay12").Length == 0)
					return;
			}

			if (this.baseFlight.Text.Length == 0)
			{
				MessageBox.Show("Base flight not selected", "Missing Items", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (File.Exists(this.baseFlight.Text) == false)
			{
				MessageBox.Show("Base flight not found, it might have been removed", "Base Flight Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// A gate is only required when an airport code is entered; with an empty airport
			// GenerateFLT leaves the base flight's position untouched.
			if (this.airport.Text.Length > 0 && this.gates.SelectedItem == null)
			{
				MessageBox.Show("Gate not selected", "Missing Items", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// find flight plan specified
			if (this.plnDest.Text.Length > 0)
			{
				// The plan name joins the origin and destination codes, e.g. plnFrom "KSEA" and
				// plnDest "KLAX" give "<Squawkbox folder>\KSEA-KLAX.sbp". With no destination, an
				// empty planpath is passed on.
				planpath = Path.GetDirectoryName(this.m_SquawkboxPath);
				planpath += "\\" + this.plnFrom.Text + "-" + this.plnDest.Text + ".sbp";

				if (File.Exists(planpath) == false)
				{
					System.Windows.Forms.MessageBox.Show("The flight plan: " + planpath + " can not be found",
						"FP Not Found", System.Windows.Forms.MessageBoxButtons.OK);
					return;
				}
			}
			else
 				planpath = "";

			// start the relay if it is not running yet
			if (Process.GetProcessesByName("SBRelay12").Length == 0)
			{
				proc = new Process();
				proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(m_SBRelayPath);
				proc.StartInfo.FileName = m_SBRelayPath;
				proc.Start();
			}
						
			// Set up the situation file
			settingsFile = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			settingsFile += "\\Microsoft\\FS9\\FS9.cfg";
				
			if(!File.Exists(settingsFile)) 
			{
				MessageBox.Show("FS9.cfg", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			iniFile = new AMS.Profile.Ini(settingsFile);
				
			situationDir = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\Flight Simulator Files";
			// The SITUATION entry names GeneratedFlight without an extension in the same folder
			// where GenerateFLT writes GeneratedFlight.flt, so the simulator opens the file
			// generated next.
			iniFile.SetValue("USERINTERFACE", "SITUATION", situationDir + "\\GeneratedFlight");
				
			// Before launching we need to generate the FLT file
			GenerateFLT();

			// The button stays disabled while LaunchFS runs, so a second click cannot start
			// another launch. The timeout control holds seconds (1 to 10), converted to
			// milliseconds, e.g. 3 becomes 3000.
			this.btnLaunchFS.Enabled = false;	

			m_directPlay.nTimeout = (int)this.nudTimeout.Value * 1000; 
			m_directPlay.m_SquawkboxPath = this.m_SquawkboxPath; 
			m_directPlay.m_bStartSB = this.chkStartSB.Checked; 
			m_directPlay.m_Callsign = this.callsign.Text; 
			m_directPlay.m_replaceComments = this.replaceComments.Text; 
			m_directPlay.m_replaceRoute = this.replaceRoute.Text; 
			m_directPlay.m_SBPlane = this.sbPlane.Text; 
			m_directPlay.planpath = planpath;

			// now run the FS and wait for it to connect to our program
			m_directPlay.LaunchFS();	

			this.btnLaunchFS.Enabled = true;
		}

		/// <summary>
		/// Opens HKLM\SOFTWARE for writing and creates or opens the FSLaunch subkey; each GetValue
		/// supplies a default when the value is absent.
		/// </summary>
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			RegistryKey rkey;
			DateTime dt; 
			
			rkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\", true);
			rkey = rkey.CreateSubKey("FSLaunch");
	
			// Assigning the airport fires OnICAOChanged, which fills the gate list; the LastGate
			// restore further down relies on that having happened.
			this.airport.Text  = (string)rkey.GetValue("LastAirport", "");
			this.baseFlight.Text = (string)rkey.GetValue("LastFlight", "");

			Decimal tOut = System.Convert.ToDecimal(rkey.GetValue("LastTimeout", "1"));
			
			// A stored timeout of 1000 or more falls back to 1; smaller values go straight to the
			// control.
			if(tOut >= 1000)
			{
				this.nudTimeout.Value = 1;
			}else
			{
				this.nudTimeout.Value = tOut;
			}
			
			this.chkStartSB.Checked = System.Convert.ToBoolean(rkey.GetValue("StartSB", "true"));
			
			this.callsign.Text = (string)rkey.GetValue("LastCallsign", "TestCallsign");		
			
			this.m_SquawkboxPath = (string)rkey.GetValue("SquawkboxPath", "");
			
			this.replaceComments.Text = (string)rkey.GetValue("LastComments", "//v//");
			    
			// LastTime is written with DateTime.ToString and read back with DateTime.Parse, both
			// in the current culture; the default is the current time.
			dt = System.DateTime.Parse((string)rkey.GetValue("LastTime", System.DateTime.Now.ToString()));
			this.ctrlTime.Value = dt;

			// Squawkbox is mandatory: cancelling the dialog calls Application.Exit and returns,
			// skipping the rest of the restore and the plane list.
			if (this.m_SquawkboxPath.Length == 0 ||
				File.Exists(m_SquawkboxPath) == false)
			{
				findSBRelayDlg.Title = "Please locate Squawkbox.exe (You will have to do this only once)";
				findSBRelayDlg.Filter = "Squawkbox.exe|Squawkbox.exe|All Files|*.*";
				if (findSBRelayDlg.ShowDialog() == DialogResult.OK)
					m_SquawkboxPath = findSBRelayDlg.FileName;
				else
				{
					System.Windows.Forms.Application.Exit();
					return;
				}
			}
			
			// Assigning the destination fires OnChangedDest, which may fill replaceRoute from the
			// plan file. The stored route then replaces it only when both the current route and
			// the stored route are non-empty.
			this.plnDest.Text = (string)rkey.GetValue("LastDest", "");
			if (replaceRoute.Text.Length > 0) 
			{
				string route = (string)rkey.GetValue("LastReplaceRoute", "");	
				if(route.Length > 0) this.replaceRoute.Text = route;
            
			}
		
			m_SBRelayPath = (string)rkey.GetValue("SBRelayPath", "");
			// LastGate is only restored when the airport produced gates; an out-of-range index is
			// not checked here, and a result of -1 falls back to the first gate.
			if(this.gates.Items.Count > 0)
			{
				this.gates.SelectedIndex = (int)rkey.GetValue("LastGate", 0);
				if(this.gates.SelectedIndex == -1)
					this.gates.SelectedIndex = 0;
			}

			// Each line of CSL_ICAO.csv contributes its first comma-separated field as a plane
			// name; LastPlane then selects the saved index, defaulting to 0.
			StreamReader sr = new StreamReader(Path.GetDirectoryName(m_SquawkboxPath) + "\\CSL_ICAO.csv");

			try
			{
				string line;
				while((line = sr.ReadLine()) != null)
				{
					String[] s = line.Split(',');
					sbPlane.Items.Add(s[0]);
				}
				sbPlane.SelectedIndex = (int)rkey.GetValue("LastPlane", 0);
			}
			finally
			{
				sr.Close();
			}
		}

		/// <summary>
		/// Writes the form state back to HKLM\SOFTWARE\FSLaunch. The airport and gate are only
		/// updated when an airport is entered, so an empty airport keeps the previously saved pair.
		/// </summary>
		private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			RegistryKey rkey;
			
			rkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\", true);
			rkey = rkey.CreateSubKey("FSLaunch");
            
			if(this.airport.Text.Length > 0)
			{
				rkey.SetValue("LastAirport", this.airport.Text);
				rkey.SetValue("LastGate", this.gates.SelectedIndex);
			}

			rkey.SetValue("LastFlight", this.baseFlight.Text);
			rkey.SetValue("LastTimeout", this.nudTimeout.Value);
			rkey.SetValue("LastTime", this.ctrlTime.Value.ToString());
			// The checkbox is stored as "True" or "False" so that Convert.ToBoolean in OnFormLoad
			// can read it back.
			rkey.SetValue("StartSB", this.chkStartSB.Checked.ToString());
			rkey.SetValue("SquawkboxPath", m_SquawkboxPath);
			rkey.SetValue("SBRelayPath", m_SBRelayPath);
			rkey.SetValue("LastCallsign", callsign.Text);
			rkey.SetValue("LastDest", plnDest.Text);
			rkey.SetValue("LastPlane", sbPlane.SelectedIndex);
			rkey.SetValue("LastComments", replaceComments.Text);
			rkey.SetValue("LastReplaceRoute", replaceRoute.Text);
		
		}

		/// <summary>
		/// Overwrites GeneratedFlight.flt in the situation folder with a copy of the base flight,
		/// then edits its INI sections in place. Position and heading come from the selected Gate
		/// only when an airport is entered.
		/// </summary>
		private void GenerateFLT()
		{
			// determining the situation folder - in the user's My Documents - Flight Simulator Files
			string situationDir = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\Flight Simulator Files";
					
			// Copy the BaseFlight to the situation folder under the name GeneratedFlight.flt
			File.Copy(this.baseFlight.Text, situationDir + "\\GeneratedFlight.flt", true);

			// Update the Generated Flight file
			AMS.Profile.Ini targetIniFile = new AMS.Profile.Ini(situationDir + "\\GeneratedFlight.flt");

			targetIniFile.SetValue("Main", "Title", "Generated Flight");
			targetIniFile.SetValue("Main", "Description", "Generated Flight with FSLauncher");
			
			Gate gateDetails = (Gate)gates.SelectedItem;

			if(this.airport.Text.Length > 0)
			{
				targetIniFile.SetValue("Simvars.0", "Latitude", gateDetails.lat);
				targetIniFile.SetValue("Simvars.0", "Longitude", gateDetails.lon);
				targetIniFile.SetValue("Simvars.0", "Heading", gateDetails.heading);
				targetIniFile.SetValue("Simvars.0", "SimOnGround", "True");
			}

			// Day is the day of the year, e.g. 15 March 2004 gives 31 + 29 + 15 = 75.
			targetIniFile.SetValue("DateTimeSeason", "Day", ctrlTime.Value.DayOfYear);
			targetIniFile.SetValue("DateTimeSeason", "Year", ctrlTime.Value.Year);		

			// The season follows calendar quarters: January to March is Winter, April to June
			// Spring, July to September Summer, and October to December Fall.
			switch(ctrlTime.Value.Month)
			{
				case 1:
				case 2:
				case 3:
					targetIniFile.SetValue("DateTimeSeason", "Season", "Winter");
					break;
				case 4:
				case 5:
				case 6:
					targetIniFile.SetValue("DateTimeSeason", "Season", "Spring");
					break;
				case 7:
				case 8:
				case 9:				
					targetIniFile.SetValue("DateTimeSeason", "Season", "Summer");
					break;
				case 10:
				case 11:
				case 12:
					targetIniFile.SetValue("DateTimeSeason", "Season", "Fall");
					break;
			}

			targetIniFile.SetValue("DateTimeSeason", "Hours", ctrlTime.Value.Hour);
			targetIniFile.SetValue("DateTimeSeason", "Minutes", ctrlTime.Value.Minute);
			// Seconds are always written as 0 because the picker only shows hours and minutes.
			targetIniFile.SetValue("DateTimeSeason", "Seconds", "0");
		}

		/// <summary>
		/// Reads &lt;program folder&gt;\Airports\&lt;ICAO&gt;.txt and turns each entry of its
		/// [Gates] section into a Gate built from the entry name and its value. A missing file
		/// returns silently and leaves the list empty, which is the usual case while a code is only
		/// partly typed.
		/// </summary>
		private void PopulateGates()
		{
			string appPath = Path.GetDirectoryName(Application.ExecutablePath);
			string selectedAirport = appPath + "\\Airports\\" + airport.Text + ".txt";

			if(File.Exists(selectedAirport) == false )
			{
				return;
			}

			AMS.Profile.Ini airportIniFile = new AMS.Profile.Ini(selectedAirport);

			string[] gateNum = airportIniFile.GetEntryNames("Gates");
			
			if(gateNum.GetLength(0) == 0)
			{
				MessageBox.Show("No gates found!", "No gates found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Clearing the airport re-enters OnICAOChanged, which clears the gates and the
				// origin field again.
				this.airport.Clear();
				return;
			}
			
			foreach(string g in gateNum)
			{
				Gate gate = new Gate(g, (string)airportIniFile.GetValue("Gates", g));
				gates.Items.Add(gate);
			}
			this.gates.SelectedIndex = 0;
		}

		private void OnClickBrowse(object sender, System.EventArgs e)
		{
			// initialize path to specified airport with default FS Flight folder
			string situationDir = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

			// where to start browsing
			this.getBaseFlightDlg.InitialDirectory = situationDir + "\\Flight Simulator Files\\";

			if(this.getBaseFlightDlg.ShowDialog() == DialogResult.OK)
			{
				this.baseFlight.Text = getBaseFlightDlg.FileName;
			}
		}

		/// <summary>
		/// Runs on every change to the airport box. The list is cleared before PopulateGates so
		/// gates from a previous code never remain, and plnFrom mirrors the airport because it is
		/// disabled and set only here.
		/// </summary>
		private void OnICAOChanged(object sender, System.EventArgs e)
		{
			gates.Items.Clear();
			plnFrom.Text = this.airport.Text;
			PopulateGates();
		}

		/// <summary>
		/// Only shows the dialog, starting in the program folder; the file is read by
		/// OnLoadSituationOK when the user confirms.
		/// </summary>
		private void OnLoadSituation(object sender, System.EventArgs e)
		{
			loadSituationDlg.InitialDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			loadSituationDlg.ShowDialog();
		}

		/// <summary>
		/// The write order defines the .lnc format: length-prefixed strings with the gate and plane
		/// indexes as Int32. Any change must be mirrored in OnLoadSituationOK.
		/// </summary>
		private void OnSaveSituationOK(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FileStream fs = File.Create(saveSituationDlg.FileName);
			BinaryWriter br = new BinaryWriter(fs);

			br.Write(this.callsign.Text);
			br.Write(this.airport.Text);
			br.Write(this.gates.SelectedIndex);
			br.Write(this.ctrlTime.Value.ToString());
			br.Write(this.baseFlight.Text);
			br.Write(this.replaceComments.Text);
			br.Write(this.replaceRoute.Text);
			br.Write(this.plnDest.Text);
			br.Write(this.sbPlane.SelectedIndex);
						
			br.Close();
			fs.Close();
		}

		/// <summary>
		/// Reads the fields in the order OnSaveSituationOK wrote them. Setting the airport first
		/// refills the gate list through OnICAOChanged, so the gate index that follows refers to
		/// the new list.
		/// </summary>
		private void OnLoadSituationOK(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FileStream fs = new FileStream(loadSituationDlg.FileName, FileMode.Open, FileAccess.Read);

			BinaryReader br = new BinaryReader(fs);
			
			this.callsign.Text = br.ReadString();
			this.airport.Text = br.ReadString();
			this.gates.SelectedIndex = br.ReadInt32();
			this.ctrlTime.Value = System.DateTime.Parse(br.ReadString());
			this.baseFlight.Text = br.ReadString();
			this.replaceComments.Text = br.ReadString();
			string route = br.ReadString();
			this.plnDest.Text = br.ReadString();
			// Setting the destination fills the route from its plan file, so the saved route is
			// set after it.
			this.replaceRoute.Text = route;
			this.sbPlane.SelectedIndex = br.ReadInt32();
			br.Close();
			fs.Close();
		}

		private void OnSaveSituation(object sender, System.EventArgs e)
		{
			saveSituationDlg.InitialDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
			saveSituationDlg.ShowDialog();
		}

		private void OnExit(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Sets the picker to the current local time.
		/// </summary>
		private void btnNow_Click(object sender, System.EventArgs e)
		{
			this.ctrlTime.Value = System.DateTime.Now;
		}

		/// <summary>
		/// Looks for &lt;Squawkbox folder&gt;\&lt;airport&gt;-&lt;dest&gt;.sbp and, if found,
		/// rebuilds replaceRoute from it. It uses the airport text, which plnFrom mirrors, so it
		/// names the same file OnLaunchFS checks.
		/// </summary>
		private void OnChangedDest(object sender, System.EventArgs e)
		{
			string planpath = Path.GetDirectoryName(this.m_SquawkboxPath);
			planpath += "\\" + this.airport.Text + "-" + this.plnDest.Text + ".sbp";
			if (File.Exists(planpath))
			{
				this.replaceRoute.Text = "";
				StreamReader sr = new StreamReader(planpath);
				try
				{
					// The first line is read and discarded; only the lines after it are parsed.
					String line = sr.ReadLine();
					while((line = sr.ReadLine()) != null)
					{
						// From each line the second colon-separated field is appended followed by
						// a space, e.g. "A:B:C" adds "B ". Reading stops at the first line with
						// fewer than three fields.
						String[] s = line.Split(':');
						if (s.Length < 3)
							break;
						this.replaceRoute.Text += s[1] + " ";
					}
				}
				finally
				{
					sr.Close();
				}
			}
		}
	}
}
