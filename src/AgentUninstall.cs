/*
 * Runs a borderless wizard that removes an installed agent and its SharePoint add-ins from this
 * machine. On load it detects the SharePoint version, decodes the agent's feature bits from its
 * XML config into static flags, and reads the list of files to keep. Pressing Next on the welcome
 * page starts a one-shot timer, and its tick launches four background threads. One stops services
 * and unregisters the agent, one waits for that and removes solutions and GAC assemblies, one
 * waits in turn and deletes files, and one echoes the current file name. The ordering rests on an
 * EventWaitHandle and on a Monitor over objLock with the done flag, while labels and the progress
 * bar are updated through Invoke wrappers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Xml;
using System.Diagnostics;
namespace ElbeTix
{
	/// <summary>
	/// Most of the state is static, so it is shared by every instance and by the worker threads
	/// this form starts.
	/// </summary>
	public class AgentUninstall : System.Windows.Forms.Form
	{

		private System.Windows.Forms.Panel panelFinish;
		private System.Windows.Forms.Label panelFinish_label1;
		private System.Windows.Forms.Label panelFinish_label2;
		private System.ComponentModel.IContainer components;

		
		/// <summary>
		/// Registry-reported install folder for the SharePoint version chosen in Load. It is empty
		/// when the key or the value is missing.
		/// </summary>
		private static string mSPLocation;
		/// <summary>
		/// TEMPLATE\IMAGES under mSPLocation, or empty when that folder does not exist.
		/// Directory.Exists is false for an empty path, so UpdateSPSystemFile then does nothing.
		/// </summary>
		private static string mSPImagesPath;

		/// <summary>
		/// Wizard state read by buttonNext_Click. It is "panelWelcome" until uninstall starts and
		/// "panelFinish" from the moment the progress panel appears, so the next Next click takes
		/// the finish branch.
		/// </summary>
		private string page;
		/// <summary>
		/// Client-area point where the left-button drag began; the form is moved by the cursor's
		/// offset from it.
		/// </summary>
		private Point prevLeftClick;
		/// <summary>
		/// Connection-mode name sent with the unregister message. It is set from the config's
		/// socketMode 0, 1 or 2, and any other socketMode leaves its previous value.
		/// </summary>
		public static string SSLtype="";
		
		
		/// <summary>
		/// One-shot 400 ms timer that is started when the window returns to Normal and stopped in
		/// its first Elapsed. Its SynchronizingObject is the form, so Elapsed runs on the UI
		/// thread.
		/// </summary>
		private System.Timers.Timer timer_AfterNomalSized;
		public static string paths="";
	    public static string oldstring="";
		/// <summary>
		/// Monitor shared by UninstallArchiver and Uninstall. Together with done, it makes file
		/// deletion wait until solution removal has finished.
		/// </summary>
		public static object objLock =new object();
		/// <summary>
		/// Set from the IIS confirmation dialog in the finish step; true triggers an IIS reset.
		/// </summary>
		public static bool RestartIIS=false;
		private YNForm ynForm;
		private IISYNForm iisynForm;
		/// <summary>
		/// Becomes true in UninstallArchiver's finally block. Uninstall waits on objLock only while
		/// it is still false.
		/// </summary>
		private static bool done=false;
		public static bool ok=false;
		public static bool cancel=false;
		/// <summary>
		/// Percentage LoadFiles has added to the bar so far, in steps of 3.
		/// </summary>
		public   int  pros=0;
		/// <summary>
		/// Number of deletion attempts made by LoadFiles. Every 120th attempt (0, 120, 240 ...)
		/// advances the bar.
		/// </summary>
		public   int  filenum=0;
		/// <summary>
		/// File that LoadFiles is visiting now. The deleting thread writes it and DisplayFileName
		/// polls it, so it is the only channel for the name shown.
		/// </summary>
		public static FileInfo file = null;
		/// <summary>
		/// These has flags are decoded from the agent type number in ServerInstallation_Load, and
		/// they choose which removal steps UninstallArchiver runs.
		/// </summary>
		public static bool hasSiteBin=false;
		public static bool hasLiveLink=false;
		public static bool hasLotusMoss=false;
        public static bool hasAdmin=false;
        public static bool hasFileMigrator = false;
        public static bool MigratorDirect = false;
        public static bool SPSMigration = false;
        public static bool hasArchiver = false;
        public static bool hasReportCenter = false;
        public static bool hasReplicator = false;
        /// <summary>
        /// Set through the RemoveArchive box. When it is true, STSADM deletesolution runs after the
        /// retract steps, and the value is passed to every package Uninstall and WSP helper call.
        /// </summary>
        public static bool UninstallWsp = false;
        public static bool hasAuditor = false;
        public static bool hasIsIPv6 = false;
        public static bool hasConnector=false;
        public static bool hasExtender = false;
		public static bool hasEMCforEMCDoc=false;
        public static bool hasEMCforSP2007Agent = false;
		private System.Windows.Forms.Panel panelWelcome;
		private System.Windows.Forms.Label panelWelcome_LB_Welcome;
		private AveButton buttonMini;
		private AveButton buttonClose;
		private AveButton buttonBack;
		private AveButton buttonNext;
		private AveButton buttonCancel;
		private ErrorForm errorForm;
		private SkinImage aveSkinControl;
		/// <summary>
		/// Entries from file.ini that do not end in a backslash, meaning single files, each with
		/// the data path prefixed.
		/// </summary>
		private System.Collections.ArrayList dataFileCollection=new System.Collections.ArrayList();
		/// <summary>
		/// Every file.ini entry with the data path prefixed and all slashes and backslashes
		/// removed. LoadFiles builds paths in the same form, so a match keeps a file or a whole
		/// directory.
		/// </summary>
		public  System.Collections.ArrayList filecollection=new System.Collections.ArrayList();
		private System.Windows.Forms.Panel panelInst;
		private System.Windows.Forms.Label panelInst_Label1;
		private System.Windows.Forms.Label panelInst_label2;
		private AveProgressBar panelInst_AveProgressBar;
        public static XmlElement root;
		private System.Windows.Forms.Label label1;
        public static string DocAveDBServer;
        public static XmlElement Parameter;
        public int labelState;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.Label panelInst_LB_DeleteFileName;
		private AveCheckBox aveCheckBox1;
		/// <summary>
		/// isFirst and toBlock drive the window-drag logic in ServerInstallation_MouseMove.
		/// </summary>
		private bool isFirst = true;
		private bool toBlock = true;
		private WarningForm warningForm = new WarningForm();
		private string location=System.Reflection.Assembly.GetExecutingAssembly().Location ;
		private System.Reflection.Assembly assembly=System.Reflection.Assembly.GetExecutingAssembly();     
		private System.Random random = new System.Random();

		public static AveLogger myLog = AveLogger.GetInstance(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Created unsignaled and manual-reset. UninstallArchiver blocks on it until
		/// UninstallService sets it after stopping services, and it stays set from then on.
		/// </summary>
		public static EventWaitHandle myEventWaitHandle = new EventWaitHandle(false, 
			EventResetMode.ManualReset);
		/// <summary>
		/// 1000 ms Windows Forms timer started by Next on the welcome page. Its first tick launches
		/// the worker threads and then stops the timer.
		/// </summary>
		private System.Windows.Forms.Timer timer_Uninst;
		private System.Threading.Thread deleteFile;
		private System.Threading.Thread display;
		private System.Threading.Thread uninstallarchiver;
		private System.Threading.Thread UnService;
		public static bool canclose=false;
		/// <summary>
		/// Left null, so every ResourceManager.GetString call here uses the current UI culture.
		/// </summary>
		public static System.Globalization.CultureInfo culture=null;
		public static long cabSize=0;
        /// <summary>
        /// Chosen by the constructor from Form1.Language. It holds the localized texts and the
        /// manifest resource names of the button and background images.
        /// </summary>
        public static System.Resources.ResourceManager rm = null; 
		private AveCheckBox UnregisterAgent;
		private AveCheckBox RemoveArchive;
        /// <summary>
        /// Set by Load from the detected SharePoint type, with at most one of these becoming true
        /// per Load and none for "sp03" or an unknown type. The removal steps test FlagSP07 and
        /// FlagSP10, and GetSPLocation picks its registry key from FlagSP10.
        /// </summary>
        public static bool FlagSP10 = false;
        public static bool FlagSP07 = false;
        public static bool FlagSP00 = false;
		
		
		
		
		/// <summary>
		/// The Japanese resource set is used only when Form1.Language is exactly "Japanese"; any
		/// other value gets English. A failure while building the form is logged and the form is
		/// disposed.
		/// </summary>
		public AgentUninstall()
		{
			try
			{
				if(Form1.Language=="Japanese")
					rm= new System.Resources.ResourceManager("ElbeTix.AveLanguage.Japanese",typeof(Form1).Assembly);
				else
					rm= new System.Resources.ResourceManager("ElbeTix.AveLanguage.English",typeof(Form1).Assembly);

				InitializeComponent();
				BitmapRegion.CreateControlRegion(this, true);
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0001",culture),exc);
				this.Dispose();			
			}
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			
			}
			base.Dispose( disposing );

		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AgentUninstall));
			this.timer_AfterNomalSized = new System.Timers.Timer();
			this.panelWelcome = new System.Windows.Forms.Panel();
			this.RemoveArchive = new ElbeTix.AveCheckBox();
			this.UnregisterAgent = new ElbeTix.AveCheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.panelWelcome_LB_Welcome = new System.Windows.Forms.Label();
			this.panelInst = new System.Windows.Forms.Panel();
			this.panelInst_LB_DeleteFileName = new System.Windows.Forms.Label();
			this.panelInst_AveProgressBar = new ElbeTix.AveProgressBar();
			this.panelInst_label2 = new System.Windows.Forms.Label();
			this.panelInst_Label1 = new System.Windows.Forms.Label();
			this.panelFinish = new System.Windows.Forms.Panel();
			this.aveCheckBox1 = new ElbeTix.AveCheckBox();
			this.panelFinish_label2 = new System.Windows.Forms.Label();
			this.panelFinish_label1 = new System.Windows.Forms.Label();
			this.timer_Uninst = new System.Windows.Forms.Timer(this.components);
			this.buttonBack = new ElbeTix.AveButton();
			this.buttonClose = new ElbeTix.AveButton();
			this.buttonMini = new ElbeTix.AveButton();
			this.buttonNext = new ElbeTix.AveButton();
			this.buttonCancel = new ElbeTix.AveButton();
			this.aveSkinControl = new ElbeTix.SkinImage();
			((System.ComponentModel.ISupportInitialize)(this.timer_AfterNomalSized)).BeginInit();
			this.panelWelcome.SuspendLayout();
			this.panelInst.SuspendLayout();
			this.panelFinish.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer_AfterNomalSized
			// 
			this.timer_AfterNomalSized.Enabled = true;
			this.timer_AfterNomalSized.Interval = 400;
			this.timer_AfterNomalSized.SynchronizingObject = this;
			this.timer_AfterNomalSized.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_AfterNomalSized_Elapsed);
			// 
			// panelWelcome
			// 
			this.panelWelcome.BackColor = System.Drawing.Color.Transparent;
			this.panelWelcome.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelWelcome.BackgroundImage")));
			this.panelWelcome.Controls.Add(this.RemoveArchive);
			this.panelWelcome.Controls.Add(this.UnregisterAgent);
			this.panelWelcome.Controls.Add(this.label3);
			this.panelWelcome.Controls.Add(this.label1);
			this.panelWelcome.Controls.Add(this.panelWelcome_LB_Welcome);
			this.panelWelcome.Location = new System.Drawing.Point(595, 62);
			this.panelWelcome.Name = "panelWelcome";
			this.panelWelcome.Size = new System.Drawing.Size(582, 430);
			this.panelWelcome.TabIndex = 2;
			this.panelWelcome.Visible = false;
			// 
			// RemoveArchive
			// 
			this.RemoveArchive.BackColor = System.Drawing.Color.Transparent;
			this.RemoveArchive.ForeColor = System.Drawing.Color.White;
			this.RemoveArchive.Location = new System.Drawing.Point(43, 343);
			this.RemoveArchive.Name = "RemoveArchive";
			this.RemoveArchive.Size = new System.Drawing.Size(408, 33);
			this.RemoveArchive.TabIndex = 5;
			this.RemoveArchive.Text = "Remove the Extension Archiver Search solution for the entire farm";
			this.RemoveArchive.UseVisualStyleBackColor = true;
			this.RemoveArchive.CheckedChanged += new System.EventHandler(this.RemoveArchive_CheckedChanged);
			// 
			// UnregisterAgent
			// 
			this.UnregisterAgent.BackColor = System.Drawing.Color.Transparent;
			this.UnregisterAgent.ForeColor = System.Drawing.Color.White;
			this.UnregisterAgent.Location = new System.Drawing.Point(43, 313);
			this.UnregisterAgent.Name = "UnregisterAgent";
			this.UnregisterAgent.Size = new System.Drawing.Size(233, 24);
			this.UnregisterAgent.TabIndex = 4;
			this.UnregisterAgent.Text = "Unregister Agent";
			this.UnregisterAgent.UseVisualStyleBackColor = true;
			this.UnregisterAgent.CheckedChanged += new System.EventHandler(this.UnregisterAgent_CheckedChanged);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.ForeColor = System.Drawing.Color.White;
			this.label3.Location = new System.Drawing.Point(40, 273);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(317, 37);
			this.label3.TabIndex = 3;
			this.label3.Text = "Click \"Uninstall\" to continue.";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(40, 216);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(317, 33);
			this.label1.TabIndex = 1;
			this.label1.Text = "This wizard will guide you through the uninstallation of the DocAve v5 Agent";
			// 
			// panelWelcome_LB_Welcome
			// 
			this.panelWelcome_LB_Welcome.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panelWelcome_LB_Welcome.ForeColor = System.Drawing.Color.White;
			this.panelWelcome_LB_Welcome.Location = new System.Drawing.Point(36, 24);
			this.panelWelcome_LB_Welcome.Name = "panelWelcome_LB_Welcome";
			this.panelWelcome_LB_Welcome.Size = new System.Drawing.Size(528, 16);
			this.panelWelcome_LB_Welcome.TabIndex = 0;
			this.panelWelcome_LB_Welcome.Text = "Welcome to DocAve v5 Agent Uninstallation wizard for MOSS 2007";
			// 
			// panelInst
			// 
			this.panelInst.BackColor = System.Drawing.Color.Transparent;
			this.panelInst.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelInst.BackgroundImage")));
			this.panelInst.Controls.Add(this.panelInst_LB_DeleteFileName);
			this.panelInst.Controls.Add(this.panelInst_AveProgressBar);
			this.panelInst.Controls.Add(this.panelInst_label2);
			this.panelInst.Controls.Add(this.panelInst_Label1);
			this.panelInst.Location = new System.Drawing.Point(575, 103);
			this.panelInst.Name = "panelInst";
			this.panelInst.Size = new System.Drawing.Size(582, 430);
			this.panelInst.TabIndex = 18;
			this.panelInst.Visible = false;
			// 
			// panelInst_LB_DeleteFileName
			// 
			this.panelInst_LB_DeleteFileName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panelInst_LB_DeleteFileName.ForeColor = System.Drawing.Color.White;
			this.panelInst_LB_DeleteFileName.Location = new System.Drawing.Point(64, 80);
			this.panelInst_LB_DeleteFileName.Name = "panelInst_LB_DeleteFileName";
			this.panelInst_LB_DeleteFileName.Size = new System.Drawing.Size(448, 16);
			this.panelInst_LB_DeleteFileName.TabIndex = 4;
			// 
			// panelInst_AveProgressBar
			// 
			this.panelInst_AveProgressBar.BackColor = System.Drawing.Color.Transparent;
			this.panelInst_AveProgressBar.BackgroundColor = System.Drawing.Color.Transparent;
			this.panelInst_AveProgressBar.EndColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(126)), ((System.Byte)(2)));
			this.panelInst_AveProgressBar.Location = new System.Drawing.Point(64, 112);
			this.panelInst_AveProgressBar.Name = "panelInst_AveProgressBar";
			this.panelInst_AveProgressBar.Size = new System.Drawing.Size(448, 14);
			this.panelInst_AveProgressBar.StartColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(126)), ((System.Byte)(2)));
			this.panelInst_AveProgressBar.TabIndex = 2;
			// 
			// panelInst_label2
			// 
			this.panelInst_label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panelInst_label2.ForeColor = System.Drawing.Color.White;
			this.panelInst_label2.Location = new System.Drawing.Point(40, 39);
			this.panelInst_label2.Name = "panelInst_label2";
			this.panelInst_label2.Size = new System.Drawing.Size(512, 16);
			this.panelInst_label2.TabIndex = 1;
			this.panelInst_label2.Text = "Please wait while DocAve v5  Agent is being uninstalled.";
			// 
			// panelInst_Label1
			// 
			this.panelInst_Label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panelInst_Label1.ForeColor = System.Drawing.Color.White;
			this.panelInst_Label1.Location = new System.Drawing.Point(15, 17);
			this.panelInst_Label1.Name = "panelInst_Label1";
			this.panelInst_Label1.Size = new System.Drawing.Size(388, 16);
			this.panelInst_Label1.TabIndex = 0;
			this.panelInst_Label1.Text = "Uninstall DocAve v5  Agent";
			// 
			// panelFinish
			// 
			this.panelFinish.BackColor = System.Drawing.Color.Transparent;
			this.panelFinish.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelFinish.BackgroundImage")));
			this.panelFinish.Controls.Add(this.aveCheckBox1);
			this.panelFinish.Controls.Add(this.panelFinish_label2);
			this.panelFinish.Controls.Add(this.panelFinish_label1);
			this.panelFinish.Location = new System.Drawing.Point(549, 146);
			this.panelFinish.Name = "panelFinish";
			this.panelFinish.Size = new System.Drawing.Size(582, 430);
			this.panelFinish.TabIndex = 27;
			this.panelFinish.Visible = false;
			// 
			// aveCheckBox1
			// 
			this.aveCheckBox1.BackColor = System.Drawing.Color.Transparent;
			this.aveCheckBox1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.aveCheckBox1.ForeColor = System.Drawing.Color.White;
			this.aveCheckBox1.Location = new System.Drawing.Point(40, 376);
			this.aveCheckBox1.Name = "aveCheckBox1";
			this.aveCheckBox1.Size = new System.Drawing.Size(184, 24);
			this.aveCheckBox1.TabIndex = 3;
			this.aveCheckBox1.Text = "Remove configuration data.";
			this.aveCheckBox1.UseVisualStyleBackColor = false;
			// 
			// panelFinish_label2
			// 
			this.panelFinish_label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panelFinish_label2.ForeColor = System.Drawing.Color.White;
			this.panelFinish_label2.Location = new System.Drawing.Point(40, 39);
			this.panelFinish_label2.Name = "panelFinish_label2";
			this.panelFinish_label2.Size = new System.Drawing.Size(490, 16);
			this.panelFinish_label2.TabIndex = 1;
			this.panelFinish_label2.Text = "DocAve v5 Agent has been uninstalled from your computer.";
			// 
			// panelFinish_label1
			// 
			this.panelFinish_label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panelFinish_label1.ForeColor = System.Drawing.Color.White;
			this.panelFinish_label1.Location = new System.Drawing.Point(15, 17);
			this.panelFinish_label1.Name = "panelFinish_label1";
			this.panelFinish_label1.Size = new System.Drawing.Size(528, 16);
			this.panelFinish_label1.TabIndex = 0;
			this.panelFinish_label1.Text = "Completing the DocAve v5 Agent Uninstallation Wizard";
			// 
			// timer_Uninst
			// 
			this.timer_Uninst.Interval = 1000;
			this.timer_Uninst.Tick += new System.EventHandler(this.timer_Uninst_Tick);
			// 
			// buttonBack
			// 
			this.buttonBack.BackColor = System.Drawing.Color.Transparent;
			this.buttonBack.BaseColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(161)), ((System.Byte)(228)));
			this.buttonBack.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(161)), ((System.Byte)(228)));
			this.buttonBack.ButtonText = null;
			this.buttonBack.CornerRadius = 6;
			this.buttonBack.Cursor = System.Windows.Forms.Cursors.Hand;
			this.buttonBack.Enabled = false;
			this.buttonBack.GlowColor = System.Drawing.Color.White;
			this.buttonBack.HighlightColor = System.Drawing.Color.Transparent;
			this.buttonBack.Image = ((System.Drawing.Image)(resources.GetObject("buttonBack.Image")));
			this.buttonBack.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.buttonBack.ImageSize = new System.Drawing.Size(90, 26);
			this.buttonBack.Location = new System.Drawing.Point(280, 490);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(90, 24);
			this.buttonBack.TabIndex = 5;
			this.buttonBack.TabStop = false;
			// 
			// buttonClose
			// 
			this.buttonClose.BackColor = System.Drawing.Color.Transparent;
			this.buttonClose.BaseColor = System.Drawing.Color.Transparent;
			this.buttonClose.ButtonColor = System.Drawing.Color.Transparent;
			this.buttonClose.ButtonText = null;
			this.buttonClose.CornerRadius = 3;
			this.buttonClose.GlowColor = System.Drawing.Color.White;
			this.buttonClose.HighlightColor = System.Drawing.Color.Transparent;
			this.buttonClose.Image = ((System.Drawing.Image)(resources.GetObject("buttonClose.Image")));
			this.buttonClose.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.buttonClose.ImageSize = new System.Drawing.Size(21, 21);
			this.buttonClose.Location = new System.Drawing.Point(595, 5);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(21, 21);
			this.buttonClose.TabIndex = 4;
			this.buttonClose.TabStop = false;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonMini
			// 
			this.buttonMini.BackColor = System.Drawing.Color.Transparent;
			this.buttonMini.BaseColor = System.Drawing.Color.Transparent;
			this.buttonMini.ButtonColor = System.Drawing.Color.Transparent;
			this.buttonMini.ButtonText = null;
			this.buttonMini.CornerRadius = 3;
			this.buttonMini.GlowColor = System.Drawing.Color.White;
			this.buttonMini.HighlightColor = System.Drawing.Color.Transparent;
			this.buttonMini.Image = ((System.Drawing.Image)(resources.GetObject("buttonMini.Image")));
			this.buttonMini.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.buttonMini.ImageSize = new System.Drawing.Size(21, 21);
			this.buttonMini.Location = new System.Drawing.Point(549, 5);
			this.buttonMini.Name = "buttonMini";
			this.buttonMini.Size = new System.Drawing.Size(21, 21);
			this.buttonMini.TabIndex = 3;
			this.buttonMini.TabStop = false;
			this.buttonMini.Click += new System.EventHandler(this.buttonMini_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.BackColor = System.Drawing.Color.Transparent;
			this.buttonNext.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.buttonNext.BaseColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(161)), ((System.Byte)(228)));
			this.buttonNext.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(161)), ((System.Byte)(228)));
			this.buttonNext.ButtonText = null;
			this.buttonNext.CornerRadius = 6;
			this.buttonNext.Cursor = System.Windows.Forms.Cursors.Hand;
			this.buttonNext.GlowColor = System.Drawing.Color.White;
			this.buttonNext.HighlightColor = System.Drawing.Color.Transparent;
			this.buttonNext.Image = ((System.Drawing.Image)(resources.GetObject("buttonNext.Image")));
			this.buttonNext.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.buttonNext.ImageSize = new System.Drawing.Size(90, 26);
			this.buttonNext.Location = new System.Drawing.Point(384, 490);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(90, 24);
			this.buttonNext.TabIndex = 6;
			this.buttonNext.TabStop = false;
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.BackColor = System.Drawing.Color.Transparent;
			this.buttonCancel.BaseColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(161)), ((System.Byte)(228)));
			this.buttonCancel.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(119)), ((System.Byte)(161)), ((System.Byte)(228)));
			this.buttonCancel.ButtonText = null;
			this.buttonCancel.CornerRadius = 6;
			this.buttonCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.buttonCancel.GlowColor = System.Drawing.Color.White;
			this.buttonCancel.HighlightColor = System.Drawing.Color.Transparent;
			this.buttonCancel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCancel.Image")));
			this.buttonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.buttonCancel.ImageSize = new System.Drawing.Size(90, 26);
			this.buttonCancel.Location = new System.Drawing.Point(504, 490);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(90, 24);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.TabStop = false;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// aveSkinControl
			// 
			this.aveSkinControl.Scheme = ElbeTix.Schemes.Xp;
			// 
			// AgentUninstall
			// 
			this.BackColor = System.Drawing.SystemColors.Desktop;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(621, 530);
			this.Controls.Add(this.panelFinish);
			this.Controls.Add(this.panelInst);
			this.Controls.Add(this.buttonBack);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.panelWelcome);
			this.Controls.Add(this.buttonMini);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "AgentUninstall";
			this.Text = "DocAve v5 Agent for MOSS 2007 and WSS v3";
			this.Load += new System.EventHandler(this.ServerInstallation_Load);
			this.Resize += new System.EventHandler(this.ServerInstall_Resize);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ServerInstallation_MouseMove);
			((System.ComponentModel.ISupportInitialize)(this.timer_AfterNomalSized)).EndInit();
			this.panelWelcome.ResumeLayout(false);
			this.panelInst.ResumeLayout(false);
			this.panelFinish.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region other
		private void ServerInstallation_Load(object sender, System.EventArgs e)
		{
            // Each known type string sets at most one version flag, along with the welcome title
            // (made by editing "2007" in the localized title), the background image and the
            // caption. Unknown values keep the designer defaults. This must run before
            // GetSPLocation, which reads FlagSP10.
            string SpType = ElbeTix.AveClass.AveCommonCheck.SharePointTypeCheck();
            switch (SpType)
            {
                case "sp2010":
                    FlagSP10 = true;
                    panelWelcome_LB_Welcome.Text = rm.GetString("L0001", culture).Replace("2007","2010");
                    this.BackgroundImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0050", culture)));
                    this.Text = rm.GetString("L0052", culture);
                    break;
                case "sp07":
                // Both "sp07" and "sp03&07" are handled as SharePoint 2007.
                case "sp03&07":
                    FlagSP07 = true;
                    panelWelcome_LB_Welcome.Text = rm.GetString("L0001", culture);
                    this.BackgroundImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0049", culture)));
                    this.Text = rm.GetString("L0053", culture);
                    break;
                // No version flag is set here, so UninstallArchiver performs no SharePoint removal
                // on this type.
                case "sp03":
                    panelWelcome_LB_Welcome.Text = rm.GetString("L0001", culture).Replace("2007", "2003");
                    this.BackgroundImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0055", culture)));
                    this.Text = rm.GetString("L0054", culture);
                    break;
                // Removing "2007" from the title leaves a version-free title. FlagSP00 is set, but
                // the removal steps test only FlagSP07 and FlagSP10.
                case "nosp":
                    FlagSP00 = true;
                    panelWelcome_LB_Welcome.Text = rm.GetString("L0001", culture).Replace("2007", "");
                    this.BackgroundImage = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0056", culture)));
                    this.Text = rm.GetString("L0057", culture);
                    break;
                default:
                    break;
            
            }
			try
			{
				mSPLocation = GetSPLocation();
				// The registry value is used as a prefix with no separator added.
				mSPImagesPath = mSPLocation + "TEMPLATE\\IMAGES";
				if (!Directory.Exists(mSPImagesPath))
				{
					mSPImagesPath = string.Empty;
				}
			}
			catch (Exception ex)
			{
				myLog.Error(Form1.log.GetString("L0085",culture), ex);
			}
			try
			{
				// Removes a leftover temporary subfolder under the user's temp path, with all its
				// contents, before any other setup.
				string tempfolder=AveAgentCheck.GetUserTempPath();
				if(Directory.Exists(tempfolder)&&Directory.Exists(tempfolder+"\\DocAveTemp"))
				{
					Directory.Delete(tempfolder+"\\DocAveTemp",true);
				}
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0002",culture),exc);
			}
			try
			{
				// When the product check fails, the user sees an error dialog and the form is
				// disposed.
				if(AveAgentCheck.JudgeHasProduct("ralmeno","DocAve5",myLog) )
				{
					panelWelcome.Visible=true;
				}
				else
				{
					errorForm = new ErrorForm();
					errorForm.ErrorForm_LB_ErrorMessage.Text = "You haven't installed DocAve v5 Agent yet.";
					errorForm.ShowDialog();
					this.Dispose();
				}
				try
				{
					// Reads the agent config root. The type comes from agentType2010 on SharePoint
					// 2010 and from agentType otherwise.
					XmlNode root = GetParameter.Readdocave();
					long agenttype=0;
                    if (FlagSP10)
                    {
                        agenttype = long.Parse(root.Attributes["agentType2010"].Value);
                    }
                    else 
                    {
					    agenttype=long.Parse(root.Attributes["agentType"].Value);
                    }
					// The type is a sum of power-of-two feature bits from 2^50 down to 2^10. Each
					// test peels off one bit from the top down, subtracting it and setting a flag
					// where one is assigned; bits without a flag are just removed, and anything
					// under 1024 is ignored. Example: for 69632 = 65536 + 4096, no test passes
					// until 65536, which sets SPSMigration and leaves 4096; then > 4095 sets
					// hasArchiver and leaves 0.
					if(agenttype>=1125899906842624L)
					{	
						agenttype=agenttype-1125899906842624L;
						hasEMCforSP2007Agent=true;	
					}
					if(agenttype>=562949953421312)
					{
						agenttype=agenttype-562949953421312;
						hasEMCforEMCDoc=true;
					}
					// Bit 2^47 here and bit 2^45 below both set hasConnector.
					if(agenttype>140737488355327)
					{
						agenttype=agenttype-140737488355328;
						hasConnector=true;
					}
					if(agenttype>70368744177663)
					{
						agenttype=agenttype-70368744177664;
						hasExtender=true;
					}
					if(agenttype>35184372088831)
					{
						agenttype=agenttype-35184372088832;
						hasConnector=true;
					}
					if(agenttype>17592186044415)
					{
						agenttype=agenttype-17592186044416;
						hasSiteBin=true;
					}
					if(agenttype>8796093022207)
					{
						agenttype=agenttype-8796093022208;
						hasLiveLink=true;
					}
					if(agenttype>4398046511103)
					{
						agenttype=agenttype-4398046511104;

					}
					if(agenttype>2199023255551)
					{
						agenttype=agenttype-2199023255552;

					}
					if(agenttype>1099511627775)
					{
						agenttype=agenttype-1099511627776;
						hasReportCenter=true;
					}
					if(agenttype>549755813887)
					{
						agenttype=agenttype-549755813888;

					}
					if(agenttype>137438953471)
					{
						agenttype=agenttype-137438953472;

					}
					if(agenttype>68719476735)
					{
						agenttype=agenttype-68719476736;
						hasLotusMoss=true;
					}
					if(agenttype>34359738367)
					{
						agenttype=agenttype-34359738368;

					}
					if(agenttype>17179869183)
					{
						agenttype=agenttype-17179869184;

					}
					if(agenttype>8589934591)
					{
						agenttype=agenttype-8589934592;

					}
					if(agenttype>4294967295)
					{
						agenttype=agenttype-4294967296;

					}
					if(agenttype>2147483647)
					{
						agenttype=agenttype-2147483648;

					}
					if(agenttype>1073741823)
					{
						agenttype=agenttype-1073741824;
						hasAuditor =true;
					}
					if(agenttype>536870911)
					{
						agenttype=agenttype-536870912;

					}
					if(agenttype>268435455)
					{
						hasReplicator=true;
						agenttype=agenttype-268435456;
					}
					if(agenttype>134217727)
					{
                        hasAdmin = true;
						agenttype=agenttype-134217728;
					}
					if(agenttype>67108863)
					{
						hasFileMigrator=true;
						agenttype=agenttype-67108864;
					}
					if(agenttype>=33554432)
					{
						agenttype=agenttype-33554432;
					}
					if(agenttype>=16777216)
					{
						agenttype=agenttype-16777216;
					}
					if(agenttype>=8388608)
					{
						MigratorDirect=true;
						agenttype=agenttype-8388608;
					}
					if(agenttype>=262144)
					{
						agenttype=agenttype-262144;
					}
					if(agenttype>=131072)
					{
						agenttype=agenttype-131072;
					}
					if(agenttype>=65536)
					{
						SPSMigration=true;
						agenttype=agenttype-65536;
					}
					if(agenttype>=32768)
					{
						agenttype=agenttype-32768;
					}
					if(agenttype>8191)
					{
						agenttype=agenttype-8192;
					}
					if(agenttype>4095)
					{
						hasArchiver=true;
						agenttype=agenttype-4096;
					}
					if(agenttype>2047)
					{
						agenttype=agenttype-2048;
					}
					if(agenttype>1023)
					{
						agenttype=agenttype-1024;
					}
					// The attribute is optional. A missing isIPv6, or any value other than "true",
					// leaves hasIsIPv6 false.
					if ((root.Attributes["isIPv6"] != null) && (root.Attributes["isIPv6"].Value == "true"))
					{
						hasIsIPv6 = true;
					}
				}
				catch(Exception exc)
				{
					// A missing or non-numeric type attribute stops decoding at that point. Flags
					// already set stay set, and the rest stay false.
					myLog.Error(Form1.log.GetString("L0003",culture),exc);
				}
					
				try
				{
					// Replaces the designer's English texts and button images with those of the
					// chosen language. The image strings are manifest resource names loaded
					// through assembly.
					label1.Text = rm.GetString("L0002",culture);			
					label3.Text=rm.GetString("L0003",culture);					
					
					
					panelInst_Label1.Text = rm.GetString("L0004",culture);					
					panelInst_label2.Text = rm.GetString("L0005",culture);				
									
				
				
					panelFinish_label1.Text = rm.GetString("L0006",culture);					
					panelFinish_label2.Text = rm.GetString("L0007",culture);					
					aveCheckBox1.Text = rm.GetString("L0008",culture);				
				

					buttonBack.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0010",culture)));
					buttonNext.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0011",culture)));				
					buttonCancel.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0012",culture)));
					
					UnregisterAgent.Text=rm.GetString("L0022",culture);
					RemoveArchive.Text = rm.GetString("L0047", culture);
				
									
				}
				catch(Exception exc)
				{
					myLog.Error(Form1.log.GetString("L0014",culture),exc);
				}
				try
				{
					#region ===
					page = "panelWelcome";
					// All three panels share one position and are switched with Visible, since the
					// designer places them elsewhere.
					panelWelcome.Location =new System.Drawing.Point(21,51);					
					panelInst.Location =new System.Drawing.Point(21,51);					
					panelFinish.Location =new System.Drawing.Point(21,51);
					// This must run before uninstall starts, because LoadFiles reads
					// filecollection to decide what to keep.
					GetFileCollection();
					#endregion
				}
				
				catch(Exception exc)
				{
					myLog.Error(Form1.log.GetString("L0004",culture),exc);
				}
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0004",culture),exc);
				this.Dispose();
			}			
		}

		/// <summary>
		/// Drags the borderless window. The first left-button move records the grab point, and
		/// later moves shift the form by the cursor's offset from it, which keeps the cursor over
		/// the same client point. toBlock flips on every move, so only every second event moves the
		/// form, starting with the second after the grab. Releasing the button resets isFirst but
		/// not toBlock.
		/// </summary>
		private void ServerInstallation_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Left)
			{
				if(isFirst)
				{
					prevLeftClick=new Point(e.X,e.Y);
					isFirst = false;
				}
				else
				{
					if(toBlock == false)
					{
						this.Location=new Point(this.Location.X+e.X-prevLeftClick.X,this.Location.Y+e.Y-prevLeftClick.Y);
				}
					toBlock=!toBlock;
				}
			}
			else
			{
				isFirst=true;
			}
		}
		private void buttonMini_Click(object sender, System.EventArgs e)
		{			
			this.WindowState=System.Windows.Forms.FormWindowState.Minimized;
		}

		private void ServerInstall_Resize(object sender, System.EventArgs e)
		{
			// On return to Normal size, AveButton.minimized is raised for 400 ms until
			// timer_AfterNomalSized_Elapsed clears it again.
			if(this.WindowState== FormWindowState.Normal)
			{
			    AveButton.minimized=true;
				this.timer_AfterNomalSized.Start();   
			}
		}

		private void timer_AfterNomalSized_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Stopping first makes the timer fire only once per restore.
			timer_AfterNomalSized.Stop();
			AveButton.minimized=false;			
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{			
					// Close is disabled from the moment uninstall starts in buttonNext_Click and
					// never re-enabled here, so this only ends the wizard before any removal.
					this.Dispose(true);		
		}
		#endregion

		#region //sharepoint images path

		/// <summary>
		/// Reads the Location value of the Web Server Extensions key, using 14.0 when FlagSP10 is
		/// set and 12.0 otherwise. It returns an empty string when the key is missing or reading
		/// fails, so unlike GetWebSitePhysicalPath it never returns null.
		/// </summary>
		private static string GetSPLocation()
		{
			string subKey = null;
            if (FlagSP10)
            {
                subKey = @"Software\Microsoft\Shared Tools\Web Server Extensions\14.0";
            }
            else
            {
                subKey = @"Software\Microsoft\Shared Tools\Web Server Extensions\12.0";
            }
			string mSPHomePath = string.Empty;
			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
				if (rk != null)
				{
					mSPHomePath = rk.GetValue("Location", string.Empty).ToString();
				}
			}
			catch
				{
				mSPHomePath = string.Empty;
				}
			return mSPHomePath;
		}


		private static void UpdateSPSystemFile()
		{
			// Called last by UninstallArchiver to put back two images in SharePoint's IMAGES
			// folder if they are missing. It does nothing when mSPImagesPath is empty.
			if (Directory.Exists(mSPImagesPath))
			{
				UpdateSPSystemFile("setrect.gif", mSPImagesPath + "\\setrect.gif");
				UpdateSPSystemFile("topnav.gif", mSPImagesPath + "\\topnav.gif");
			}
		}

		private static void UpdateSPSystemFile(string mFileName, string mDestFilePath)
		{
			// Acts only when the destination file is missing. It logs that fact, then copies the
			// same-named file from the install's SP2007Arch config folder, and logs instead if the
			// source is absent or the copy fails. An existing destination is never touched.
			if (!File.Exists(mDestFilePath))
			{
				myLog.Error(Form1.log.GetString("L0086",culture));
				string srcFilePath = GetParameter.installpath() + "bin\\SP2007Arch\\config\\" + mFileName;
				if (File.Exists(srcFilePath))
				{
					try
					{
						File.Copy(srcFilePath, mDestFilePath);
					}
					catch(Exception)
					{
						myLog.Error(Form1.log.GetString("L0087",culture));
					}
				}
				else
				{
					myLog.Error(Form1.log.GetString("L0088",culture));
				}
			}
		}
		#endregion

/*********************************************************
 * 函数名称：buttonNext_Click
 * 函数功能：转入到下一个界面
 * ******************************************************/
		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Two-step state machine over page. On Welcome it locks the buttons, shows the
				// progress panel and starts timer_Uninst, with page already becoming
				// "panelFinish". On Finish it asks about an IIS reset, removes the real-time
				// archive settings file, and then either starts del or closes the form.
				switch(page)
					
				{

					case "panelWelcome":
					{						
						buttonNext.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0013",culture)));						
						buttonCancel.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0015",culture)));
						
						
						
						// Next, Cancel and Close stay disabled while the workers run. Only Next is
						// re-enabled, by Uninstall through SetButtonEnable.
						buttonNext.Enabled= false;
						buttonCancel.Enabled= false;
						buttonClose.Enabled=false;
						page = "panelFinish";
						panelInst.Visible=true;
						panelWelcome.Visible=false;
						
						// The threads are not started here; the first tick starts them a second
						// later.
						timer_Uninst.Start();
					}
						break;
				
					case "panelFinish":
					{
						// Disabled so that a second click cannot open another dialog or start
						// another deletion.
						buttonNext.Enabled=false;
						iisynForm=new IISYNForm();
						iisynForm.YNForm_LB_ErrorMessage.Text=rm.GetString("L0036",culture);
						iisynForm.ShowDialog();
						iisynForm.Dispose();
						// IISYNForm.isNext is a static answer, read after the modal dialog has
						// closed.
						if(IISYNForm.isNext)
							RestartIIS=true;
						else
							RestartIIS=false;
						if(RestartIIS)
						{
						    AveService.ResetIIS(myLog);
						}
						// Any error in this delete is ignored. When the configuration box is
						// checked, del later removes the whole folder that holds this file.
						if (File.Exists(GetParameter.path + @"data\SP2007\Arch\realTimeArchiveSetting.cfg"))
						{
							try
							{
								File.Delete(GetParameter.path + @"data\SP2007\Arch\realTimeArchiveSetting.cfg");
							}
							catch
							{
							}
						}
						// The configuration folder is deleted on a background thread, which closes
						// the form itself when it is done.
						if(this.aveCheckBox1.Checked)
						{
							Thread thread=new Thread(new ThreadStart(del));
							thread.IsBackground=true;
							thread.Start();

						}
						else
						{
							this.Close();
						}
					}
						break;
				}



			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0005",culture),exc);
				this.Dispose();
			}
		}
		/// <summary>
		/// Removes GetParameter.path recursively. If the first attempt throws, it waits 3 s, forces
		/// a garbage collection and tries once more, ignoring a second failure; the form is closed
		/// either way.
		/// </summary>
		private void del()
		{
			try
			{
				if(Directory.Exists(GetParameter.path))
				{
					Directory.Delete(GetParameter.path,true);
				}
			}
			catch
			{
				Thread.Sleep(3000);
				try
				{
					GC.Collect();
					if(Directory.Exists(GetParameter.path))
					{
						Directory.Delete(GetParameter.path,true);
					}
				}
				catch
				{
				}
			}
			this.Close();
		}
		/// <summary>
		/// Polls the shared file field every 20 ms and shows that file's path, cutting names over
		/// 66 characters to their first 62 plus "....." (a 70-character path shows as 62 characters
		/// and five dots). The loop ends only when it sees the bar at exactly 99, which DeleteFile
		/// sets after the walk, and it checks that only while a file is set.
		/// </summary>
		private void DisplayFileName()
		{
			try
			{
				string fn=string.Empty;
				while(true)
				{
					Thread.Sleep(20);
					if(file!=null)
					{
						fn =file.FullName;
						// The full name is shown first and then replaced by the shortened form
						// when the name is too long.
						SetFileName(fn);
						if(fn.Length>66)
						{
							SetFileName(fn.Substring(0,62)+".....");
						}
						if(this.panelInst_AveProgressBar.Value ==99)
						{
							break;
						}
					}
				}
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0015",culture),exc);
			}
		}

		/// <summary>
		/// Delegate types used to re-run the setters below on the UI thread. Several share a
		/// signature and differ only by name.
		/// </summary>
		public delegate void MyDelegate1(int value);
		public delegate void MyDelegate2(string text);
		public delegate void MyDelegate3(bool en);
		public delegate void MyDelegate4(string image);
		public delegate void MyDelegate5(string text);
		public delegate void MyDelegate6(int pro);
		public delegate void MyDelegate7(string name);
		public delegate void MyDelegate8(bool cn);
		public delegate void MyDelegate9(bool cn);
		/// <summary>
		/// Sets the bar from any thread. Off the UI thread it calls itself again through Invoke,
		/// which blocks the worker until the UI thread has applied the value.
		/// </summary>
		private void SetPro(int pro)
		{
			if(this.panelInst_AveProgressBar.InvokeRequired)
			{
				MyDelegate6 d=new MyDelegate6(SetPro);
				panelInst_AveProgressBar.Invoke(d,new object[]{pro});
			}
			else
			{
				this.panelInst_AveProgressBar.Value =pro;
			} 
		}
		private void SetFileName(string name)
		{
			if(panelInst_LB_DeleteFileName.InvokeRequired)
			{
				MyDelegate4 d=new MyDelegate4(SetFileName);
				panelInst_LB_DeleteFileName.Invoke(d,new object[]{name});
			} 
			else
			{
				this.panelInst_LB_DeleteFileName.Text =name;
			} 

		}
		#region // 跨进程问题
		/// <summary>
		/// Same marshalling as SetPro, but under a different delegate type.
		/// </summary>
		private void SetpanelInst_AveProgressBar(int value)
		{
			if(this.panelInst_AveProgressBar.InvokeRequired)
			{
				MyDelegate1 d=new MyDelegate1(SetpanelInst_AveProgressBar);
				panelInst_AveProgressBar.Invoke(d,new object[]{value});
			}
			else
			{
				this.panelInst_AveProgressBar.Value =value;
			} 
		}
		/// <summary>
		/// Writes the status line; the workers use this to show the current removal step.
		/// </summary>
		private void SetPanelInst_LB_DeleteFileName(string text)
		{
			if(this.panelInst_LB_DeleteFileName.InvokeRequired)
			{
				MyDelegate2 d=new MyDelegate2(SetPanelInst_LB_DeleteFileName);
				panelInst_LB_DeleteFileName.Invoke(d,new object[]{text});
			}
			else
			{
				this.panelInst_LB_DeleteFileName.Text =text;
			} 
		}
		private void SetButtonEnable(bool en)
		{
			// Off the UI thread the call is repeated through buttonNext.Invoke, so the worker
			// waits until the button's Enabled has changed.
			if(buttonNext.InvokeRequired)
			{
				MyDelegate3 d=new MyDelegate3(SetButtonEnable);
				buttonNext.Invoke(d,new object[]{en});
			}
			else
			{
				this.buttonNext.Enabled=en;
			} 
		}
		private void SetButtonImage(string image)
		{
			// The argument is a manifest resource name, and the image it names is loaded into the
			// Cancel button on the UI thread.
			if(buttonNext.InvokeRequired)
			{
				MyDelegate4 d=new MyDelegate4(SetButtonImage);
				buttonNext.Invoke(d,new object[]{image});
			}
			else
			{
				this.buttonCancel.Image=System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(image));
			} 
		}
		private void SetPanelInstEnable(bool cn)
		{
			if(panelInst.InvokeRequired)
			{
				MyDelegate8 d=new MyDelegate8(SetPanelInstEnable);
				panelInst.Invoke(d,new object[]{cn});
			}
			else
			{
				this.panelInst.Visible =cn;
			} 
		}
		private void SetPanelFinishEnable(bool cn)
		{
			// Checks panelInst but sets panelFinish. Both are created on the form's thread, so one
			// InvokeRequired answer covers both.
			if(panelInst.InvokeRequired)
			{
				MyDelegate9 d=new MyDelegate9(SetPanelFinishEnable);
				panelInst.Invoke(d,new object[]{cn});
			}
			else
			{
				this.panelFinish.Visible =cn;
			} 
		}
		#endregion
		private void DeleteFile()
		{
			// Walks the folder returned by GetParameter.installpath, then sets the bar to 99, the
			// value DisplayFileName waits for. If the walk throws, the error is logged and 99 is
			// not set.
			try
			{
				DirectoryInfo dir=new DirectoryInfo(GetParameter.installpath());
				LoadFiles(dir);
				SetPro(99);
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0016",culture),exc);
			}			
		}

		public void Dis()
		{
			// Thread entry for the display loop; any exception is logged and the thread ends.
			try
			{
				DisplayFileName();
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0017",culture),exc);
			}	
		}
		public void Uninstall()
		{
			// File-deleting thread. Under objLock it waits until UninstallArchiver has set done,
			// so files are deleted only after solutions and assemblies are gone. It then removes
			// files, registry entries and the desktop shortcut, switches to the finish panel,
			// re-enables Next and sets the bar to 100.
			try
			{
				lock(objLock)
				{
					// Monitor.Wait releases objLock while waiting and takes it back before
					// DeleteFile runs.
					if(!done)
						Monitor.Wait(objLock);
					DeleteFile();
					#region
					// Registry entries are removed only after the files, and the shortcut after
					// that.
					new RegReadWrite().DeleteRegedit(myLog);
					new RegReadWrite().deleteShortCut(myLog);   //删除桌面快捷方式
					#endregion
					#region
					buttonNext.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0014",culture)));
					// page already holds "panelFinish" from the welcome step; setting it again
					// keeps the next Next click on the finish branch.
					page="panelFinish";					
					SetPanelInstEnable(false);
					SetPanelFinishEnable(true);
					buttonCancel.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0015",culture)));
					buttonNext.Image= System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(rm.GetString("L0016",culture)));
					SetButtonEnable(true);	
					
					// The final 100 comes after DeleteFile's 99, which is the value that ends
					// DisplayFileName's loop.
					SetPro(100);
					#endregion
				}
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0022",culture),exc);
			}			
		}
		/// <summary>
		/// Reads Uninstall\file.ini under GetParameter.path, one relative path per line, listing
		/// what the uninstall keeps. Example: with path C:\App\ and the line data\cfg\, the entry
		/// is C:\App\data\cfg\, which goes only into filecollection as "C:Appdatacfg" and matches
		/// the directory C:\App\data\cfg in LoadFiles, keeping that whole folder. If the file is
		/// missing, both lists are empty and nothing is kept.
		/// </summary>
		public void GetFileCollection()
		{
			// Both lists are cleared first, so calling this again rebuilds them instead of
			// appending.
			dataFileCollection.Clear();
			filecollection.Clear();
			try
			{
				string defaultpath=GetParameter.path;
				string inipath=defaultpath+@"Uninstall\file.ini";
				if(File.Exists(inipath))
				{
					string line;
					StreamReader sr=File.OpenText(inipath); 
					while((line=sr.ReadLine())!=null)
					{
						line=defaultpath+line;
						if(!line.EndsWith(@"\"))
						{
							// Entries ending in a backslash name directories and are left out of
							// this list.
							dataFileCollection.Add(line);	
						}
						// Stripping both kinds of separator makes the match ignore them, so a
						// trailing backslash no longer matters, but the comparison is still exact
						// and case-sensitive.
						string tmp=line.Replace(@"\",string.Empty).Replace(@"/",string.Empty);
						filecollection.Add(tmp);	
					}
					sr.Close();
				}
			}
			catch(Exception exc)
			{
				// An exception while reading is logged and leaves the lists holding the lines read
				// so far.
				myLog.Error(Form1.log.GetString("L0023",culture),exc);
			}	
		}
		/// <summary>
		/// Recursively deletes every file under info except those listed in filecollection, and
		/// skips a listed directory with all its contents. Directories themselves are left in
		/// place, and input that does not exist or is not a directory returns at once. Every 120th
		/// attempt, starting with the first, adds 3 to the bar while it is at most 97, so attempts
		/// 0, 120 and 240 give 3, 6 and 9.
		/// </summary>
		public void LoadFiles(FileSystemInfo info)
		{
			if(!info.Exists)
				return;
			
			DirectoryInfo di=info as DirectoryInfo;
			if(di==null)
				return;
			
			FileSystemInfo[] files=di.GetFileSystemInfos();
			for(int i=0;i<files.Length;i++)
			{
				// Storing into the static field is what lets DisplayFileName show this file.
				// Directory entries set it to null.
				file=files[i] as FileInfo;
				if(file!=null)
				{
					if(!filecollection.Contains(file.FullName.Replace(@"\",string.Empty).Replace(@"/",string.Empty)))
					{
						if(this.panelInst_AveProgressBar.Value <=97&&filenum%120==0)
						{
							SetPro(pros+3);
							pros+=3;
						}
						try
						{
							// A failed delete is logged and the walk goes on; it still counts
							// toward filenum.
							file.Delete();
						}
						catch(Exception exc)
						{
							myLog.Error(Form1.log.GetString("L0016",culture),exc);
						}
						filenum++;
					}
				}
				else if(!filecollection.Contains(files[i].FullName.Replace(@"\",string.Empty).Replace(@"/",string.Empty)))
				{
					LoadFiles(files[i]);
				}
			}
		}
		/// <summary>
		/// Service-stopping thread. It can tell the manager that the agent is leaving, unregisters
		/// two driver DLLs, removes the Windows service with installutil and kills running
		/// processes, then sets myEventWaitHandle so UninstallArchiver may proceed. Each step has
		/// its own catch, so one failure does not skip the next.
		/// </summary>
		public void UninstallService()
		{
			try
			{
				// Reset clears a signal left by an earlier run; the handle is created unsignaled.
				myEventWaitHandle.Reset();
				#region
				if(UnregisterAgent.Checked)
				{
					try
					{
						XmlNode root=GetParameter.Readdocave();
						if (root.Attributes["socketMode"].Value == "0")
						{
							SSLtype = "DocAve";
						}
						else if (root.Attributes["socketMode"].Value == "1")
						{
							SSLtype = "DocAveSSL";
						}
						else if (root.Attributes["socketMode"].Value == "2")
						{
							SSLtype = "UserSSL";
						}
						string agentName=root.Attributes["agentName"].Value;
						string agentAddress=root.Attributes["agentAddress"].Value;
						string port=root.Attributes["port"].Value;
						string agentType=null;
						if (FlagSP10)
						{
							agentType=root.Attributes["agentType2010"].Value;
						}
						else 
						{
							agentType=root.Attributes["agentType"].Value;
						}

						// The manager's host and port come from the root's first child node. They
						// are sent with the agent's name, address, port, type, connection mode and
						// the argument "1".
						string managerIP = root.ChildNodes[0].Attributes["host"].Value;
						string managerPort = root.ChildNodes[0].Attributes["port"].Value;
						GetParameter.SendMessageToManager(managerIP,managerPort,agentName,agentAddress,port,agentType,SSLtype,"1", myLog);
					}
					catch(Exception exc)
					{
						myLog.Error(Form1.log.GetString("L0024",culture),exc);
					}
				}
				#endregion
				//VSS DLL UnRegister
				try
				{
					DllRegister vssReg;
					// The VSS driver is skipped when the OS name contains "Microsoft Windows
					// 2000"; the VDI driver is unregistered on every system.
					if(AveAgentCheck.GetOperationSystemName().IndexOf("Microsoft Windows 2000") < 0)
					{
						vssReg = new DllRegister("VSSDriver", myLog);
						if (!vssReg.UnRegisterDll())
						{
							myLog.Error(Form1.log.GetString("L0029", culture) + vssReg.GetErrorCode());
						}
					}
					DllRegister vdiReg = new DllRegister("VDIDriver", myLog);
					if (!vdiReg.UnRegisterDll())
					{
						myLog.Error(Form1.log.GetString("L0039", culture) + vdiReg.GetErrorCode());
					}
				}
				catch (Exception ex)
				{
					myLog.Error(Form1.log.GetString("L0030", culture), ex);
				}

				#region
				try
				{
					//delete services
					SetPanelInst_LB_DeleteFileName(rm.GetString("L0045",culture));
					// installutil.exe starts with the framework's runtime directory as its working
					// directory, and /u uninstalls the service executable in the install's bin
					// folder.
					Process p=new Process();
					string path=GetParameter.installpath();
					string runtimedir=System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
					p.StartInfo.FileName="installutil.exe";
					p.StartInfo.Arguments = "/u \"" + path + "bin\\DocAveAPVCService.exe\"";
					p.StartInfo.WorkingDirectory = runtimedir;
					p.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
					p.Start();
					// Waits at most 20 s, after which the thread moves on whether or not
					// installutil has finished.
					p.WaitForExit(20000);
					p.Dispose();
					SetPanelInst_LB_DeleteFileName(rm.GetString("L0038",culture));
				}
				catch(Exception exc)
				{
					myLog.Error(Form1.log.GetString("L0033",culture),exc);
				}
				//kill process
				try
				{
					myLog.Info(Form1.log.GetString("L0034",culture));
					// Kills known processes, then any process running from the install's bin
					// folder; running processes would keep their files open while LoadFiles
					// deletes them.
					GetParameter.killDocAveProcess(myLog);
					GetParameter.StopProcesses(GetParameter.installpath()+"bin");
					myLog.Info(Form1.log.GetString("L0035",culture));
				}
				catch(Exception exc)
				{
					myLog.Error(Form1.log.GetString("L0036",culture),exc);
				}

				// This is the only place the handle is set, and UninstallArchiver waits on it with
				// no timeout, so it must remain the last step.
				myEventWaitHandle.Set();
				#endregion
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0037",culture),exc);
			}
		}
		/// <summary>
		/// Returns the SharePoint install folder from the 14.0 or 12.0 Web Server Extensions key,
		/// chosen by FlagSP10. A missing key or value throws inside the try, so the result is then
		/// null, and UninstallArchiver stops early on null.
		/// </summary>
		public static string GetWebSitePhysicalPath()
		{
			Microsoft.Win32.RegistryKey rk = null;
			Microsoft.Win32.RegistryKey rkWebServer = null;
			try
			{
				rk = Microsoft.Win32.Registry.LocalMachine;
				if (FlagSP10)
				{
					rkWebServer = rk.OpenSubKey("Software\\Microsoft\\Shared Tools\\Web Server Extensions\\14.0");
				}
				else
				{
					rkWebServer = rk.OpenSubKey("Software\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0");
				}
				return rkWebServer.GetValue("Location").ToString();
			}
			catch
			{
				return null;
			}
			finally
			{
				if (rkWebServer != null)
				{
					rkWebServer.Close();
				}
				if (rk != null)
				{
					rk.Close();
				}
			}
		}
		/// <summary>
		/// Solution-removal thread. After UninstallService it takes objLock and, by version and
		/// flags, removes the site recycle bin, auditing, GAC assemblies, connector, report center,
		/// file migration, BlobCom, archiver, replicator and end-user solutions, in that order. On
		/// neither 2007 nor 2010 it removes nothing but still sets done. After the lock it removes
		/// one more GAC assembly and restores two SharePoint images if they are missing.
		/// </summary>
		public void UninstallArchiver()
		{
			try
			{
				// Blocks until UninstallService sets the handle, so services are stopped before
				// any solution or assembly is removed.
				myEventWaitHandle.WaitOne();
				#region
				// done is false on the first run, so the removal runs once; if done is already
				// true, only the steps after the lock run.
				if(!done)
				{
					lock(objLock)
					{
					try
					{
					#region
					// Only SharePoint 2007 and 2010 have removal steps here.
					if(FlagSP07 || FlagSP10)
					{
						if(hasSiteBin)
						{
							if(FlagSP07)
							{
								AveService.UninstallSiteBin(GetParameter.installpath(), "-UninstallSiteBin",myLog);

								// With UninstallWsp, STSADM also deletes the solution package, and
								// that process is waited for before the GAC assembly is removed.
								if (UninstallWsp)
								{
									string commonProgramFiles = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
									string strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
									string strCMDLINE = "-o deletesolution -name RalmeNo_AveSiteBin.wsp";
									Process RetractProcess = new Process();
									RetractProcess.StartInfo.CreateNoWindow = true;
									RetractProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
									RetractProcess.StartInfo.Arguments = strCMDLINE;
									RetractProcess.StartInfo.FileName = strSTSADM;
									RetractProcess.Start();

									if (RetractProcess!=null)
									{
										RetractProcess.WaitForExit();
										RetractProcess.Close();
									}
								}
								AveService.UninstallSiteBinGACDll("DocAveSiteRecycleBin", GetParameter.installpath() + "bin\\AveSiteBin\\", myLog);
							}
							if(FlagSP10)
							{
								DocAvePackageCommon.DocAveSP2010SiteBinPermanentDelete solution=new DocAvePackageCommon.DocAveSP2010SiteBinPermanentDelete("DocAve.SP2010.SiteBin.PermanentDelete.wsp");
								solution.Uninstall(UninstallWsp);
								AveService.UninstallSiteBinGACDll("DocAve.SP2010.SiteBin.RecycleBin", GetParameter.installpath() + "bin\\SP2010\\SiteBin\\", myLog);
							}
						}
						if(hasAuditor)
						{
							if(FlagSP07)
							{
								AveService.UninstallSiteBin(GetParameter.installpath(), "-UninstallAuditor",myLog);

								if (UninstallWsp)
								{
									string commonProgramFiles = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
									string strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
									string strCMDLINE = "-o deletesolution -name AveAuditSolution.wsp";
									Process RetractProcess = new Process();
									RetractProcess.StartInfo.CreateNoWindow = true;
									RetractProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
									RetractProcess.StartInfo.Arguments = strCMDLINE;
									RetractProcess.StartInfo.FileName = strSTSADM;
									RetractProcess.Start();
									if (RetractProcess!=null)
									{
										RetractProcess.WaitForExit();
										RetractProcess.Close();
									}
								}
							}
							if(FlagSP10)
							{
								DocAvePackageCommon.DocAveSolution.DocAveSP2010ComplianceAudit cAudit=new DocAvePackageCommon.DocAveSolution.DocAveSP2010ComplianceAudit("DocAve.SP2010.Compliance.AveAuditSolution.wsp");
								cAudit.Uninstall(UninstallWsp);
							}
						}

						// A null path means the 12.0 or 14.0 key is missing. The return then skips
						// every later step, including the two that follow the lock.
						string physiPath = GetWebSitePhysicalPath();
						if (physiPath == null) return;

						// Assemblies common to both versions come out first, then the
						// version-specific names. The else branch covers 2010 only, because one of
						// the two flags must be set here.
						AveService.UninstallGACDll("DocAveWebService",GetParameter.installpath(),myLog);
						AveService.UninstallGACDll("AveCustomEventHandleDLL",GetParameter.installpath(),myLog);
						AveService.UninstallGACDll("AveAJAXBase",GetParameter.installpath(),myLog);
						AveService.UninstallGACDll("AveJSAnalyzer",GetParameter.installpath(),myLog);
						AveService.UninstallGACDll("DocAveWebPartCommon",GetParameter.installpath(),myLog);
						if(FlagSP07)
						{
							AveService.UninstallGACDll("ReplicatorEventHandler",GetParameter.installpath(),myLog);
							AveService.UninstallGACDll("AveNotesLinkTracking",GetParameter.installpath(),myLog);
							AveService.UninstallGACDll("AveLivelinkTaskEventHandler",GetParameter.installpath(),myLog);
						}
						else
						{
							AveService.UninstallGACDll("DocAve.SP2010.Replicator.Eventhandler",GetParameter.installpath(),myLog);
							AveService.UninstallGACDll("DocAve.SP2010.LotusNotesMigration.LinkTracking",GetParameter.installpath(),myLog);
							AveService.UninstallGACDll("DocAve.SP2010.LivelinkMigration.TaskEventHandler",GetParameter.installpath(),myLog);
						}
						// Connector removal uses per-file WSP helpers on 2007 and package classes
						// on 2010.
						if(hasConnector)
						{
							AveService.UninstallGACDll("com.mosso.cloudfiles",GetParameter.installpath(),myLog);
							AveService.UninstallGACDll("log4net",GetParameter.installpath(),myLog);
							if(FlagSP07)
							{
								AveService.UninstallWSP("RalmeNoSPFileConnector.wsp", GetParameter.installpath() + "\\bin\\Connector\\", UninstallWsp, myLog);
								AveService.UninstallWSP("RalmeNoSPMediaConnector.wsp", GetParameter.installpath() + "\\bin\\Connector\\", UninstallWsp, myLog);
							}
							if(FlagSP10)
							{
								DocAvePackageCommon.DocAveSP2010ConnectorMediaLibrary solution=new DocAvePackageCommon.DocAveSP2010ConnectorMediaLibrary("DocAve.SP2010.Connector.MediaLibrary.wsp");
								solution.Uninstall(UninstallWsp);
								DocAvePackageCommon.DocAveSP2010ConnectorContentLibrary solution1=new DocAvePackageCommon.DocAveSP2010ConnectorContentLibrary("DocAve.SP2010.Connector.ContentLibrary.wsp");
								solution1.Uninstall(UninstallWsp);
							}
						}
						if(hasReportCenter)
						{
							//retract WSP
							try
							{
								//强制推送的Report Center包卸载
								if (FlagSP07)
								{
									Process retractSolution = new Process();
									retractSolution.StartInfo.FileName = (GetParameter.installpath() + "bin\\DocAve.SP2007.ReportCenter.SolutionInstall.exe");
									// UninstallWsp is appended through bool.ToString, so the tool
									// receives "True" or "False".
									retractSolution.StartInfo.Arguments = "Uninstall AveReportCenter.wsp " + UninstallWsp;
									retractSolution.StartInfo.WindowStyle =System.Diagnostics.ProcessWindowStyle.Hidden;
									retractSolution.Start();
									retractSolution.WaitForExit();
									myLog.Info(Form1.log.GetString("L0039", culture));
								}
								if (FlagSP10)
								{
									DocAvePackageCommon.DocAveSP2010ReportCenter solution=new DocAvePackageCommon.DocAveSP2010ReportCenter("DocAve.SP2010.ReportCenter.wsp");
									solution.Uninstall(UninstallWsp);
								}
							}
							catch(Exception exc)
							{
								myLog.Error(Form1.log.GetString("L0040",culture),exc);
							}

							try
							{
								// If either tool file exists, the one matching the version is run
								// with "0 0". It is not waited for, and any exception here is
								// swallowed.
								if (System.IO.File.Exists(GetParameter.installpath() + "bin\\AveReportCenterIISLogConfigDeployment.exe") || System.IO.File.Exists(GetParameter.installpath() + "bin\\DocAve.SP2010.ReportCenter.IISLogConfigDeployment.exe"))
								{
									Process ReportCenterIISLog = new Process();
									if (FlagSP10)
									{
										ReportCenterIISLog.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAve.SP2010.ReportCenter.IISLogConfigDeployment.exe";
									}
									else
									{
										ReportCenterIISLog.StartInfo.FileName = GetParameter.installpath() + "bin\\AveReportCenterIISLogConfigDeployment.exe";
									}
									ReportCenterIISLog.StartInfo.Arguments = "0 0";
									ReportCenterIISLog.StartInfo.UseShellExecute = false;
									ReportCenterIISLog.StartInfo.CreateNoWindow = true;
									ReportCenterIISLog.Start();
									myLog.Info("Run AveReportCenterIISLogConfigDeployment.exe successful.");
								}
								else
								{
									myLog.Error("Can not find AveReportCenterIISLogConfigDeployment.exe.");
								}
							}
							catch (Exception)
							{

							}
						}
						// regsvr32 /s /u silently unregisters the COM DLL for file migration and
						// the connector, and the process is waited for.
						if (hasFileMigrator || hasConnector)
						{
							try
							{
								Process dscfile = new Process();
								dscfile.StartInfo.FileName = "regsvr32.exe";
								dscfile.StartInfo.Arguments = "/s /u \"" + GetParameter.installpath() + "bin\\dsofile.dll\"";
								dscfile.StartInfo.WorkingDirectory = GetParameter.installpath() + "bin\\";
								dscfile.StartInfo.CreateNoWindow = true;
								dscfile.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

								dscfile.Start();
								dscfile.WaitForExit();
								dscfile.Close();
								myLog.Info(Form1.log.GetString("L0041", culture));
							}
							catch (Exception ex)
							{
								myLog.Error(Form1.log.GetString("L0042", culture), ex);
							}
						}
						if (hasFileMigrator)
						{
							SetPanelInst_LB_DeleteFileName(rm.GetString("L0023",culture));

							if(FlagSP10)
							{
								DocAvePackageCommon.DocAveSP2010FileMigrationEndUser solution=new DocAvePackageCommon.DocAveSP2010FileMigrationEndUser("DocAve.SP2010.FileMigration.EndUser.wsp");
								solution.Uninstall(UninstallWsp);
								if (System.IO.Directory.Exists(physiPath + @"TEMPLATE\layouts\Docave\SP2010\EndUserFileMigration"))
								{
									System.IO.Directory.Delete(physiPath + @"TEMPLATE\layouts\Docave\SP2010\EndUserFileMigration",true);
								}
							}
							if(FlagSP07)
							{
								GetParameter.UninstallFeature(myLog);

								SetPanelInst_LB_DeleteFileName(rm.GetString("L0024",culture));
								try
								{
									// SetCurrentDirectory changes the current directory for the
									// whole process, including the other worker threads.
									System.IO.Directory.SetCurrentDirectory(GetParameter.installpath() + "\\bin\\FileMigrator\\Config\\");

									string commonProgramFiles = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
									string strSTSADM = null;

									if (FlagSP10)
									{
										strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\14\\BIN\\STSADM.EXE";
									}
									else
									{
										strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
									}
									string strCMDLINE = " -o retractsolution -local -allcontenturls -name EndUserFileMigration.wsp";
									Process RetractProcess = new Process();
									RetractProcess.StartInfo.RedirectStandardError = true;
									RetractProcess.StartInfo.RedirectStandardOutput = true;
									RetractProcess.StartInfo.UseShellExecute = false;
									RetractProcess.StartInfo.FileName = strSTSADM;
									RetractProcess.StartInfo.Arguments = strCMDLINE;
									RetractProcess.StartInfo.CreateNoWindow = true;
									RetractProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
									RetractProcess.Start();
									// Standard error is read asynchronously while standard output
									// is read to the end, so a full error pipe cannot stall the
									// child while this thread waits on output.
									StreamReader outputReader = RetractProcess.StandardOutput;
									StreamReader errorReader = RetractProcess.StandardError;
									System.Threading.Tasks.Task<string> errorTextRead = errorReader.ReadToEndAsync();
									string outputText = outputReader.ReadToEnd();
									string errorText = errorTextRead.Result;

									if (RetractProcess!=null)
									{
										RetractProcess.WaitForExit();
										RetractProcess.Close();
									}

									if (outputText != "")
									{
										myLog.Info(Form1.log.GetString("L0043", culture) + outputText);
									}

									// Error output that is empty or a lone CRLF counts as success.
									// Anything else triggers a second retract without
									// -allcontenturls.
									if (!string.IsNullOrEmpty(errorText) && (errorText != "\r\n"))
									{
										myLog.Info(Form1.log.GetString("L0044", culture) + errorText);

										//强制撤销
										string strCMDLINE1 = " -o retractsolution -local -name EndUserFileMigration.wsp";
										Process ProcessUninstall = new Process();
										ProcessUninstall.StartInfo.RedirectStandardError = true;
										ProcessUninstall.StartInfo.RedirectStandardOutput = true;
										ProcessUninstall.StartInfo.UseShellExecute = false;
										ProcessUninstall.StartInfo.FileName = strSTSADM;
										ProcessUninstall.StartInfo.Arguments = strCMDLINE1;
										ProcessUninstall.StartInfo.CreateNoWindow = true;
										ProcessUninstall.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
										ProcessUninstall.Start();
										StreamReader outputReader1 = ProcessUninstall.StandardOutput;
										StreamReader errorReader1 = ProcessUninstall.StandardError;
										System.Threading.Tasks.Task<string> errorText1Read = errorReader1.ReadToEndAsync();
										string outputText1 = outputReader1.ReadToEnd();
										string errorText1 = errorText1Read.Result;

										if (outputText1!="")
										{
											myLog.Info(Form1.log.GetString("L0045", culture) + outputText1);
										}

										if (errorText1!="")
										{
											myLog.Info(Form1.log.GetString("L0046", culture) + errorText1);
										}

										if (ProcessUninstall!=null)
										{
											ProcessUninstall.WaitForExit();
											ProcessUninstall.Close();
										}
									}
									// The solution is deleted whenever UninstallWsp is set,
									// whether or not the retracts reported errors.
									if(UninstallWsp)
									{
										string strCMDLINE2 = " -o deletesolution -name EndUserFileMigration.wsp";
										//强制删除
										Process ProcessDel = new Process();
										ProcessDel.StartInfo.RedirectStandardError = true;
										ProcessDel.StartInfo.RedirectStandardOutput = true;
										ProcessDel.StartInfo.UseShellExecute = false;
										ProcessDel.StartInfo.FileName = strSTSADM;
										ProcessDel.StartInfo.Arguments = strCMDLINE2;
										ProcessDel.StartInfo.CreateNoWindow = true;
										ProcessDel.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
										ProcessDel.Start();
										StreamReader outputReader2 = ProcessDel.StandardOutput;
										StreamReader errorReader2 = ProcessDel.StandardError;
										System.Threading.Tasks.Task<string> errorText2Read = errorReader2.ReadToEndAsync();
										string outputText2 = outputReader2.ReadToEnd();
										string errorText2 = errorText2Read.Result;

										if (outputText2!="")
										{
											myLog.Info(Form1.log.GetString("L0047", culture) + outputText2);
										}

										if (errorText2!="")
										{
											myLog.Info(Form1.log.GetString("L0048", culture) + errorText2);
										}

										if (ProcessDel!=null)
										{
											ProcessDel.WaitForExit();
											ProcessDel.Close();
										}
									}

									SetPanelInst_LB_DeleteFileName(rm.GetString("L0025",culture));
								}
								catch (Exception exc)
								{
									myLog.Error(Form1.log.GetString("L0049", culture), exc);
								}

								GetParameter.UninstallMapp(myLog);

								try
								{
									string driver = System.Environment.SystemDirectory;
									int i = driver.IndexOf("\\");
									driver = driver.Substring(0, i);
									string iisRootDir = physiPath + "TEMPLATE\\LAYOUTS";

									// The end-user migration folder under LAYOUTS is removed only
									// when its cab file is present as well.
									if (System.IO.File.Exists(iisRootDir + "\\EndUserFileMigration\\AveUploadFolders.cab") && System.IO.Directory.Exists(iisRootDir + "\\EndUserFileMigration"))
									{
										System.IO.Directory.Delete(iisRootDir + "\\EndUserFileMigration", true);
									}
								}
								catch (Exception ex)
								{
									myLog.Error(Form1.log.GetString("L0050", culture), ex);
								}
							}
						}
						try
						{
							AveService.UninstallAveMiningWebpart("AveMining.wsp",GetParameter.installpath(),UninstallWsp,myLog);
						}
						catch (Exception exc)
						{
							myLog.Error(Form1.log.GetString("L0051",culture), exc);
						}

						try
						{
							if (System.IO.File.Exists(physiPath + "ISAPI\\DocAveWebService.asmx"))
							{
								System.IO.File.Delete(physiPath + "ISAPI\\DocAveWebService.asmx");
							}
						}
						catch (Exception exc)
						{
							myLog.Error(Form1.log.GetString("L0052",culture), exc);
						}
						// BlobCom is removed when the archiver, extender or connector is present,
						// with a different command word per version. On 2010 the RBS package is
						// removed only if it is registered, and a failure removing its provider
						// assembly is ignored.
						if (hasArchiver || hasExtender || hasConnector)
						{
							SetPanelInst_LB_DeleteFileName("Uninstall BlobCom...");
							if(FlagSP10)
							{
								AveService.BlobCom("UninstallBlobCom ", myLog);

								if (AveAgentCheck.CheckRBSRegist(myLog))
								{
									AveService.RBSInstall("PackageUninstall", myLog);
								}
								try
								{
									AveService.UninstallGACDll("DocAve.SP2010.Storage.RBSProvider", GetParameter.installpath(), myLog);
								}
								catch { }
							}
							else
							{
								AveService.BlobCom("uninstall ", myLog);
							}
						}

						if (hasArchiver)
						{
							try
							{
								SetPanelInst_LB_DeleteFileName(rm.GetString("L0026",culture));
								try
								{
									XmlDocument docicon = new XmlDocument();
									// With no resolver set, loading DOCICON.XML fetches no
									// external DTD or entity.
									docicon.XmlResolver = null;
									docicon.Load(physiPath + "TEMPLATE\\XML\\DOCICON.XML");
									XmlElement rootNode = docicon.DocumentElement;
									XmlElement element = (XmlElement)rootNode.GetElementsByTagName("ByExtension")[0];
									XmlNodeList childList = element.ChildNodes;
									int count = element.ChildNodes.Count;
									// childList is live, so after RemoveChild the later nodes
									// shift down and both i and count are decremented to recheck
									// slot i. Example: for [a, arc_x, arc_y, b], arc_x is removed
									// at i = 1, then arc_y is found at i = 1 again, then b is
									// checked; count goes 4, 3, 2.
									for (int i = 0; i < count; i++)
									{
										if (childList[i].NodeType == XmlNodeType.Element && ((XmlElement)childList[i]).GetAttribute("Key").StartsWith("arc_"))
										{
											element.RemoveChild(childList[i]);
											i--;
											count--;
										}
									}
									docicon.Save(physiPath + "TEMPLATE\\XML\\DOCICON.XML");
									// Each file in the install's data\archimg folder names an icon
									// to delete from SharePoint's IMAGES folder, and Substring(j)
									// keeps the leading backslash. If archimg is missing, the
									// exception comes after DOCICON.XML has already been saved.
									string[] arcfiles = Directory.GetFiles(GetParameter.installpath()+"\\data\\archimg");
									foreach (string filearc in arcfiles)
									{
										int j = filearc.LastIndexOf(@"\");
										System.IO.File.Delete(physiPath + "TEMPLATE\\IMAGES" + filearc.Substring(j));
									}
								}
								catch (Exception exc)
								{
									myLog.Error(Form1.log.GetString("L0053",culture), exc);
								}
								SetPanelInst_LB_DeleteFileName(rm.GetString("L0027",culture));
								if(FlagSP07)
								{
									AveService.UninstallWSP("ArchiveBrowser.wsp", GetParameter.installpath() + "\\bin\\SP2007Arch\\Config\\", UninstallWsp, myLog);
								}
								if(FlagSP10)
								{
									DocAvePackageCommon.DocAveSP2010ArchiveBrowser solution=new DocAvePackageCommon.DocAveSP2010ArchiveBrowser("DocAve.SP2010.Archive.Browser.wsp");
									solution.Uninstall(UninstallWsp);
								}
								//retract federated search WSP
								try
								{
									System.IO.Directory.SetCurrentDirectory(GetParameter.installpath() + "\\bin\\SP2007Arch\\Config\\");
									{
										string commonProgramFiles = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
										string strSTSADM = null;
										if (FlagSP10)
										{
											strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\14\\BIN\\STSADM.EXE";
										}
										else
										{
											strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
										}
										// Each retract process is waited for before the matching
										// deletesolution, which runs only with UninstallWsp.
										string strCMDLINE = "-o retractsolution -immediate -allcontenturls -name DocAve_FederatedSearch.wsp";
										Process RetractProcess = new Process();
										RetractProcess.StartInfo.FileName = strSTSADM;
										RetractProcess.StartInfo.Arguments = strCMDLINE;
										RetractProcess.StartInfo.CreateNoWindow = true;
										RetractProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
										RetractProcess.Start();
										if (RetractProcess != null)
										{
											RetractProcess.WaitForExit();
											RetractProcess.Close();
										}
										if (UninstallWsp)
										{
											strCMDLINE = "-o deletesolution -name DocAve_FederatedSearch.wsp";
											Process DeleteProcess = new Process();
											DeleteProcess.StartInfo.FileName = strSTSADM;
											DeleteProcess.StartInfo.Arguments = strCMDLINE;
											DeleteProcess.StartInfo.CreateNoWindow = true;
											DeleteProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
											DeleteProcess.Start();
											if (DeleteProcess != null)
											{
												DeleteProcess.WaitForExit();
												DeleteProcess.Close();
											}
										}

										string strCMDLINE1 = "-o retractsolution -immediate -allcontenturls -name RalmeNo_EndUserArchiver.wsp";
										Process RetractProcess1 = new Process();
										RetractProcess1.StartInfo.FileName = strSTSADM;
										RetractProcess1.StartInfo.Arguments = strCMDLINE1;
										RetractProcess1.StartInfo.CreateNoWindow = true;
										RetractProcess1.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
										RetractProcess1.Start();
										if (RetractProcess1 != null)
										{
											RetractProcess1.WaitForExit();
											RetractProcess1.Close();
										}
										if (UninstallWsp)
										{
											strCMDLINE1 = "-o deletesolution -name RalmeNo_EndUserArchiver.wsp";
											Process DeleteProcess = new Process();
											DeleteProcess.StartInfo.FileName = strSTSADM;
											DeleteProcess.StartInfo.Arguments = strCMDLINE1;
											DeleteProcess.StartInfo.CreateNoWindow = true;
											DeleteProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
											DeleteProcess.Start();
											if (DeleteProcess != null)
											{
												DeleteProcess.WaitForExit();
												DeleteProcess.Close();
											}
										}
									}
									SetPanelInst_LB_DeleteFileName(rm.GetString("L0028",culture));
								}
								catch (Exception exc)
								{
									myLog.Error(Form1.log.GetString("L0054", culture), exc);
								}
								try
								{
									string driver = System.Environment.SystemDirectory;
									int i = driver.IndexOf("\\");
									driver = driver.Substring(0, i);
									string iisRootDir = physiPath + "TEMPLATE\\LAYOUTS";
									// If a .ave backup of osssearchresults.aspx exists, it
									// replaces the current page; without a backup the page is left
									// as it is.
									if (System.IO.File.Exists(iisRootDir + "\\osssearchresults.aspx.ave"))
									{
										if (System.IO.File.Exists(iisRootDir + "\\osssearchresults.aspx"))
										{
											System.IO.File.Delete(iisRootDir + "\\osssearchresults.aspx");
										}
										System.IO.File.Move(iisRootDir + "\\osssearchresults.aspx.ave", iisRootDir + "\\osssearchresults.aspx");
									}

									if (System.IO.File.Exists(physiPath + "TEMPLATE\\IMAGES\\searchlicense.png"))
									{
										System.IO.File.Delete(physiPath + "TEMPLATE\\IMAGES\\searchlicense.png");
									}

									AveService.UninstallGACDll("AveSP2007InSharePointSearch", GetParameter.installpath(), myLog);
								}
								catch (Exception exc)
								{
									myLog.Error(Form1.log.GetString("L0055",culture), exc);
								}
							}
							catch (Exception exc)
							{
								myLog.Error(Form1.log.GetString("L0056", culture), exc);
							}
							myLog.Info(Form1.log.GetString("L0057", culture));
						}
						else
						{
							// Without the archiver, the archive browser solution is still removed.
							if (FlagSP07)
							{
								AveService.UninstallWSP("ArchiveBrowser.wsp", GetParameter.installpath() + "\\bin\\SP2007Arch\\Config\\", UninstallWsp, myLog);
							}
							if(FlagSP10)
							{
								DocAvePackageCommon.DocAveSP2010ArchiveBrowser solution=new DocAvePackageCommon.DocAveSP2010ArchiveBrowser("DocAve.SP2010.Archive.Browser.wsp");
								solution.Uninstall(UninstallWsp);
							}
						}
						//delete DocAveWebPartCommon.dll
						#region
						if(hasArchiver)
						{
							try
							{
								string docAveInstallDir = GetParameter.installpath();
								SetPanelInst_LB_DeleteFileName(rm.GetString("L0030",culture));
								Process regPro = new Process();
								string runtimedir=System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
								regPro.StartInfo.FileName = "RegAsm.exe";
								// RegAsm from the runtime directory unregisters the web part
								// assembly's COM types and type library before the assembly is
								// removed from the GAC.
								regPro.StartInfo.Arguments = "/unregister \"" + docAveInstallDir + "bin\\DocAveWebPartCommon.dll\" /tlb:\""+ docAveInstallDir +"bin\\DocAveWebPartCommon.tlb\"";
								regPro.StartInfo.WorkingDirectory =runtimedir;
								regPro.StartInfo.CreateNoWindow = true;
								regPro.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

								regPro.Start();
								regPro.WaitForExit();
								regPro.Close();

								AveService.UninstallGACDll("DocAveWebPartCommon", GetParameter.installpath(), myLog);
								SetPanelInst_LB_DeleteFileName(rm.GetString("L0031",culture));
							}
							catch (Exception exc)
							{
								myLog.Error(Form1.log.GetString("L0059",culture), exc);
							}
							SetPanelInst_LB_DeleteFileName(rm.GetString("L0018",culture));
						}
						#endregion

						if(hasReplicator)
						{
							SetPanelInst_LB_DeleteFileName(rm.GetString("L0021",culture));

							try
							{
								Process p = new Process();
								p.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAveReplicatorListener.exe";
								p.StartInfo.Arguments = "-clean -notify";
								p.StartInfo.CreateNoWindow = true;
								p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
								p.Start();
								p.WaitForExit();
								p.Close();
							}
							catch (Exception exc)
							{
								myLog.Error(Form1.log.GetString("L0060",culture), exc);
							}

							SetPanelInst_LB_DeleteFileName("replicator clean Finished");
						}
						//delete SharePoint Solution
						try
						{
							if(FlagSP07)
							{
								Process p = new Process();
								p.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAveInstallSolution.exe";
								// The helper tool always runs on 2007. The end-user restore
								// solution is deleted with STSADM only when UninstallWsp is set.
								p.StartInfo.Arguments = "UnInstallSln true";
								p.StartInfo.CreateNoWindow = true;
								p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
								p.Start();
								p.WaitForExit();
								p.Close();
								if (UninstallWsp)
								{
									string commonProgramFiles = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
									string strSTSADM = commonProgramFiles + "\\Microsoft Shared\\web server extensions\\12\\BIN\\STSADM.EXE";
									string strCMDLINE = "-o deletesolution -name DocAveEndUserItemRestore.wsp";
									Process RetractProcess = new Process();
									RetractProcess.StartInfo.CreateNoWindow = true;
									RetractProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
									RetractProcess.StartInfo.Arguments = strCMDLINE;
									RetractProcess.StartInfo.FileName = strSTSADM;
									RetractProcess.Start();
									if (RetractProcess!=null)
									{
										RetractProcess.WaitForExit();
										RetractProcess.Close();
									}
								}
								myLog.Info(Form1.log.GetString("L0061",culture));
							}
							if(FlagSP10)
							{
								DocAvePackageCommon.DocAveSP2010EndUserRestoreRestore solution=new DocAvePackageCommon.DocAveSP2010EndUserRestoreRestore("DocAve.SP2010.EndUserRestore.Restore.wsp");
								solution.Uninstall(UninstallWsp);
							}
						}
						catch (Exception exc)
						{
							myLog.Error(Form1.log.GetString("L0062",culture), exc);
						}
						if(FlagSP07)
						{
							// The site-info tool runs with -uninstall only when solutions are
							// being deleted, and it must finish before the global WSP is removed.
							if (UninstallWsp)
							{
								try
								{
									Process siteinfo = new Process();
									siteinfo.StartInfo.FileName = GetParameter.installpath() + "bin\\DocAveSPSiteInfo.exe";
									siteinfo.StartInfo.Arguments = "-uninstall";
									siteinfo.StartInfo.WorkingDirectory = GetParameter.installpath() + "bin\\";
									siteinfo.StartInfo.CreateNoWindow = true;
									siteinfo.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
									siteinfo.Start();
									siteinfo.WaitForExit();
									siteinfo.Close();
									myLog.Info(Form1.log.GetString("L0041", culture));
								}
								catch (Exception ex)
								{
									myLog.Error(Form1.log.GetString("L0042", culture), ex);
								}
							}

							myLog.Info("ralmeno_defineimportancyarchiver:deleted:" + UninstallWsp);
							AveService.UninstallGlobalWSP("ralmeno_defineimportancyarchiver.wsp", GetParameter.installpath() + "\\bin\\SP2007Feature\\", UninstallWsp, myLog);
						}
						if (FlagSP10)
						{
							DocAvePackageCommon.DocAveSP2010DefineImportancy solution = new DocAvePackageCommon.DocAveSP2010DefineImportancy("DocAve.SP2010.DefineImportancy.wsp");
							solution.Uninstall(UninstallWsp);
						}
					}
					#endregion
					}
					finally
					{
					// Pulse wakes Uninstall if it is already waiting, also after an early return or
					// a failure above. If Uninstall takes the lock later, it sees done and skips the
					// wait, so either start order works.
					done=true;
					Monitor.Pulse(objLock); 
					}
					}
				}
				#endregion
				try
				{
					// This runs for every version once the lock is released, unless the early
					// null-path return has already left the method.
					AveService.UninstallGACDll("DocAve.SP2010.PackageCommon.AgentInstall", GetParameter.installpath(), myLog);
				}
				catch (Exception exc1)
				{
					myLog.Error("DocAve.SP2010.PackageCommon.AgentInstall error: " + exc1.ToString());
				}
			}
			catch(Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0063",culture),exc);
			}

			// Runs last and puts back the two SharePoint images if they are now missing, except
			// after the early return.
			UpdateSPSystemFile();
		} 
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel is disabled once uninstall starts and never re-enabled here, so it only ends
			// the wizard from the welcome page.
			this.Dispose(true);
		}
		private void timer_Uninst_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Starts the service, solution, file and display threads in that order. The start
				// order does not decide the sequence, because the wait handle and objLock with
				// done enforce it, and stopping the timer in this first tick prevents a second set
				// of threads.
				UnService = new Thread(new ThreadStart(UninstallService));
				UnService.IsBackground = true;
				UnService.Start();

				uninstallarchiver = new Thread(new ThreadStart(UninstallArchiver));
				uninstallarchiver.IsBackground = true;
				uninstallarchiver.Start();

				deleteFile = new Thread(new ThreadStart(Uninstall));
				deleteFile.IsBackground = true;
				deleteFile.Start();
				display = new Thread(new ThreadStart(Dis));
				display.IsBackground = true;
				display.Start();

				timer_Uninst.Stop();
			}
			catch (Exception exc)
			{
				myLog.Error(Form1.log.GetString("L0064", culture), exc);
				this.Dispose();
			}
		}

		private void UnregisterAgent_CheckedChanged(object sender, EventArgs e)
		{
			// Checking the box asks for confirmation, and the static YNForm.isUnregisterAgent
			// answer then keeps it checked or unchecks it. Unchecking never asks.
			if (UnregisterAgent.Checked)
			{
				ynForm = new YNForm();
				ynForm.YNForm_LB_ErrorMessage.Text = rm.GetString("L0039", culture);
				ynForm.ShowDialog();
				ynForm.Dispose();
				if (YNForm.isUnregisterAgent)
				{
					UnregisterAgent.Checked = true;
					return;
				}
				UnregisterAgent.Checked = false;
			}
		}

		/// <summary>
		/// Same confirmation pattern, with UninstallWsp set to match the answer and cleared with the box.
		/// </summary>
		private void RemoveArchive_CheckedChanged(object sender, EventArgs e)
		{
			if (RemoveArchive.Checked)
			{
				ynForm = new YNForm();
				ynForm.YNForm_LB_ErrorMessage.Text = rm.GetString("L0048", culture);
				ynForm.ShowDialog();
				ynForm.Dispose();
				if (YNForm.isArchiveAgent)
				{
					RemoveArchive.Checked = true;
					// UninstallArchiver reads this static flag to decide whether solutions are
					// deleted as well as retracted.
					UninstallWsp = true;
					return;
				}
				RemoveArchive.Checked = false;
				UninstallWsp = false;
			}
			else
			{
				UninstallWsp = false;
			}
		} 
	}
}
