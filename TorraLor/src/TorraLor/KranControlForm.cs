/*
 * Lets the user steer up to five cranes, each driven through two decoder objects found by
 * description in the controller's ECoSLokList. The constructor fills the crane list from the INI
 * file, and selecting an entry runs Initialize, which rebinds m_LokB, m_LokH, the four axis
 * identifiers and the function identifier for that crane. Slider moves and function-button clicks
 * go through ChangeSetting, which reads an identifier such as "B1-" to choose the decoder, a
 * function number and a direction. Decoders report function changes back to recolour the button,
 * so their handlers are detached before each rebinding and in Dispose.
 */
using System;
using System.Windows.Forms;

namespace TorraLor
{
	/// <summary>
	/// Zusammenfassung für KranControlForm.
	/// </summary>
	public class KranControlForm : Form
	{
		//	INI-Datei
		private CalbeDor.INIFile m_Ini = null;

		//	Loks
		private CGObjects.ECoSLok m_LokB = null;
		private CGObjects.ECoSLok m_LokH = null;
		
		/// <summary>
		/// Identifier format, as ChangeSetting reads it: a first char of 'B' means m_LokB and any
		/// other char means m_LokH. The second char is a single digit. For axes, an optional third
		/// char '-' reverses direction. An empty string means the control is unused and hidden.
		/// </summary>
		private string m_LokAchseX1 = "";
		private string m_LokAchseY1 = "";
		private string m_LokAchseX2 = "";
		private string m_LokAchseY2 = "";
		private string m_LokFunktion = "";

		/// <summary>
		/// Supplies the ECoSLokList that Initialize searches for the decoders named in the INI
		/// file.
		/// </summary>
		private CGController.CGControl m_ECoSControl = null;
		
		/// <summary>
		/// Each slider runs from -10 to the TrackBar default maximum of 10, with 0 as the neutral
		/// middle that Stop returns to.
		/// </summary>
		private System.Windows.Forms.TrackBar m_TrackBar1;
		private System.Windows.Forms.TrackBar m_TrackBar2;
		private System.Windows.Forms.TrackBar m_TrackBar3;
		private System.Windows.Forms.TrackBar m_TrackBar4;
		private System.Windows.Forms.Button m_Button_Stop;
		private System.Windows.Forms.Button m_Button_Funktion;
		private System.Windows.Forms.Label m_Label1;
		private System.Windows.Forms.Label m_Label3;
		private System.Windows.Forms.Label m_Label4;
		private System.Windows.Forms.Label m_Label2;
		private System.Windows.Forms.ComboBox m_ComboBox_Kran;

		public KranControlForm(CalbeDor.INIFile ini, CGController.CGControl ecosControl)
		{
			m_Ini = ini;
			m_ECoSControl = ecosControl;

			//
			// Erforderlich für die Unterstützung des Windows Form-Designer
			//
			InitializeComponent();

			//	Zug initialisieren
			if (Init_Global() == true)
				m_ComboBox_Kran.SelectedIndex = 0;
		}
				
		/// <summary>
		/// Always adds exactly five entries, from section KRAN_n, key NAME, with "KRAN n" as the
		/// default. Because it returns true, the constructor selects index 0, and that raises
		/// SelectedIndexChanged and runs Initialize(0).
		/// </summary>
		private bool Init_Global()
		{
			bool Ret = true;

			for (int i = 0; i < 5; i++)
				m_ComboBox_Kran.Items.Add(m_Ini.GetKey(String.Format("KRAN_{0}", i+1), "NAME", String.Format("KRAN {0}", i+1)));

			return Ret;
		}

		/// <summary>
		/// The combo index is zero-based and the INI sections are numbered from 1, so index 0 reads
		/// section Kran_1.
		/// </summary>
		private bool Initialize(int index)
		{
			//	Events detachen
			if (m_LokB != null)
				m_LokB.OnLokFunctionSettingChanged -= new CGObjects.ECoSLok.OnLokFunctionSettingChangedEvent(m_LokB_OnLokFunctionSettingChanged);

			// Detaching has to happen before m_LokB and m_LokH are overwritten. Otherwise the old
			// decoders keep calling into this form, and the button would react to a crane that is
			// no longer selected.
			if (m_LokH != null)
				m_LokH.OnLokFunctionSettingChanged -= new CGObjects.ECoSLok.OnLokFunctionSettingChangedEvent(m_LokH_OnLokFunctionSettingChanged);

			m_Label1.Text = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseX1Text", "Achse X1");
			m_Label2.Text = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseY1Text", "Achse Y1");
			m_Label3.Text = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseX2Text", "Achse X2");
			m_Label4.Text = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseY2Text", "Achse Y2");

			// If the setting is empty or no decoder matches, the crane has no m_LokB (nor m_LokH
			// below), so it never drives the decoder of the previously selected crane.
			m_LokB = null;
			m_LokH = null;
			// Takes the first decoder whose DescriptionNative matches the setting exactly.
			// LoadFunctions is called only on that match, so Functions can be filled before the
			// colour check below reads it.
			string t = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "LokB", "");
			if (t != "")
				foreach (CGObjects.ECoSLok loc in m_ECoSControl.ECoSLokList)
					if (loc.DescriptionNative == t)
					{
						m_LokB = loc;
						m_LokB.LoadFunctions();					
						break;
					}
			
			t = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "LokH", "");
			if (t != "")
				foreach (CGObjects.ECoSLok loc in m_ECoSControl.ECoSLokList)
					if (loc.DescriptionNative == t)
					{
						m_LokH = loc;
						m_LokH.LoadFunctions();					
						break;
					}

			//	Achsen initialisieren
			m_LokAchseX1 = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseX1", "");
			// An axis with no decoder identifier is hidden along with its label; its ValueChanged
			// (Stop resets every slider) then sends nothing, see ChangeSetting.
			m_TrackBar1.Visible = m_LokAchseX1 != "";
			m_Label1.Visible = m_LokAchseX1 != "";
			m_LokAchseY1 = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseY1", "");
			m_TrackBar2.Visible = m_LokAchseY1 != "";
			m_Label2.Visible = m_LokAchseY1 != "";
			m_LokAchseX2 = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseX2", "");
			m_TrackBar3.Visible = m_LokAchseX2 != "";
			m_Label3.Visible = m_LokAchseX2 != "";
			m_LokAchseY2 = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "AchseY2", "");
			m_TrackBar4.Visible = m_LokAchseY2 != "";
			m_Label4.Visible = m_LokAchseY2 != "";
			// An empty function identifier hides the button, so its click can never reach
			// ChangeSetting with "".
			m_LokFunktion = m_Ini.GetKey(String.Format("Kran_{0}", index+1), "Funktion", "");
			m_Button_Funktion.Visible = m_LokFunktion != "";

			//	Events attachen
			if (m_LokB != null)
				m_LokB.OnLokFunctionSettingChanged += new CGObjects.ECoSLok.OnLokFunctionSettingChangedEvent(m_LokB_OnLokFunctionSettingChanged);

			// Handlers are attached only to decoders that were found, so a missing decoder raises
			// no button updates.
			if (m_LokH != null)
				m_LokH.OnLokFunctionSettingChanged += new CGObjects.ECoSLok.OnLokFunctionSettingChangedEvent(m_LokH_OnLokFunctionSettingChanged);

			//	Funktionen 
			if (m_LokFunktion == "H0")
				m_Button_Funktion.BackColor = m_LokH != null && m_LokH.Functions != null && m_LokH.Functions.Length > 0 && m_LokH.Functions[0].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "H1")
				m_Button_Funktion.BackColor = m_LokH != null && m_LokH.Functions != null && m_LokH.Functions.Length > 1 && m_LokH.Functions[1].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "H2")
				m_Button_Funktion.BackColor = m_LokH != null && m_LokH.Functions != null && m_LokH.Functions.Length > 2 && m_LokH.Functions[2].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "H3")
				m_Button_Funktion.BackColor = m_LokH != null && m_LokH.Functions != null && m_LokH.Functions.Length > 3 && m_LokH.Functions[3].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "H4")
				m_Button_Funktion.BackColor = m_LokH != null && m_LokH.Functions != null && m_LokH.Functions.Length > 4 && m_LokH.Functions[4].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "B0")
				m_Button_Funktion.BackColor = m_LokB != null && m_LokB.Functions != null && m_LokB.Functions.Length > 0 && m_LokB.Functions[0].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "B1")
				m_Button_Funktion.BackColor = m_LokB != null && m_LokB.Functions != null && m_LokB.Functions.Length > 1 && m_LokB.Functions[1].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "B2")
				m_Button_Funktion.BackColor = m_LokB != null && m_LokB.Functions != null && m_LokB.Functions.Length > 2 && m_LokB.Functions[2].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "B3")
				m_Button_Funktion.BackColor = m_LokB != null && m_LokB.Functions != null && m_LokB.Functions.Length > 3 && m_LokB.Functions[3].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (m_LokFunktion == "B4")
				m_Button_Funktion.BackColor = m_LokB != null && m_LokB.Functions != null && m_LokB.Functions.Length > 4 && m_LokB.Functions[4].Setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			
			// Sets the starting colour from the current state of the chosen function: LightGreen
			// when it is on, LightGray when it is off or when the decoder or that array slot is
			// missing. For example, "H2" with m_LokH.Functions[2].Setting true gives green.
			return true;
		}

		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			//	Events detachen
			if (m_LokB != null)
				m_LokB.OnLokFunctionSettingChanged -= new CGObjects.ECoSLok.OnLokFunctionSettingChangedEvent(m_LokB_OnLokFunctionSettingChanged);

			// Removing with a new delegate instance works because delegates with the same target
			// and method compare equal. This unhooks the form from decoders that outlive it.
			if (m_LokH != null)
				m_LokH.OnLokFunctionSettingChanged -= new CGObjects.ECoSLok.OnLokFunctionSettingChangedEvent(m_LokH_OnLokFunctionSettingChanged);

			base.Dispose( disposing );
		}

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor bearbeitet werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_TrackBar1 = new System.Windows.Forms.TrackBar();
			this.m_TrackBar2 = new System.Windows.Forms.TrackBar();
			this.m_TrackBar3 = new System.Windows.Forms.TrackBar();
			this.m_TrackBar4 = new System.Windows.Forms.TrackBar();
			this.m_Button_Stop = new System.Windows.Forms.Button();
			this.m_Button_Funktion = new System.Windows.Forms.Button();
			this.m_Label1 = new System.Windows.Forms.Label();
			this.m_Label3 = new System.Windows.Forms.Label();
			this.m_Label4 = new System.Windows.Forms.Label();
			this.m_Label2 = new System.Windows.Forms.Label();
			this.m_ComboBox_Kran = new System.Windows.Forms.ComboBox();
			// 
			// m_TrackBar1
			// 
			this.m_TrackBar1.LargeChange = 1;
			this.m_TrackBar1.Location = new System.Drawing.Point(40, 248);
			this.m_TrackBar1.Minimum = -10;
			this.m_TrackBar1.Size = new System.Drawing.Size(200, 42);
			this.m_TrackBar1.ValueChanged += new System.EventHandler(this.m_TrackBar1_ValueChanged);
			// 
			// m_TrackBar2
			// 
			this.m_TrackBar2.LargeChange = 1;
			this.m_TrackBar2.Location = new System.Drawing.Point(16, 40);
			this.m_TrackBar2.Minimum = -10;
			this.m_TrackBar2.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.m_TrackBar2.Size = new System.Drawing.Size(42, 240);
			this.m_TrackBar2.ValueChanged += new System.EventHandler(this.m_TrackBar2_ValueChanged);
			// 
			// m_TrackBar3
			// 
			this.m_TrackBar3.LargeChange = 1;
			this.m_TrackBar3.Location = new System.Drawing.Point(104, 48);
			this.m_TrackBar3.Minimum = -10;
			this.m_TrackBar3.Size = new System.Drawing.Size(136, 42);
			this.m_TrackBar3.ValueChanged += new System.EventHandler(this.m_TrackBar3_ValueChanged);
			// 
			// m_TrackBar4
			// 
			this.m_TrackBar4.LargeChange = 1;
			this.m_TrackBar4.Location = new System.Drawing.Point(56, 88);
			this.m_TrackBar4.Minimum = -10;
			this.m_TrackBar4.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.m_TrackBar4.Size = new System.Drawing.Size(42, 144);
			this.m_TrackBar4.ValueChanged += new System.EventHandler(this.m_TrackBar4_ValueChanged);
			// 
			// m_Button_Stop
			// 
			this.m_Button_Stop.Location = new System.Drawing.Point(128, 112);
			this.m_Button_Stop.Size = new System.Drawing.Size(56, 48);
			this.m_Button_Stop.Text = "Stop";
			this.m_Button_Stop.Click += new System.EventHandler(this.m_Button_Stop_Click);
			// 
			// m_Button_Funktion
			// 
			this.m_Button_Funktion.Location = new System.Drawing.Point(104, 184);
			this.m_Button_Funktion.Size = new System.Drawing.Size(112, 24);
			this.m_Button_Funktion.Text = "Licht/Magnet";
			this.m_Button_Funktion.Click += new System.EventHandler(this.m_Button_Func_Click);
			// 
			// m_Label1
			// 
			this.m_Label1.Location = new System.Drawing.Point(48, 232);
			this.m_Label1.Size = new System.Drawing.Size(184, 16);
			this.m_Label1.Text = "Achse X1";
			this.m_Label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// m_Label3
			// 
			this.m_Label3.Location = new System.Drawing.Point(112, 32);
			this.m_Label3.Size = new System.Drawing.Size(120, 16);
			this.m_Label3.Text = "Achse X2";
			this.m_Label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// m_Label4
			// 
			this.m_Label4.Location = new System.Drawing.Point(56, 80);
			this.m_Label4.Size = new System.Drawing.Size(168, 16);
			this.m_Label4.Text = "Achse Y2";
			// 
			// m_Label2
			// 
			this.m_Label2.Location = new System.Drawing.Point(8, 24);
			this.m_Label2.Size = new System.Drawing.Size(88, 16);
			this.m_Label2.Text = "Achse Y1";
			// 
			// m_ComboBox_Kran
			// 
			this.m_ComboBox_Kran.Location = new System.Drawing.Point(8, 0);
			this.m_ComboBox_Kran.Size = new System.Drawing.Size(224, 21);
			this.m_ComboBox_Kran.SelectedIndexChanged += new System.EventHandler(this.m_ComboBox_Kran_SelectedIndexChanged);
			// 
			// KranControlForm
			// 
			this.ClientSize = new System.Drawing.Size(234, 295);
			this.Controls.Add(this.m_ComboBox_Kran);
			this.Controls.Add(this.m_Label2);
			this.Controls.Add(this.m_Label4);
			this.Controls.Add(this.m_Label3);
			this.Controls.Add(this.m_Label1);
			this.Controls.Add(this.m_Button_Funktion);
			this.Controls.Add(this.m_Button_Stop);
			this.Controls.Add(this.m_TrackBar4);
			this.Controls.Add(this.m_TrackBar3);
			this.Controls.Add(this.m_TrackBar2);
			this.Controls.Add(this.m_TrackBar1);
			this.Text = "Kran";

		}

		//	Achse X1 verändert
		private void m_TrackBar1_ValueChanged(object sender, EventArgs e)
		{
			// The four axis handlers pass function=false, which makes ChangeSetting cast sender to
			// TrackBar; that cast holds only for these slider events.
			ChangeSetting(m_LokAchseX1, sender, false);
		}

		//	Achse Y1 verändert
		private void m_TrackBar2_ValueChanged(object sender, 
			EventArgs e)
		{
			ChangeSetting(m_LokAchseY1, sender, false);
		}

		//	Achse X2 verändert
		private void m_TrackBar3_ValueChanged(object sender, 
			EventArgs e)
		{
			ChangeSetting(m_LokAchseX2, sender, false);
		}

		//	Achse Y2 verändert
		private void m_TrackBar4_ValueChanged(object sender, 
			EventArgs e)
		{
			ChangeSetting(m_LokAchseY2, sender, false);
		}

		//	Funktion gedrückt
		private void m_Button_Func_Click(object sender, 
			EventArgs e)
		{
			// Passing true makes ChangeSetting toggle the numbered function rather than compute a
			// speed.
			ChangeSetting(m_LokFunktion, sender, true);
			
		}

		//	STOP gedrückt
		private void m_Button_Stop_Click(object sender, 
			EventArgs e)
		{
			// Setting a slider that is not already at 0 raises its ValueChanged, which sends speed
			// 0 through ChangeSetting. A slider already at 0 raises nothing, so the direct Speed =
			// 0 below stops both decoders in every case.
			m_TrackBar1.Value = 0;
			m_TrackBar2.Value = 0;
			m_TrackBar3.Value = 0;
			m_TrackBar4.Value = 0;
			if (m_LokB != null)
				m_LokB.Speed = 0;
			if (m_LokH != null)
				m_LokH.Speed = 0;
		}

		//	Lok-Funktionsänderung
		private void m_LokB_OnLokFunctionSettingChanged(int id, bool setting)
		{
			// Recolours the button only when the reported id is the function the configured "Bn"
			// identifier names; other ids and H identifiers are ignored.
			if (m_LokFunktion == null || m_LokFunktion.Length < 2)
				return;

			if (id == 0 && m_LokFunktion == "B0")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 1 && m_LokFunktion == "B1")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 2 && m_LokFunktion == "B2")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 3 && m_LokFunktion == "B3")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 4 && m_LokFunktion == "B4")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
		}

		//	Lok-Funktionsänderung
		private void m_LokH_OnLokFunctionSettingChanged(int id, bool setting)
		{
			// Same as the B handler, but for identifiers "H0" to "H4" on m_LokH.
			if (m_LokFunktion == null || m_LokFunktion.Length < 2)
				return;

			if (id == 0 && m_LokFunktion == "H0")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 1 && m_LokFunktion == "H1")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 2 && m_LokFunktion == "H2")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 3 && m_LokFunktion == "H3")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
			else if (id == 4 && m_LokFunktion == "H4")
				m_Button_Funktion.BackColor = setting == true ? System.Drawing.Color.LightGreen : System.Drawing.Color.LightGray;
		}

		//	Funktion/Achseseinstellung ändern
		private void ChangeSetting(string identifier, object sender, bool function)
		{
			// An empty identifier names no axis: nothing is sent. A malformed one ("B", "Bx") makes
			// Substring or the parse throw; the catch turns that into a message box instead of a
			// crash.
			if (identifier == "")
				return;
			try
			{
				// Only an upper-case 'B' chooses m_LokB. Any other first char, including 'b',
				// chooses m_LokH, which may be null; in that case nothing is sent.
				CGObjects.ECoSLok l = identifier[0] == 'B' ? m_LokB : m_LokH;
				// Funktionsnummer holen
				int funcNr = int.Parse(identifier.Substring(1, 1));
				// Funktionsinfo
				if (l != null)
				{
					if (function == true)
					{
						// Toggles only when the array is long enough, so "H7" on a decoder with
						// five functions does nothing.
						if (l.Functions != null && l.Functions.Length > funcNr && l.Functions[funcNr] != null)
							l.Functions[funcNr].Setting = !l.Functions[funcNr].Setting;
					}
					else
					{
						// Achse
						if (funcNr != 0) // wenn Funktionsnummer != 0, Änderung der Funktionsbits
						{
							// Numbers 1 to 4 switch on exactly one of functions 1 to 4 and clear
							// the other three, so "H2" sets F2 on and F1, F3 and F4 off. Number 0
							// leaves them alone, and 5 to 9 clear all four.
							if (l.Functions != null && l.Functions.Length > 1 && l.Functions[1] != null) 
								l.Functions[1].Setting = funcNr == 1 ? true : false;
							if (l.Functions != null && l.Functions.Length > 2 && l.Functions[2] != null) 
								l.Functions[2].Setting = funcNr == 2 ? true : false;
							if (l.Functions != null && l.Functions.Length > 3 && l.Functions[3] != null) 
								l.Functions[3].Setting = funcNr == 3 ? true : false;
							if (l.Functions != null && l.Functions.Length > 4 && l.Functions[4] != null) 
								l.Functions[4].Setting = funcNr == 4 ? true : false;
						}

						// Geschwindigkeit
						int speed = (int)(((TrackBar)sender).Value * 12.6);
						// Richtung
						if (identifier.Length > 2 && identifier[2] == '-')
							speed *=  -1;

						// The sign becomes the direction and the magnitude the speed. For example,
						// "B1-" at slider value 5 gives -63, so the decoder runs backwards at
						// speed 63.
						l.DirectionBackwards = speed < 0 ? true : false;
						l.Speed = Math.Abs(speed);
					}
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.Message);
			}
		}

		private void m_ComboBox_Kran_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Any exception from Initialize is discarded, so a failing crane setup leaves the
			// controls as far as Initialize got.
			try
			{
				Initialize(m_ComboBox_Kran.SelectedIndex);
			}
			catch
			{
			}		
		}
	}
}
