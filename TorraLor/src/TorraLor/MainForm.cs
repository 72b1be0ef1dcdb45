/*
 * Connects to a remote controller and drives it from a small form. Pressing Init builds a
 * CGControl for the IP read from host.ini, waits until its loco, switch-article and S88 lists have
 * arrived, and fills the two combo boxes from them. Selecting a loco attaches to its change events
 * and builds up to 17 function controls. The half-circle gauge, the min, max, direction and stop
 * buttons and five global hotkeys all act on the one loco held in m_Lok, while the sixteen fixed
 * buttons act on m_Schalt. Callbacks from the controller library reach the controls only through
 * Invoke. Closing asks for confirmation, then releases hotkeys and handlers and shuts the
 * connection down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using MsgWnd;
using System.Runtime.InteropServices;

namespace TorraLor
{
	public class MainForm : System.Windows.Forms.Form
	{
		#region ------------- Attibutes and Properties ------------------
		/// <summary>
		/// Null until ECOS_Init creates it, and set back to null when its Init fails.
		/// ECOS_Connected checks it first, and the Kran dialog receives it.
		/// </summary>
		private CGController.CGControl m_ECoSControl;
		/// <summary>
		/// Loco chosen in m_ComboBox_Lok, or null. Every speed, direction and function command goes
		/// to this object, and its OnValueChanged and OnFunctionAdd handlers are attached only
		/// while it is held here.
		/// </summary>
		private CGObjects.ECoSLok m_Lok;
		/// <summary>
		/// Holds either a CGObjects.ECoSSchaltartikel or a CGObjects.ECoSS88 from
		/// m_ComboBox_Schalt, hence the object type. Every user tests which one it is with "is"
		/// before casting.
		/// </summary>
		private object m_Schalt;
		private System.Windows.Forms.ComboBox m_ComboBox_Lok;
		private System.Windows.Forms.Button m_Button_Dir;
		private System.Windows.Forms.Button m_Button_Stop;
		private System.Windows.Forms.Button m_Button_Exit;
		private System.Windows.Forms.Button m_Button_Init;
		private System.Windows.Forms.Button m_Button_GlobalStop;
		private System.Windows.Forms.PictureBox m_PictureBox_Gauge;
		private System.Windows.Forms.TextBox m_TextBox_Speed;
		private System.Windows.Forms.ComboBox m_ComboBox_Schalt;
		private System.Windows.Forms.Button m_Button_SchaltFunc0;
		private System.Windows.Forms.Button m_Button_SchaltFunc1;
		private System.Windows.Forms.Button m_Button_SchaltFunc2;
		private System.Windows.Forms.Button m_Button_SchaltFunc3;
		private System.Windows.Forms.Button m_Button_SchaltFunc4;
		private System.Windows.Forms.Button m_Button_SchaltFunc5;
		private System.Windows.Forms.Button m_Button_SchaltFunc6;
		private System.Windows.Forms.Button m_Button_SchaltFunc7;
		private System.Windows.Forms.Button m_Button_SchaltFunc8;
		private System.Windows.Forms.Button m_Button_SchaltFunc9;
		private System.Windows.Forms.Button m_Button_SchaltFunc10;
		private System.Windows.Forms.Button m_Button_SchaltFunc11;
		private System.Windows.Forms.Button m_Button_SchaltFunc12;
		private System.Windows.Forms.Button m_Button_SchaltFunc13;
		private System.Windows.Forms.Button m_Button_SchaltFunc14;
		private System.Windows.Forms.Button m_Button_SchaltFunc15;
		private System.Windows.Forms.Button m_Button_Min;
		private System.Windows.Forms.Button m_Button_Max;
		private System.Windows.Forms.Button m_Button_Kran;
		private System.Windows.Forms.Label m_Label_IP;
		/// <summary>
		/// Untouched copy of the dial image, cloned on the first RefreshGauge call. Each redraw
		/// starts from a fresh clone of it, so earlier needles do not pile up.
		/// </summary>
		private Image GaugeBaseImage;
		/// <summary>
		/// Set by OnStatusChanged from the CGControl status callback.
		/// </summary>
		private int m_Status;
		private CGController.CGControl ECoSControl
		{
			get
			{
				return m_ECoSControl;
			}
		}
		/// <summary>
		/// Hidden window that owns the global hotkeys. A new one is created by each ECOS_Init call
		/// that actually connects.
		/// </summary>
		private MessageWindow m_MsgWindow;
		#endregion ------------- Attibutes and Properties ------------------

		public MainForm()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout. All sixteen SchaltFunc buttons share m_Button_SchaltFunc_Click, which
		/// tells them apart by sender. The loco function controls are not created here but at run
		/// time by RefreshLokFuncButtons.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.m_ComboBox_Lok = new System.Windows.Forms.ComboBox();
			this.m_Button_Dir = new System.Windows.Forms.Button();
			this.m_Button_Stop = new System.Windows.Forms.Button();
			this.m_Button_Exit = new System.Windows.Forms.Button();
			this.m_Button_Init = new System.Windows.Forms.Button();
			this.m_Button_GlobalStop = new System.Windows.Forms.Button();
			this.m_PictureBox_Gauge = new System.Windows.Forms.PictureBox();
			this.m_TextBox_Speed = new System.Windows.Forms.TextBox();
			this.m_ComboBox_Schalt = new System.Windows.Forms.ComboBox();
			this.m_Button_SchaltFunc3 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc2 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc1 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc0 = new System.Windows.Forms.Button();
			this.m_Button_Min = new System.Windows.Forms.Button();
			this.m_Button_Max = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc4 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc5 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc6 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc7 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc8 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc9 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc10 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc11 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc12 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc13 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc14 = new System.Windows.Forms.Button();
			this.m_Button_SchaltFunc15 = new System.Windows.Forms.Button();
			this.m_Button_Kran = new System.Windows.Forms.Button();
			this.m_Label_IP = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_ComboBox_Lok
			// 
			this.m_ComboBox_Lok.DisplayMember = "ToStringName";
			this.m_ComboBox_Lok.Location = new System.Drawing.Point(2, 150);
			this.m_ComboBox_Lok.Name = "m_ComboBox_Lok";
			this.m_ComboBox_Lok.Size = new System.Drawing.Size(139, 23);
			this.m_ComboBox_Lok.TabIndex = 29;
			this.m_ComboBox_Lok.SelectedIndexChanged += new System.EventHandler(this.m_ComboBox_Lok_SelectedIndexChanged);
			// 
			// m_Button_Dir
			// 
			this.m_Button_Dir.Location = new System.Drawing.Point(184, 150);
			this.m_Button_Dir.Name = "m_Button_Dir";
			this.m_Button_Dir.Size = new System.Drawing.Size(28, 23);
			this.m_Button_Dir.TabIndex = 22;
			this.m_Button_Dir.Text = ">";
			this.m_Button_Dir.Click += new System.EventHandler(this.m_Button_Dir_Click);
			// 
			// m_Button_Stop
			// 
			this.m_Button_Stop.Location = new System.Drawing.Point(211, 150);
			this.m_Button_Stop.Name = "m_Button_Stop";
			this.m_Button_Stop.Size = new System.Drawing.Size(28, 23);
			this.m_Button_Stop.TabIndex = 21;
			this.m_Button_Stop.Text = "X";
			this.m_Button_Stop.Click += new System.EventHandler(this.m_Button_Stop_Click);
			// 
			// m_Button_Exit
			// 
			this.m_Button_Exit.Location = new System.Drawing.Point(40, 264);
			this.m_Button_Exit.Name = "m_Button_Exit";
			this.m_Button_Exit.Size = new System.Drawing.Size(40, 20);
			this.m_Button_Exit.TabIndex = 28;
			this.m_Button_Exit.Text = "Exit";
			this.m_Button_Exit.Click += new System.EventHandler(this.m_Button_Exit_Click);
			// 
			// m_Button_Init
			// 
			this.m_Button_Init.Location = new System.Drawing.Point(0, 264);
			this.m_Button_Init.Name = "m_Button_Init";
			this.m_Button_Init.Size = new System.Drawing.Size(40, 20);
			this.m_Button_Init.TabIndex = 27;
			this.m_Button_Init.Text = "Init";
			this.m_Button_Init.Click += new System.EventHandler(this.m_Button_Init_Click);
			// 
			// m_Button_GlobalStop
			// 
			this.m_Button_GlobalStop.Location = new System.Drawing.Point(90, 264);
			this.m_Button_GlobalStop.Name = "m_Button_GlobalStop";
			this.m_Button_GlobalStop.Size = new System.Drawing.Size(91, 20);
			this.m_Button_GlobalStop.TabIndex = 26;
			this.m_Button_GlobalStop.Text = "S T O P";
			this.m_Button_GlobalStop.Click += new System.EventHandler(this.m_Button_GlobalStop_Click);
			// 
			// m_PictureBox_Gauge
			// 
			this.m_PictureBox_Gauge.Image = ((System.Drawing.Image)(resources.GetObject("m_PictureBox_Gauge.Image")));
			this.m_PictureBox_Gauge.Location = new System.Drawing.Point(24, 2);
			this.m_PictureBox_Gauge.Name = "m_PictureBox_Gauge";
			this.m_PictureBox_Gauge.Size = new System.Drawing.Size(215, 124);
			this.m_PictureBox_Gauge.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// m_TextBox_Speed
			// 
			this.m_TextBox_Speed.Enabled = false;
			this.m_TextBox_Speed.Location = new System.Drawing.Point(143, 150);
			this.m_TextBox_Speed.Name = "m_TextBox_Speed";
			this.m_TextBox_Speed.ReadOnly = true;
			this.m_TextBox_Speed.Size = new System.Drawing.Size(40, 23);
			this.m_TextBox_Speed.TabIndex = 23;
			// 
			// m_ComboBox_Schalt
			// 
			this.m_ComboBox_Schalt.Location = new System.Drawing.Point(2, 173);
			this.m_ComboBox_Schalt.Name = "m_ComboBox_Schalt";
			this.m_ComboBox_Schalt.Size = new System.Drawing.Size(235, 23);
			this.m_ComboBox_Schalt.TabIndex = 20;
			this.m_ComboBox_Schalt.SelectedIndexChanged += new System.EventHandler(this.m_ComboBox_Schalt_SelectedIndexChanged);
			// 
			// m_Button_SchaltFunc3
			// 
			this.m_Button_SchaltFunc3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc3.Location = new System.Drawing.Point(80, 197);
			this.m_Button_SchaltFunc3.Name = "m_Button_SchaltFunc3";
			this.m_Button_SchaltFunc3.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc3.TabIndex = 16;
			this.m_Button_SchaltFunc3.Text = "3";
			this.m_Button_SchaltFunc3.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc2
			// 
			this.m_Button_SchaltFunc2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc2.Location = new System.Drawing.Point(54, 197);
			this.m_Button_SchaltFunc2.Name = "m_Button_SchaltFunc2";
			this.m_Button_SchaltFunc2.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc2.TabIndex = 17;
			this.m_Button_SchaltFunc2.Text = "2";
			this.m_Button_SchaltFunc2.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc1
			// 
			this.m_Button_SchaltFunc1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc1.Location = new System.Drawing.Point(28, 197);
			this.m_Button_SchaltFunc1.Name = "m_Button_SchaltFunc1";
			this.m_Button_SchaltFunc1.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc1.TabIndex = 18;
			this.m_Button_SchaltFunc1.Text = "1";
			this.m_Button_SchaltFunc1.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc0
			// 
			this.m_Button_SchaltFunc0.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc0.Location = new System.Drawing.Point(2, 197);
			this.m_Button_SchaltFunc0.Name = "m_Button_SchaltFunc0";
			this.m_Button_SchaltFunc0.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc0.TabIndex = 19;
			this.m_Button_SchaltFunc0.Text = "0";
			this.m_Button_SchaltFunc0.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_Min
			// 
			this.m_Button_Min.Location = new System.Drawing.Point(24, 3);
			this.m_Button_Min.Name = "m_Button_Min";
			this.m_Button_Min.Size = new System.Drawing.Size(40, 20);
			this.m_Button_Min.TabIndex = 15;
			this.m_Button_Min.Text = "min";
			this.m_Button_Min.Click += new System.EventHandler(this.m_Button_Min_Click);
			// 
			// m_Button_Max
			// 
			this.m_Button_Max.Location = new System.Drawing.Point(199, 3);
			this.m_Button_Max.Name = "m_Button_Max";
			this.m_Button_Max.Size = new System.Drawing.Size(40, 20);
			this.m_Button_Max.TabIndex = 14;
			this.m_Button_Max.Text = "max";
			this.m_Button_Max.Click += new System.EventHandler(this.m_Button_Max_Click);
			// 
			// m_Button_SchaltFunc4
			// 
			this.m_Button_SchaltFunc4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc4.Location = new System.Drawing.Point(106, 197);
			this.m_Button_SchaltFunc4.Name = "m_Button_SchaltFunc4";
			this.m_Button_SchaltFunc4.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc4.TabIndex = 12;
			this.m_Button_SchaltFunc4.Text = "4";
			this.m_Button_SchaltFunc4.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc5
			// 
			this.m_Button_SchaltFunc5.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc5.Location = new System.Drawing.Point(132, 197);
			this.m_Button_SchaltFunc5.Name = "m_Button_SchaltFunc5";
			this.m_Button_SchaltFunc5.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc5.TabIndex = 11;
			this.m_Button_SchaltFunc5.Text = "5";
			this.m_Button_SchaltFunc5.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc6
			// 
			this.m_Button_SchaltFunc6.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc6.Location = new System.Drawing.Point(158, 197);
			this.m_Button_SchaltFunc6.Name = "m_Button_SchaltFunc6";
			this.m_Button_SchaltFunc6.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc6.TabIndex = 10;
			this.m_Button_SchaltFunc6.Text = "6";
			this.m_Button_SchaltFunc6.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc7
			// 
			this.m_Button_SchaltFunc7.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc7.Location = new System.Drawing.Point(185, 197);
			this.m_Button_SchaltFunc7.Name = "m_Button_SchaltFunc7";
			this.m_Button_SchaltFunc7.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc7.TabIndex = 9;
			this.m_Button_SchaltFunc7.Text = "7";
			this.m_Button_SchaltFunc7.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc8
			// 
			this.m_Button_SchaltFunc8.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc8.Location = new System.Drawing.Point(2, 218);
			this.m_Button_SchaltFunc8.Name = "m_Button_SchaltFunc8";
			this.m_Button_SchaltFunc8.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc8.TabIndex = 8;
			this.m_Button_SchaltFunc8.Text = "8";
			this.m_Button_SchaltFunc8.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc9
			// 
			this.m_Button_SchaltFunc9.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc9.Location = new System.Drawing.Point(28, 218);
			this.m_Button_SchaltFunc9.Name = "m_Button_SchaltFunc9";
			this.m_Button_SchaltFunc9.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc9.TabIndex = 7;
			this.m_Button_SchaltFunc9.Text = "9";
			this.m_Button_SchaltFunc9.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc10
			// 
			this.m_Button_SchaltFunc10.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc10.Location = new System.Drawing.Point(54, 218);
			this.m_Button_SchaltFunc10.Name = "m_Button_SchaltFunc10";
			this.m_Button_SchaltFunc10.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc10.TabIndex = 6;
			this.m_Button_SchaltFunc10.Text = "10";
			this.m_Button_SchaltFunc10.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc11
			// 
			this.m_Button_SchaltFunc11.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc11.Location = new System.Drawing.Point(80, 218);
			this.m_Button_SchaltFunc11.Name = "m_Button_SchaltFunc11";
			this.m_Button_SchaltFunc11.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc11.TabIndex = 5;
			this.m_Button_SchaltFunc11.Text = "11";
			this.m_Button_SchaltFunc11.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc12
			// 
			this.m_Button_SchaltFunc12.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc12.Location = new System.Drawing.Point(106, 218);
			this.m_Button_SchaltFunc12.Name = "m_Button_SchaltFunc12";
			this.m_Button_SchaltFunc12.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc12.TabIndex = 4;
			this.m_Button_SchaltFunc12.Text = "12";
			this.m_Button_SchaltFunc12.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc13
			// 
			this.m_Button_SchaltFunc13.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc13.Location = new System.Drawing.Point(132, 218);
			this.m_Button_SchaltFunc13.Name = "m_Button_SchaltFunc13";
			this.m_Button_SchaltFunc13.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc13.TabIndex = 3;
			this.m_Button_SchaltFunc13.Text = "13";
			this.m_Button_SchaltFunc13.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc14
			// 
			this.m_Button_SchaltFunc14.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc14.Location = new System.Drawing.Point(158, 218);
			this.m_Button_SchaltFunc14.Name = "m_Button_SchaltFunc14";
			this.m_Button_SchaltFunc14.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc14.TabIndex = 2;
			this.m_Button_SchaltFunc14.Text = "14";
			this.m_Button_SchaltFunc14.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_SchaltFunc15
			// 
			this.m_Button_SchaltFunc15.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.m_Button_SchaltFunc15.Location = new System.Drawing.Point(185, 218);
			this.m_Button_SchaltFunc15.Name = "m_Button_SchaltFunc15";
			this.m_Button_SchaltFunc15.Size = new System.Drawing.Size(25, 20);
			this.m_Button_SchaltFunc15.TabIndex = 1;
			this.m_Button_SchaltFunc15.Text = "15";
			this.m_Button_SchaltFunc15.Click += new System.EventHandler(this.m_Button_SchaltFunc_Click);
			// 
			// m_Button_Kran
			// 
			this.m_Button_Kran.Enabled = false;
			this.m_Button_Kran.Location = new System.Drawing.Point(191, 264);
			this.m_Button_Kran.Name = "m_Button_Kran";
			this.m_Button_Kran.Size = new System.Drawing.Size(48, 20);
			this.m_Button_Kran.TabIndex = 0;
			this.m_Button_Kran.Text = "Kran";
			this.m_Button_Kran.Click += new System.EventHandler(this.m_Button_Kran_Click);
			// 
			// m_Label_IP
			// 
			this.m_Label_IP.Location = new System.Drawing.Point(3, 241);
			this.m_Label_IP.Name = "m_Label_IP";
			this.m_Label_IP.Size = new System.Drawing.Size(234, 20);
			this.m_Label_IP.Text = "<IP>";
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.ClientSize = new System.Drawing.Size(238, 295);
			this.Controls.Add(this.m_Label_IP);
			this.Controls.Add(this.m_Button_Kran);
			this.Controls.Add(this.m_Button_SchaltFunc15);
			this.Controls.Add(this.m_Button_SchaltFunc14);
			this.Controls.Add(this.m_Button_SchaltFunc13);
			this.Controls.Add(this.m_Button_SchaltFunc12);
			this.Controls.Add(this.m_Button_SchaltFunc11);
			this.Controls.Add(this.m_Button_SchaltFunc10);
			this.Controls.Add(this.m_Button_SchaltFunc9);
			this.Controls.Add(this.m_Button_SchaltFunc8);
			this.Controls.Add(this.m_Button_SchaltFunc7);
			this.Controls.Add(this.m_Button_SchaltFunc6);
			this.Controls.Add(this.m_Button_SchaltFunc5);
			this.Controls.Add(this.m_Button_SchaltFunc4);
			this.Controls.Add(this.m_Button_Max);
			this.Controls.Add(this.m_Button_Min);
			this.Controls.Add(this.m_Button_SchaltFunc3);
			this.Controls.Add(this.m_Button_SchaltFunc2);
			this.Controls.Add(this.m_Button_SchaltFunc1);
			this.Controls.Add(this.m_Button_SchaltFunc0);
			this.Controls.Add(this.m_ComboBox_Schalt);
			this.Controls.Add(this.m_Button_Stop);
			this.Controls.Add(this.m_Button_Dir);
			this.Controls.Add(this.m_TextBox_Speed);
			this.Controls.Add(this.m_Button_GlobalStop);
			this.Controls.Add(this.m_Button_Init);
			this.Controls.Add(this.m_Button_Exit);
			this.Controls.Add(this.m_ComboBox_Lok);
			this.Controls.Add(this.m_PictureBox_Gauge);
			this.Name = "MainForm";
			this.Text = "TorraLor";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		#region ------------- Internal Functions ------------------
		private void OnStatusChangedInternalVoid(object sender, EventArgs args) 
		{
		}
		public delegate void OnStatusChangedInternalEvent(int status);
		/// <summary>
		/// Called by CGControl. The status is stored, then Invoke blocks until the UI thread has
		/// run the empty handler.
		/// </summary>
		private void OnStatusChanged(int status)
		{
			m_Status = status;
			this.Invoke(new EventHandler(OnStatusChangedInternalVoid));
		}

		private void OnEachInfo(object obj)
		{
		}

		private void OnObjectInfo(object obj)
		{
		}

		private void OnIdleChanged(bool idle)
		{
		}

		private void OnErrorInfo(object obj)
		{
			// GetType equality matches TcpMessageReply exactly. A derived type, null or any other
			// object falls through to the generic message below.
			if (obj != null && obj.GetType() == typeof(CalbeDor.TcpMessageReply))
			{
				CalbeDor.TcpMessageReply errorReply = (CalbeDor.TcpMessageReply)obj;
				// Error numbers 22 and 25 are passed over silently. Every other error number opens
				// a box with the reply ID, command and parameter.
				if (errorReply.ErrorNr != 22 &&  // sys-Command ungültig!
					errorReply.ErrorNr != 25  // Protokollfehler!
					)
				{
					MessageBox.Show("Es ist ein Fehler aufgetreten!\r\n" +
						"Type: reponseID: " + errorReply.ID.ToString() + "\r\n" +
						"Command: " + errorReply.Command + "\r\n" +
						"Parameter: " + errorReply.Parameter + "\r\n" +
						"Error-Nr: " + errorReply.ErrorNr);
				}
			}
			else
			{
				MessageBox.Show("Es ist ein unbekannter Fehler aufgetreten");
			}
		}
		private void OnLokManagerInfo(object obj)
		{
		}
		private void OnSchaltartikelManagerInfo(object obj)
		{
		}
		private void OnS88ManagerInfo(object obj)
		{
		}
		private void OnBasisInfo(object obj)
		{
			if (obj == null)
				return;

			if (obj.GetType() == typeof(CalbeDor.TcpMessageReply))
			{
				CalbeDor.TcpMessageReply reply = (CalbeDor.TcpMessageReply)obj;

				// Replies and unsolicited events are scanned alike. Each response whose command
				// text contains "status" refreshes the Init and STOP buttons, once per matching
				// response.
				foreach (CalbeDor.TCP.TcpMessageResponse r in reply.Responses)
				{
					if (r.Command.IndexOf("status") > -1)
					{
						SetButtonStats();
					}
				}
			}
			else if (obj.GetType() == typeof(CalbeDor.TcpMessageEvent))
			{
				CalbeDor.TcpMessageEvent evt = (CalbeDor.TcpMessageEvent)obj;

				foreach (CalbeDor.TCP.TcpMessageResponse e in evt.Responses)
				{
					if (e.Command.IndexOf("status") > -1)
					{
						SetButtonStats();
					}
				}
			}
		}
		private void OnLokStartStopInfo(int id, bool started)
		{
		}

		/// <summary>
		/// The id and both speed values are ignored. The gauge is redrawn on the UI thread from
		/// m_Lok.Speed of the selected loco, whichever loco changed.
		/// </summary>
		private void OnLokSpeedChangedInfo(int id, int speedOld, int speedNew)
		{
			this.Invoke(new EventHandler(OnLokSpeedChangedInternalVoid));
		}

		private void OnObjektStateChangedInfo(int id, int stateOld, int stateNew)
		{
		}

		private bool ECOS_Connected()
		{
			// Connected means the controller object and its CGCom exist, CGCom reports Started,
			// and the loco list has arrived. The Init label, the STOP button and the Kran button
			// all follow this test.
			return ((m_ECoSControl != null) &&
				(m_ECoSControl.CGCom != null) &&
				(m_ECoSControl.CGCom.Started == true) &&
				(m_ECoSControl.ECoSLokList != null));
		}

		private bool ECOS_Init()
		{
			string errMsg = null;
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// An existing connection is kept as it is and true is returned, so a second call
				// does nothing.
				if (!ECOS_Connected()) 
				{
					// Register hotkeys
					//
					m_MsgWindow = new MessageWindow();
					// The arrow keys and Return are routed through m_MsgWindow to
					// OnGlobalHotkeyEvent. ECOS_Deinit unregisters the same five keys.
					m_MsgWindow.RegisterHotKey(Keys.Up, new KeyEventHandler(OnGlobalHotkeyEvent));
					m_MsgWindow.RegisterHotKey(Keys.Down, new KeyEventHandler(OnGlobalHotkeyEvent));
					m_MsgWindow.RegisterHotKey(Keys.Left, new KeyEventHandler(OnGlobalHotkeyEvent));
					m_MsgWindow.RegisterHotKey(Keys.Right, new KeyEventHandler(OnGlobalHotkeyEvent));
					m_MsgWindow.RegisterHotKey(Keys.Return, new KeyEventHandler(OnGlobalHotkeyEvent));

					// The address comes from the label, which MainForm_Load fills from host.ini or
					// from a built-in default. The port is fixed.
					string ip = m_Label_IP.Text;
					int port = 15471;

					// Create ECOS Instance
					//
					m_ECoSControl = new CGController.CGControl(ip, port, false, false);

					// These CGControl events are attached before Init, so they are in place while
					// Init runs. The CGCom events further down are attached only after Init
					// succeeds.
					ECoSControl.OnStatusChanged += new CGController.CGControl.OnStatusChangedEvent(OnStatusChanged);

					// Set some delegates

					ECoSControl.OnLokStartStopInfo += new CGController.CGControl.OnLokStartStopInfoEvent(OnLokStartStopInfo);
					ECoSControl.OnLokSpeedChangedInfo += new CGController.CGControl.OnLokSpeedChangedInfoEvent(OnLokSpeedChangedInfo);
					ECoSControl.OnObjektStateChangedInfo += new CGController.CGControl.OnObjektStateChangedInfoEvent(OnObjektStateChangedInfo);

					// init + sync with remote controller
					//
					// load lok, schaltartikel and s88 data
					//
					if (!ECoSControl.Init(out errMsg, false, 0, 0, 0, 0))
					{
						MessageBox.Show(errMsg, "Fehler");
						// Releasing the hotkeys and clearing the instance makes ECOS_Connected
						// false, so the next Init click starts over with a new window.
						m_MsgWindow.UnregisterHotKey();
						m_ECoSControl = null;
						return false;
					}

					// Set some delegates

					ECoSControl.CGCom.OnIdleChanged += new CalbeDor.CGCom.OnIdleChangedEvent(OnIdleChanged);
					ECoSControl.CGCom.OnErrorInfo += new CalbeDor.CGCom.OnErrorInfoEvent(OnErrorInfo);

					ECoSControl.CGCom.OnEachInfo += new CalbeDor.CGCom.OnEachInfoEvent(OnEachInfo);
					ECoSControl.CGCom.OnLokManagerInfo += new CalbeDor.CGCom.OnLokManagerInfoEvent(OnLokManagerInfo);
					ECoSControl.CGCom.OnSchaltartikelManagerInfo += new CalbeDor.CGCom.OnSchaltartikelManagerInfoEvent(OnSchaltartikelManagerInfo);
					ECoSControl.CGCom.OnS88ManagerInfo += new CalbeDor.CGCom.OnS88ManagerInfoEvent(OnS88ManagerInfo);
					ECoSControl.CGCom.OnBasisInfo += new CalbeDor.CGCom.OnBasisInfoEvent(OnBasisInfo);
					ECoSControl.CGCom.OnObjectInfo += new CalbeDor.CGCom.OnObjectInfoEvent(OnObjectInfo);

					// Enable "view"
					//
					// get ECOS Info
					//
					ECoSControl.CGCom.AddRequest(1, "get", "info");

					// Set view "Lok/Request" (LokList for initial Set)
					//
					ECoSControl.CGCom.AddRequest(1, "request", "view");

					// Set status at startup. This might be modified from outer ECoS-Software.
					//
					ECoSControl.CGCom.AddRequest(1, "get", "status");

					// Wait for idle
					//
					Cursor.Current = Cursors.WaitCursor;
					// The loop ends only once all three lists exist and CGCom reports idle.
					// Application.DoEvents keeps the form painting in the meantime, and Sleep(1)
					// keeps the loop from spinning at full load.
					while ((ECoSControl.ECoSLokList == null) ||
						(ECoSControl.ECoSSchaltartikelList == null) ||
						(ECoSControl.ECoSS88List == null) || 
						(ECoSControl.CGCom.Idle == false))
					{
						Application.DoEvents();
						Thread.Sleep(1);
					}
				}

				return true;
			}
			catch (Exception exp)
			{
				// Any exception, including one from the CGControl constructor or Init, is shown
				// and reported as false. The finally block restores the cursor on every path.
				MessageBox.Show(exp.Message, "Kommunikationsfehler");
				return false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		private bool ECOS_Deinit()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Unregister hotkeys
				//
				m_MsgWindow.UnregisterHotKey(Keys.Up);
				m_MsgWindow.UnregisterHotKey(Keys.Down);
				m_MsgWindow.UnregisterHotKey(Keys.Left);
				m_MsgWindow.UnregisterHotKey(Keys.Right);
				m_MsgWindow.UnregisterHotKey(Keys.Return);

				if (ECOS_Connected())
				{
					// Stop ECOS instance
					//
					ECoSControl.OnStatusChanged -= new CGController.CGControl.OnStatusChangedEvent(OnStatusChanged);
					ECoSControl.OnLokStartStopInfo -= new CGController.CGControl.OnLokStartStopInfoEvent(OnLokStartStopInfo);
					ECoSControl.OnObjektStateChangedInfo -= new CGController.CGControl.OnObjektStateChangedInfoEvent(OnObjektStateChangedInfo);

					// Set view "Lok/Release"
					//
					ECoSControl.CGCom.AddRequest(1, "release", "view");

					// Remove delegates
					//
					if (ECoSControl != null) 
					{
						ECoSControl.CGCom.OnErrorInfo -= new CalbeDor.CGCom.OnErrorInfoEvent(OnErrorInfo);

						ECoSControl.CGCom.OnBasisInfo -= new CalbeDor.CGCom.OnBasisInfoEvent(OnBasisInfo);
						ECoSControl.CGCom.OnEachInfo -= new CalbeDor.CGCom.OnEachInfoEvent(OnEachInfo);
						ECoSControl.CGCom.OnLokManagerInfo -= new CalbeDor.CGCom.OnLokManagerInfoEvent(OnLokManagerInfo);
						ECoSControl.CGCom.OnSchaltartikelManagerInfo -= new CalbeDor.CGCom.OnSchaltartikelManagerInfoEvent(OnSchaltartikelManagerInfo);
						ECoSControl.CGCom.OnS88ManagerInfo -= new CalbeDor.CGCom.OnS88ManagerInfoEvent(OnS88ManagerInfo);
						ECoSControl.CGCom.OnObjectInfo -= new CalbeDor.CGCom.OnObjectInfoEvent(OnObjectInfo);
						// DeInit runs after the CGCom handlers are detached, so nothing that
						// arrives during shutdown reaches this form through them.
						ECoSControl.DeInit(false);
					}
				}
			}
			catch
			{
				// A failure during shutdown is reported only as false. MainForm_Closing ignores
				// the result, so closing goes on.
				return false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			return true;
		}
		
		private void SetButtonStatsInternalVoid(object sender, EventArgs args)
		{
			// The label shows what the next click will do, because m_Button_Init_Click branches on
			// the same ECOS_Connected test.
			if (ECOS_Connected() == true) 
			{
				m_Button_Init.Text = "Deinit";
			}
			else
			{
				m_Button_Init.Text = "Init";
			}
			if (ECOS_Connected() == true)
			{
					m_Button_GlobalStop.Enabled = true;
				// When Stopped is true the button shows a red "S T O P", and when it is false a
				// green "G O". m_Button_GlobalStop_Click flips the flag.
				m_Button_GlobalStop.Text = ECoSControl.Stopped ? "S T O P" : "G O";
				m_Button_GlobalStop.BackColor = ECoSControl.Stopped ? Color.Red : Color.LightGreen;
			}
			else
			{
				m_Button_GlobalStop.Enabled = false;
			}
		}
		private void SetButtonStats()
		{
			// Goes through Invoke, so it can be called from UI handlers and from the controller
			// callbacks in OnBasisInfo alike.
			this.Invoke(new EventHandler(SetButtonStatsInternalVoid));
		}
		private void RefreshLokFuncButtons() 
		{
			try
			{
				// Slot table: the index is the control position, and the value is a function ID,
				// or -1 for an empty slot.
				if (m_FunctionId == null)
				{
					m_FunctionId = new int[17];
				}
				for (int i = 0; i < m_FunctionId.Length; i++) 
				{
					m_FunctionId[i] = -1;
				}
				// Only functions with a nonzero Symbol get a slot, packed in order. For example,
				// functions with IDs 0, 1 and 2 and Symbols 3, 0 and 7 put ID 0 in slot 0 and ID 2
				// in slot 1, and slots 2 to 16 stay -1. Functions past the 17th still advance k
				// but are not stored.
				int k = 0;
				foreach (CGObjects.ECoSLokFunction function in m_Lok.Functions)
				{
					if (function.Symbol != 0) 
					{
						if (m_FunctionId != null && 
							m_FunctionId.Length > k)
						{
							m_FunctionId[k] = function.ID;
						}
						k ++;
					}
				}
				// The previous controls are unhooked and disposed before the array is replaced.
				// Control.Dispose also takes each one out of the form's Controls.
				if (m_FuncButtons != null)
				{
					foreach (object o in m_FuncButtons)
					{
						if (o != null)
						{
							if (o is PictureBox)
							{
								((PictureBox)o).MouseDown -= new MouseEventHandler(this.m_Button_LokFunc_MouseDown);
								((PictureBox)o).MouseUp -= new MouseEventHandler(this.m_Button_LokFunc_MouseUp);
								((PictureBox)o).Dispose();
							}
							else
							{
								((Button)o).Click -= new EventHandler(this.m_Button_LokFunc_Click);
								((Button)o).Dispose();
							}
						}
					}
				}
				m_FuncButtons = new object[17];
				if (m_FuncPositions == null)
				{
					// Built once: seven positions down the left edge at x = 2, ending at y = 128,
					// then ten along y = 128 from x = 23 to 212. All steps are 21 pixels, and the
					// indices match the 17 slots.
					m_FuncPositions = new Point[]
					{
						new Point(2, 2),
						new Point(2, 23),
						new Point(2, 44),
						new Point(2, 65),
						new Point(2, 86),
						new Point(2, 107),
						new Point(2, 128),

						new Point(23, 128),

						new Point(44, 128),
						new Point(65, 128),
						new Point(86, 128),
						new Point(107, 128),
						new Point(128, 128),
						new Point(149, 128),
						new Point(170, 128),
						new Point(191, 128),
						new Point(212, 128)
					};
				}
				for (int i = 0; i < m_FuncButtons.Length; i++) 
				{
					if (m_FunctionId != null && 
						m_FunctionId.Length > i)
					{
						// The stored ID is used directly as an index into m_Lok.Functions. A slot
						// becomes a PictureBox when its symbol has an _On/_Off icon pair or a
						// single func_<symbol>.png in m_ProgPath. Otherwise, and for every empty
						// slot, it becomes a plain Button.
						if (m_FunctionId[i] > -1 &&
							(System.IO.File.Exists(
							System.IO.Path.Combine(m_ProgPath, 
							string.Format(
							"func_{0}_On.png", 
							m_Lok.Functions[m_FunctionId[i]].Symbol))) &&
							System.IO.File.Exists(
							System.IO.Path.Combine(m_ProgPath, 
							string.Format(
							"func_{0}_Off.png", 
							m_Lok.Functions[m_FunctionId[i]].Symbol))) ||
							System.IO.File.Exists(
							System.IO.Path.Combine(m_ProgPath, 
							string.Format(
							"func_{0}.png", 
							m_Lok.Functions[m_FunctionId[i]].Symbol)))))
						{
							// Picture boxes toggle on MouseDown and can switch off on MouseUp,
							// which "moment" functions rely on. Plain buttons only toggle on
							// Click.
							m_FuncButtons[i] = new PictureBox();
							((PictureBox)m_FuncButtons[i]).Size = new Size(20, 20);
							((PictureBox)m_FuncButtons[i]).Location = m_FuncPositions[i];	
							((PictureBox)m_FuncButtons[i]).MouseDown += new MouseEventHandler(this.m_Button_LokFunc_MouseDown);
							((PictureBox)m_FuncButtons[i]).MouseUp += new MouseEventHandler(this.m_Button_LokFunc_MouseUp);
							((PictureBox)m_FuncButtons[i]).BackColor = Color.LightGray;
						}
						else
						{
							m_FuncButtons[i] = new Button();
							((Button)m_FuncButtons[i]).Size = new Size(20, 20);
							((Button)m_FuncButtons[i]).Location = m_FuncPositions[i];	
							((Button)m_FuncButtons[i]).Click += new EventHandler(this.m_Button_LokFunc_Click);
						}
					}
					if (m_FuncButtons[i] is PictureBox) 
					{
						if (m_FunctionId != null && 
							m_FunctionId.Length > i)
						{
							if (m_FunctionId[i] != -1)
							{
								((PictureBox)m_FuncButtons[i]).Text = "";
								// With the icon pair present, the icon matching the current
								// Setting is shown. With only the single icon, RefreshLokDisplay
								// shows the setting through the background colour instead.
								if (System.IO.File.Exists(
									System.IO.Path.Combine(m_ProgPath, 
									string.Format(
									"func_{0}_On.png", 
									m_Lok.Functions[m_FunctionId[i]].Symbol))) &&
									System.IO.File.Exists(
									System.IO.Path.Combine(m_ProgPath, 
									string.Format(
									"func_{0}_Off.png", 
									m_Lok.Functions[m_FunctionId[i]].Symbol))))
								{
									((PictureBox)m_FuncButtons[i]).Image = new Bitmap(
										System.IO.Path.Combine(m_ProgPath, 
										string.Format(
										"func_{0}_{1}.png", 
										m_Lok.Functions[m_FunctionId[i]].Symbol, 
										(m_Lok.Functions[m_FunctionId[i]].Setting == true ? "On" : "Off"))));	
								}
								else
								{
									((PictureBox)m_FuncButtons[i]).Image = new Bitmap(
										System.IO.Path.Combine(m_ProgPath, 
										string.Format(
										"func_{0}.png", 
										m_Lok.Functions[m_FunctionId[i]].Symbol)));	
								}
								((PictureBox)m_FuncButtons[i]).SizeMode = PictureBoxSizeMode.StretchImage;
								((PictureBox)m_FuncButtons[i]).Visible = true;
							}
							else
							{
								((PictureBox)m_FuncButtons[i]).Visible = false;
							}
						}
						// Each slot's control is added to the form, visible or not, so after a
						// full rebuild m_FuncButtons holds 17 controls that share the form with
						// the fixed ones.
						this.Controls.Add((PictureBox)m_FuncButtons[i]);
					}
					else 
					{
						if (m_FunctionId != null && 
							m_FunctionId.Length > i)
						{
							if (m_FunctionId[i] != -1)
							{
								((Button)m_FuncButtons[i]).Text = m_Lok.Functions[m_FunctionId[i]].Symbol.ToString();
								((Button)m_FuncButtons[i]).Visible = true;
							}
							else
							{
								((Button)m_FuncButtons[i]).Visible = false;
							}
						}
						this.Controls.Add((Button)m_FuncButtons[i]);
					}
					if (m_FunctionId != null && 
						m_FunctionId.Length > i &&
						m_FunctionId[i] == -1)
					{
						if (m_FuncButtons[i] is PictureBox)
						{
							((PictureBox)m_FuncButtons[i]).Visible = false;
						}
						else if (m_FuncButtons[i] is Button)
						{
							((Button)m_FuncButtons[i]).Visible = false;
						}
					}
				}
			}
			catch (Exception exp)
			{
				// Any exception is shown in a box titled with the method name, and slots after the
				// failing one are left unbuilt.
				MessageBox.Show(exp.Message, "RefreshLokFuncButtons()");
			}
		}
		private void RefreshLokDisplay(bool refreshFunctionButtons)
		{
			try
			{
				// Backwards shows "<" on yellow and forwards shows ">" on blue. The stop button is
				// disabled while the speed is 0.
				m_Button_Dir.Text = m_Lok.DirectionBackwards ? "<" : ">";
				m_Button_Dir.BackColor = m_Lok.DirectionBackwards ? System.Drawing.Color.Yellow : System.Drawing.Color.Blue; 
				m_TextBox_Speed.Text = m_Lok.Speed.ToString();
				m_Button_Stop.Enabled = m_Lok.Speed == 0 ? false : true; 
				// The controls are rebuilt only when the set of functions may have changed, that
				// is on a loco switch or OnFunctionAdd. Value changes just recolour the existing
				// controls.
				if (refreshFunctionButtons) 
				{
					RefreshLokFuncButtons();
				}
				for (int i = 0; i < m_FuncButtons.Length; i++)
				{
					if (m_FuncButtons[i] != null &&
						m_FunctionId != null &&
						m_FunctionId.Length >= i && 
						m_FunctionId[i] != -1 &&
						m_Lok.Functions[m_FunctionId[i]] != null) 
					{
						if (m_FuncButtons[i] is PictureBox) 
						{
							// The previous image is released once the new one is shown.
							Image old = ((PictureBox)m_FuncButtons[i]).Image;
							// The icon for the current setting is preferred. If that file is
							// missing, the single icon is shown instead, and the setting appears
							// as a green or grey background.
							if (System.IO.File.Exists(
								System.IO.Path.Combine(m_ProgPath, 
								string.Format(
								"func_{0}_{1}.png", 
								m_Lok.Functions[m_FunctionId[i]].Symbol, 
								(m_Lok.Functions[m_FunctionId[i]].Setting == true ? "On" : "Off")))))
							{
								Bitmap bm = new Bitmap(
									System.IO.Path.Combine(m_ProgPath, 
									string.Format(
									"func_{0}_{1}.png", 
									m_Lok.Functions[m_FunctionId[i]].Symbol, 
									(m_Lok.Functions[m_FunctionId[i]].Setting == true ? "On" : "Off"))));
								((PictureBox)m_FuncButtons[i]).Image = bm;	
							}
							else
							{
								((PictureBox)m_FuncButtons[i]).Image = new Bitmap(
									System.IO.Path.Combine(m_ProgPath, 
									string.Format(
									"func_{0}.png", 
									m_Lok.Functions[m_FunctionId[i]].Symbol)));	
								((PictureBox)m_FuncButtons[i]).BackColor = m_Lok.Functions[m_FunctionId[i]].Setting ? Color.LightGreen : Color.LightGray;
							}
							if (old != null)
								old.Dispose();
						}
						else
						{
							((Button)m_FuncButtons[i]).BackColor = m_Lok.Functions[m_FunctionId[i]].Setting ? Color.LightGreen : Color.LightGray;
						}
					}
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message, "RefreshLokDisplay");
			}
		}
		private void Stop()
		{
			// Does nothing when no loco is selected.
			if (m_Lok != null)
			{
				m_Lok.Stop();
			}
		}
		private void EnableControls(bool enable)
		{
			// One flag is applied to the fixed controls and to all function controls. The gauge
			// also needs a selected loco, and the sixteen switch buttons also need a selected
			// m_Schalt.
			m_Button_Min.Enabled = enable;
			m_Button_Max.Enabled = enable;
			m_Button_Dir.Enabled = enable;
			m_Button_Stop.Enabled = enable;
			m_ComboBox_Lok.Enabled = enable;
			m_ComboBox_Schalt.Enabled = enable;

			if (m_FuncButtons != null)
			{
				foreach (object o in m_FuncButtons)
				{
					if (o is PictureBox)
					{
						((PictureBox)o).Enabled = enable;
					}
					else if (o is Button)
					{
						((Button)o).Enabled = enable;
					}
				}
			}
			m_PictureBox_Gauge.Enabled = (enable == true && m_Lok != null) ? true : false;
			m_Button_SchaltFunc0.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc1.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc2.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc3.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc4.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc5.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc6.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc7.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc8.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc9.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc10.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc11.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc12.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc13.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc14.Enabled = (enable == true && m_Schalt != null) ? true : false; 
			m_Button_SchaltFunc15.Enabled = (enable == true && m_Schalt != null) ? true : false; 
		}
		/// <summary>
		/// Value range of the dial. MainForm_Load sets it to 0..126, the same bounds the min and
		/// max buttons use.
		/// </summary>
		int m_GaugeFrom;
		int m_GaugeTo;
		private void Init_Gauge(int from, int to) 
		{
			m_GaugeFrom = from;
			m_GaugeTo = to;
			// Clicking the dial is the mouse route to setting the speed, through
			// m_PictureBox_Gauge_MouseDown.
			m_PictureBox_Gauge.MouseDown += new MouseEventHandler(m_PictureBox_Gauge_MouseDown);
		}
		private void DeInit_Gauge() 
		{
			m_PictureBox_Gauge.MouseDown -= new MouseEventHandler(m_PictureBox_Gauge_MouseDown);
		}
		/// <summary>
		/// Turns a click into a speed by measuring the angle around the bottom-centre point from
		/// the left horizontal. An angle of 0 maps to m_GaugeFrom and π maps to m_GaugeTo. It uses
		/// the control's size, which matches the stretched image.
		/// </summary>
		private int Gauge_Calculate_ValueFromPoint(Point point)
		{
			int deltaMax = (m_GaugeTo - m_GaugeFrom);

			decimal width = m_PictureBox_Gauge.Width;
			decimal height = m_PictureBox_Gauge.Height;
			// Acos(0) is π/2; pi is the half circle the dial covers from speed m_GaugeFrom to
			// m_GaugeTo.
			double halfPi = Math.Acos(0);
			double pi = halfPi * 2;

			double angle;
			int detectQuadrant;
			Point center = new Point((int)(width / 2), (int)height);
			int deltaX;
			int deltaY;

			// In the right half deltaX is negative, so Asin is negative and the angle exceeds π/2.
			// In the left half the angle stays at or below π/2. Only the square of deltaY is used,
			// so its sign makes no difference.
			if (point.X > center.X) 
			{
				detectQuadrant = 2;
				angle = halfPi;
				deltaX = center.X - point.X;
				deltaY = center.Y - point.Y;
			}
			else
			{
				detectQuadrant = 1;
				angle = 0;
				deltaX = center.X - point.X;
				deltaY = point.Y - center.Y;
			}
			double resRD = Math.Asin((double)deltaX / Math.Sqrt(deltaX * deltaX + deltaY * deltaY));
			if (detectQuadrant == 1)
			{
				angle += (halfPi - resRD);
			}
			else
			{
				angle = (halfPi - resRD);
			}
			// With the 215 x 124 dial the centre is (107, 124). A click at (214, 124) gives deltaX
			// -107, Asin(-1) = -π/2, angle π and value 126. A click at (0, 124) gives Asin(1) =
			// π/2, angle 0 and value 0. The cast truncates toward zero.
			return m_GaugeFrom + (int)(angle / pi * deltaMax);
		}
		private void RefreshGauge(int speedValue)
		{
			if (GaugeBaseImage == null) 
			{
				// The first image in the box is the designer's dial, so the base copy is taken
				// before any needle is drawn on it.
				GaugeBaseImage = (Image)m_PictureBox_Gauge.Image.Clone();
			}
			if (m_PictureBox_Gauge.Image != null)
			{
				// Each call creates a new image, so the one shown before is disposed here.
				m_PictureBox_Gauge.Image.Dispose();
			}
			int deltaMax = (m_GaugeTo - m_GaugeFrom);

			Image image = (Image)GaugeBaseImage.Clone();
			decimal width = image.Width;
			decimal height = image.Height;
			double halfPi = Math.Acos(0);
			double pi = halfPi * 2;

			// Example: speed 63 with range 0..126 gives π/2. That equals halfPi, so
			// it stays in quadrant 1 and the needle points straight up.
			double angle = pi * ((double)speedValue / deltaMax);
			double angle2;
			int detectQuadrant;

			// For example, speed 126 gives angle π and angle2 = π/2. Cos(0) = 1, so xAct becomes
			// -R after negation and the line ends at centre.X + R on the right. Speed 0 gives xAct
			// = R, and the line ends at the left. R is half the image width minus 25.
			if (angle > halfPi) 
			{
				detectQuadrant = 2;
				angle2 = angle - halfPi;
			}
			else
			{
				detectQuadrant = 1;
				angle2 = angle;
			}
			int xAct;
			int yAct;
			if (detectQuadrant == 2)
			{
				xAct = (int)(Math.Cos(halfPi - angle2) * ((int)(width / 2 - 25)));
				yAct = (int)(Math.Sin(halfPi - angle2) * ((int)(width / 2 - 25)));
				xAct = -xAct;
			}
			else
			{
				xAct = (int)(Math.Cos(angle2) * ((int)(width / 2 - 25)));
				yAct = (int)(Math.Sin(angle2) * ((int)(width / 2 - 25)));
			}
			// The pivot lies on the bottom edge. The line is drawn one pixel higher because y =
			// height is just outside the bitmap.
			Point center = new Point((int)(width / 2), (int)height);
			using (Graphics gr = Graphics.FromImage(image))
			{
				using (Pen pen = new Pen(Color.Black))
				{
					gr.DrawLine(pen, center.X, center.Y - 1, center.X - xAct, center.Y - yAct - 1);
				}
			}
			m_PictureBox_Gauge.Image = image;
		} 
		private void RefreshSchaltDisplay()
		{
			try
			{
				if (m_Schalt is CGObjects.ECoSSchaltartikel)
				{
					CGObjects.ECoSSchaltartikel s = (CGObjects.ECoSSchaltartikel)m_Schalt;

					// A switch article shows one button per state, at most four, and the current
					// state is lit in its own colour. For example, States 2 with State 1 shows
					// buttons 0 and 1, with 1 red and 0 grey.
					m_Button_SchaltFunc0.Visible = s.States > 0;
					m_Button_SchaltFunc1.Visible = s.States > 1;
					m_Button_SchaltFunc2.Visible = s.States > 2;
					m_Button_SchaltFunc3.Visible = s.States > 3;
					m_Button_SchaltFunc4.Visible = false;
					m_Button_SchaltFunc5.Visible = false;
					m_Button_SchaltFunc6.Visible = false;
					m_Button_SchaltFunc7.Visible = false;
					m_Button_SchaltFunc8.Visible = false;
					m_Button_SchaltFunc9.Visible = false;
					m_Button_SchaltFunc10.Visible = false;
					m_Button_SchaltFunc11.Visible = false;
					m_Button_SchaltFunc12.Visible = false;
					m_Button_SchaltFunc13.Visible = false;
					m_Button_SchaltFunc14.Visible = false;
					m_Button_SchaltFunc15.Visible = false;

					if (m_Button_SchaltFunc0.Visible == true) m_Button_SchaltFunc0.BackColor = s.State == 0 ? Color.LightGreen : Color.LightGray;
					if (m_Button_SchaltFunc1.Visible == true) m_Button_SchaltFunc1.BackColor = s.State == 1 ? Color.Red : Color.LightGray;
					if (m_Button_SchaltFunc2.Visible == true) m_Button_SchaltFunc2.BackColor = s.State == 2 ? Color.Yellow : Color.LightGray;
					if (m_Button_SchaltFunc3.Visible == true) m_Button_SchaltFunc3.BackColor = s.State == 3 ? Color.White : Color.LightGray;
				}
				else if (m_Schalt is CGObjects.ECoSS88)
				{
					CGObjects.ECoSS88 s = (CGObjects.ECoSS88)m_Schalt;

					// An S88 module shows one button per port, at most 16, each coloured by one
					// bit of State. For example, Ports 4 with State 5 (binary 0101) shows buttons
					// 0 to 3: 0 and 2 green, 1 and 3 red.
					m_Button_SchaltFunc0.Visible = s.Ports > 0;
					m_Button_SchaltFunc1.Visible = s.Ports > 1;
					m_Button_SchaltFunc2.Visible = s.Ports > 2;
					m_Button_SchaltFunc3.Visible = s.Ports > 3;
					m_Button_SchaltFunc4.Visible = s.Ports > 4;
					m_Button_SchaltFunc5.Visible = s.Ports > 5;
					m_Button_SchaltFunc6.Visible = s.Ports > 6;
					m_Button_SchaltFunc7.Visible = s.Ports > 7;
					m_Button_SchaltFunc8.Visible = s.Ports > 8;
					m_Button_SchaltFunc9.Visible = s.Ports > 9;
					m_Button_SchaltFunc10.Visible = s.Ports > 10;
					m_Button_SchaltFunc11.Visible = s.Ports > 11;
					m_Button_SchaltFunc12.Visible = s.Ports > 12;
					m_Button_SchaltFunc13.Visible = s.Ports > 13;
					m_Button_SchaltFunc14.Visible = s.Ports > 14;
					m_Button_SchaltFunc15.Visible = s.Ports > 15;

					if (m_Button_SchaltFunc0.Visible == true) m_Button_SchaltFunc0.BackColor = ((s.State >> 0 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc1.Visible == true) m_Button_SchaltFunc1.BackColor = ((s.State >> 1 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc2.Visible == true) m_Button_SchaltFunc2.BackColor = ((s.State >> 2 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc3.Visible == true) m_Button_SchaltFunc3.BackColor = ((s.State >> 3 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc4.Visible == true) m_Button_SchaltFunc4.BackColor = ((s.State >> 4 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc5.Visible == true) m_Button_SchaltFunc5.BackColor = ((s.State >> 5 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc6.Visible == true) m_Button_SchaltFunc6.BackColor = ((s.State >> 6 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc7.Visible == true) m_Button_SchaltFunc7.BackColor = ((s.State >> 7 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc8.Visible == true) m_Button_SchaltFunc8.BackColor = ((s.State >> 8 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc9.Visible == true) m_Button_SchaltFunc9.BackColor = ((s.State >> 9 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc10.Visible == true) m_Button_SchaltFunc10.BackColor = ((s.State >> 10 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc11.Visible == true) m_Button_SchaltFunc11.BackColor = ((s.State >> 11 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc12.Visible == true) m_Button_SchaltFunc12.BackColor = ((s.State >> 12 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc13.Visible == true) m_Button_SchaltFunc13.BackColor = ((s.State >> 13 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc14.Visible == true) m_Button_SchaltFunc14.BackColor = ((s.State >> 14 & 0x0001) == 1) ? Color.LightGreen : Color.Red;
					if (m_Button_SchaltFunc15.Visible == true) m_Button_SchaltFunc15.BackColor = ((s.State >> 15 & 0x0001) == 1) ? Color.LightGreen : Color.Red;

				}
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message);
			}
		}
		private void OnLokSpeedChangedInternalVoid(object sender, EventArgs args)
		{
			if (m_Lok != null) 
			{
				RefreshGauge(m_Lok.Speed);
			}
		}
		private void m_PictureBox_Gauge_MouseDown(object sender, MouseEventArgs e)
		{
			if (m_Lok != null) 
			{
				// Only the speed is set here. The needle moves when OnLokSpeedChangedInfo fires,
				// since that is the only caller path to RefreshGauge.
				m_Lok.Speed = Gauge_Calculate_ValueFromPoint(new Point(e.X, e.Y));
			}
		}

		#endregion ------------- Internal Functions ------------------

		/// <summary>
		/// These three handlers run on the UI thread through Invoke from the loco and switch
		/// callbacks below.
		/// </summary>
		private void OnRefreshLokInternalVoid(object sender, EventArgs args) 
		{
			RefreshLokDisplay(false);
		}
		private void OnRefreshLokFunctionInternalVoid(object sender, EventArgs args) 
		{
			RefreshLokDisplay(true);
		}
		private void OnRefreshSchaltInternalVoid(object sender, EventArgs args) 
		{
			RefreshSchaltDisplay();
		}
		private void m_ComboBox_Lok_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The previous loco is released first: its handlers are detached, and every function
			// control is unhooked, removed and disposed, so the old loco's events no longer reach
			// this form.
			if (m_Lok != null)
			{
				m_Lok.OnValueChanged -= new CGObjects.ECoSLok.OnValueChangedEvent(m_Lok_OnValueChanged);
				m_Lok.OnFunctionAdd -= new CGObjects.ECoSLok.OnFunctionAddEvent(m_Lok_OnFunctionAdd);

				if (m_FuncButtons != null)
				{
					foreach (object o in m_FuncButtons)
					{
						if (o != null)
						{
							if (o is PictureBox) 
							{
								((PictureBox)o).MouseDown -= new MouseEventHandler(this.m_Button_LokFunc_MouseDown);
								((PictureBox)o).MouseUp -= new MouseEventHandler(this.m_Button_LokFunc_MouseUp);
								((PictureBox)o).Visible = false;
								this.Controls.Remove((PictureBox)o);
								((PictureBox)o).Dispose();
							}
							else
							{
								((Button)o).Click -= new EventHandler(this.m_Button_LokFunc_Click);
								((Button)o).Visible = false;
								this.Controls.Remove((Button)o);
								((Button)o).Dispose();
							}
						}
					}
				}
				m_FuncButtons = null;
				m_Lok = null;
			}
			if (m_ComboBox_Lok.SelectedItem is CGObjects.ECoSLok) 
			{
				m_Lok = (CGObjects.ECoSLok)m_ComboBox_Lok.SelectedItem;
				// Handlers are attached before LoadFunctions, so any OnFunctionAdd raised while
				// loading already triggers a rebuild.
				m_Lok.OnValueChanged += new CGObjects.ECoSLok.OnValueChangedEvent(m_Lok_OnValueChanged);
				m_Lok.OnFunctionAdd += new CGObjects.ECoSLok.OnFunctionAddEvent(m_Lok_OnFunctionAdd);
				m_Lok.LoadFunctions();
				EnableControls(true);
				RefreshLokDisplay(true);
			}
		}
		private void m_Lok_OnValueChanged()
		{
			// A value change only recolours. m_Lok_OnFunctionAdd below rebuilds the function
			// controls.
			this.Invoke(new EventHandler(OnRefreshLokInternalVoid));
		}
		private void m_Lok_OnFunctionAdd()
		{
			this.Invoke(new EventHandler(OnRefreshLokFunctionInternalVoid));
		}
		private void m_Button_Stop_Click(object sender, System.EventArgs e)
		{
			Stop();
		}
		private void m_Button_Dir_Click(object sender, System.EventArgs e)
		{
			// The button's text and colour follow only when OnValueChanged leads to
			// RefreshLokDisplay.
			m_Lok.DirectionBackwards = !m_Lok.DirectionBackwards;
		}
		private void m_Button_Exit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Empty until MainForm_Load sets it. Every func_*.png path in RefreshLokFuncButtons and
		/// RefreshLokDisplay is built from it.
		/// </summary>
		private string m_ProgPath = "";
		/// <summary>
		/// CodeBase is a file URI, so its local path gives the program folder, where host.ini and
		/// the icons are looked up.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			// Appends " v.<major>.<minor>" of the executing assembly to the designer title.
			this.Text =
				string.Format("{0} v.{1}.{2}",
				this.Text,
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major,
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor);
			m_ProgPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
			// The form starts disconnected: everything is disabled, and SetButtonStats labels the
			// button Init and turns STOP off.
			EnableControls(false);
			SetButtonStats();

			Init_Gauge(0, 126);

			try
			{
				string iniPath = System.IO.Path.Combine(m_ProgPath, "host.ini");
				m_Ini = new CalbeDor.INIFile(iniPath);
				if (m_Ini != null)
				{
					// Reads key IP in section ECOS. A missing key, a failed read and the null
					// branch all fall back to the same built-in address.
					m_Label_IP.Text = m_Ini.GetKey("ECOS", "IP", "192.168.0.102");
				}
				else
				{
					m_Label_IP.Text = "192.168.0.102";
				}
			}
			catch
			{
				m_Label_IP.Text = "192.168.0.102";
			}
		}

        /// <summary>
        /// Kept for KranControlForm, which receives it together with the controller.
        /// </summary>
        private CalbeDor.INIFile m_Ini;
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// No (Button2) is the default, so pressing Enter keeps the application open. Only Yes
			// goes on to ECOS_Deinit.
			if (MessageBox.Show("Soll die Anwendung beendet werden?", "Frage", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
			{
				e.Cancel = true;
				return;
			}
			ECOS_Deinit();
		}

		private void m_Button_Init_Click(object sender, System.EventArgs e)
		{
			try
			{
				try
				{
					// Everything is disabled before DoEvents, and ECOS_Init pumps messages while
					// it waits. These disables keep a second Init, Exit or Kran click from running
					// during the connect.
					EnableControls(false);
					m_Button_Init.Enabled = false;
					m_Button_Exit.Enabled = false;
					m_Button_Kran.Enabled = false;
					Application.DoEvents();

					Cursor.Current = Cursors.WaitCursor;
					// The same button connects or disconnects depending on the current state.
					if (!ECOS_Connected())
					{
						if (ECOS_Init())
						{
							m_ComboBox_Lok.Items.Clear();
							if (m_ECoSControl.ECoSLokList != null) 
							{
								foreach (CGObjects.ECoSLok l in m_ECoSControl.ECoSLokList) 
								{
									m_ComboBox_Lok.Items.Add(l);
								}
							}
							if (m_ComboBox_Lok.Items.Count > 0)
							{
								// Setting index 0 raises SelectedIndexChanged, which picks the
								// first loco and builds its controls.
								m_ComboBox_Lok.SelectedIndex = 0;
							}
							
							m_ComboBox_Schalt.Items.Clear();
							if (m_ECoSControl.ECoSSchaltartikelList != null) 
							{
								foreach (CGObjects.ECoSSchaltartikel sa in m_ECoSControl.ECoSSchaltartikelList) 
								{
									m_ComboBox_Schalt.Items.Add(sa);
								}
							}
							// Switch articles and S88 modules share one combo, with switch
							// articles first. The selection handler tells them apart by type.
							if (m_ECoSControl.ECoSS88List != null)
							{
								foreach (CGObjects.ECoSS88 sa in m_ECoSControl.ECoSS88List) 
								{
									m_ComboBox_Schalt.Items.Add(sa);
								}
							}
							if (m_ComboBox_Schalt.Items.Count > 0)
							{
								m_ComboBox_Schalt.SelectedIndex = 0;
							}
						}
					}
					else
					{
						ECOS_Deinit();
					}
				}
				catch (Exception exp)
				{
					MessageBox.Show(exp.Message);
				}
			}
			finally
			{
				m_Button_Init.Enabled = true;
				m_Button_Exit.Enabled = true;
				// Kran is usable only while connected. SetButtonStats updates the Init label and
				// STOP button for whichever way the click went.
				m_Button_Kran.Enabled = ECOS_Connected();
				SetButtonStats();
				Cursor.Current = Cursors.Default;
			}
		}

		private void m_Button_GlobalStop_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Flips the controller's global stop. Any exception, such as with no controller,
				// is swallowed, and the buttons are refreshed anyway.
				ECoSControl.Stopped = !ECoSControl.Stopped;
			}
			catch (Exception)
			{
			}
			finally
			{
					SetButtonStats();
			}
		}

		private void m_ComboBox_Schalt_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The previous selection's handler is detached according to its type before the new
			// one is stored.
			if (m_Schalt != null)
			{
				if (m_Schalt is CGObjects.ECoSSchaltartikel)
				{
					((CGObjects.ECoSSchaltartikel)m_Schalt).OnValueChanged -= new CGObjects.ECoSSchaltartikel.OnValueChangedEvent(m_Schalt_OnValueChanged);
				}
				else if (m_Schalt is CGObjects.ECoSS88)
				{
					((CGObjects.ECoSS88)m_Schalt).OnStateChanged -= new CGObjects.ECoSS88.OnStateChangedEvent(m_Schalt_OnStateChanged);
				}
				m_Schalt = null;
			}
			if (m_ComboBox_Schalt.SelectedItem is CGObjects.ECoSSchaltartikel)
			{
				m_Schalt = m_ComboBox_Schalt.SelectedItem;
				((CGObjects.ECoSSchaltartikel)m_Schalt).OnValueChanged += new CGObjects.ECoSSchaltartikel.OnValueChangedEvent(m_Schalt_OnValueChanged);
				// EnableControls runs after m_Schalt is set, so the switch buttons are enabled for
				// the new selection.
				EnableControls(true);
				RefreshSchaltDisplay();
			}
			else if (m_ComboBox_Schalt.SelectedItem is CGObjects.ECoSS88)
			{
				m_Schalt = m_ComboBox_Schalt.SelectedItem;
				((CGObjects.ECoSS88)m_Schalt).OnStateChanged += new CGObjects.ECoSS88.OnStateChangedEvent(m_Schalt_OnStateChanged);
				EnableControls(true);
				RefreshSchaltDisplay();
			}
		}
		private void m_Schalt_OnValueChanged()
		{
			this.Invoke(new EventHandler(OnRefreshSchaltInternalVoid));
		}
		private void m_Schalt_OnStateChanged(int id, int stateOld, int stateNew)
		{
			this.Invoke(new EventHandler(OnRefreshSchaltInternalVoid));
		}
		private void m_Button_SchaltFunc_Click(object sender, System.EventArgs e)
		{
			// Only switch articles respond: buttons 0 to 3 set that state number. Any other
			// button, and every button for an S88 module, does nothing.
			if (m_Schalt is CGObjects.ECoSSchaltartikel)
			{
				int setState = -1;
				if (sender == m_Button_SchaltFunc0) setState = 0;
				else if (sender == m_Button_SchaltFunc1) setState = 1;
				else if (sender == m_Button_SchaltFunc2) setState = 2;
				else if (sender == m_Button_SchaltFunc3) setState = 3;
				if (setState != -1)
				{
					((CGObjects.ECoSSchaltartikel)m_Schalt).State = setState;
				}
			}
		}
		/// <summary>
		/// Function ID per slot, or -1 for an empty slot. It has the same length and indices as
		/// m_FuncButtons.
		/// </summary>
		private int[] m_FunctionId;
		/// <summary>
		/// Each slot holds either a PictureBox or a Button, so users test the type before casting.
		/// </summary>
		private object[] m_FuncButtons;
		private Point[] m_FuncPositions;
		private void m_Button_LokFunc_MouseDown(object sender, MouseEventArgs e)
		{
			// Array.IndexOf finds the slot of the pressed control. -1 means the control is not in
			// the current set, and the press is ignored.
			int iBtn = Array.IndexOf(m_FuncButtons, sender, 0, m_FuncButtons.Length);
			if (iBtn == -1) return;
			if (
				m_FunctionId != null && 
				m_FunctionId.Length > iBtn && 
				m_FunctionId[iBtn] != -1 && 
				m_Lok.Functions[m_FunctionId[iBtn]] != null && 
				m_Lok.Functions[m_FunctionId[iBtn]].Symbol != 0)
			{
				m_Lok.Functions[m_FunctionId[iBtn]].Setting = !m_Lok.Functions[m_FunctionId[iBtn]].Setting;
			}
		}
		private void m_Button_LokFunc_MouseUp(object sender, MouseEventArgs e)
		{
			int iBtn = Array.IndexOf(m_FuncButtons, sender, 0, m_FuncButtons.Length);
			if (iBtn == -1) return;
			// For a function of Type "moment", releasing the mouse switches it off again, so it
			// stays on only while the icon is held. Other types keep the state MouseDown gave
			// them.
			if (
				m_FunctionId != null && 
				m_FunctionId.Length > iBtn && 
				m_FunctionId[iBtn] != -1 && 
				m_Lok.Functions[m_FunctionId[iBtn]] != null && 
				m_Lok.Functions[m_FunctionId[iBtn]].Symbol != 0 &&
				m_Lok.Functions[m_FunctionId[iBtn]].Type == "moment")
			{
				m_Lok.Functions[m_FunctionId[iBtn]].Setting = false;
			}
		}
		private void m_Button_LokFunc_Click(object sender, EventArgs e)
		{
			// Plain Button slots toggle on each click. They have no MouseUp handler, so nothing
			// here releases a "moment" function.
			int iBtn = Array.IndexOf(m_FuncButtons, sender, 0, m_FuncButtons.Length);
			if (iBtn == -1) return;
			if (
				m_FunctionId != null && 
				m_FunctionId.Length > iBtn && 
				m_FunctionId[iBtn] != -1 && 
				m_Lok.Functions[m_FunctionId[iBtn]] != null && 
				m_Lok.Functions[m_FunctionId[iBtn]].Symbol != 0)
			{
				m_Lok.Functions[m_FunctionId[iBtn]].Setting = !m_Lok.Functions[m_FunctionId[iBtn]].Setting;
			}
		}
		private void m_Button_Min_Click(object sender, EventArgs e)
		{
			if (m_Lok != null)
			{
				// 0 and 126 are the bounds the gauge is given in MainForm_Load.
				m_Lok.Speed = 0;
			}
		}
		private void m_Button_Max_Click(object sender, EventArgs e)
		{
			if (m_Lok != null)
			{
				m_Lok.Speed = 126;
			}
		}

		public void OnGlobalHotkeyEvent(object sender, KeyEventArgs keyEventArgs)
		{
			// Up and Down change the speed by 8 per press, Left and Right set the direction, and
			// Return stops the loco. Handled is set for these keys even with no loco selected, and
			// any limit on Speed is left to the loco object.
			if (keyEventArgs.KeyCode == Keys.Up)
			{
				keyEventArgs.Handled = true;
				if (m_Lok != null) 
				{
					m_Lok.Speed += 8;
				}
			}
			else if (keyEventArgs.KeyCode == Keys.Down) 
			{
				keyEventArgs.Handled = true;
				if (m_Lok != null) 
				{
					m_Lok.Speed -= 8;
				}
			}
			else if (keyEventArgs.KeyCode == Keys.Left)
			{
				keyEventArgs.Handled = true;
				if (m_Lok != null) 
				{
					m_Lok.DirectionBackwards = true;
				}
			}
			else if (keyEventArgs.KeyCode == Keys.Right)
			{
				keyEventArgs.Handled = true;
				if (m_Lok != null) 
				{
					m_Lok.DirectionBackwards = false;
				}
			}
			else if (keyEventArgs.KeyCode == Keys.Return)
			{
				keyEventArgs.Handled = true;
				if (m_Lok != null) 
				{
					m_Lok.Stop();
				}
			}
		}

		private void m_Button_Kran_Click(object sender, EventArgs e)
		{
			KranControlForm form = null;
			try
			{
				// The dialog shares the INI file and the controller. The form is disposed in
				// finally whether or not ShowDialog threw.
				form = new KranControlForm(m_Ini, m_ECoSControl);
				form.ShowDialog();
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message);
			}
			finally
			{
				if (form != null) form.Dispose();
			}
		}
	}
}
