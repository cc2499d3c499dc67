using System;
using System.Collections.Generic;
using System.Windows.Forms;

using saDtaConvert2;

namespace saDtaKonvertGUI {
    /// <summary>
    /// The main window: an MDI frame whose docked children are mirrored by the pages of TabCtrl
    /// (shown in the top panel from two children on). Floating children register here. The frame's
    /// menu works on the current child.
    /// </summary>
    public class MDIFrame : System.Windows.Forms.Form {
        #region Initialisierung ========================================================
        public MDIFrame() {
            InitializeComponent();
            this.Text = "LV Konvertierung - " + StaTools.StaVersionInfo.GetVersionString();
        }
        #endregion  //Initialisierung

        #region public properties ========================================================
        public TabControl TabCtrl {
            get {
                return m_TabCtrl;
            }
        }

        public Panel GetTopPanel() {
            return m_TopPanel;
        }

        /// <summary>
        /// The active docked child, null when there is none.
        /// </summary>
        public MDIChild CurrentMDIChild {
            get {
                return this.ActiveMdiChild as MDIChild;
            }
        }

        /// <summary>
        /// A new unique name for a child window (and its tab page).
        /// </summary>
        public string NextChildName {
            get {
                return "MDIChild" + (++m_ChildCount).ToString();
            }
        }

        public void RegisterFreeForm(MDIChild child) {
            if(!m_FreeForms.Contains(child))
                m_FreeForms.Add(child);
        }

        public void UnregisterFreeForm(MDIChild child) {
            m_FreeForms.Remove(child);
        }
        #endregion

        #region Methoden ========================================================
        /// <summary>
        /// Loads an LV and opens its window: ÖNORM and ONLV get the pricing window, the other formats
        /// the info window. A file that can't be loaded opens a message window.
        /// </summary>
        public MDIChild OpenLV(string bsFileName) {
            saLVLoader loader = new saLVLoader();
            MDIChild child;
            if(loader.LoadFile(bsFileName)==false) {
                child = new MDIChildMessages(this, bsFileName,
                                             bsFileName+"\r\n\r\nKein LV geladen.\r\n\r\n"+loader.GetMessages());
            }
            else {
                LVType orgType = loader.GetLVReader().GetOrgType();
                if(orgType==LVType.ONLV || orgType==LVType.OENORM)
                    child = new MDIChildOnlv(this, loader);
                else
                    child = new MDIChildLVOther(this, loader);
            }
            child.Show();
            return child;
        }

        private MDIChild ChildOfTab(TabPage page) {
            foreach(Form form in this.MdiChildren) {
                MDIChild child = form as MDIChild;
                if(child!=null && child.TabPage==page)
                    return child;
            }
            return null;
        }
        #endregion

        #region Gui Ereignisse ========================================================
        private void TabCtrl_SelectedIndexChanged(object sender, EventArgs e) {
            MDIChild child = ChildOfTab(m_TabCtrl.SelectedTab);
            if(child!=null && child!=this.ActiveMdiChild)
                child.Activate();
        }

        private void DateiOeffnenMenuItem_Click(object sender, EventArgs e) {
            saLVFileSelectDlg dlg = new saLVFileSelectDlg();
            string bsFileName = dlg.GetOpenFileName();
            if(bsFileName.Equals(""))
                return;
            OpenLV(bsFileName);
        }

        private void DateiMenuItem_DropDownOpening(object sender, EventArgs e) {
            MDIChild child = CurrentMDIChild;
            DateiSpeichernMenuItem.Enabled = (child!=null && child.SaveEnabled);
            DateiSpeichernUnterMenuItem.Enabled = (child!=null && child.SaveAsEnabled);
            DateiSchliessenMenuItem.Enabled = (child!=null && child.CloseEnabled);
        }

        private void DateiSpeichernMenuItem_Click(object sender, EventArgs e) {
            if(CurrentMDIChild!=null)
                CurrentMDIChild.OnCmdSave();
        }

        private void DateiSpeichernUnterMenuItem_Click(object sender, EventArgs e) {
            if(CurrentMDIChild!=null)
                CurrentMDIChild.OnCmdSaveAs();
        }

        private void DateiSchliessenMenuItem_Click(object sender, EventArgs e) {
            if(CurrentMDIChild!=null && CurrentMDIChild.CloseEnabled)
                CurrentMDIChild.Close();
        }

        private void DateiBeendenMenuItem_Click(object sender, EventArgs e) {
            Close();
        }

        private void FunktionenMenuItem_DropDownOpening(object sender, EventArgs e) {
            FunctionVerpreisenMenuItem.Enabled = (CurrentMDIChild!=null && CurrentMDIChild.VerpreisenEnabled);
        }

        private void FunctionVerpreisenMenuItem_Click(object sender, EventArgs e) {
            if(CurrentMDIChild!=null)
                CurrentMDIChild.OnCmdVerpreisen();
        }

        /// <summary>
        /// Releases the current child from the frame; its own menu (with "Fenster/Einfangen") docks it again.
        /// </summary>
        private void FensterLoesenMenuItem_Click(object sender, EventArgs e) {
            if(CurrentMDIChild!=null) {
                DetachMonoMdiHandlers(CurrentMDIChild);
                CurrentMDIChild.LostFromFrame();
            }
        }

        /// <summary>
        /// Mono's MDI window manager keeps its handlers on a form whose MdiParent is cleared; they then
        /// throw and hang the program. They are taken off first. .NET has no such manager: nothing happens.
        /// </summary>
        private static void DetachMonoMdiHandlers(Form child) {
            System.Reflection.FieldInfo field = typeof(Form).GetField("window_manager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            object manager = (field==null) ? null : field.GetValue(child);
            if(manager==null || manager.GetType().Name!="MdiWindowManager")
                return;
            foreach(string bsEvent in new string[] { "VisibleChanged", "TextChanged", "LocationChanged", "SizeChanged" })
                typeof(Control).GetEvent(bsEvent).RemoveEventHandler(child, Delegate.CreateDelegate(typeof(EventHandler), manager, "Form"+bsEvent+"Handler"));
        }

        /// <summary>
        /// Free children are closed with the frame.
        /// </summary>
        private void MDIFrame_FormClosing(object sender, FormClosingEventArgs e) {
            foreach(MDIChild child in m_FreeForms.ToArray())
                child.CloseAllways();
        }
        #endregion

        #region Vom Windows Form Designer generierter Code
        private void InitializeComponent() {
            this.m_MenuStrip = new System.Windows.Forms.MenuStrip();
            this.DateiMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiOeffnenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSpeichernMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSpeichernUnterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSchliessenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DateiSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.DateiBeendenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FunktionenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FunctionVerpreisenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FensterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FensterLoesenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_TopPanel = new System.Windows.Forms.Panel();
            this.m_TabCtrl = new System.Windows.Forms.TabControl();
            this.m_MenuStrip.SuspendLayout();
            this.m_TopPanel.SuspendLayout();
            this.SuspendLayout();
            this.m_MenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DateiMenuItem,
            this.FunktionenMenuItem,
            this.FensterMenuItem});
            this.m_MenuStrip.Location = new System.Drawing.Point(0, 0);
            this.m_MenuStrip.Name = "m_MenuStrip";
            this.m_MenuStrip.Size = new System.Drawing.Size(784, 24);
            this.m_MenuStrip.TabIndex = 0;
            this.DateiMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DateiOeffnenMenuItem,
            this.DateiSpeichernMenuItem,
            this.DateiSpeichernUnterMenuItem,
            this.DateiSchliessenMenuItem,
            this.DateiSeparator1,
            this.DateiBeendenMenuItem});
            this.DateiMenuItem.Name = "DateiMenuItem";
            this.DateiMenuItem.Text = "Datei";
            this.DateiMenuItem.DropDownOpening += new System.EventHandler(this.DateiMenuItem_DropDownOpening);
            this.DateiOeffnenMenuItem.Name = "DateiOeffnenMenuItem";
            this.DateiOeffnenMenuItem.Text = "Öffnen...";
            this.DateiOeffnenMenuItem.Click += new System.EventHandler(this.DateiOeffnenMenuItem_Click);
            this.DateiSpeichernMenuItem.Name = "DateiSpeichernMenuItem";
            this.DateiSpeichernMenuItem.Text = "Speichern";
            this.DateiSpeichernMenuItem.Click += new System.EventHandler(this.DateiSpeichernMenuItem_Click);
            this.DateiSpeichernUnterMenuItem.Name = "DateiSpeichernUnterMenuItem";
            this.DateiSpeichernUnterMenuItem.Text = "Speichern unter...";
            this.DateiSpeichernUnterMenuItem.Click += new System.EventHandler(this.DateiSpeichernUnterMenuItem_Click);
            this.DateiSchliessenMenuItem.Name = "DateiSchliessenMenuItem";
            this.DateiSchliessenMenuItem.Text = "Schließen";
            this.DateiSchliessenMenuItem.Click += new System.EventHandler(this.DateiSchliessenMenuItem_Click);
            this.DateiSeparator1.Name = "DateiSeparator1";
            this.DateiBeendenMenuItem.Name = "DateiBeendenMenuItem";
            this.DateiBeendenMenuItem.Text = "Beenden";
            this.DateiBeendenMenuItem.Click += new System.EventHandler(this.DateiBeendenMenuItem_Click);
            this.FunktionenMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FunctionVerpreisenMenuItem});
            this.FunktionenMenuItem.Name = "FunktionenMenuItem";
            this.FunktionenMenuItem.Text = "Funktionen";
            this.FunktionenMenuItem.DropDownOpening += new System.EventHandler(this.FunktionenMenuItem_DropDownOpening);
            this.FunctionVerpreisenMenuItem.Name = "FunctionVerpreisenMenuItem";
            this.FunctionVerpreisenMenuItem.Text = "Verpreisen";
            this.FunctionVerpreisenMenuItem.Click += new System.EventHandler(this.FunctionVerpreisenMenuItem_Click);
            this.FensterMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FensterLoesenMenuItem});
            this.FensterMenuItem.Name = "FensterMenuItem";
            this.FensterMenuItem.Text = "Fenster";
            this.FensterLoesenMenuItem.Name = "FensterLoesenMenuItem";
            this.FensterLoesenMenuItem.Text = "Lösen";
            this.FensterLoesenMenuItem.Click += new System.EventHandler(this.FensterLoesenMenuItem_Click);
            this.m_TopPanel.Controls.Add(this.m_TabCtrl);
            this.m_TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_TopPanel.Location = new System.Drawing.Point(0, 24);
            this.m_TopPanel.Name = "m_TopPanel";
            this.m_TopPanel.Size = new System.Drawing.Size(784, 24);
            this.m_TopPanel.TabIndex = 1;
            this.m_TopPanel.Visible = false;
            this.m_TabCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_TabCtrl.Name = "m_TabCtrl";
            this.m_TabCtrl.TabIndex = 0;
            this.m_TabCtrl.SelectedIndexChanged += new System.EventHandler(this.TabCtrl_SelectedIndexChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.m_TopPanel);
            this.Controls.Add(this.m_MenuStrip);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.m_MenuStrip;
            this.Name = "MDIFrame";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MDIFrame_FormClosing);
            this.m_MenuStrip.ResumeLayout(false);
            this.m_MenuStrip.PerformLayout();
            this.m_TopPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private int m_ChildCount = 0;
        private List<MDIChild> m_FreeForms = new List<MDIChild>();
        private System.Windows.Forms.MenuStrip m_MenuStrip;
        private System.Windows.Forms.ToolStripMenuItem DateiMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiOeffnenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSpeichernMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSpeichernUnterMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DateiSchliessenMenuItem;
        private System.Windows.Forms.ToolStripSeparator DateiSeparator1;
        private System.Windows.Forms.ToolStripMenuItem DateiBeendenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FunktionenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FunctionVerpreisenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FensterMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FensterLoesenMenuItem;
        private System.Windows.Forms.Panel m_TopPanel;
        private System.Windows.Forms.TabControl m_TabCtrl;
    }
}
