/*
 * A base form that can sit in an MDIFrame as a tabbed MDI child or float as a free top-level
 * window, and can move between the two. SetupMDIWindow subscribes the Activated, TextChanged and
 * FormClosed handlers and stores the frame. It then either attaches the form, which hides its own
 * menu, sets MdiParent and adds a tab page to the frame's TabCtrl, or registers the form with the
 * frame as free. The handlers tell the two modes apart by whether m_tabPage is set. Derived forms
 * override the *Enabled properties and OnCmd* methods, and the local Datei and Funktionen menus
 * read them each time they drop down.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace saDtaKonvertGUI {
    public class MDIChild : System.Windows.Forms.Form {
        #region Initialisierung ========================================================
        /// <summary>
        /// Builds only the designer controls and sets no frame, so derived constructors must call
        /// SetupMDIWindow themselves before the form is used.
        /// </summary>
        public MDIChild() {
            // Erforderlich f?r die Windows-Form-Designerunterst?tzung
            InitializeComponent();
        }

        /// <summary>
        /// The same string becomes both the form's Name and its window Text.
        /// </summary>
        public MDIChild(MDIFrame wFrame, string bsName, bool bInMdiFrame) {
            // Erforderlich f?r die Windows-Form-Designerunterst?tzung
            InitializeComponent();
            SetupMDIWindow(wFrame, bsName, bsName, bInMdiFrame);
        }

        /// <summary>
        /// Name is set before attaching because CreateTabPage copies it into the tab page, and Text
        /// is set before attaching because the tab caption comes from it.
        /// </summary>
        protected void SetupMDIWindow(MDIFrame wFrame, string bsName, string bsText,bool bInMdiFrame) {
            this.Name = bsName;
            this.Text = bsText;

            this.FormClosed += new FormClosedEventHandler(this.MDIChild_FormClosed);
            
            this.Activated += new System.EventHandler(this.MDIChild_Activated);
            
            this.TextChanged +=new System.EventHandler(this.MDIChild_TextChanged);
            
            // Must be assigned before the attach-or-register branch, since both paths call into
            // the frame.
            m_FrameWindow=wFrame;
            if(bInMdiFrame)
                this.AttachToFrameWindow();
            else
                m_FrameWindow.RegisterFreeForm(this);
        }
        #endregion  //Initialisierung

        #region public properties ========================================================

        public TabPage TabPage {
            get {
                return m_tabPage;
            }
        }

        /// <summary>
        /// True both for a form that was never attached and for one detached by LostFromFrame.
        /// </summary>
        public bool IsFreeForm {
            get {
                return (this.IsMdiChild==false);
            }
        }
        #endregion

        #region Funktionen zur Anpassung in abgeleiteter Klasse ==========================

        /// <summary>
        /// Closes without consulting CloseEnabled, unlike the Datei menu handler.
        /// </summary>
        public void CloseAllways() {
            Close();
        }

        public virtual bool CloseEnabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// The defaults enable only Close; each command property pairs with an OnCmd method that
        /// derived forms override together.
        /// </summary>
        public virtual bool SaveEnabled {
            get {
                return false;
            }
        }

        /// <summary>
        /// Base behaviour shows a message box and returns false, so callers see a false result as
        /// nothing done.
        /// </summary>
        public virtual bool OnCmdSave() {
            System.Windows.Forms.MessageBox.Show("OnCmdSave not implemented");
            return false;
        }

        public virtual bool SaveAsEnabled {
            get {
                return false;
            }
        }

        public  virtual bool OnCmdSaveAs() { 
                System.Windows.Forms.MessageBox.Show("OnCmdSaveAs not implemented");
                return false; }

        public  virtual bool PrintEnabled { 
                                            get {return false; } }

        public  virtual bool OnCmdPrint() { 
                System.Windows.Forms.MessageBox.Show("OnCmdPrint not implemented");
                return false; }

        public  virtual bool PageSetupEnabled { 
                                            get {return false; } }

        public  virtual bool OnCmdPageSetup() { 
                System.Windows.Forms.MessageBox.Show("OnCmdPageSetup not implemented");
                return false; }

        public virtual bool VerpreisenEnabled {
            get { return false; }
        }

        public virtual bool OnCmdVerpreisen() {
                System.Windows.Forms.MessageBox.Show("OnCmdVerpreisen not implemented");
                return false;
        }

        #endregion

        #region TabPage functions =======================================================
        /// <summary>
        /// Selects this form's tab when the form gains focus, so the tab strip follows the active
        /// child, and shows the TabCtrl if it was hidden.
        /// </summary>
        private void MDIChild_Activated(object sender, EventArgs e) {
            if(m_tabPage!=null) {
                m_FrameWindow.TabCtrl.SelectedTab=m_tabPage;
                if(m_FrameWindow.TabCtrl.Visible==false)
                    m_FrameWindow.TabCtrl.Visible=true;
            }
        }

        /// <summary>
        /// DropTabPage returns true only for an attached form, so only free forms are removed from
        /// the frame's free-form list.
        /// </summary>
        private void MDIChild_FormClosed(object sender, FormClosedEventArgs e) {
            if(!DropTabPage())
                m_FrameWindow.UnregisterFreeForm(this);
        }

        private void MDIChild_TextChanged(object sender, System.EventArgs e) {
            String bsTxt = CalcTabText();

            // Free forms have no tab, so only their window Text changes.
            if(m_tabPage!=null)// only if we are in mdi frame window
                m_tabPage.Text=bsTxt;
        }

        /// <summary>
        /// Returns only the file-name part of Text, so "C:\lv\bau.onlv" gives the caption
        /// "bau.onlv"; if GetFileName throws, the full Text is used.
        /// </summary>
        public String CalcTabText() {
            try {
                return Path.GetFileName(this.Text);
            } catch (Exception) {
                return this.Text;
            }
        }

        /// <summary>
        /// Returns true only if a tab existed to drop; the count is read after the page is
        /// disposed, and with fewer than two tabs left the frame's top panel is hidden.
        /// </summary>
        private bool DropTabPage() {
            if(m_tabPage!=null) {
                m_tabPage.Dispose();
                m_tabPage=null;

                if(this.m_FrameWindow.TabCtrl.TabCount<2)
                    m_FrameWindow.GetTopPanel().Visible=false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting Parent puts the page into the frame's TabCtrl; the top panel is shown from two
        /// tabs upward, matching DropTabPage's threshold.
        /// </summary>
        void CreateTabPage() {
            m_tabPage						= new System.Windows.Forms.TabPage();
            m_tabPage.Name				= this.Name;
            m_tabPage.Text				= CalcTabText();
            m_tabPage.Parent			= m_FrameWindow.TabCtrl;
            m_tabPage.Show();
            
            m_FrameWindow.TabCtrl.SelectedTab=m_tabPage;

            if(m_FrameWindow.TabCtrl.TabCount>=2)
                m_FrameWindow.GetTopPanel().Visible=true;
        }
  
        #endregion

        #region Menu Handling ===========================================================
        /// <summary>
        /// Hide the local menu bar (used when tabpage is created)
        /// </summary>
        private void HideMenu() {
            // Identify which menus are being used in this child form.
            this.Controls.Remove(LocalMenuStrip);
            // Mono's setter clears the field, then throws on null; the menu is detached all the same.
            try { this.MainMenuStrip=null; } catch(NullReferenceException) { }

            this.ResumeLayout(false);//force change in layout
            this.PerformLayout();	 //force change in layout
        }
        /// <summary>
        /// Display the local menu bar (used when tabpage is droped)
        /// </summary>
        private void ShowMenu() {
            // Identify which menus are being used in this child form.
            this.Controls.Add(LocalMenuStrip);
            // The reverse of HideMenu: the strip goes back into Controls and becomes the form's
            // main menu, so a free window has its own menu bar.
            this.MainMenuStrip=LocalMenuStrip;

            LocalMenuStrip.ResumeLayout(false);	 //force change in layout
            LocalMenuStrip.PerformLayout();		 //force change in layout

            this.ResumeLayout(false);//force change in layout
            this.PerformLayout();	 //force change in layout
        }

        /// <summary>
        /// Turns an attached form into a free window; it does nothing for a form that is already
        /// free.
        /// </summary>
        public void LostFromFrame() {
            if(IsFreeForm==false) {
                // remember state of window
                FormWindowState winState = this.WindowState;
                // The old state is kept in winState so that it can be passed to the child that
                // remains in the frame.
                if(this.WindowState != FormWindowState.Normal)
                    this.WindowState = FormWindowState.Normal;

                /*
                 * following steps needed to avoid exception in mdi window layout code
                 * private void ResetClientArea(Rectangle oldClientArea){...}
                 */
                this.MdiParent=null;

                // The tab is dropped, the menu restored and the form registered as free only after
                // MdiParent is cleared.
                DropTabPage();
                ShowMenu();
                m_FrameWindow.RegisterFreeForm(this);
                Activate();

                // keep mdi frame window size consistent
                MDIChild mdiChild = m_FrameWindow.CurrentMDIChild;
                // For example, if the detached form was Maximized and the new current child is
                // Normal, that child is maximized, so the frame keeps the same look.
                if( mdiChild!=null && 
                    mdiChild.WindowState != winState)
                    mdiChild.WindowState = winState;
            }
        }

        /// <summary>
        /// A new child follows the current child: it is maximized when there is no current child or
        /// when the current one is maximized, and left Normal otherwise.
        /// </summary>
        void AttachToFrameWindow() {
            bool doMaximize = true;
            MDIChild mdiChild = m_FrameWindow.CurrentMDIChild;
            if( mdiChild!=null && 
                mdiChild.WindowState != FormWindowState.Maximized)
                doMaximize = false;

            // The menu is removed before MdiParent is set, and the tab page is created only once
            // the form is an MDI child.
            HideMenu();
            this.MdiParent = m_FrameWindow;
            CreateTabPage();

            if(doMaximize)
                this.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Enabled states are re-read from the virtual properties on every opening, so state
        /// changes in derived forms show without further updates.
        /// </summary>
        private void DateiMenuItem_DropDownOpening(object sender, System.EventArgs e) {
            DateiSpeichernMenuItem.Enabled=this.SaveEnabled;
            DateiSpeichernUnterMenuItem.Enabled=this.SaveAsEnabled;
            DateiSchliessenMenuItem.Enabled=this.CloseEnabled;
            DateiDruckenMenuItem.Enabled=PrintEnabled;
            DateiSeiteEinrichtenMenuItem.Enabled=this.PageSetupEnabled;
        }

        private void DateiSpeichernMenuItem_Click(object sender, System.EventArgs e) {
            OnCmdSave();
        }

        private void DateiSpeichernUnterMenuItem_Click(object sender, System.EventArgs e) {
            OnCmdSaveAs();
        }

        private void DateiSeiteEinrichtenMenuItem_Click(object sender, System.EventArgs e) {
        }

        private void DateiDruckenMenuItem_Click(object sender, System.EventArgs e) {
        }

        /// <summary>
        /// Respects CloseEnabled, unlike CloseAllways.
        /// </summary>
        private void DateiSchliessenMenuItem_Click(object sender, System.EventArgs e) {
            if(CloseEnabled)
                Close();
        }

        /// <summary>
        /// Pulls a free window back into the frame. The menu is reachable only while the form is
        /// free, because HideMenu removes the strip on attach. The form is unregistered as free
        /// before it is attached, and AttachToFrameWindow may then maximize it.
        /// </summary>
        private void FensterEinfangenMenuItem_Click(object sender, System.EventArgs e) {
            this.WindowState = FormWindowState.Normal;

            m_FrameWindow.UnregisterFreeForm(this);
            AttachToFrameWindow();
        }

        private void FunktionenMenuItem_DropDownOpening(object sender, System.EventArgs e) {
            FunctionVerpreisenMenuItem.Enabled=VerpreisenEnabled;
        }

        private void FunctionVerpreisenMenuItem_Click(object sender, System.EventArgs e) {
            OnCmdVerpreisen();
        }

#endregion

        /// <summary>
        /// Bereinigung aller verwendeten Ressourcen.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }

        #region Vom Windows Form Designer generierter Code
        /// <summary>
        /// Erforderliche Methode f?r die Designeruntersttzung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor ge?ndert werden.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDIChild));
            this.LocalMenuStrip = new System.Windows.Forms.MenuStrip();
            this.DateiMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSpeichernMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSpeichernUnterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.DateiSeiteEinrichtenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiDruckenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.DateiSchliessenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FunktionenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FunctionVerpreisenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FensterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FensterEinfangenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.LocalMenuStrip.SuspendLayout();
            this.SuspendLayout();
            this.LocalMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DateiMenuItem,
            this.FunktionenMenuItem,
            this.FensterMenuItem});
            this.LocalMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.LocalMenuStrip.Name = "LocalMenuStrip";
            this.LocalMenuStrip.Size = new System.Drawing.Size(623, 24);
            this.LocalMenuStrip.TabIndex = 0;
            this.LocalMenuStrip.Text = "menuStrip1";
            this.DateiMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DateiSpeichernMenuItem,
            this.DateiSpeichernUnterMenuItem,
            this.DateiSeparator1,
            this.DateiSeiteEinrichtenMenuItem,
            this.DateiDruckenMenuItem,
            this.DateiSeparator2,
            this.DateiSchliessenMenuItem});
            this.DateiMenuItem.Name = "DateiMenuItem";
            this.DateiMenuItem.Size = new System.Drawing.Size(46, 20);
            this.DateiMenuItem.Text = "Datei";
            this.DateiMenuItem.DropDownOpening += new System.EventHandler(this.DateiMenuItem_DropDownOpening);
            this.DateiSpeichernMenuItem.Name = "DateiSpeichernMenuItem";
            this.DateiSpeichernMenuItem.Size = new System.Drawing.Size(166, 22);
            this.DateiSpeichernMenuItem.Text = "Speichern";
            this.DateiSpeichernMenuItem.Click += new System.EventHandler(this.DateiSpeichernMenuItem_Click);
            this.DateiSpeichernUnterMenuItem.Name = "DateiSpeichernUnterMenuItem";
            this.DateiSpeichernUnterMenuItem.Size = new System.Drawing.Size(166, 22);
            this.DateiSpeichernUnterMenuItem.Text = "Speichern unter...";
            this.DateiSpeichernUnterMenuItem.Click += new System.EventHandler(this.DateiSpeichernUnterMenuItem_Click);
            this.DateiSeparator1.Name = "DateiSeparator1";
            this.DateiSeparator1.Size = new System.Drawing.Size(163, 6);
            this.DateiSeiteEinrichtenMenuItem.Name = "DateiSeiteEinrichtenMenuItem";
            this.DateiSeiteEinrichtenMenuItem.Size = new System.Drawing.Size(166, 22);
            this.DateiSeiteEinrichtenMenuItem.Text = "Seite einrichten...";
            this.DateiSeiteEinrichtenMenuItem.Click += new System.EventHandler(this.DateiSeiteEinrichtenMenuItem_Click);
            this.DateiDruckenMenuItem.Name = "DateiDruckenMenuItem";
            this.DateiDruckenMenuItem.Size = new System.Drawing.Size(166, 22);
            this.DateiDruckenMenuItem.Text = "Drucken...";
            this.DateiDruckenMenuItem.Click += new System.EventHandler(this.DateiDruckenMenuItem_Click);
            this.DateiSeparator2.Name = "DateiSeparator2";
            this.DateiSeparator2.Size = new System.Drawing.Size(163, 6);
            this.DateiSchliessenMenuItem.Name = "DateiSchliessenMenuItem";
            this.DateiSchliessenMenuItem.Size = new System.Drawing.Size(166, 22);
            this.DateiSchliessenMenuItem.Text = "Schließen";
            this.DateiSchliessenMenuItem.Click += new System.EventHandler(this.DateiSchliessenMenuItem_Click);
            this.FunktionenMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FunctionVerpreisenMenuItem});
            this.FunktionenMenuItem.Name = "FunktionenMenuItem";
            this.FunktionenMenuItem.Size = new System.Drawing.Size(79, 20);
            this.FunktionenMenuItem.Text = "Funktionen";
            this.FunktionenMenuItem.DropDownOpening += new System.EventHandler(this.FunktionenMenuItem_DropDownOpening);
            this.FunctionVerpreisenMenuItem.Name = "FunctionVerpreisenMenuItem";
            this.FunctionVerpreisenMenuItem.Size = new System.Drawing.Size(128, 22);
            this.FunctionVerpreisenMenuItem.Text = "Verpreisen";
            this.FunctionVerpreisenMenuItem.Click += new System.EventHandler(this.FunctionVerpreisenMenuItem_Click);
            this.FensterMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FensterEinfangenMenuItem});
            this.FensterMenuItem.Name = "FensterMenuItem";
            this.FensterMenuItem.Size = new System.Drawing.Size(57, 20);
            this.FensterMenuItem.Text = "Fenster";
            this.FensterEinfangenMenuItem.Name = "FensterEinfangenMenuItem";
            this.FensterEinfangenMenuItem.Size = new System.Drawing.Size(127, 22);
            this.FensterEinfangenMenuItem.Text = "Einfangen";
            this.FensterEinfangenMenuItem.Click += new System.EventHandler(this.FensterEinfangenMenuItem_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(623, 426);
            this.Controls.Add(this.LocalMenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.LocalMenuStrip;
            this.Name = "MDIChild";
            this.Text = "MDIChild";
            this.LocalMenuStrip.ResumeLayout(false);
            this.LocalMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        // für datei menu
        private System.Windows.Forms.ToolStripSeparator DateiSeparator1;
        private System.Windows.Forms.ToolStripSeparator DateiSeparator2;
        /// <summary>
        /// Non-null exactly while the form is attached; set by CreateTabPage and disposed and
        /// cleared by DropTabPage.
        /// </summary>
        private System.Windows.Forms.TabPage m_tabPage;
        private System.Windows.Forms.ToolStripMenuItem FunktionenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FunctionVerpreisenMenuItem;
        // end danei men
        protected MDIFrame		m_FrameWindow;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The same strip instance is removed and re-added by HideMenu and ShowMenu rather than
        /// rebuilt.
        /// </summary>
        private System.Windows.Forms.MenuStrip LocalMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem DateiMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FensterMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FensterEinfangenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSpeichernMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSpeichernUnterMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSchliessenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiDruckenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSeiteEinrichtenMenuItem;
    }
}
