/*
 * Main MDI window that keeps the open sheets in parallel static arrays (canvasControl, edited,
 * title) plus the menu array mi, all indexed by sheet position, with canvasNum marking the active
 * sheet. CanvasAdd and CanvasDelete grow or shrink every array by one and rebuild the sheet
 * entries under the sheets menu. They also renumber each sheet's posit so that window events can
 * map a canv back to its index. Menu, toolbar and palette actions reach the active canv through
 * canvasNum, either by calling its methods or by passing a command string such as "UNDO" through
 * Insert. Form1_Load creates the first sheet, opens any file given on the command line, and links
 * the palette windows back to this form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using EquationCanvas;
using ioman;

namespace WindowsApplication114
{
	/// <summary>
	/// Form1 - традиционный класс, необходимый для создания главного окна приложения
	/// </summary>

	public class Form1 : Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItem37;
		private System.Windows.Forms.MenuItem menuItem38;
		private System.Windows.Forms.MenuItem menuItem39;
		private System.Windows.Forms.MenuItem menuItem46;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.MenuItem menuItem47;
		private System.Windows.Forms.MenuItem menuItem52;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;

		/// <summary>
		/// Parallel per-sheet state, always kept the same length: canvasControl[i] is the sheet
		/// window, edited[i] its unsaved flag, title[i,0] the display name and title[i,1] the full
		/// file path ("" until the sheet is opened from a file). canvasNum is the index of the
		/// active sheet; after the last sheet is deleted it stays 0 with empty arrays, so callers
		/// check it against Length before indexing.
		/// </summary>
		public static EquationCanvas.canv[] canvasControl; 
		public static bool[] edited;
		public static string[,] title;
		public static int canvasNum;
		private System.Windows.Forms.MenuItem menuItem54;
		private System.Windows.Forms.MenuItem menuItem55;
		private System.Windows.Forms.MenuItem menuItem56;
		private System.Windows.Forms.MenuItem menuItem57;
		private System.Windows.Forms.MenuItem menuItem58;
		public System.Windows.Forms.StatusBar statusBar1;
		public System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.MenuItem menuItem63;
		private System.Windows.Forms.MenuItem menuItem64;
		private System.Windows.Forms.MenuItem menuItem65;
		private System.Windows.Forms.MenuItem menuItem59;
	
		/// <summary>
		/// Path assembled from the command-line arguments; Form1_Load opens it into the first sheet
		/// and then clears it.
		/// </summary>
		private string loadfile="";
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		
		/// <summary>
		/// Settings dialog, created once so its controls keep their values between openings.
		/// </summary>
		public Settings sett = new Settings();
		/// <summary>
		/// mi[i] is the menu entry for canvasControl[i]; the whole array is rebuilt on every add
		/// and delete.
		/// </summary>
		private System.Windows.Forms.MenuItem[] mi; // массив с активными вкладками
		/// <summary>
		/// Disabled placeholder entry that Adviser shows under the sheets menu only while no sheet
		/// exists.
		/// </summary>
		private System.Windows.Forms.MenuItem mih=new System.Windows.Forms.MenuItem(); // Help 

		/// <summary>
		/// Four display colors in this index order: text, highlight text, window background,
		/// highlight. The settings dialog writes slots 0–3 from comboBox5–8, and the toolbar color
		/// buttons use the same index numbers 0 and 2 when calling SetColor. It is the sheets'
		/// own LangSelection.clr, so new elements take these colors.
		/// </summary>
		public System.Drawing.Color[] clr=LangSelection.clr;


		/// <summary>
		/// del is true only while CanvasDelete closes a sheet itself, so canv_Closing and
		/// canv_Activated ignore the events that this Close raises instead of re-entering the
		/// delete. cl is set by CloseGo; load stays true until Form1_Load finishes, so only the
		/// first sheet opens maximized.
		/// </summary>
		private bool del=false; // проверка метода вызова
		private bool cl=false; // проверка метода вызова
		private bool load=true; // проверка метода вызова
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolBarButton toolBarButton7;
		private System.Windows.Forms.ToolBarButton toolBarButton8;
		private System.Windows.Forms.ToolBarButton toolBarButton9;
		private System.Windows.Forms.ToolBarButton toolBarButton10;
		private System.Windows.Forms.ToolBarButton toolBarButton11;
		private System.Windows.Forms.ToolBarButton toolBarButton12;
		private System.Windows.Forms.ToolBarButton toolBarButton13;
		private System.Windows.Forms.ToolBarButton toolBarButton14;
		private System.Windows.Forms.ToolBarButton toolBarButton15;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		public System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		public System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.ToolBarButton toolBarButton6;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem menuItem20;
		private System.Windows.Forms.MenuItem menuItem21;
		private System.Windows.Forms.MenuItem menuItem22;
		private System.Windows.Forms.MenuItem menuItem23;
		private System.Windows.Forms.MenuItem menuItem24;
		private System.Windows.Forms.MenuItem menuItem25;
		private System.Windows.Forms.MenuItem menuItem26;
		private System.Windows.Forms.MenuItem menuItem27;
		private System.Windows.Forms.MenuItem menuItem28;
		private System.Windows.Forms.MenuItem menuItem29;
		private System.Windows.Forms.MenuItem menuItem30;
		private System.Windows.Forms.MenuItem menuItem31;
		public System.Windows.Forms.MenuItem menuItem14;
		public System.Windows.Forms.MenuItem menuItem15;
		public System.Windows.Forms.MenuItem menuItem32;
		private System.Windows.Forms.MenuItem menuItem33;
		
		/// <summary>
		/// Palette windows, created up front and only shown or hidden afterwards, so each keeps its
		/// state between toggles.
		/// </summary>
		private Form2 f2 = new Form2();
		private Form3 f3 = new Form3();
		private Form4 f4 = new Form4();
		private Form5 f5 = new Form5();
		private Form6 f6 = new Form6();
		
		
		/// <summary>
		/// Caption used for the main window, message boxes and the about box.
		/// </summary>
		private string FTitle = "SMath Studio PC (beta)";
		private string FVersion="0.49";


		/// <summary>
		/// Receives the raw command-line arguments; they are only stored here and opened later by
		/// Form1_Load, once the first sheet exists.
		/// </summary>
		public Form1(string [] args)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ioman.LangSelection.FTitle = FTitle;
			ioman.LangSelection.FVersion = FVersion;
			ioman.LangSelection.LoadLanguage("ru");
			ioman.LangSelection.FunctionsChooser("e");

			this.Text = ioman.LangSelection.FTitle;

			// The arguments are joined back with single spaces, so a path containing spaces that
			// arrived unquoted is rebuilt: {"C:\\My", "sheet.sm"} becomes "C:\\My sheet.sm" after
			// the trailing space is trimmed.
			if (args.Length > 0)
			{
				string strPath = "";
				for (int i=0; i< args.Length; ++i)
					if (args[i] != null)
						strPath += args[i] + " ";
				try
				{
					loadfile = strPath.TrimEnd(' ');
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
			if( disposing ){
				if(components != null){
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
						this.components = new System.ComponentModel.Container();
						System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
						this.mainMenu1 = new System.Windows.Forms.MainMenu();
						this.menuItem19 = new System.Windows.Forms.MenuItem();
						this.menuItem59 = new System.Windows.Forms.MenuItem();
						this.menuItem46 = new System.Windows.Forms.MenuItem();
						this.menuItem63 = new System.Windows.Forms.MenuItem();
						this.menuItem58 = new System.Windows.Forms.MenuItem();
						this.menuItem57 = new System.Windows.Forms.MenuItem();
						this.menuItem52 = new System.Windows.Forms.MenuItem();
						this.menuItem56 = new System.Windows.Forms.MenuItem();
						this.menuItem47 = new System.Windows.Forms.MenuItem();
						this.menuItem55 = new System.Windows.Forms.MenuItem();
						this.menuItem16 = new System.Windows.Forms.MenuItem();
						this.menuItem33 = new System.Windows.Forms.MenuItem();
						this.menuItem6 = new System.Windows.Forms.MenuItem();
						this.menuItem7 = new System.Windows.Forms.MenuItem();
						this.menuItem8 = new System.Windows.Forms.MenuItem();
						this.menuItem12 = new System.Windows.Forms.MenuItem();
						this.menuItem14 = new System.Windows.Forms.MenuItem();
						this.menuItem15 = new System.Windows.Forms.MenuItem();
						this.menuItem32 = new System.Windows.Forms.MenuItem();
						this.menuItem9 = new System.Windows.Forms.MenuItem();
						this.menuItem10 = new System.Windows.Forms.MenuItem();
						this.menuItem11 = new System.Windows.Forms.MenuItem();
						this.menuItem1 = new System.Windows.Forms.MenuItem();
						this.menuItem2 = new System.Windows.Forms.MenuItem();
						this.menuItem54 = new System.Windows.Forms.MenuItem();
						this.menuItem4 = new System.Windows.Forms.MenuItem();
						this.menuItem5 = new System.Windows.Forms.MenuItem();
						this.menuItem3 = new System.Windows.Forms.MenuItem();
						this.menuItem64 = new System.Windows.Forms.MenuItem();
						this.menuItem65 = new System.Windows.Forms.MenuItem();
						this.menuItem13 = new System.Windows.Forms.MenuItem();
						this.menuItem17 = new System.Windows.Forms.MenuItem();
						this.menuItem37 = new System.Windows.Forms.MenuItem();
						this.menuItem38 = new System.Windows.Forms.MenuItem();
						this.menuItem39 = new System.Windows.Forms.MenuItem();
						this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
						this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
						this.statusBar1 = new System.Windows.Forms.StatusBar();
						this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
						this.toolBar1 = new System.Windows.Forms.ToolBar();
						this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton9 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton10 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton11 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton12 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton13 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton14 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton15 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
						this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
						this.imageList1 = new System.Windows.Forms.ImageList(this.components);
						this.colorDialog1 = new System.Windows.Forms.ColorDialog();
						this.contextMenu1 = new System.Windows.Forms.ContextMenu();
						this.menuItem18 = new System.Windows.Forms.MenuItem();
						this.menuItem20 = new System.Windows.Forms.MenuItem();
						this.menuItem21 = new System.Windows.Forms.MenuItem();
						this.menuItem22 = new System.Windows.Forms.MenuItem();
						this.menuItem23 = new System.Windows.Forms.MenuItem();
						this.menuItem24 = new System.Windows.Forms.MenuItem();
						this.menuItem25 = new System.Windows.Forms.MenuItem();
						this.menuItem26 = new System.Windows.Forms.MenuItem();
						this.menuItem27 = new System.Windows.Forms.MenuItem();
						this.menuItem28 = new System.Windows.Forms.MenuItem();
						this.menuItem29 = new System.Windows.Forms.MenuItem();
						this.menuItem30 = new System.Windows.Forms.MenuItem();
						this.menuItem31 = new System.Windows.Forms.MenuItem();
						((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
						this.SuspendLayout();
						// 
						// mainMenu1
						// 
						this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																	this.menuItem19,
																																	this.menuItem6,
																																	this.menuItem1,
																																	this.menuItem54,
																																	this.menuItem64});
						// 
						// menuItem19
						// 
						this.menuItem19.Index = 0;
						this.menuItem19.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																		this.menuItem59,
																																		this.menuItem46,
																																		this.menuItem63,
																																		this.menuItem58,
																																		this.menuItem57,
																																		this.menuItem52,
																																		this.menuItem56,
																																		this.menuItem47,
																																		this.menuItem55,
																																		this.menuItem16,
																																		this.menuItem33});
						this.menuItem19.Text = "Файл";
						// 
						// menuItem59
						// 
						this.menuItem59.Index = 0;
						this.menuItem59.Text = "Новый лист";
						this.menuItem59.Click += new System.EventHandler(this.CanvasAdd);
						// 
						// menuItem46
						// 
						this.menuItem46.Index = 1;
						this.menuItem46.Text = "Открыть лист...";
						this.menuItem46.Click += new System.EventHandler(this.Open);
						// 
						// menuItem63
						// 
						this.menuItem63.Index = 2;
						this.menuItem63.Text = "Удалить лист";
						this.menuItem63.Click += new System.EventHandler(this.CanvasDelete);
						// 
						// menuItem58
						// 
						this.menuItem58.Index = 3;
						this.menuItem58.Text = "-";
						// 
						// menuItem57
						// 
						this.menuItem57.Index = 4;
						this.menuItem57.Text = "Сохранить";
						this.menuItem57.Click += new System.EventHandler(this.Save);
						// 
						// menuItem52
						// 
						this.menuItem52.Index = 5;
						this.menuItem52.Text = "Сохранить как...";
						this.menuItem52.Click += new System.EventHandler(this.SaveAs);
						// 
						// menuItem56
						// 
						this.menuItem56.Index = 6;
						this.menuItem56.Text = "-";
						// 
						// menuItem47
						// 
						this.menuItem47.Index = 7;
						this.menuItem47.Text = "Экспорт в HTML...";
						this.menuItem47.Click += new System.EventHandler(this.menuItem47_Click);
						// 
						// menuItem55
						// 
						this.menuItem55.Index = 8;
						this.menuItem55.Text = "-";
						// 
						// menuItem16
						// 
						this.menuItem16.Index = 9;
						this.menuItem16.Text = "Выход";
						this.menuItem16.Click += new System.EventHandler(this.menuItem16_Click);
						// 
						// menuItem33
						// 
						this.menuItem33.Index = 10;
						this.menuItem33.Text = "df";
						this.menuItem33.Visible = false;
						this.menuItem33.Click += new System.EventHandler(this.menuItem33_Click);
						// 
						// menuItem6
						// 
						this.menuItem6.Index = 1;
						this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																	  this.menuItem7});
						this.menuItem6.MergeOrder = 2;
						this.menuItem6.Text = "Вид";
						// 
						// menuItem7
						// 
						this.menuItem7.Index = 0;
						this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																	  this.menuItem8,
																																	  this.menuItem12,
																																	  this.menuItem14,
																																	  this.menuItem15,
																																	  this.menuItem32,
																																	  this.menuItem9,
																																	  this.menuItem10,
																																	  this.menuItem11});
						this.menuItem7.Text = "Панели";
						// 
						// menuItem8
						// 
						this.menuItem8.Index = 0;
						this.menuItem8.Text = "Арифметика";
						this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
						// 
						// menuItem12
						// 
						this.menuItem12.Index = 1;
						this.menuItem12.Text = "Матрицы";
						this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
						// 
						// menuItem14
						// 
						this.menuItem14.Index = 2;
						this.menuItem14.Text = "Символы";
						this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
						// 
						// menuItem15
						// 
						this.menuItem15.Index = 3;
						this.menuItem15.Text = "Функции";
						this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
						// 
						// menuItem32
						// 
						this.menuItem32.Index = 4;
						this.menuItem32.Text = "Булева";
						this.menuItem32.Click += new System.EventHandler(this.menuItem32_Click);
						// 
						// menuItem9
						// 
						this.menuItem9.Index = 5;
						this.menuItem9.Text = "-";
						// 
						// menuItem10
						// 
						this.menuItem10.Index = 6;
						this.menuItem10.Text = "Показать все";
						this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
						// 
						// menuItem11
						// 
						this.menuItem11.Index = 7;
						this.menuItem11.Text = "Убрать все";
						this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
						// 
						// menuItem1
						// 
						this.menuItem1.Index = 2;
						this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																	  this.menuItem2});
						this.menuItem1.MergeOrder = 5;
						this.menuItem1.Text = "Сервис";
						// 
						// menuItem2
						// 
						this.menuItem2.Index = 0;
						this.menuItem2.Text = "Настройки";
						this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
						// 
						// menuItem54
						// 
						this.menuItem54.Index = 3;
						this.menuItem54.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																		 this.menuItem4,
																																		 this.menuItem5,
																																		 this.menuItem3});
						this.menuItem54.MergeOrder = 6;
						this.menuItem54.Text = "Листы";
						// 
						// menuItem4
						// 
						this.menuItem4.Index = 0;
						this.menuItem4.Text = "Создать лист";
						this.menuItem4.Click += new System.EventHandler(this.CanvasAdd);
						// 
						// menuItem5
						// 
						this.menuItem5.Index = 1;
						this.menuItem5.Text = "Удалить лист";
						this.menuItem5.Click += new System.EventHandler(this.CanvasDelete);
						// 
						// menuItem3
						// 
						this.menuItem3.Index = 2;
						this.menuItem3.Text = "-";
						// 
						// menuItem64
						// 
						this.menuItem64.Index = 4;
						this.menuItem64.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																		this.menuItem65});
						this.menuItem64.MergeOrder = 7;
						this.menuItem64.Text = "Помощь";
						// 
						// menuItem65
						// 
						this.menuItem65.Index = 0;
						this.menuItem65.Text = "О программе";
						this.menuItem65.Click += new System.EventHandler(this.menuItem65_Click);
						// 
						// menuItem13
						// 
						this.menuItem13.Index = -1;
						this.menuItem13.Text = "";
						// 
						// menuItem17
						// 
						this.menuItem17.Index = -1;
						this.menuItem17.Text = "";
						// 
						// menuItem37
						// 
						this.menuItem37.Index = -1;
						this.menuItem37.Text = "";
						// 
						// menuItem38
						// 
						this.menuItem38.Index = -1;
						this.menuItem38.Text = "";
						// 
						// menuItem39
						// 
						this.menuItem39.Index = -1;
						this.menuItem39.Text = "";
						// 
						// openFileDialog1
						// 
						this.openFileDialog1.Filter = "SMath files (*.sm)|*.sm";
						// 
						// saveFileDialog1
						// 
						this.saveFileDialog1.Filter = "SMath files (*.sm)|*.sm";
						// 
						// statusBar1
						// 
						this.statusBar1.Location = new System.Drawing.Point(0, 399);
						this.statusBar1.Name = "statusBar1";
						this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																																			 this.statusBarPanel1});
						this.statusBar1.ShowPanels = true;
						this.statusBar1.Size = new System.Drawing.Size(630, 20);
						this.statusBar1.TabIndex = 0;
						// 
						// statusBarPanel1
						// 
						this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
						this.statusBarPanel1.Width = 614;
						// 
						// toolBar1
						// 
						this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
						this.toolBar1.AutoSize = false;
						this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																																		this.toolBarButton7,
																																		this.toolBarButton8,
																																		this.toolBarButton9,
																																		this.toolBarButton10,
																																		this.toolBarButton11,
																																		this.toolBarButton12,
																																		this.toolBarButton13,
																																		this.toolBarButton1,
																																		this.toolBarButton14,
																																		this.toolBarButton15,
																																		this.toolBarButton2,
																																		this.toolBarButton6,
																																		this.toolBarButton3,
																																		this.toolBarButton4});
						this.toolBar1.ButtonSize = new System.Drawing.Size(16, 16);
						this.toolBar1.Divider = false;
						this.toolBar1.DropDownArrows = true;
						this.toolBar1.ImageList = this.imageList1;
						this.toolBar1.Location = new System.Drawing.Point(0, 0);
						this.toolBar1.Name = "toolBar1";
						this.toolBar1.ShowToolTips = true;
						this.toolBar1.Size = new System.Drawing.Size(630, 22);
						this.toolBar1.TabIndex = 2;
						this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
						// 
						// toolBarButton7
						// 
						this.toolBarButton7.ImageIndex = 0;
						this.toolBarButton7.ToolTipText = "Создать";
						// 
						// toolBarButton8
						// 
						this.toolBarButton8.ImageIndex = 1;
						this.toolBarButton8.ToolTipText = "Открыть";
						// 
						// toolBarButton9
						// 
						this.toolBarButton9.ImageIndex = 2;
						this.toolBarButton9.ToolTipText = "Сохранить";
						// 
						// toolBarButton10
						// 
						this.toolBarButton10.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
						// 
						// toolBarButton11
						// 
						this.toolBarButton11.ImageIndex = 3;
						this.toolBarButton11.ToolTipText = "Вырезать";
						// 
						// toolBarButton12
						// 
						this.toolBarButton12.ImageIndex = 4;
						this.toolBarButton12.ToolTipText = "Копировать";
						// 
						// toolBarButton13
						// 
						this.toolBarButton13.ImageIndex = 5;
						this.toolBarButton13.ToolTipText = "Вставить";
						// 
						// toolBarButton1
						// 
						this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
						// 
						// toolBarButton14
						// 
						this.toolBarButton14.ImageIndex = 6;
						this.toolBarButton14.ToolTipText = "Отменить";
						// 
						// toolBarButton15
						// 
						this.toolBarButton15.ImageIndex = 7;
						this.toolBarButton15.ToolTipText = "Вернуть";
						// 
						// toolBarButton2
						// 
						this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
						// 
						// toolBarButton6
						// 
						this.toolBarButton6.ImageIndex = 10;
						this.toolBarButton6.ToolTipText = "Размер шрифта";
						// 
						// toolBarButton3
						// 
						this.toolBarButton3.ImageIndex = 8;
						this.toolBarButton3.ToolTipText = "Цвет текста";
						// 
						// toolBarButton4
						// 
						this.toolBarButton4.ImageIndex = 9;
						this.toolBarButton4.ToolTipText = "Цвет фона";
						// 
						// imageList1
						// 
						this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
						this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
						this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
						// 
						// contextMenu1
						// 
						this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																		  this.menuItem18,
																																		  this.menuItem20,
																																		  this.menuItem21,
																																		  this.menuItem22,
																																		  this.menuItem23,
																																		  this.menuItem24,
																																		  this.menuItem25,
																																		  this.menuItem26,
																																		  this.menuItem27,
																																		  this.menuItem28,
																																		  this.menuItem29,
																																		  this.menuItem30,
																																		  this.menuItem31});
						// 
						// menuItem18
						// 
						this.menuItem18.Index = 0;
						this.menuItem18.Text = "7";
						this.menuItem18.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem20
						// 
						this.menuItem20.Index = 1;
						this.menuItem20.Text = "8";
						this.menuItem20.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem21
						// 
						this.menuItem21.Index = 2;
						this.menuItem21.Text = "9";
						this.menuItem21.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem22
						// 
						this.menuItem22.Index = 3;
						this.menuItem22.Text = "10";
						this.menuItem22.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem23
						// 
						this.menuItem23.Index = 4;
						this.menuItem23.Text = "12";
						this.menuItem23.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem24
						// 
						this.menuItem24.Index = 5;
						this.menuItem24.Text = "14";
						this.menuItem24.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem25
						// 
						this.menuItem25.Index = 6;
						this.menuItem25.Text = "16";
						this.menuItem25.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem26
						// 
						this.menuItem26.Index = 7;
						this.menuItem26.Text = "18";
						this.menuItem26.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem27
						// 
						this.menuItem27.Index = 8;
						this.menuItem27.Text = "20";
						this.menuItem27.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem28
						// 
						this.menuItem28.Index = 9;
						this.menuItem28.Text = "24";
						this.menuItem28.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem29
						// 
						this.menuItem29.Index = 10;
						this.menuItem29.Text = "36";
						this.menuItem29.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem30
						// 
						this.menuItem30.Index = 11;
						this.menuItem30.Text = "48";
						this.menuItem30.Click += new System.EventHandler(this.SetSize);
						// 
						// menuItem31
						// 
						this.menuItem31.Index = 12;
						this.menuItem31.Text = "72";
						this.menuItem31.Click += new System.EventHandler(this.SetSize);
						// 
						// Form1
						// 
						this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
						this.BackColor = System.Drawing.SystemColors.Control;
						this.ClientSize = new System.Drawing.Size(630, 419);
						this.Controls.Add(this.toolBar1);
						this.Controls.Add(this.statusBar1);
						this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
						this.IsMdiContainer = true;
						this.KeyPreview = true;
						this.Menu = this.mainMenu1;
						this.Name = "Form1";
						this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
						this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
						this.Load += new System.EventHandler(this.Form1_Load);
						((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
						this.ResumeLayout(false);

				}
		
		#endregion


		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Passes the command-line arguments on so that a file named there is opened at
			// startup.
			Application.Run(new Form1(args));
		}

		/// <summary>
		/// Appends a new empty sheet and makes it active. All arrays are copied into temporaries,
		/// the old sheet menu entries are removed, the arrays are reallocated one longer, and fresh
		/// entries are re-added in order. Only the new entry ends up checked. Example: with two
		/// sheets, the new one gets index 2, the name "Лист3" and the menu text "3 Лист3".
		/// </summary>
		private void CanvasAdd(object sender, System.EventArgs e)
		{
			EquationCanvas.canv[] newCan;
			bool[] newEd;
			string[,] newTit;

			// On the first call the arrays are still null, so zero-length temporaries let both
			// copy loops run zero times.
			if (canvasControl == null)
			{
				newCan=new EquationCanvas.canv[0]; 
				newEd=new bool[0]; 
				newTit=new string[0,2];
			}
			else 
			{
				newCan=new EquationCanvas.canv[canvasControl.Length]; 
				newEd=new bool[canvasControl.Length]; 
				newTit=new string[canvasControl.Length,2];
			}

			for (int i=0; i<newCan.Length ; i++)
			{
				newEd[i]=edited[i];
				newTit[i,0]=title[i,0];
				newTit[i,1]=title[i,1];
				newCan[i]=canvasControl[i];
				this.menuItem54.MenuItems.Remove(mi[i]);
			}
			edited=new bool[newCan.Length +1];
			title=new string[newCan.Length +1,2];
			canvasControl=new canv[newCan.Length+1]; 
			this.mi=new System.Windows.Forms.MenuItem[newCan.Length+1];
			for (int i=0; i<newCan.Length ; i++)
			{
				canvasControl[i]= newCan[i];
				edited[i]=newEd[i];
				title[i,0]=newTit[i,0];
				title[i,1]=newTit[i,1];
				this.mi[i] = new System.Windows.Forms.MenuItem();
				this.mi[i].Text = Convert.ToString(i+1)+" "+title[i,0];
				this.mi[i].Click += new System.EventHandler(this.mi_Click);
				this.menuItem54.MenuItems.Add(mi[i]);
			}

			title[newCan.Length,0]="Лист"+Convert.ToString(newCan.Length+1);
			title[newCan.Length,1]="";
			this.mi[newCan.Length] = new System.Windows.Forms.MenuItem();
			this.mi[newCan.Length].Text = Convert.ToString(newCan.Length+1)+" "+title[newCan.Length,0];
			this.mi[newCan.Length].Click += new System.EventHandler(this.mi_Click);
			this.mi[newCan.Length].Checked =true;

			// canvasNum must point at the new slot before it is filled in, because the entry added
			// just below is taken from mi[canvasNum].
			canvasNum = newCan.Length;
			this.menuItem54.MenuItems.Add(this.mi[canvasNum]);

				edited[canvasNum]=false;
				canvasControl[canvasNum] = new EquationCanvas.canv();
				canvasControl[canvasNum].Location = new System.Drawing.Point(0, 0);
				// posit stores the sheet's array index so that canv_Closing and canv_Activated can
				// find the sheet from the sender.
				canvasControl[canvasNum].posit=canvasNum;
				canvasControl[canvasNum].Text = title[canvasNum,0];
				canvasControl[canvasNum].ScrollLength=17;
				canvasControl[canvasNum].KeyPreview=true;
				canvasControl[canvasNum].MdiParent=this;
				// Gives the sheet the main status bar panel as its sbp, so every sheet writes to
				// the same panel.
				canvasControl[canvasNum].sbp=this.statusBarPanel1;
				canvasControl[canvasNum].Closing += new System.ComponentModel.CancelEventHandler(this.canv_Closing);
				canvasControl[canvasNum].Activated +=new EventHandler(this.canv_Activated);
			if (load) canvasControl[canvasNum].WindowState = System.Windows.Forms.FormWindowState.Maximized;
				canvasControl[canvasNum].Show();

			// Removes the "create a sheet" placeholder, because at least one sheet now exists.
			Adviser();
		}

		/// <summary>
		/// Deletes the active sheet. If it has unsaved changes the user is asked first: Yes saves
		/// through SaveAs and then continues as No (as Cancel if the Save As was cancelled), and
		/// Cancel leaves everything unchanged. The guard
		/// makes the call a no-op when there are no sheets or canvasNum is out of range.
		/// </summary>
		private void CanvasDelete(object sender, System.EventArgs e)
		{
			if (edited != null && edited.Length>0 && canvasNum<edited.Length)
			{
				DialogResult res;
				if (edited[canvasNum])	res = MessageBox.Show("Сохранить изменения в "+title[canvasNum,0]+"?",FTitle,MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				else res=System.Windows.Forms.DialogResult.No;

				if (res==System.Windows.Forms.DialogResult.Yes)
				{
					SaveAs(null, null);
					res = edited[canvasNum] ? System.Windows.Forms.DialogResult.Cancel : System.Windows.Forms.DialogResult.No;
				}
				if (res==System.Windows.Forms.DialogResult.No)
				{
					// Raising del around Close makes canv_Closing skip its own call back into this
					// method.
					del=true;
					canvasControl[canvasNum].Close();
					del=false;
					canv[] newCan=new EquationCanvas.canv[canvasControl.Length];
					bool[] newEd=new bool[canvasControl.Length];
					string[,] newTit=new string[canvasControl.Length,2];
					for (int i=0; i<newCan.Length ; i++)
					{
						newEd[i]=edited[i];
						newTit[i,0]=title[i,0];
						newTit[i,1]=title[i,1];
						newCan[i]=canvasControl[i];
						this.menuItem54.MenuItems.Remove(mi[i]);
					}

					edited=new bool[newCan.Length - 1];
					title=new string[newCan.Length - 1,2];
					canvasControl=new canv[newCan.Length-1];
					this.mi= new System.Windows.Forms.MenuItem[newCan.Length - 1];
		
					// Copies every sheet except canvasNum down into the shorter arrays and
					// renumbers posit and menu text. Example: deleting index 1 of three sheets
					// moves old index 2 to index 1 with posit 1 and text "2 …".
					int j=0;
					for (int i=0; i<newCan.Length ; i++)
					{
						if (i==canvasNum)
						{
							continue;
						}
						canvasControl[j]= newCan[i];
						canvasControl[j].posit=j;
						edited[j]=newEd[i];
						title[j,0]=newTit[i,0];
						title[j,1]=newTit[i,1];
						this.mi[j] = new System.Windows.Forms.MenuItem();
						this.mi[j].Text = Convert.ToString(j+1)+" "+title[j,0];
						this.mi[j].Click += new System.EventHandler(this.mi_Click);
						this.menuItem54.MenuItems.Add(mi[j]);
						j++;
					}
					// The first remaining sheet becomes the checked one; with j == 0 no sheets
					// remain and Adviser shows the placeholder.
					if (j>0) this.mi[0].Checked = true;
					canvasNum = 0;
					Adviser();
        }
			}
		}

		/// <summary>
		/// Finds the clicked entry in mi by its place in the menu (under a maximized sheet Mono
		/// shows and clicks a copy of the menu), checks only that entry and activates its sheet.
		/// </summary>
		private void mi_Click(object sender, System.EventArgs e)
		{
			MenuItem item = (MenuItem) sender;
			for (int i=0; i<mi.Length; i++)
				if (mi[i].Index == item.Index)
				{
					mi[i].Checked=true;
					canvasNum = i; 
					canvasControl[canvasNum].Activate();
				}
				else mi[i].Checked=false;
			Adviser();
		}

		/// <summary>
		/// Forwards a text or a command word such as "CUT", "UNDO" or "RECALC" to the active sheet,
		/// and does nothing when no valid sheet is active.
		/// </summary>
		public void Insert(string value)
		{
			if (canvasControl != null && canvasControl.Length>0 && canvasNum <canvasControl.Length)  canvasControl[canvasNum].Insert(value);
		}

		/// <summary>
		/// Copies the current LangSelection values into the settings dialog, then resets the four
		/// color choices to index 0, which menuItem2_Click maps to the system colors.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			this.Text=this.FTitle;

			this.mih.Enabled=false;
			this.mih.Text="Создайте лист";
			
			sett.numericUpDown1.Value=LangSelection.num_ISO;
			sett.comboBox9.SelectedIndex = LangSelection.autorecalc_ISO;
			sett.comboBox1.SelectedIndex = (int) LangSelection.ansType_ISO;
			sett.comboBox2.SelectedIndex=(int) LangSelection.fraction_ISO;
			sett.comboBox3.SelectedIndex=(int) LangSelection.sysset_ISO;
			sett.comboBox4.SelectedIndex=(int) LangSelection.corner_ISO;

			sett.comboBox5.SelectedIndex=0;
			sett.comboBox6.SelectedIndex=0;
			sett.comboBox7.SelectedIndex=0;
			sett.comboBox8.SelectedIndex=0;

			// The first sheet is created here, while load is still true, so it opens maximized; a
			// command-line file is then opened into that same sheet instead of a new one.
			this.CanvasAdd(null,null);
			if (loadfile != "")
			{
				OpenSheetFile(loadfile);
				loadfile="";
			}
			load=false;
			// Each palette gets a reference back to this form as f1, and this form as its Owner.
			f2.f1=this;
			f3.f1=this;
			f4.f1=this;
			f5.f1=this;
			f6.f1=this;

			f2.Owner=this;
			f3.Owner=this;
			f4.Owner=this;
			f5.Owner=this;
			f6.Owner=this;

		}

		
		/// <summary>
		/// Walks the sheets in order and activates each edited one before asking whether to save
		/// it. cl becomes true only when the loop reaches the last sheet with a Yes or No answer; a
		/// Cancel stops the walk and leaves cl false.
		/// </summary>
		private void CloseGo()
		{
			if (canvasControl.Length<1) cl=true;  // проверка на количество файлов
			else
			{
				for (int i=0; i<canvasControl.Length; i++) // такой порядок, чтобы показывал последним закладку и файл, который нужно переименовать
				{
					DialogResult res;
					if (edited[i])
					{
						this.mi_Click(this.mi[i],null);
						res = MessageBox.Show("Сохранить изменения в "+title[i,0]+"?",FTitle,MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
					}
					else res = System.Windows.Forms.DialogResult.No;

					if (res==System.Windows.Forms.DialogResult.No)
					{
						if (i==canvasControl.Length-1) 
						{
							cl=true; // если этот файл является последним
							break;
						}
					}
					else if(res==System.Windows.Forms.DialogResult.Yes)
					{
						Save(null,null);
						if (i==canvasControl.Length-1) 
						{
							cl=true; // если этот файл является последним
							break;
						}
					}
					else
					{
						break;
					}
				}
			}
		}

		private void menuItem16_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Shows the disabled placeholder in the sheets menu when there are no sheets, and removes
		/// it otherwise.
		/// </summary>
		private void Adviser() // показывает, есть ли открытые файлы (случай, когда все файлы удалены)
		{
			if (canvasControl.Length==0) this.menuItem54.MenuItems.Add(mih);
			else if (this.menuItem54.MenuItems.Contains(mih)) this.menuItem54.MenuItems.Remove(mih);
		}

		/// <summary>
		/// Loads fileName into the active sheet and derives the display name from the last path
		/// segment by trimming trailing 'm', 's' and '.' characters. For example,
		/// "C:\\work\\beam.sm" gives "beam". Both callers run this right after CanvasAdd, so the
		/// active sheet is the last one and mi.Length equals its 1-based number.
		/// </summary>
		private void OpenSheetFile(string fileName)
		{
			canvasControl[canvasNum].OpenCanvas(fileName,true);
			title[canvasNum,0]=fileName.Split('\\')[fileName.Split('\\').Length-1].TrimEnd('m').TrimEnd('s').TrimEnd('.');
			title[canvasNum,1]=fileName;
			this.mi[canvasNum].Text = Convert.ToString(this.mi.Length)+" "+title[canvasNum,0];
			this.Text=title[canvasNum,0]+" - "+FTitle;
		}

		/// <summary>
		/// Creates a new sheet only after the user confirms the dialog, then loads the chosen file
		/// into it; a file that cannot be read is reported, and the cursor is restored either way.
		/// </summary>
		private void Open(object sender, System.EventArgs e)
		{
			try
			{
				if (openFileDialog1.ShowDialog() ==	DialogResult.OK)
				{
					Cursor.Current = Cursors.WaitCursor;
					string fileName = openFileDialog1.FileName;
					this.CanvasAdd(null,null);
					OpenSheetFile(fileName);
				}
			}
			catch (Exception ex) { MessageBox.Show(LangSelection.LanguageCanvas[9]+ex.Message,FTitle); }
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Exports the active sheet to HTML when a valid one exists.
		/// </summary>
		private void menuItem47_Click(object sender, System.EventArgs e)
		{
			if (canvasControl!= null && canvasNum<canvasControl.Length && canvasControl[canvasNum] != null) 
				canvasControl[canvasNum].ExportHTML();
		}

		/// <summary>
		/// Writes the active sheet to fileName and keeps that name as the sheet's file; a save that
		/// fails (but a cancelled Save As, fileName "") is reported.
		/// </summary>
		private void SaveSheetFile (string fileName)
		{
			try
			{
				if (canvasControl[canvasNum].SaveCanvas(fileName, true)) title[canvasNum,1]=fileName;
				else if (fileName!="") MessageBox.Show("Не удалось сохранить "+fileName,FTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			catch{}
		}

		/// <summary>
		/// Saves in place when the active sheet has a stored path that still exists on disk.
		/// Otherwise, including the "" path of a new sheet, it falls back to the Save As dialog.
		/// </summary>
		private void Save(object sender, System.EventArgs e)
		{
			if (title != null && canvasNum < title.GetLength(0) && File.Exists(title[canvasNum,1])) SaveSheetFile(title[canvasNum,1]);
			else SaveAs (null, null);
		}

		/// <summary>
		/// Clears the suggested name before showing the Save As dialog, then saves to whatever name
		/// the dialog holds.
		/// </summary>
		public void SaveAs(object sender, System.EventArgs e)
		{
			try
			{				
				this.saveFileDialog1.FileName="";
				this.saveFileDialog1.ShowDialog();
				SaveSheetFile(this.saveFileDialog1.FileName);
			}
			catch{}
		}

		/// <summary>
		/// Handles a sheet window being closed by the user: the sheet's posit selects it and the
		/// normal delete path (with the save prompt) runs, while closes started by CanvasDelete
		/// itself are skipped through del.
		/// </summary>
		private void canv_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// On exit the sheets share one e, so a Cancel that an earlier sheet set stands.
			if (!del && !e.Cancel)
			{
				canvasNum = ((canv) sender).posit;
				int count=canvasControl.Length;
				this.CanvasDelete(null,null);
				// Cancel in the save prompt keeps the sheet, and so the window.
				e.Cancel = canvasControl.Length==count;
			}
		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Builds the about-box text line by line and shows it with the title and version string as
		/// the caption.
		/// </summary>
		private void menuItem65_Click(object sender, System.EventArgs e)
		{
			string message ="";

			message+="Автор: Andrew Alsanor\n";
			message+="E-mail: author@mail.example\n";
			message+="Сайт: sheets.example\n";
			message+="Дата: 21.09.06";

			MessageBox.Show(message,FTitle+" "+FVersion);
		}

		/// <summary>
		/// Keeps canvasNum and the checked menu entry in step with whichever sheet window gains
		/// focus, except during a delete, when posit values are being renumbered.
		/// </summary>
		private void canv_Activated(object sender, EventArgs e)
		{
			if (!this.del)
			{
				canvasNum = ((canv) sender).posit;
				for (int i=0; i<mi.Length; i++)
					if (i==canvasNum) mi[i].Checked = true;
					else mi[i].Checked = false;
			}
		}

		/// <summary>
		/// Applies the settings only when the dialog returns OK. The combo indexes are cast
		/// straight to the LangSelection enum types, so each combo's item order must match its
		/// enum's value order.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			if(this.sett.ShowDialog()==DialogResult.OK)
			{

				LangSelection.num_ISO=(int) sett.numericUpDown1.Value;
				LangSelection.autorecalc_ISO = sett.comboBox9.SelectedIndex;

				LangSelection.fontsize_ISO=(int) sett.numericUpDown3.Value;


				LangSelection.ansType_ISO=(AnswerType) sett.comboBox1.SelectedIndex;
				LangSelection.fraction_ISO=(FractionType) sett.comboBox2.SelectedIndex;
				LangSelection.sysset_ISO=(SysSettings) sett.comboBox3.SelectedIndex;
				LangSelection.corner_ISO=(CornerType) sett.comboBox4.SelectedIndex;

				// For each of the four colors, index 0 restores the matching system color and 1–7
				// pick a fixed color; any other index leaves the slot unchanged.
				switch (sett.comboBox5.SelectedIndex)
				{
					case 0:
						this.clr[0]=SystemColors.WindowText;
						break;
					case 1:
						this.clr[0]=Color.Black;
						break;
					case 2:
						this.clr[0]=Color.White;
						break;
					case 3:
						this.clr[0]=Color.Red;
						break;
					case 4:
						this.clr[0]=Color.Green;
						break;
					case 5:
						this.clr[0]=Color.Blue;
						break;
					case 6:
						this.clr[0]=Color.Yellow;
						break;
					case 7:
						this.clr[0]=Color.Gray;
						break;

				}
				switch (sett.comboBox6.SelectedIndex)
				{
					case 0:
						this.clr[1]=SystemColors.HighlightText;
						break;
					case 1:
						this.clr[1]=Color.Black;
						break;
					case 2:
						this.clr[1]=Color.White;
						break;
					case 3:
						this.clr[1]=Color.Red;
						break;
					case 4:
						this.clr[1]=Color.Green;
						break;
					case 5:
						this.clr[1]=Color.Blue;
						break;
					case 6:
						this.clr[1]=Color.Yellow;
						break;
					case 7:
						this.clr[1]=Color.Gray;
						break;
				}
				switch (sett.comboBox7.SelectedIndex)
				{
					case 0:
						this.clr[2]=SystemColors.Window;
						break;
					case 1:
						this.clr[2]=Color.Black;
						break;
					case 2:
						this.clr[2]=Color.White;
						break;
					case 3:
						this.clr[2]=Color.Red;
						break;
					case 4:
						this.clr[2]=Color.Green;
						break;
					case 5:
						this.clr[2]=Color.Blue;
						break;
					case 6:
						this.clr[2]=Color.Yellow;
						break;
					case 7:
						this.clr[2]=Color.Gray;
						break;
				}
				switch (sett.comboBox8.SelectedIndex)
				{
					case 0:
						this.clr[3]=SystemColors.Highlight;
						break;
					case 1:
						this.clr[3]=Color.Black;
						break;
					case 2:
						this.clr[3]=Color.White;
						break;
					case 3:
						this.clr[3]=Color.Red;
						break;
					case 4:
						this.clr[3]=Color.Green;
						break;
					case 5:
						this.clr[3]=Color.Blue;
						break;
					case 6:
						this.clr[3]=Color.Yellow;
						break;
					case 7:
						this.clr[3]=Color.Gray;
						break;
				}
				// Every sheet, not only the active one, receives "RECALC" so that the new settings
				// apply everywhere.
				if (canvasControl!=null && canvasControl.Length>0 && canvasNum<canvasControl.Length)
				{
					for (int i=0; i<canvasControl.Length; i++)
						canvasControl[i].Insert("RECALC");
				}
			}
		}

		/// <summary>
		/// Dispatches on the button's ImageIndex, not on the button object. The font-size button
		/// uses image 10 even though it sits before the two color buttons, so changing an image
		/// index changes which action a button runs.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch (e.Button.ImageIndex)
			{
				case 0: //new file
					this.CanvasAdd(null,null);
					break;
				case 1: //open
					this.Open(null,null);
					break;
				case 2: //save
					this.Save(null,null);
					break;
				case 3: //cut
					Insert("CUT");
					break;
				case 4: //copy
					Insert("COPY");
					break;
				case 5: //paste
					Insert("PASTE");
					break;
				case 6: //undo
					Insert("UNDO");
					break;
				case 7: //redo
					Insert("REDO");
					break;
				case 8: //text color
					if (this.colorDialog1.ShowDialog()==DialogResult.OK)
						this.SetColor(colorDialog1.Color,0);
					break;
				case 9: //back color
					if (this.colorDialog1.ShowDialog()==DialogResult.OK)
						this.SetColor(colorDialog1.Color,2);
					break;
				case 10: //font size
					// Converts the mouse's screen position to coordinates relative to the form by
					// subtracting the form location, shifted by fixed offsets, so the size menu
					// opens near the pointer.
					this.contextMenu1.Show(this,new Point(MousePosition.X-this.Location.X-3,MousePosition.Y-this.Location.Y-40));
					break;
			}
			// the keys go back to the sheet: under Mono a clicked ToolBar keeps the focus
			if (this.ActiveMdiChild!=null)
				this.ActiveMdiChild.Focus();
		}

		/// <summary>
		/// The menu check mark mirrors the palette's visibility: a click flips it and shows or
		/// hides f2; the next four handlers do the same for f3–f6.
		/// </summary>
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			if (menuItem8.Checked)
			{
				menuItem8.Checked=false;
				this.f2.Hide();
			}
			else
			{
				menuItem8.Checked=true;
				this.f2.Show();
			}
		}

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			if (menuItem12.Checked)
			{
				menuItem12.Checked=false;
				this.f3.Hide();
			}
			else
			{
				menuItem12.Checked=true;
				this.f3.Show();
			}		
		}

		private void menuItem14_Click(object sender, System.EventArgs e)
		{
			if (menuItem14.Checked)
			{
				menuItem14.Checked=false;
				this.f4.Hide();
			}
			else
			{
				menuItem14.Checked=true;
				this.f4.Show();
			}			
		}

		private void menuItem15_Click(object sender, System.EventArgs e)
		{
			if (menuItem15.Checked)
			{
				menuItem15.Checked=false;
				this.f5.Hide();
			}
			else
			{
				menuItem15.Checked=true;
				this.f5.Show();
			}		

		}

		private void menuItem32_Click(object sender, System.EventArgs e)
		{
			if (menuItem32.Checked)
			{
				menuItem32.Checked=false;
				this.f6.Hide();
			}
			else
			{
				menuItem32.Checked=true;
				this.f6.Show();
			}		

		}

		/// <summary>
		/// Shows all five palettes and checks their menu entries, so later toggles start from the
		/// visible state.
		/// </summary>
		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			this.f2.Show();
			this.menuItem8.Checked=true;

			this.f3.Show();
			this.menuItem12.Checked=true;

			this.f4.Show();
			this.menuItem14.Checked=true;

			this.f5.Show();
			this.menuItem15.Checked=true;

			this.f6.Show();
			this.menuItem32.Checked=true;
		}

		/// <summary>
		/// Hides all five palettes and clears their check marks.
		/// </summary>
		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			this.f2.Hide();
			this.menuItem8.Checked=false;

			this.f3.Hide();
			this.menuItem12.Checked=false;

			this.f4.Hide();
			this.menuItem14.Checked=false;

			this.f5.Hide();
			this.menuItem15.Checked=false;

			this.f6.Hide();
			this.menuItem32.Checked=false;		
		}

		/// <summary>
		/// slot selects the color slot on the active sheet (the toolbar passes 0 for text and 2 for
		/// background); the call is ignored when no valid sheet is active.
		/// </summary>
		public void SetColor(Color color, int slot) 
		{
			if (canvasControl!= null && canvasControl.Length>0 && canvasNum<canvasControl.Length) 
				canvasControl[canvasNum].SetColor(color, slot);
		}

		/// <summary>
		/// The clicked size entry's text is parsed as the point size, for example "12" gives 12;
		/// every entry in the size menu has a numeric text.
		/// </summary>
		private void SetSize(object sender, System.EventArgs e)
		{
			MenuItem item =(MenuItem) sender;
			if (canvasControl!= null && canvasControl.Length>0 && canvasNum<canvasControl.Length) 
				canvasControl[canvasNum].SetSize(Convert.ToInt16(item.Text));
		}

		/// <summary>
		/// Handler of a hidden menu item; it runs ReadLanguageFile on each language text file in the
		/// lang folder under LangSelection.path.
		/// </summary>
		private void menuItem33_Click(object sender, System.EventArgs e)
		{
			// import languages from the lang folder
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_EN.txt"); 
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_DE.txt");
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_RU.txt");
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_UK.txt");
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_ES.txt");
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_HR.txt");
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_PT.txt");
			LangSelection.ReadLanguageFile(LangSelection.path+"lang\\Text_SR.txt");
		}
	}
}
