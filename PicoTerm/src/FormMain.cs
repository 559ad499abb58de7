using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using System.IO;

namespace PicoTerm
{
	// M A I N   F O R M
	// =================

	public class FormMain : System.Windows.Forms.Form
	{
		// M A I N   V I E W
		// -----------------

		private System.Windows.Forms.PictureBox pbTerm;

		// S C R E E N   B U F F E R
		// ---------------------
		private const	 int CharWidth	=  9;
		private const	 int CharHeight	= 16;
		private string[] Buffer;
		private int      BufPosPut;
		private int      LineCount;
		private int      ScreenHeight;

		// M A I N   M E N U
		// -----------------
		private System.Windows.Forms.ToolBar				tbMain;
		private System.Windows.Forms.VScrollBar				sbTerm;
		private System.Windows.Forms.ToolBarButton			tbbExport;
		private System.Windows.Forms.ToolBarButton			tbbClose;

		// C U R S O R
		// -----------
		private int  CursorPosX;
		private bool CursorIsOn;

		// R E C E I V E   B U F F E R
		// ---------------------------
		private byte[] RXBuffer;

		// C U R R E N T   P O R T   S E T T I N G S
		// -----------------------------------------
		private FormSettings.PortInfo PortInfo;

		// T I M E R S
		// -----------
		private System.Windows.Forms.Timer tMain;
		private System.Windows.Forms.Timer tCursor;

		// S T A T U S   B A R
		// -------------------
		private System.Windows.Forms.StatusBar sbMain;
		private System.Windows.Forms.StatusBarPanel stbpStatus;
		private System.Windows.Forms.StatusBarPanel stbpPort;
		private System.Windows.Forms.ToolBarButton tbbOpen;
		private System.Windows.Forms.ToolBarButton tbbSettings;
		private System.Windows.Forms.StatusBarPanel stbpParas;
		private System.Windows.Forms.ImageList ilMain;

		// F O R M   S E T T I N G S
		// -------------------------
		private FormSettings FSettings;

		// O F F   S C R E E N   D R A W I N G
		// -----------------------------------
		private Bitmap offScreenBitmap;

		private System.Windows.Forms.ToolBarButton tbbClear;
		private System.ComponentModel.IContainer components;
		private System.IO.Ports.SerialPort COMPort;
		private System.Windows.Forms.ToolBarButton tbbHex;
		private System.Windows.Forms.ContextMenuStrip cmsTerm;
		private System.Windows.Forms.ToolStripMenuItem copyLineToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;

		// T E R M I N A L   F O N T
		// -------------------------
		private Font FontTerm;

		// M A I N   E V E N T   L O O P   D E F I N I T I O N
		// ===================================================

		[STAThread]
		static void Main() 
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormMain());
		}

		// M A I N   F O R M
		// =================

		public FormMain()
		{
			// C R E A T E   A L L   O B J E C T S
			// -----------------------------------
			// This initializes all child objects as coded with the
			// form editor.
			//
			// Please do not change or delete the following line!

			InitializeComponent();

			// I N I T   D A T A   V A R S
			// ---------------------------
			RXBuffer = new byte[1000];

			// L O G   O N   T O   D E B U G G E R   O U T P U T
			// -------------------------------------------------
			Debug.Listeners.Add(new TextWriterTraceListener(System.Console.Out));
			Debug.AutoFlush = true;

			// C R E A T E   O F F   S C R E E N   D R A W I N G
			// -------------------------------------------------
			offScreenBitmap           = new Bitmap(pbTerm.Width, pbTerm.Height);

			// F O N T   T O   U S E
			// ---------------------
			FontTerm = new Font("Courier New", 11);

			// S E T T I N G S   C L A S S
			// ---------------------------
			FSettings = new FormSettings();

			// B U F F E R   A L L O C A T I O N
			// ---------------------------------
			// This allocates the virtual terminal screen buffer, which contains more than
			// just the visible lines.
			Buffer = new string[10000];
			Clear();

			// C A L C U L A T E   N U M B E R   O F   S C R E E N   L I N E S
			// ---------------------------------------------------------------
			// This calculated the number of visible lines. We have to recalculate this
			// number whenever the user resized the window.
			ScreenHeight = pbTerm.Height / CharHeight;

			// I N I T   V E R T .   S C R O L L B A R
			// ---------------------------------------
			sbTerm.LargeChange = ScreenHeight - 1;
			sbTerm.Minimum     = 0;
			sbTerm.Maximum     = 0;
			sbTerm.Value       = 0;

			// S H O W   S T A T U S   L I N E
			// --------------------------------
			ShowStatus();

		}

		private void FormMain_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// C L O S E   C O M M   P O R T   C A L L E D   O N   F O R M   C L O S E
			// -----------------------------------------------------------------------
			// This method closes the comm port after we hit on the close
			// button.
			CommClose();
			ShowStatus();
		}

		// C L E A N   U P   R E S O U R C E S
		// -----------------------------------
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.tbMain = new System.Windows.Forms.ToolBar();
			this.tbbClose = new System.Windows.Forms.ToolBarButton();
			this.tbbOpen = new System.Windows.Forms.ToolBarButton();
			this.tbbSettings = new System.Windows.Forms.ToolBarButton();
			this.tbbExport = new System.Windows.Forms.ToolBarButton();
			this.tbbClear = new System.Windows.Forms.ToolBarButton();
			this.tbbHex = new System.Windows.Forms.ToolBarButton();
			this.ilMain = new System.Windows.Forms.ImageList(this.components);
			this.pbTerm = new System.Windows.Forms.PictureBox();
			this.cmsTerm = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyLineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sbTerm = new System.Windows.Forms.VScrollBar();
			this.sbMain = new System.Windows.Forms.StatusBar();
			this.stbpStatus = new System.Windows.Forms.StatusBarPanel();
			this.stbpPort = new System.Windows.Forms.StatusBarPanel();
			this.stbpParas = new System.Windows.Forms.StatusBarPanel();
			this.tMain = new System.Windows.Forms.Timer(this.components);
			this.tCursor = new System.Windows.Forms.Timer(this.components);
			this.COMPort = new System.IO.Ports.SerialPort(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pbTerm)).BeginInit();
			this.cmsTerm.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.stbpStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.stbpPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.stbpParas)).BeginInit();
			this.SuspendLayout();
			// 
			// tbMain
			// 
			this.tbMain.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbMain.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
				this.tbbClose,
				this.tbbOpen,
				this.tbbSettings,
				this.tbbExport,
				this.tbbClear,
				this.tbbHex});
			this.tbMain.DropDownArrows = true;
			this.tbMain.ImageList = this.ilMain;
			this.tbMain.Location = new System.Drawing.Point(0, 0);
			this.tbMain.Name = "tbMain";
			this.tbMain.ShowToolTips = true;
			this.tbMain.Size = new System.Drawing.Size(736, 28);
			this.tbMain.TabIndex = 7;
			this.tbMain.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tbMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbMain_ButtonClick);
			// 
			// tbbClose
			// 
			this.tbbClose.Enabled = false;
			this.tbbClose.ImageIndex = 0;
			this.tbbClose.Name = "tbbClose";
			this.tbbClose.Text = "Close";
			// 
			// tbbOpen
			// 
			this.tbbOpen.ImageIndex = 1;
			this.tbbOpen.Name = "tbbOpen";
			this.tbbOpen.Text = "Open";
			// 
			// tbbSettings
			// 
			this.tbbSettings.ImageIndex = 2;
			this.tbbSettings.Name = "tbbSettings";
			this.tbbSettings.Text = "Settings";
			// 
			// tbbExport
			// 
			this.tbbExport.ImageIndex = 3;
			this.tbbExport.Name = "tbbExport";
			this.tbbExport.Text = "Export";
			// 
			// tbbClear
			// 
			this.tbbClear.Name = "tbbClear";
			this.tbbClear.Text = "Clear";
			// 
			// tbbHex
			// 
			this.tbbHex.Name = "tbbHex";
			this.tbbHex.Text = "Hex";
			// 
			// ilMain
			// 
			this.ilMain.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilMain.ImageStream")));
			this.ilMain.TransparentColor = System.Drawing.Color.Magenta;
			this.ilMain.Images.SetKeyName(0, "");
			this.ilMain.Images.SetKeyName(1, "");
			this.ilMain.Images.SetKeyName(2, "");
			this.ilMain.Images.SetKeyName(3, "");
			// 
			// pbTerm
			// 
			this.pbTerm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pbTerm.BackColor = System.Drawing.Color.Black;
			this.pbTerm.ContextMenuStrip = this.cmsTerm;
			this.pbTerm.Location = new System.Drawing.Point(0, 28);
			this.pbTerm.Name = "pbTerm";
			this.pbTerm.Size = new System.Drawing.Size(720, 400);
			this.pbTerm.TabIndex = 6;
			this.pbTerm.TabStop = false;
			this.pbTerm.Paint += new System.Windows.Forms.PaintEventHandler(this.pbTerm_Paint);
			this.pbTerm.SizeChanged += new System.EventHandler(this.pbTerm_SizeChanged);
			// 
			// cmsTerm
			// 
			this.cmsTerm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.copyLineToolStripMenuItem,
				this.copyAllToolStripMenuItem,
				this.clearToolStripMenuItem});
			this.cmsTerm.Name = "cmsTerm";
			this.cmsTerm.Size = new System.Drawing.Size(128, 70);
			// 
			// copyLineToolStripMenuItem
			// 
			this.copyLineToolStripMenuItem.Name = "copyLineToolStripMenuItem";
			this.copyLineToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.copyLineToolStripMenuItem.Text = "Copy Line";
			this.copyLineToolStripMenuItem.Click += new System.EventHandler(this.copyLineToolStripMenuItem_Click);
			// 
			// copyAllToolStripMenuItem
			// 
			this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
			this.copyAllToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.copyAllToolStripMenuItem.Text = "Copy All";
			this.copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
			// 
			// clearToolStripMenuItem
			// 
			this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
			this.clearToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
			this.clearToolStripMenuItem.Text = "Clear";
			this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
			// 
			// sbTerm
			// 
			this.sbTerm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sbTerm.LargeChange = 24;
			this.sbTerm.Location = new System.Drawing.Point(720, 28);
			this.sbTerm.Name = "sbTerm";
			this.sbTerm.Size = new System.Drawing.Size(16, 400);
			this.sbTerm.TabIndex = 8;
			this.sbTerm.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbTerm_Scroll);
			// 
			// sbMain
			// 
			this.sbMain.Location = new System.Drawing.Point(0, 428);
			this.sbMain.Name = "sbMain";
			this.sbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
				this.stbpStatus,
				this.stbpPort,
				this.stbpParas});
			this.sbMain.ShowPanels = true;
			this.sbMain.Size = new System.Drawing.Size(736, 16);
			this.sbMain.TabIndex = 9;
			this.sbMain.Text = "sbMain";
			// 
			// stbpStatus
			// 
			this.stbpStatus.Name = "stbpStatus";
			this.stbpStatus.Text = "Status: ?";
			this.stbpStatus.Width = 150;
			// 
			// stbpPort
			// 
			this.stbpPort.Name = "stbpPort";
			this.stbpPort.Text = "Port: ?";
			// 
			// stbpParas
			// 
			this.stbpParas.Name = "stbpParas";
			this.stbpParas.Text = "Parameters: ?";
			this.stbpParas.Width = 200;
			// 
			// tMain
			// 
			this.tMain.Enabled = true;
			this.tMain.Interval = 50;
			this.tMain.Tick += new System.EventHandler(this.tMain_Tick);
			// 
			// tCursor
			// 
			this.tCursor.Enabled = true;
			this.tCursor.Interval = 500;
			this.tCursor.Tick += new System.EventHandler(this.tCursor_Tick);
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 444);
			this.Controls.Add(this.sbMain);
			this.Controls.Add(this.sbTerm);
			this.Controls.Add(this.tbMain);
			this.Controls.Add(this.pbTerm);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(200, 200);
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PicoTerm V2.04";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormMain_KeyPress);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
			this.ResizeEnd += new System.EventHandler(this.FormMain_ResizeEnd);
			((System.ComponentModel.ISupportInitialize)(this.pbTerm)).EndInit();
			this.cmsTerm.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.stbpStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.stbpPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.stbpParas)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		// V I R T U A L   T E R M I N A L
		// ===============================

		// I N I T I A L I Z E   V I R T U A L   T E R M I N A L
		// -----------------------------------------------------
		public void Clear()
		{
			for (int i=0; i<Buffer.Length; i++)
			{ Buffer[i] = ""; };
			BufPosPut  = 0;
			// LineCount starts at 1 because the current input line always counts, even when it is
			// empty.
			LineCount  = 1;
			CursorPosX = 0;
			CursorIsOn = false;
			sbTerm.Value = 0;
			pbTerm.Invalidate();
		}

		// C O M M   P O R T   A N D   U S E R   A C T I O N S
		// ===================================================

		// A C T I O N   S T A T U S   C O N T R O L   S H O W   M E T H O D
		// -----------------------------------------------------------------
		// This method shows the status bar, stating what the program
		// is doing now. The default is "not connected"
		private void ShowStatus()
		{
			// Buttons 0 and 1 are Close and Open, as ordered in tbMain. Only the one that matches
			// the port state is enabled.
			if (COMPort.IsOpen)
			{
				tbMain.Buttons[0].Enabled = true;
				tbMain.Buttons[1].Enabled = false;
			}
			else
			{
				tbMain.Buttons[0].Enabled = false;
				tbMain.Buttons[1].Enabled = true;
			}

			this.sbMain.Panels[0].Text = "Status: " + (COMPort.IsOpen ? "Connected" : "Not connected");
			this.sbMain.Panels[1].Text = "Port: "   + FSettings.Data.Port;
			this.sbMain.Panels[2].Text = "Parameters: " + FSettings.Data.Baudrate + " " + FSettings.Data.Databits;
			switch (FSettings.Data.Parity)
			{
				case Parity.None:
					this.sbMain.Panels[2].Text += "N";
					break;
				case Parity.Odd:
					this.sbMain.Panels[2].Text += "O";
					break;
				case Parity.Even:
					this.sbMain.Panels[2].Text += "E";
					break;
				case Parity.Mark:
					this.sbMain.Panels[2].Text += "M";
					break;
				case Parity.Space:
					this.sbMain.Panels[2].Text += "S";
					break;
				default:
					this.sbMain.Panels[2].Text += "?";
					break;
			}
			switch (FSettings.Data.Stopbits)
			{
				case StopBits.None:
					this.sbMain.Panels[2].Text += "0";
					break;
				case StopBits.One:
					this.sbMain.Panels[2].Text += "1";
					break;
				case StopBits.OnePointFive:
					this.sbMain.Panels[2].Text += "1.5";
					break;
				case StopBits.Two:
					this.sbMain.Panels[2].Text += "2";
					break;
				default:
					this.sbMain.Panels[2].Text += "?";
					break;
			}
		}

		// C O M M U N I C A T I O N   P O R T   C L O S E
		// -----------------------------------------------
		// This method reacts on closing the com port.
		// OnEvent: Button close pressed or window closing
		private void CommClose()
		{
			try
			{
				if (COMPort.IsOpen)
				{
					COMPort.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		// C O M M U N I C A T I O N   P O R T   O P E N
		// ---------------------------------------------
		// This method reacts on opening the com port.
		// OnEvent: Button open pressed or user clicks in menu
		private void CommOpen()
		{
			try
			{
				COMPort.PortName  = FSettings.Data.Port;
				COMPort.BaudRate  = FSettings.Data.Baudrate;
				COMPort.DataBits  = FSettings.Data.Databits;
				COMPort.Parity    = FSettings.Data.Parity;
				COMPort.StopBits  = FSettings.Data.Stopbits;
				COMPort.Open();
				// PortInfo is captured only after a successful open. The timer uses it to notice
				// when this device disappears.
				PortInfo          = FormSettings.GetPortInfo(COMPort.PortName);
			}
			catch (Exception ex)
			{
				// A failed open or setting change must leave the port closed, so the toolbar state
				// shown by ShowStatus stays correct.
				if (COMPort.IsOpen)
					COMPort.Close();
				MessageBox.Show(ex.Message);
			}
		}

		// M A I N   M E N U   S E T T I N G S   K E Y   H A N D L I N G
		// -------------------------------------------------------------
		// This method opens the dialog menu. If the user presses OK,
		// we keep the settings, which can be read when selecting
		// OK in the settings window.
		// OnEvent: Settings button pressed or user clicks in menu
		private void CommSettings()
		{
			// The port list is refreshed before showing the dialog, to pick up devices plugged in
			// since the last time.
			FSettings.UpdateCOMPorts();

			if (FSettings.ShowDialog() != DialogResult.OK)
				return;

			if (!COMPort.IsOpen)
				return;

			// New settings take effect only by reopening the port. A closed port just keeps them
			// for the next open.
			COMPort.Close();
			CommOpen();
		}

		// M A I N   M E N U   I T E M   C L I C K E D
		// -------------------------------------------
		private void tbMain_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// We look on what position in the button array the button has been clicked
			// and call the appropriate function.
			switch (this.tbMain.Buttons.IndexOf(e.Button))
			{
				case 0:
					CommClose();
					ShowStatus();
					break;
				case 1:
					CommOpen();
					ShowStatus();
					break;
				case 2:
					CommSettings();
					ShowStatus();
					break;
				case 3:
					try
					{
						// Appends to export.txt in the working directory. Each export adds the
						// whole history again after any earlier export.
						FileStream     FS = new FileStream("export.txt", FileMode.Append, FileAccess.Write);
						StreamWriter   SW = new StreamWriter(FS, Encoding.Default);

						try
						{
							for (int i=0; i<LineCount; i++)
							{
								// Walks the ring from the oldest stored line to the current one. A
								// negative index wraps once, which is enough because LineCount never
								// exceeds Buffer.Length.
								int p = BufPosPut-LineCount+1+i;
								if (p<0)
									p += Buffer.Length;
								SW.WriteLine(Buffer[p]);
							}
						}
						finally
						{
							// Closes the file also when a write fails.
							SW.Close();
						}
						break;
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
						break;
					};
				case 4:
					Clear();
					break;
				case 5:
					tbbHex.Pushed = !tbbHex.Pushed;
					break;
			}
		}

		// T E R M I N A L   D I S P L A Y   M E T H O D S
		// ===============================================


		// F I L L   R E C T A N G L E
		// ---------------------------
		void FillRect (Graphics g, Point Pos, Brush brush)
		{
			g.FillRectangle(
				brush,
				new Rectangle(				
					new Point(Pos.X*CharWidth, Pos.Y*CharHeight),
					new Size(CharWidth, CharHeight)
				)
			);
		}


		// D R A W   C H A R
		// -----------------
		void DrawChar (Graphics g, Point Pos, char Char)
		{
			g.DrawString(
				Char.ToString(), 
				FontTerm,
				Brushes.Lime,
				new PointF(
					Pos.X * CharWidth - 2,
					Pos.Y * CharHeight - 1
				)
			);
		}

		// D R A W   C U R S O R
		// ----------------------
		void DrawCursor (Graphics g, bool On)
		{
			// The cursor row is the current line's position relative to the top of the view. It is
			// negative or off the bottom when scrolled away, and then nothing is drawn.
			Point Pos = new Point(CursorPosX, LineCount - sbTerm.Value - 1);

			if (Pos.Y < 0 || Pos.Y >= ScreenHeight)
				return;

			if (On)
				FillRect(g, Pos, Brushes.Lime);
			else
			{
				FillRect(g, Pos, Brushes.Black);

				// When the cursor is off, the character under it is redrawn, because the black
				// fill just erased it. Past the end of the line there is nothing to redraw.
				if (CursorPosX < Buffer[BufPosPut].Length)
					DrawChar(g, Pos, Buffer[BufPosPut][CursorPosX]);
			};
		}

		// D R A W   L I N E
		// -----------------
		void DrawLine(Graphics g, int y, string Line, bool DrawBackGround)
		{
			if (DrawBackGround)
				g.FillRectangle(
					Brushes.Black, 
					new Rectangle(
						0, 
						y*CharHeight,
						pbTerm.Width,
						CharHeight
					)					
				);

			for (int i=0; i < Line.Length; i++)
			{ DrawChar(g, new Point(i, y), Line[i]); };
		}

		// D R A W   S C R E E N
		// ---------------------
		void DrawScreen(Graphics g, bool DrawBackGround)
		{
			if (DrawBackGround)
				g.FillRectangle(
					Brushes.Black, 
					new Rectangle(
						0, 
						0,
						pbTerm.Width,
						pbTerm.Height
					)
				);

			for (int i=0; i < ScreenHeight; i++)
			{
				if (sbTerm.Value+i >= LineCount)
					return;

				// Lines are a ring of Buffer.Length entries ending at BufPosPut; the oldest
				// visible line sits LineCount-1 slots back. With 10000 slots, BufPosPut 3 and
				// LineCount 10, the oldest line is slot 9996.
				int p = BufPosPut - LineCount + 1;
				if (p < 0)
					p += Buffer.Length;
				
				// Add the scroll offset and the row, then wrap past the end. Slot 9996 plus offset
				// 0 plus row 5 gives 10001, which wraps to slot 1.
				p += sbTerm.Value + i;
				if (p >= Buffer.Length)
					p -= Buffer.Length;

				DrawLine(g, i, Buffer[p], false);
			}
		}

		// D R A W   T E R M I N A L   P A N E
		// -----------------------------------
		// This method draws the picturebox that holds the terminal 
		// window. 
		// OnEvent: PictureBox on paint
		private void pbTerm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawScreen(e.Graphics, true);
			DrawCursor(e.Graphics, CursorIsOn);
		}

		// S C R O L L   B A R   C L I C K E D
		// -----------------------------------
		// OnEvent: Vertical scrollbar clicked
		private void sbTerm_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			pbTerm.Invalidate();
		}

		// T I M E R   1   F O R   C U R S O R
		// -----------------------------------

		// T I M E R   E V E N T   C U R S O R   B L I N K E N
		// ---------------------------------------------------
		// OnEvent: Timer ticks
		private void tCursor_Tick(object sender, System.EventArgs e)
		{
			CursorIsOn = !CursorIsOn;
			pbTerm.Invalidate();
		}

		// T E R M I N A L   C O N T R O L   C H A R A C T E R   H A N D L I N G
		// =====================================================================

		// P R O C E S S I N G   O F   C A R R I A G E   R E T U R N
		// ---------------------------------------------------------
		void TermCarriageReturn()
		{ CursorPosX=0; }

		// P R O C E S S I N G   O F   L I N E   F E E D
		// ---------------------------------------------
		void TermLineFeed()
		{ 
			BufPosPut++;

			if (BufPosPut == Buffer.Length)
				BufPosPut=0;

			// LineCount stops at Buffer.Length. Once the ring is full, each line feed overwrites
			// the oldest line instead of growing the history.
			if (LineCount < Buffer.Length)
				LineCount++;

			// The new line is pre-filled with CursorPosX spaces, so a bare line feed keeps the
			// column. TermCarriageReturn must run first to start the new line empty; TermChar
			// relies on this when it breaks lines.
			Buffer[BufPosPut] = new string(' ', CursorPosX);	// BEWARE! SIDE EFFECT

			// The scrollbar only comes into play once the history is taller than the visible area.
			// Each line feed then jumps the view to the bottom, so any manual scroll position is
			// lost on new data.
			if (LineCount > ScreenHeight)
			{
				// A VScrollBar can only reach Maximum - LargeChange + 1. With LargeChange =
				// ScreenHeight - 1, this Maximum lets Value reach LineCount - ScreenHeight, the
				// last page.
				sbTerm.Maximum = LineCount - 2;
				sbTerm.Value   = LineCount - ScreenHeight;
			}
		}

		// P R O C E S S I N G   O F   B A C K S P A C E
		// ---------------------------------------------
		void TermBackspace()
		{
			// Backspace removes the last character of the line, not the one at the cursor. On an
			// empty line it does nothing.
			if (Buffer[BufPosPut].Length > 0)
			{
				Buffer[BufPosPut] = Buffer[BufPosPut].Substring(0, Buffer[BufPosPut].Length-1);
				if (CursorPosX   > 0)
					CursorPosX--;
			}
		}

		// P R O C E S S I N G   O F   T A B U L A T O R
		// ---------------------------------------------
		void TermTabulator()
		{
			// Always writes at least one space, then pads to the next multiple of 8. From column 5
			// it writes three spaces to reach column 8; from column 8 it writes eight to reach
			// column 16.
			do
				TermChar(' ');
			while ((CursorPosX & 7) != 0);
		}

		// P R O C E S S I N G   O F   N O R M A L   C H A R A C T E R
		// -----------------------------------------------------------
		void TermChar(char Char)
		{			
			// Anything outside printable ASCII (space to '~') is shown as '?', so every cell holds
			// exactly one monospaced glyph.
			Char = (Char >= ' ' && Char<='~') ? Char : '?';

			// At or past the end of the line the character is appended. The cursor then advances,
			// or the line wraps at 80 characters when RXBreakLines is set.
			if (CursorPosX >= Buffer[BufPosPut].Length)
			{
				Buffer[BufPosPut] = Buffer[BufPosPut] + Char;

				if (FSettings.Data.RXBreakLines)
				{
					if (Buffer[BufPosPut].Length < 80)
						CursorPosX++;
					else
					{
						TermCarriageReturn();
						TermLineFeed();
					}
				}
				else
					CursorPosX++;

			}
			else
			{
				// Overwrite mode: the cursor sits inside existing text, so the character at
				// CursorPosX is replaced and the line length stays the same.
				Buffer[BufPosPut] = Buffer[BufPosPut].Substring(0, CursorPosX) + Char + Buffer[BufPosPut].Substring(CursorPosX+1, Buffer[BufPosPut].Length-CursorPosX-1);
				CursorPosX++;
			}

		}

		// R E C E I V I N G   A   S T R I N G   I N   A S C I I   M O D E
		// ---------------------------------------------------------------
		void ReceiveByteASCII(byte Byte)
		{
			switch (Byte)
			{
				case 10:
					TermLineFeed();
					if (FSettings.Data.RXBeepNewLine)
						System.Media.SystemSounds.Beep.Play();
					break;
				case 13:
					TermCarriageReturn();
					if (FSettings.Data.RXAppendLineFeed)
						TermLineFeed();
					break;
				case 8:
					TermBackspace();
					break;
				case 9:
					TermTabulator();
					break;
				default:
					TermChar((char)Byte);
					break;
			}
		}

		// R E C E I V I N G   A   S T R I N G   I N   H E X   M O D E
		// -----------------------------------------------------------
		void ReceiveNibbleHex(byte Nibble)
		{
			if (Nibble<10)		// '0'..'9'
				TermChar((char)('0'+Nibble));
			else
				if (Nibble<16)	// 'A'..'F'
					TermChar((char)('A'+Nibble-10));
				else
					TermChar('?');
		}

		void ReceiveByteHex(byte Byte)
		{
			// Each byte takes three cells, a space plus two hex digits. The line breaks once the
			// cursor reaches column 48, that is, 16 bytes per row.
			TermChar(' ');
			ReceiveNibbleHex((byte)(Byte>>4));
			ReceiveNibbleHex((byte)(Byte&0x0f));
			if (CursorPosX >= 48)
			{
				TermCarriageReturn();
				TermLineFeed();
			};
		}

		// A T   T I M E R   E V E N T   A   B Y T E   H A S   A R R I V E D
		// -----------------------------------------------------------------
		// OnEvent: Main timer ticks
		private void tMain_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Before touching the port, check the device still exists. Reading from a removed
				// USB serial device would otherwise throw on every tick.
				if (COMPort.IsOpen)											// Some operations between user and program may lead to 
				{															// a program break due to a not anymore open serial port,
					if (!FormSettings.IsDeviceInstalled(PortInfo))			// i.e. due to a lost device. In this case we do some
					{														// checks first in order to avoid damage.
						COMPort.Close();
						ShowStatus();
						return;
					}
				}
				else
					return;


				// Reads at most RXBuffer.Length bytes per tick. Anything left over is read on
				// later ticks, every 50 ms.
				int ToRead = COMPort.BytesToRead;

				if (ToRead <= 0)
					return;

				if (ToRead > RXBuffer.Length)
					ToRead = RXBuffer.Length;

				COMPort.Read(RXBuffer, 0, ToRead);

				if (tbbHex.Pushed)
					for (int i=0; i<ToRead; i++)
					{ ReceiveByteHex(RXBuffer[i]); }
				else
					for (int i=0; i<ToRead; i++)
					{ ReceiveByteASCII(RXBuffer[i]); }

				pbTerm.Invalidate();
			}
			catch (Exception)
			{
				// Any read or decode failure closes the port, so the timer stops retrying a broken
				// connection.
				CommClose();
				ShowStatus();
			}
		}

		// S E R I A L  P O R T   W R I T E   C H A R
		// ------------------------------------------
		void WriteChar(char Char)
		{ COMPort.Write(Char.ToString());}

		// U S E R   P R E S S E S   K E Y   I N   A   C H A R A C T E R   F O R M A T 
		// ---------------------------------------------------------------------------
		// OnEvent: Key press in 'this' (not button etc)
		private void FormMain_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (!COMPort.IsOpen)
				return;

			char Char = e.KeyChar;

			// Return sends CR, LF, both or nothing, depending on the TX settings.
			if (Char == '\r')			// Some more effort is requested when 'Return' is pressed
			{
				if (FSettings.Data.TXCarriageReturn)
					WriteChar('\r');
				if (FSettings.Data.TXLineFeed)
					WriteChar('\n');
			}
			else
				WriteChar(Char);
		

			if (FSettings.Data.TXLocalEcho)
			{
				if (tbbHex.Pushed)
					ReceiveByteHex((byte)e.KeyChar);
				else
					ReceiveByteASCII((byte)e.KeyChar);

				pbTerm.Invalidate();
			}
		}

		// R E S I Z E   F O R M   E V E N T
		// ---------------------------------
		// OnEvent: PictureBox size changes
		private void pbTerm_SizeChanged(object sender, System.EventArgs e)
		{
			if (pbTerm.Width <= 0 || pbTerm.Height <= 0)
				return;
			if (offScreenBitmap != null)
				offScreenBitmap.Dispose();
			offScreenBitmap = new Bitmap(pbTerm.Width, pbTerm.Height);
			// ScreenHeight is the number of whole 16-pixel rows. It is kept at least 1 so
			// DrawScreen and the scrollbar stay usable.
			ScreenHeight    = pbTerm.Height / CharHeight;		// Line height 16 pixels
			if (ScreenHeight < 1)
				ScreenHeight = 1;
			sbTerm.LargeChange = ScreenHeight-1;
			pbTerm.Invalidate();
		}

		// M O V E   F O R M   O N   E V E N T
		// ----------------------------------
		// Occures if a user releases the mouse button after window has been moved
		private void FormMain_ResizeEnd(object sender, System.EventArgs e)
		{
			Rectangle scrw = System.Windows.Forms.Screen.GetWorkingArea(this);

			Point pos = this.Location;
			// When the window goes past the right or left edge of the working area, it snaps to
			// that edge and is stretched to the full working-area height.
			if (pos.X + Size.Width > scrw.Right)
			{ 
				Location = new Point(scrw.Right - Size.Width, scrw.Top);
				Size     = new Size(this.Size.Width, scrw.Height);
				return;
			};

			if (this.Location.X < scrw.Left)
			{	
				Location = new Point(scrw.Left, scrw.Top);
				Size     = new Size(this.Size.Width, scrw.Height);
				return;
			};
		}

		private void copyLineToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The current line is the one the cursor is on.
			Clipboard.SetDataObject(Buffer[BufPosPut], true);
		}

		private void copyAllToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			string s = "";

			for (int i=0; i<LineCount; i++)
			{
				// Same ring walk as the export: oldest line first, each negative index wrapped
				// once by Buffer.Length.
				int p = BufPosPut-LineCount+1+i;
				if (p<0)
					p += Buffer.Length;
				s = s + Buffer[p] + "\r\n";
			}

			// The second argument keeps the text on the clipboard after the program exits.
			Clipboard.SetDataObject(s, true);
		}

		private void clearToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Clear();
		}
	}
}
