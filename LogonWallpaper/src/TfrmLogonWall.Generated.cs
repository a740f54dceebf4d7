/*
 * Shows a checkbox list of wallpaper images under a custom toolstrip title bar, and passes every
 * action to LSModule through the raw native pointers held in its fields. Control events call thin
 * handlers, which forward to On* methods, which call LSModule with those pointers. DoShowNormal
 * swaps the owner's window handles for this form's handle and saves the old ones, and OnClosedApp
 * restores them, so the two must run as a pair. Closing goes btnClose, then OnCloseApp, then
 * tmrClose, then Close, then FormClosed, then OnClosedApp. DoAutoConvert re-encodes an image as
 * JPEG and shrinks it until it fits a byte limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LogonWallpaper
{
	public partial class TfrmLogonWall : Form
	{
		/// <summary>
		/// Its Tick calls OnStartUpTimer; no Interval is set in InitializeComponent, so it keeps
		/// the WinForms default unless set elsewhere.
		/// </summary>
		public Timer tmrStartUp;
		private IContainer components;
		private ToolTip toolTip;
		private Panel pnlTop;
		private ProgressBar progressBar;
		private ImageList imageListTools;
		private Panel pnlInfo;
		private Label lblInfo;
		private ListView lvImages;
		private ImageList imageListWall;
		private OpenFileDialog openFileDialog;
		private Timer tmrClose;
		private ToolStrip toolStrip;
		private ToolStripDropDownButton toolStripDropDownMenu;
		private ToolStripMenuItem btnFacebook;
		private ToolStripMenuItem btnTwitter;
		private ToolStripMenuItem btnNews;
		private ToolStripSeparator toolStripSeparator12;
		private ToolStripMenuItem tbbtnHelp;
		private ToolStripMenuItem tbbtnSupport;
		private ToolStripMenuItem tbbtnAbout;
		private ToolStripSeparator tbsepChkUpdate;
		private ToolStripMenuItem tbbtnChkUpdate;
		private ToolStripButton btnClose;
		private ToolStripButton btnMaximize;
		private ToolStripButton btnMinimize;
		private ToolStripSeparator tsSepSystem;
		private ToolStripButton tbbtnRunAsAdmin;
		private ToolStripButton tbbtnUpdate;
		private ToolStripButton btnReg;
		private ToolStripLabel lblTitle;
		private ToolStripSeparator tbSepFunc2;
		private ToolStripButton toolStripButtonRmv;
		private ToolStripButton toolStripButtonAdd;
		private Panel pnlMain;
		/// <summary>
		/// Native structures shared with LSModule. OnHomepage reads m_pLSUserConfig, and several
		/// methods read m_pLogonWall, with no null check, so these fields must be set before those
		/// handlers can run.
		/// </summary>
		public unsafe TLogonWallpaper* m_pLogonWall;
		public unsafe TLSDragFiles* m_pLSDragFiles;
		public unsafe TLSStringList* m_pLSDragList;
		public unsafe sbyte* m_pProductID;
		public unsafe sbyte* m_pUsrNam;
		/// <summary>
		/// Both handles are filled by DoShowNormal with the owner's values from before the swap,
		/// and OnClosedApp writes them back.
		/// </summary>
		public unsafe HWND__* m_hWndOldAltGauge;
		public unsafe HWND__* m_hWndParent;
		public unsafe TLSUserConfig* m_pLSUserConfig;
		public unsafe TLSErrHandler* m_pLSErrHandler;
		public unsafe TLSOwner* m_pLSOwner;
		public unsafe TLSSkin* m_pLSSkin;
		public unsafe TLSFile* m_pLSFile;
		public unsafe tag_TLSLngFil* m_pSelFiles;
		public uint m_dwSelFiles;
		public bool m_bCallAsAdminInt;
		/// <summary>
		/// Grab point in the toolstrip's client coordinates, recorded on a left-button MouseDown
		/// and read by toolStrip_MouseMove while dragging.
		/// </summary>
		public Point m_LocPoint;
		public FormBorderStyle m_FormBorderStyle;

		/// <summary>
		/// Builds the control tree with layout suspended. pnlTop is docked at the top with a height
		/// of 40, the progress bar sits at y=40 with a height of 12, and pnlMain starts at y=52,
		/// anchored on all four sides. Inside pnlMain, pnlInfo is docked at the bottom and lvImages
		/// fills the rest. With ControlBox off, the Close, Maximize and Minimize toolstrip buttons
		/// are this form's only window buttons, and their captions are Webdings glyphs drawn in
		/// Text display style, so their Image is not painted.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TfrmLogonWall));
			tmrStartUp = new Timer(components);
			toolTip = new ToolTip(components);
			pnlTop = new Panel();
			toolStrip = new ToolStrip();
			toolStripDropDownMenu = new ToolStripDropDownButton();
			btnFacebook = new ToolStripMenuItem();
			btnTwitter = new ToolStripMenuItem();
			btnNews = new ToolStripMenuItem();
			toolStripSeparator12 = new ToolStripSeparator();
			tbbtnHelp = new ToolStripMenuItem();
			tbbtnSupport = new ToolStripMenuItem();
			tbbtnAbout = new ToolStripMenuItem();
			tbsepChkUpdate = new ToolStripSeparator();
			tbbtnChkUpdate = new ToolStripMenuItem();
			btnClose = new ToolStripButton();
			btnMaximize = new ToolStripButton();
			btnMinimize = new ToolStripButton();
			tsSepSystem = new ToolStripSeparator();
			tbbtnRunAsAdmin = new ToolStripButton();
			tbbtnUpdate = new ToolStripButton();
			btnReg = new ToolStripButton();
			lblTitle = new ToolStripLabel();
			tbSepFunc2 = new ToolStripSeparator();
			toolStripButtonRmv = new ToolStripButton();
			toolStripButtonAdd = new ToolStripButton();
			progressBar = new ProgressBar();
			imageListTools = new ImageList(components);
			pnlMain = new Panel();
			lvImages = new ListView();
			imageListWall = new ImageList(components);
			pnlInfo = new Panel();
			lblInfo = new Label();
			openFileDialog = new OpenFileDialog();
			tmrClose = new Timer(components);
			pnlTop.SuspendLayout();
			toolStrip.SuspendLayout();
			pnlMain.SuspendLayout();
			pnlInfo.SuspendLayout();
			SuspendLayout();
			tmrStartUp.Tick += tmrStartUp_Tick;
			pnlTop.AutoSize = true;
			Color sysColor1 = SystemColors.ControlDarkDark;
			pnlTop.BackColor = sysColor1;
			pnlTop.BackgroundImageLayout = ImageLayout.Stretch;
			pnlTop.Controls.Add(toolStrip);
			pnlTop.Dock = DockStyle.Top;
			Point poi1 = new Point(0, 0);
			pnlTop.Location = poi1;
			Padding pa1 = new Padding(4);
			pnlTop.Margin = pa1;
			pnlTop.Name = "pnlTop";
			Size siz1 = new Size(1245, 40);
			pnlTop.Size = siz1;
			pnlTop.TabIndex = 1;
			toolStrip.AutoSize = false;
			Color sysColor2 = SystemColors.ControlDarkDark;
			toolStrip.BackColor = sysColor2;
			toolStrip.BackgroundImageLayout = ImageLayout.None;
			Padding pa2 = new Padding(0);
			toolStrip.GripMargin = pa2;
			toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			Size siz2 = new Size(32, 32);
			toolStrip.ImageScalingSize = siz2;
			ToolStripItem[] toolStripItems = new ToolStripItem[12];
			toolStripItems[0] = toolStripDropDownMenu;
			toolStripItems[1] = btnClose;
			toolStripItems[2] = btnMaximize;
			toolStripItems[3] = btnMinimize;
			toolStripItems[4] = tsSepSystem;
			toolStripItems[5] = tbbtnRunAsAdmin;
			toolStripItems[6] = tbbtnUpdate;
			toolStripItems[7] = btnReg;
			toolStripItems[8] = lblTitle;
			toolStripItems[9] = tbSepFunc2;
			toolStripItems[10] = toolStripButtonRmv;
			toolStripItems[11] = toolStripButtonAdd;
			toolStrip.Items.AddRange(toolStripItems);
			toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
			Point poi2 = new Point(0, 0);
			toolStrip.Location = poi2;
			toolStrip.Name = "toolStrip";
			Size siz3 = new Size(1245, 40);
			toolStrip.Size = siz3;
			toolStrip.TabIndex = 26;
			toolStrip.MouseDoubleClick += toolStrip_MouseDoubleClick;
			toolStrip.MouseDown += toolStrip_MouseDown;
			toolStrip.MouseMove += toolStrip_MouseMove;
			Color col1 = Color.Transparent;
			toolStripDropDownMenu.BackColor = col1;
			toolStripDropDownMenu.DisplayStyle = ToolStripItemDisplayStyle.Image;
			ToolStripItem[] dropDownItems = new ToolStripItem[9];
			dropDownItems[0] = btnFacebook;
			dropDownItems[1] = btnTwitter;
			dropDownItems[2] = btnNews;
			dropDownItems[3] = toolStripSeparator12;
			dropDownItems[4] = tbbtnHelp;
			dropDownItems[5] = tbbtnSupport;
			dropDownItems[6] = tbbtnAbout;
			dropDownItems[7] = tbsepChkUpdate;
			dropDownItems[8] = tbbtnChkUpdate;
			toolStripDropDownMenu.DropDownItems.AddRange(dropDownItems);
			toolStripDropDownMenu.Image = (System.Drawing.Image)(resources.GetObject("toolStripDropDownMenu.Image"));
			Color col2 = Color.Transparent;
			toolStripDropDownMenu.ImageTransparentColor = col2;
			toolStripDropDownMenu.Name = "toolStripDropDownMenu";
			Size siz4 = new Size(45, 37);
			toolStripDropDownMenu.Size = siz4;
			btnFacebook.Image = (System.Drawing.Image)(resources.GetObject("btnFacebook.Image"));
			btnFacebook.Name = "btnFacebook";
			Size siz5 = new Size(182, 28);
			btnFacebook.Size = siz5;
			btnFacebook.Text = "facebook";
			btnFacebook.Click += btnFacebook_Click;
			btnTwitter.Image = (System.Drawing.Image)(resources.GetObject("btnTwitter.Image"));
			btnTwitter.Name = "btnTwitter";
			Size siz6 = new Size(182, 28);
			btnTwitter.Size = siz6;
			btnTwitter.Text = "twitter";
			btnTwitter.Click += btnTwitter_Click;
			btnNews.Image = (System.Drawing.Image)(resources.GetObject("btnNews.Image"));
			btnNews.Name = "btnNews";
			Size siz7 = new Size(182, 28);
			btnNews.Size = siz7;
			btnNews.Text = "Newsletter";
			btnNews.Click += btnNews_Click;
			toolStripSeparator12.Name = "toolStripSeparator12";
			Size siz8 = new Size(179, 6);
			toolStripSeparator12.Size = siz8;
			tbbtnHelp.Image = (System.Drawing.Image)(resources.GetObject("tbbtnHelp.Image"));
			tbbtnHelp.Name = "tbbtnHelp";
			Size siz9 = new Size(182, 28);
			tbbtnHelp.Size = siz9;
			tbbtnHelp.Text = "Help";
			tbbtnHelp.Click += btnHelp_Click;
			tbbtnSupport.Image = (System.Drawing.Image)(resources.GetObject("tbbtnSupport.Image"));
			tbbtnSupport.Name = "tbbtnSupport";
			Size siz10 = new Size(182, 28);
			tbbtnSupport.Size = siz10;
			tbbtnSupport.Text = "Support";
			tbbtnSupport.Click += tbbtnSupport_Click;
			tbbtnAbout.Image = (System.Drawing.Image)(resources.GetObject("tbbtnAbout.Image"));
			tbbtnAbout.Name = "tbbtnAbout";
			Size siz11 = new Size(182, 28);
			tbbtnAbout.Size = siz11;
			tbbtnAbout.Text = "About";
			tbbtnAbout.Click += btnAbout_Click;
			tbsepChkUpdate.Name = "tbsepChkUpdate";
			Size siz12 = new Size(179, 6);
			tbsepChkUpdate.Size = siz12;
			tbbtnChkUpdate.Image = (System.Drawing.Image)(resources.GetObject("tbbtnChkUpdate.Image"));
			tbbtnChkUpdate.Name = "tbbtnChkUpdate";
			Size siz13 = new Size(182, 28);
			tbbtnChkUpdate.Size = siz13;
			tbbtnChkUpdate.Text = "CheckUpdate";
			tbbtnChkUpdate.Click += btnChkUpdate_Click;
			btnClose.Alignment = ToolStripItemAlignment.Right;
			btnClose.AutoToolTip = false;
			btnClose.DisplayStyle = ToolStripItemDisplayStyle.Text;
			Font font1 = new Font("Webdings", 9.134328F);
			btnClose.Font = font1;
			Color sysColor3 = SystemColors.ControlLight;
			btnClose.ForeColor = sysColor3;
			btnClose.Image = (System.Drawing.Image)(resources.GetObject("btnClose.Image"));
			Color col3 = Color.Transparent;
			btnClose.ImageTransparentColor = col3;
			btnClose.Name = "btnClose";
			Size siz14 = new Size(31, 37);
			btnClose.Size = siz14;
			btnClose.Text = "r";
			btnClose.Click += btnClose_Click;
			btnMaximize.Alignment = ToolStripItemAlignment.Right;
			btnMaximize.AutoToolTip = false;
			btnMaximize.DisplayStyle = ToolStripItemDisplayStyle.Text;
			Font font2 = new Font("Webdings", 9.134328F);
			btnMaximize.Font = font2;
			Color sysColor4 = SystemColors.ControlLight;
			btnMaximize.ForeColor = sysColor4;
			btnMaximize.Image = (System.Drawing.Image)(resources.GetObject("btnMaximize.Image"));
			Color col4 = Color.Transparent;
			btnMaximize.ImageTransparentColor = col4;
			btnMaximize.Name = "btnMaximize";
			Size siz15 = new Size(31, 37);
			btnMaximize.Size = siz15;
			btnMaximize.Text = "1";
			btnMaximize.Click += btnMaximize_Click;
			btnMinimize.Alignment = ToolStripItemAlignment.Right;
			btnMinimize.AutoToolTip = false;
			btnMinimize.DisplayStyle = ToolStripItemDisplayStyle.Text;
			Font font3 = new Font("Webdings", 9.134328F);
			btnMinimize.Font = font3;
			Color sysColor5 = SystemColors.ControlLight;
			btnMinimize.ForeColor = sysColor5;
			btnMinimize.Image = (System.Drawing.Image)(resources.GetObject("btnMinimize.Image"));
			Color col5 = Color.Transparent;
			btnMinimize.ImageTransparentColor = col5;
			btnMinimize.Name = "btnMinimize";
			Size siz16 = new Size(31, 37);
			btnMinimize.Size = siz16;
			btnMinimize.Text = "0";
			btnMinimize.Click += btnMinimize_Click;
			tsSepSystem.Alignment = ToolStripItemAlignment.Right;
			tsSepSystem.AutoSize = false;
			Color sysColor6 = SystemColors.ControlDarkDark;
			tsSepSystem.BackColor = sysColor6;
			Color sysColor7 = SystemColors.ControlText;
			tsSepSystem.ForeColor = sysColor7;
			tsSepSystem.Name = "tsSepSystem";
			Size siz17 = new Size(20, 40);
			tsSepSystem.Size = siz17;
			tbbtnRunAsAdmin.Alignment = ToolStripItemAlignment.Right;
			Color col6 = Color.Transparent;
			tbbtnRunAsAdmin.BackColor = col6;
			tbbtnRunAsAdmin.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tbbtnRunAsAdmin.Image = (System.Drawing.Image)(resources.GetObject("tbbtnRunAsAdmin.Image"));
			Color col7 = Color.Transparent;
			tbbtnRunAsAdmin.ImageTransparentColor = col7;
			Padding pa3 = new Padding(4, 1, 4, 2);
			tbbtnRunAsAdmin.Margin = pa3;
			tbbtnRunAsAdmin.Name = "tbbtnRunAsAdmin";
			tbbtnRunAsAdmin.Overflow = ToolStripItemOverflow.Never;
			Size siz18 = new Size(36, 37);
			tbbtnRunAsAdmin.Size = siz18;
			tbbtnRunAsAdmin.Click += btnAdminCall_Click;
			tbbtnUpdate.Alignment = ToolStripItemAlignment.Right;
			Color col8 = Color.Transparent;
			tbbtnUpdate.BackColor = col8;
			tbbtnUpdate.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tbbtnUpdate.Image = (System.Drawing.Image)(resources.GetObject("tbbtnUpdate.Image"));
			Color col9 = Color.Transparent;
			tbbtnUpdate.ImageTransparentColor = col9;
			Padding pa4 = new Padding(4, 1, 4, 2);
			tbbtnUpdate.Margin = pa4;
			tbbtnUpdate.Name = "tbbtnUpdate";
			Size siz19 = new Size(36, 37);
			tbbtnUpdate.Size = siz19;
			tbbtnUpdate.Click += btnUpdate_Click;
			btnReg.Alignment = ToolStripItemAlignment.Right;
			Color col10 = Color.Transparent;
			btnReg.BackColor = col10;
			btnReg.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btnReg.Image = (System.Drawing.Image)(resources.GetObject("btnReg.Image"));
			Color col11 = Color.Transparent;
			btnReg.ImageTransparentColor = col11;
			Padding pa5 = new Padding(4, 1, 4, 2);
			btnReg.Margin = pa5;
			btnReg.Name = "btnReg";
			Size siz20 = new Size(36, 37);
			btnReg.Size = siz20;
			btnReg.Click += btnReg_Click;
			Color sysColor8 = SystemColors.ControlLight;
			lblTitle.ForeColor = sysColor8;
			lblTitle.Name = "lblTitle";
			Size siz21 = new Size(51, 37);
			lblTitle.Size = siz21;
			lblTitle.Text = "1Title";
			lblTitle.MouseMove += toolStrip_MouseMove;
			lblTitle.DoubleClick += lblTitle_DoubleClick;
			lblTitle.MouseDown += toolStrip_MouseDown;
			tbSepFunc2.Alignment = ToolStripItemAlignment.Right;
			tbSepFunc2.AutoSize = false;
			Color sysColor9 = SystemColors.ControlDarkDark;
			tbSepFunc2.BackColor = sysColor9;
			Color sysColor10 = SystemColors.ControlText;
			tbSepFunc2.ForeColor = sysColor10;
			tbSepFunc2.Name = "tbSepFunc2";
			Size siz22 = new Size(20, 40);
			tbSepFunc2.Size = siz22;
			toolStripButtonRmv.Alignment = ToolStripItemAlignment.Right;
			toolStripButtonRmv.DisplayStyle = ToolStripItemDisplayStyle.Image;
			Color sysColor11 = SystemColors.ControlLight;
			toolStripButtonRmv.ForeColor = sysColor11;
			toolStripButtonRmv.Image = (System.Drawing.Image)(resources.GetObject("toolStripButtonRmv.Image"));
			Color col12 = Color.Transparent;
			toolStripButtonRmv.ImageTransparentColor = col12;
			Padding pa6 = new Padding(4, 1, 4, 2);
			toolStripButtonRmv.Margin = pa6;
			toolStripButtonRmv.Name = "toolStripButtonRmv";
			Size siz23 = new Size(36, 37);
			toolStripButtonRmv.Size = siz23;
			toolStripButtonRmv.Text = "toolStripButtonRmv";
			toolStripButtonRmv.Click += toolStripButtonRmv_Click;
			toolStripButtonAdd.Alignment = ToolStripItemAlignment.Right;
			toolStripButtonAdd.DisplayStyle = ToolStripItemDisplayStyle.Image;
			Color sysColor12 = SystemColors.ControlLight;
			toolStripButtonAdd.ForeColor = sysColor12;
			toolStripButtonAdd.Image = (System.Drawing.Image)(resources.GetObject("toolStripButtonAdd.Image"));
			Color col13 = Color.Transparent;
			toolStripButtonAdd.ImageTransparentColor = col13;
			Padding pa7 = new Padding(4, 1, 4, 2);
			toolStripButtonAdd.Margin = pa7;
			toolStripButtonAdd.Name = "toolStripButtonAdd";
			Size siz24 = new Size(36, 37);
			toolStripButtonAdd.Size = siz24;
			toolStripButtonAdd.Text = "toolStripButtonAdd";
			toolStripButtonAdd.Click += toolStripButtonAdd_Click;
			progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Point poi3 = new Point(0, 40);
			progressBar.Location = poi3;
			Padding pa8 = new Padding(4);
			progressBar.Margin = pa8;
			progressBar.Name = "progressBar";
			Size siz25 = new Size(1245, 12);
			progressBar.Size = siz25;
			progressBar.Style = ProgressBarStyle.Continuous;
			progressBar.TabIndex = 2;
			imageListTools.ImageStream = (ImageListStreamer)(resources.GetObject("imageListTools.ImageStream"));
			Color col14 = Color.Transparent;
			imageListTools.TransparentColor = col14;
			imageListTools.Images.SetKeyName(0, "ACTIVE.bmp");
			imageListTools.Images.SetKeyName(1, "INACTIVE.bmp");
			pnlMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			pnlMain.BackgroundImageLayout = ImageLayout.Stretch;
			pnlMain.Controls.Add(lvImages);
			pnlMain.Controls.Add(pnlInfo);
			Point poi4 = new Point(0, 52);
			pnlMain.Location = poi4;
			Padding pa9 = new Padding(4);
			pnlMain.Margin = pa9;
			pnlMain.Name = "pnlMain";
			Size siz26 = new Size(1245, 518);
			pnlMain.Size = siz26;
			pnlMain.TabIndex = 3;
			lvImages.BorderStyle = BorderStyle.None;
			lvImages.CheckBoxes = true;
			lvImages.Dock = DockStyle.Fill;
			Font font4 = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lvImages.Font = font4;
			lvImages.LargeImageList = imageListWall;
			Point poi5 = new Point(0, 0);
			lvImages.Location = poi5;
			Padding pa10 = new Padding(4);
			lvImages.Margin = pa10;
			lvImages.Name = "lvImages";
			Size siz27 = new Size(1245, 478);
			lvImages.Size = siz27;
			lvImages.TabIndex = 2;
			Size siz28 = new Size(192, 108);
			lvImages.TileSize = siz28;
			lvImages.UseCompatibleStateImageBehavior = false;
			lvImages.ItemChecked += lvImages_ItemChecked;
			lvImages.DoubleClick += lvImages_DoubleClick;
			lvImages.KeyUp += lvImages_KeyUp;
			imageListWall.ColorDepth = ColorDepth.Depth32Bit;
			Size siz29 = new Size(192, 108);
			imageListWall.ImageSize = siz29;
			Color col15 = Color.Transparent;
			imageListWall.TransparentColor = col15;
			Color sysColor13 = SystemColors.ControlDarkDark;
			pnlInfo.BackColor = sysColor13;
			pnlInfo.BackgroundImageLayout = ImageLayout.Stretch;
			pnlInfo.Controls.Add(lblInfo);
			pnlInfo.Dock = DockStyle.Bottom;
			Color sysColor14 = SystemColors.ControlLight;
			pnlInfo.ForeColor = sysColor14;
			Point poi6 = new Point(0, 478);
			pnlInfo.Location = poi6;
			Padding pa11 = new Padding(4);
			pnlInfo.Margin = pa11;
			pnlInfo.Name = "pnlInfo";
			Size siz30 = new Size(1245, 40);
			pnlInfo.Size = siz30;
			pnlInfo.TabIndex = 1;
			lblInfo.AutoSize = true;
			Color col16 = Color.Transparent;
			lblInfo.BackColor = col16;
			Point poi7 = new Point(16, 11);
			lblInfo.Location = poi7;
			Padding pa12 = new Padding(4, 0, 4, 0);
			lblInfo.Margin = pa12;
			lblInfo.Name = "lblInfo";
			Size siz31 = new Size(54, 16);
			lblInfo.Size = siz31;
			lblInfo.TabIndex = 2;
			lblInfo.Text = "1InfoLbl";
			openFileDialog.Multiselect = true;
			openFileDialog.ShowReadOnly = true;
			tmrClose.Interval = 500;
			tmrClose.Tick += tmrClose_Tick;
			SizeF sif1 = new SizeF(8F, 16F);
			AutoScaleDimensions = sif1;
			AutoScaleMode = AutoScaleMode.Font;
			Size siz32 = new Size(1245, 569);
			ClientSize = siz32;
			ControlBox = false;
			Controls.Add(pnlMain);
			Controls.Add(progressBar);
			Controls.Add(pnlTop);
			Cursor = Cursors.Default;
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			System.Drawing.Icon ico1 = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
			Icon = ico1;
			Padding pa13 = new Padding(4);
			Margin = pa13;
			Name = "TfrmLogonWall";
			Shown += TfrmLogonWall_Shown;
			Activated += TfrmLogonWall_Activated;
			FormClosed += TfrmLogonWall_FormClosed;
			pnlTop.ResumeLayout(false);
			toolStrip.ResumeLayout(false);
			toolStrip.PerformLayout();
			pnlMain.ResumeLayout(false);
			pnlInfo.ResumeLayout(false);
			pnlInfo.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
		/// <summary>
		/// Calls ShowWindow with command 1, the Win32 normal-show value, and then enables file
		/// dropping on this handle through the owner. The result is always true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool DoShowNormal()
		{
			LSModule.ShowWindow((HWND__*)Handle.ToPointer(), 1);
			LSModule.DragAcceptFiles(m_pLSOwner, (HWND__*)Handle.ToPointer(), true);
			// The owner handles are redirected only when the window is in the Normal state;
			// otherwise the saved fields keep their earlier values.
			if(WindowState == FormWindowState.Normal)
			{
				// The alternate handle at owner offset 36 is swapped only when the config byte at
				// offset 719 is nonzero. The swap at offset 28 below does not depend on that byte.
				if(m_pLSUserConfig != null && *((byte*)m_pLSUserConfig + 719) != 0)
				{
					if(m_pLSOwner != null)
					{
						// The previous handle at owner offset 36 is saved here so OnClosedApp can
						// restore it; the same value is then copied to offset 32.
						m_hWndOldAltGauge = (HWND__*)*(int*)((byte*)m_pLSOwner + 36);
						*(int*)((byte*)m_pLSOwner + 36) = (int)Handle.ToPointer();
						*(int*)((byte*)m_pLSOwner + 32) = *(int*)((byte*)m_pLSOwner + 36);
					}
				}
				if(m_pLSOwner != null)
				{
					// The owner's handle at offset 28 is swapped for this form's handle;
					// OnClosedApp writes m_hWndParent back at close.
					m_hWndParent = (HWND__*)m_pLSOwner->hWndParent;
					m_pLSOwner->hWndParent = (int)Handle.ToPointer();
				}
			}
			// No step reports failure, so callers cannot tell whether the handles were swapped.
			return true;
		}
		/// <summary>
		/// Any exception thrown while building controls, including corrupted-state ones because of
		/// the attribute, is turned into a false result.
		/// </summary>
		[HandleProcessCorruptedStateExceptions][return: MarshalAs(UnmanagedType.U1)] public bool LSInitializeComponent()
		{
			bool result = true;
			try
			{
				InitializeComponent();
			}
			catch
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Image.FromFile runs before the try block, so a source file that cannot be decoded throws
		/// out of this method instead of returning false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool DoAutoConvert(sbyte* pSrcFile, sbyte* pTrgFile, int iMaxFileSize)
		{
			bool result;
			PictureBox pictureBox = new PictureBox();
			// The source must exist and the target path must be non-empty; otherwise nothing is
			// written and the result is false.
			if(pSrcFile != null && LSModule.EXIST_FILE(m_pLSOwner, pSrcFile) && pTrgFile != null && *pTrgFile != 0)
			{
				string srcFile = new string(pSrcFile);
				Image image = Image.FromFile(srcFile);
				// The source is released in the finally, also when a save throws.
				try
				{
					int width = image.Width;
					int height = image.Height;
					// The first save re-encodes the image at full size as JPEG whatever its source
					// format, so the target is always a JPEG even when no shrinking is needed.
					Bitmap bitmap = new Bitmap(image, width, height);
					LSModule.STR_ResetFile(m_pLSFile, pTrgFile, 0u, false);
					string trgFile = new string(pTrgFile);
					bitmap.Save(trgFile, ImageFormat.Jpeg);
					if(bitmap != null)
					{
						bitmap.Dispose();
					}
					// A zero width skips the shrink loop entirely, and the result then depends
					// only on the first save.
					if(width > 0)
					{
						// Shrink loop: each pass cuts both sides by a tenth (integer division), e.g.
						// 1920x1080 -> 1728x972 -> 1556x875, and re-saves the JPEG until the file is
						// below iMaxFileSize.
						while(height > 0 && LSModule.SIZE_FILE(m_pLSFile, pTrgFile, 0) >= (ulong)(long)iMaxFileSize)
						{
							// width / -10 + width equals width - width/10; at width 9 or less the step
							// is zero, so the size stops changing and the loop keeps re-saving the
							// same dimensions while the file stays too large.
							width = width / -10 + width;
							height = height / -10 + height;
							if(width <= 0)
							{
								break;
							}
							if(height > 0)
							{
								// Each retry scales from the original image, not from the previous
								// result, so quality loss does not pile up across passes.
								Bitmap smaller = new Bitmap(image, width, height);
								// The target file is reset before every save so the next SIZE_FILE
								// check measures only the newly written JPEG.
								LSModule.STR_ResetFile(m_pLSFile, pTrgFile, 0u, false);
								trgFile = new string(pTrgFile);
								smaller.Save(trgFile, ImageFormat.Jpeg);
								if(smaller != null)
								{
									smaller.Dispose();
								}
							}
						}
					}
				}
				finally
				{
					if(image != null)
					{
						image.Dispose();
					}
				}
				// The result depends only on the file on disk: true only when it exists and is
				// below iMaxFileSize, even if the loop stopped early because a side reached zero.
				if(LSModule.EXIST_FILE(m_pLSFile, pTrgFile))
				{
					if(LSModule.SIZE_FILE(m_pLSFile, pTrgFile, 0) >= (ulong)(long)iMaxFileSize)
					{
						result = false;
					}
					else
					{
						result = true;
					}
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			// pictureBox is never attached or drawn; it is only created and disposed.
			if(pictureBox != null)
			{
				pictureBox.Dispose();
			}
			return result;
		}
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnFacebook()
		{
			// The link text comes from the owner's language resources, and the false flag is
			// passed on to STR_DoLSFileExecute unchanged.
			bool result = LSModule.STR_DoLSFileExecute(m_pLSOwner, LSModule.XLS_TXT_FACEBOOKLINK(m_pLSOwner), false);
			// STR_BlockLSKey(100) runs right after launching the link, as it also does for Twitter
			// and the newsletter.
			LSModule.STR_BlockLSKey(100u);
			return result;
		}
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnTwitter()
		{
			bool result = LSModule.STR_DoLSFileExecute(m_pLSOwner, LSModule.XLS_TXT_TWITTERLINK(m_pLSOwner), false);
			LSModule.STR_BlockLSKey(100u);
			return result;
		}
		/// <summary>
		/// The config pointer is dereferenced without a null check, and the launch passes a null
		/// path with the flag set to true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnHomepage()
		{
			bool result = true;
			// Bit 0 of the config flags at offset 72 gates the homepage launch; when that bit is
			// clear the result stays true and nothing is launched.
			if((*(int*)((byte*)m_pLSUserConfig + 72) & 1) != 0)
			{
				result = LSModule.STR_DoLSFileExecute(m_pLSOwner, (sbyte*)null, true);
			}
			return result;
		}
		/// <summary>
		/// Registration runs first, then the visibility of the toolbar buttons is recomputed from
		/// the new state.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnReg()
		{
			bool result = LSModule.DoLSRegister(m_pLSOwner, (sbyte*)null, true);
			// The run-as-admin button is shown only when flag 726 is zero and DoLSRunAs succeeds;
			// the update check item uses the opposite value of flag 726.
			tbbtnRunAsAdmin.Visible = m_pLogonWall->bElevated == 0 && LSModule.DoLSRunAs(m_pLSOwner);
			// The register button stays visible until XLS_IsRegOK reports success for
			// m_pProductID.
			btnReg.Visible = !LSModule.XLS_IsRegOK(m_pLSOwner, m_pProductID, true);
			if(m_pLSOwner != null)
			{
				tbbtnChkUpdate.Visible = *((byte*)m_pLSOwner + 72) == 0 && m_pLogonWall->bElevated != 0;
			}
			else
			{
				tbbtnChkUpdate.Visible = false;
			}
			// About, Help and Update are shown unconditionally each time OnReg runs, whatever the
			// registration result.
			tbbtnAbout.Visible = true;
			tbbtnHelp.Visible = true;
			tbbtnUpdate.Visible = true;
			return result;
		}
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnAbout()
		{
			// The About dialog receives a null path and the product name text from the owner's
			// language resources.
			return LSModule.DoLSAbout(m_pLSOwner, (sbyte*)null, LSModule.XLS_TXT_BZN_LOGONWALL(m_pLSOwner), false);
		}
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnHelp()
		{
			// Index 0 selects which info URL is requested; the result is the launch result.
			return LSModule.STR_DoLSFileExecute(m_pLSOwner, LSModule.XLS_PROGRAM_INFO_URL(m_pLSOwner, 0), true);
		}
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnUpdate()
		{
			// List edits are stored back into m_pLogonWall before DoLSUpdate runs.
			LSModule.STR_UpdateListView(m_pLogonWall, lvImages, false);
			return DoLSUpdate();
		}
		[return: MarshalAs(UnmanagedType.U1)] public bool OnCloseApp()
		{
			// Closing is deferred to tmrClose (500 ms), so Close runs from the timer tick and not
			// inside the click handler.
			tmrClose.Start();
			return true;
		}
		/// <summary>
		/// Close sequence. The list is written back first, then the flags at 1812 and owner+109 are
		/// set, and only after that is the notify thread stopped. The progress bar shows each
		/// stage.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnClosedApp()
		{
			btnClose.Enabled = false;
			progressBar.Maximum = 100;
			progressBar.Minimum = 0;
			progressBar.Step = 10;
			progressBar.Value = 30;
			// Passing true to STR_UpdateListView here matches the call in OnRmvImage; OnUpdate
			// passes false.
			LSModule.STR_UpdateListView(m_pLogonWall, lvImages, true);
			*((sbyte*)m_pLogonWall + 1812) = 1;
			if(m_pLSOwner != null)
			{
				*((sbyte*)m_pLSOwner + 109) = 1;
			}
			// LSModule receives the address of the field at offset 728 inside m_pLogonWall, not
			// its value.
			LSModule.DoCloseLSNotifyThread(m_pLSOwner, (uint*)((byte*)m_pLogonWall + 728));
			progressBar.Value = 60;
			// When DoLSProfile succeeds, the instance is shut down, key handling is blocked for
			// 1000, and the language is unloaded. When it fails, only the image memory held in
			// iImages is freed.
			if(LSModule.DoLSProfile(m_pLSOwner))
			{
				LSModule.ExitInstance(m_pLSOwner);
				LSModule.STR_BlockLSKey(1000u);
				progressBar.Value = 90;
				LSModule.UnloadLSLanguage(m_pLSOwner);
			}
			else
			{
				LSModule.STR_DoFreeMemory(m_pLogonWall->iImages, false);
			}
			// The window rectangle is saved before the owner's handles are restored to their
			// pre-show values.
			APMSaveWindowRect();
			progressBar.Value = progressBar.Maximum;
			if(m_pLSOwner != null)
			{
				*((sbyte*)m_pLSOwner + 13) = 0;
			}
			// These writes undo the redirection done in DoShowNormal, each only where it was done
			// (the owner holds this form's handle), so handles never saved are not written back.
			if(m_pLSOwner != null && *(int*)((byte*)m_pLSOwner + 36) == (int)Handle.ToPointer())
			{
				*(int*)((byte*)m_pLSOwner + 36) = (int)m_hWndOldAltGauge;
			}
			if(m_pLSOwner != null && m_pLSOwner->hWndParent == (int)Handle.ToPointer())
			{
				m_pLSOwner->hWndParent = (int)m_hWndParent;
			}
			// btnClose is disabled while closing runs so the sequence cannot start a second time,
			// and enabled again when it ends.
			btnClose.Enabled = true;
			return true;
		}
		/// <summary>
		/// Only list items whose tag is a valid TLogonWall are removed. Each removed tag object is
		/// disposed right after its item leaves the list, so no remaining item holds a disposed
		/// tag.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnRmvImage()
		{
			TLogonWall wall = null;
			// Pending list state is flushed into m_pLogonWall before any items are removed.
			LSModule.STR_UpdateListView(m_pLogonWall, lvImages, true);
			bool result = false;
			if(lvImages.SelectedItems != null && lvImages.SelectedItems.Count > 0)
			{
				result = true;
				IEnumerator enumerator = lvImages.SelectedItems.GetEnumerator();
				// If any selected item lacks a valid TLogonWall tag, it is skipped and the result
				// becomes false; a later valid item sets the result back to true.
				while(enumerator.MoveNext())
				{
					ListViewItem item = (ListViewItem)enumerator.Current;
					if(item != null)
					{
						wall = (TLogonWall)item.Tag;
					}
					if(wall != null && wall.bValid)
					{
						result = true;
					}
					else
					{
						result = false;
						continue;
					}
					// The item is removed while SelectedItems is still being enumerated.
					item.Remove();
					wall.Dispose();
					wall = null;
				}
			}
			return result;
		}
		/// <summary>
		/// Unlike OnRmvImage, no STR_UpdateListView flush happens here; each selected file name is
		/// passed to DoExternalOpen as it stands.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnOpenImage()
		{
			bool result = false;
			TLogonWall wall = null;
			if(lvImages.SelectedItems != null && lvImages.SelectedItems.Count > 0)
			{
				result = true;
				IEnumerator enumerator = lvImages.SelectedItems.GetEnumerator();
				while(enumerator.MoveNext())
				{
					ListViewItem item = (ListViewItem)enumerator.Current;
					if(item != null)
					{
						wall = (TLogonWall)item.Tag;
					}
					// Each valid selection is opened; the result reflects only the last item
					// processed.
					if(wall != null && wall.bValid)
					{
						result = LSModule.DoExternalOpen(m_pLogonWall, wall.pFileName);
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Only the managed tag's bActive flag changes here; this handler itself writes nothing
		/// into the native structures.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public bool OnCheckImage(ListViewItem pItem)
		{
			TLogonWall wall = null;
			if(pItem != null)
			{
				wall = (TLogonWall)pItem.Tag;
			}
			// Items with no tag or an invalid tag are left unchanged and return false.
			if(wall == null || !wall.bValid)
			{
				return false;
			}
			wall.bActive = pItem.Checked;
			return true;
		}
		protected override void WndProc(ref Message m)
		{
			// OnMsgApp handles messages first; base processing runs only when it returns false.
			if(!OnMsgApp(m))
			{
				base.WndProc(ref m);
			}
		}
		/// <summary>
		/// The dropped list is forwarded as is; the toolbar Add button calls the same OnAddImage
		/// with a null list instead.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnDropFiles(TLSStringList* pLSDropFiles)
		{
			return OnAddImage(pLSDropFiles);
		}
		private void tmrStartUp_Tick(object sender, EventArgs e)
		{
			OnStartUpTimer();
		}
		private void TfrmLogonWall_Shown(object sender, EventArgs e)
		{
			OnShowApp();
		}
		private void btnFacebook_Click(object sender, EventArgs e)
		{
			OnFacebook();
		}
		private void btnTwitter_Click(object sender, EventArgs e)
		{
			OnTwitter();
		}
		private void linkHomepage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			OnHomepage();
		}
		private void btnReg_Click(object sender, EventArgs e)
		{
			OnReg();
		}
		private void btnAbout_Click(object sender, EventArgs e)
		{
			OnAbout();
		}
		private void btnHelp_Click(object sender, EventArgs e)
		{
			OnHelp();
		}
		private void btnUpdate_Click(object sender, EventArgs e)
		{
			OnUpdate();
		}
		private void toolStripButtonClose_Click(object sender, EventArgs e)
		{
			OnCloseApp();
		}
		private void TfrmLogonWall_FormClosed(object sender, FormClosedEventArgs e)
		{
			OnClosedApp();
		}
		private void linkHomepage_Click(object sender, EventArgs e)
		{
			OnHomepage();
		}
		/// <summary>
		/// The null list marks a request from the toolbar rather than from a file drop.
		/// </summary>
		private unsafe void toolStripButtonAdd_Click(object sender, EventArgs e)
		{
			OnAddImage((TLSStringList*)null);
		}
		private void toolStripButtonRmv_Click(object sender, EventArgs e)
		{
			OnRmvImage();
		}
		private void lvImages_DoubleClick(object sender, EventArgs e)
		{
			OnOpenImage();
		}
		private void lvImages_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			OnCheckImage(e.Item);
		}
		/// <summary>
		/// Only Delete is handled, on key release; Handled stops further processing of that key.
		/// </summary>
		private void lvImages_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete)
			{
				OnRmvImage();
				e.Handled = true;
			}
		}
		private void tmrClose_Tick(object sender, EventArgs e)
		{
			// The timer is stopped before Close so the tick cannot fire again while the form is
			// closing.
			tmrClose.Stop();
			Close();
		}
		/// <summary>
		/// The true flag is passed straight to CheckLSVersion along with the whole m_pLogonWall
		/// structure.
		/// </summary>
		private unsafe void btnChkUpdate_Click(object sender, EventArgs e)
		{
			LSModule.CheckLSVersion(m_pLogonWall, true);
		}
		private unsafe void tbbtnSupport_Click(object sender, EventArgs e)
		{
			// Index 0 selects which support mail address is requested, and the result of the
			// launch is discarded.
			LSModule.STR_DoLSFileExecute(m_pLSOwner, LSModule.XLS_MAIL_Support(m_pLSOwner, 0), false);
		}
		private unsafe void btnNews_Click(object sender, EventArgs e)
		{
			// Works like OnFacebook and OnTwitter, but the launch result is discarded.
			LSModule.STR_DoLSFileExecute(m_pLSOwner, LSModule.XLS_TXT_NEWSLETTERLINK(m_pLSOwner), false);
			LSModule.STR_BlockLSKey(100u);
		}
		private void lblTitle_DoubleClick(object sender, EventArgs e)
		{
			// A double-click on the title toggles maximize, as the system caption would.
			btnMaximize_Click(this, e);
		}
		private void toolStrip_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			btnMaximize_Click(this, e);
		}
		/// <summary>
		/// Only the left button records a grab point, so a right-button press leaves the previous
		/// point in place.
		/// </summary>
		private void toolStrip_MouseDown(object sender, MouseEventArgs e)
		{
			if(e != null && e.Button == MouseButtons.Left)
			{
				m_LocPoint = e.Location;
			}
		}
		/// <summary>
		/// Example: Left is 100 and the grab X was 20; the mouse reaches client X 25, so offsetX is
		/// 80 and Left becomes 105, and the grab point stays under the cursor.
		/// </summary>
		private void toolStrip_MouseMove(object sender, MouseEventArgs e)
		{
			if(e != null && e.Button == MouseButtons.Left)
			{
				Point locationX = e.Location;
				// Dragging by the custom title bar: the grab point recorded on MouseDown stays
				// under the cursor. Offsets are the form edge minus that point, plus the current
				// mouse position.
				int offsetX = Left - m_LocPoint.X;
				Left = locationX.X + offsetX;
				Point locationY = e.Location;
				int offsetY = Top - m_LocPoint.Y;
				Top = locationY.Y + offsetY;
			}
		}
		private void btnMinimize_Click(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}
		/// <summary>
		/// Routes through toolStripButtonClose_Click to OnCloseApp, so a click only starts
		/// tmrClose, and the form closes on the next tick.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e)
		{
			toolStripButtonClose_Click(sender, e);
		}
		[HandleProcessCorruptedStateExceptions] protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				try
				{
					// _Clear runs before base disposal; the finally block still disposes the
					// controls if _Clear throws.
					_Clear();
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			// With disposing false, _Clear is skipped and only base disposal runs.
			base.Dispose(false);
		}
	}
}
