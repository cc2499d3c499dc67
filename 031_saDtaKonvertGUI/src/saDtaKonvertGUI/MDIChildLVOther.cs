/*
 * A child window for a loaded LV source that shows a report on it and offers Save As to GAEB-2000.
 * The constructor fills the report with the source file name, the original type, the reader's
 * title, an MD5 checksum of the source file and the reader's warnings. The two checkboxes take
 * their defaults from saGaebTransferSettings and are enabled only for source types where they
 * apply. SaveToGaeb2k passes the checkbox states to a new settings object, converts through the
 * reader, and writes the file.
 */
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using saDtaConvert2;

namespace saDtaKonvertGUI {
    public class MDIChildLVOther : MDIChild {
        #region Initialisierung ========================================================
        protected IsaLVLoader m_LVLoader;
        
        /// <summary>
        /// m_LVLoader is stored first because GetSourceFileName reads it. Text is set before
        /// SetupMDIWindow so the tab caption comes from the source file name.
        /// </summary>
        public MDIChildLVOther(MDIFrame wFrame,IsaLVLoader lvSource) {
            // Erforderlich f?r die Windows-Form-Designerunterst?tzung
            InitializeComponent();

            m_LVLoader=lvSource;
            this.Text=GetSourceFileName();
            SetupMDIWindow(wFrame, wFrame.NextChildName, this.Text, true);

            LVType orgType = m_LVLoader.GetLVReader().GetOrgType();

            // The HinweisOZ option is offered only for OENORM and ONLV sources; the Images option
            // only for GAEB.
            bool bOenorm = (   orgType==LVType.OENORM ||
                               orgType==LVType.ONLV );
            
            textBox_Messages.Text=  this.GetSourceFileName()+
                                    "\r\n\r\nUrsprungsformat ist "+orgType.ToString()+
                                    "\r\nkonvertierbar in GAEB-2000 "+m_LVLoader.GetLVReader().GetTitle()+
                                    "\r\nPrüfsumme ist "+StaTools.StaFileHelper.File2MD5(GetSourceFileName())+
                                    "\r\n\r\nWarnungen:\r\n"+
                                    m_LVLoader.GetLVReader().GetMessages();

            IsaGaebSettings settings = new saGaebTransferSettings();
            
            // The Checked state comes from the settings even when the box is disabled, and
            // SaveToGaeb2k passes it on regardless.
            checkBox_Images.Checked = settings.GetTransferImages2Gaeb2k();
            // image möglich nur bei gaeb
            checkBox_Images.Enabled = (orgType == LVType.GAEB);

            checkBox_HinweisOZ.Checked = settings.GetEnableOenormRemarksWithOZ();
            checkBox_HinweisOZ.Enabled = bOenorm;
        }

        public string GetSourceFileName() {
            return m_LVLoader.GetOrgFileName();
        }
        #endregion  //Initialisierung

        #region public overwritten ========================================================
        public override bool SaveAsEnabled {
            get {
                return true;
            }
        }
        /// <summary>
        /// Proposes the source name with its extension replaced by ".p" plus the recommended DP, so
        /// "C:\x\lv.onlv" with DP 81 gives "C:\x\lv.p81". Cancelling the dialog returns false.
        /// </summary>
        public override bool OnCmdSaveAs() {
            IsaLVReader pRead           = m_LVLoader.GetLVReader();
            SaveFileDialog saveDlg          = new SaveFileDialog();
            
            string          bsSrcExt    = Path.GetExtension(GetSourceFileName());
            string          bsTargetExt = ".p"+pRead.GetRecommendedDP().ToString();

            saveDlg.Filter                  = "GAEB-Dateien|*"+bsTargetExt;
            saveDlg.CheckFileExists         = false;
            saveDlg.DereferenceLinks        = true;
            saveDlg.Title                   = "GAEB-LV speichern";
            // A source without an extension yields an empty bsSrcExt, so the whole name is kept
            // and the target extension is appended.
            saveDlg.FileName                = GetSourceFileName().Substring(0, GetSourceFileName().Length - bsSrcExt.Length)+bsTargetExt;
            if(saveDlg.ShowDialog() == DialogResult.OK) 
                return SaveToGaeb2k(saveDlg.FileName);
            
            return false;
        }
        #endregion ========================================================
        #region Gui Ereignisse ========================================================
        #endregion ========================================================
        #region Methoden ========================================================
        /// <summary>
        /// Returns false when conversion yields no handler, in which case the reader's messages are
        /// shown, or when writing fails. On success Text becomes the target path, and through
        /// TextChanged the tab shows its file name.
        /// </summary>
        protected bool SaveToGaeb2k(string bsFileName) {
            IsaGaebSettings settings = new saGaebTransferSettings();
            // The checkbox choices reach the settings before KonvertToGaeb2k runs.
            settings.SetTransferImages2Gaeb2k(checkBox_Images.Checked);
            settings.SetEnableOenormRemarksWithOZ( checkBox_HinweisOZ.Checked);

            IsaLVReader pRead           = m_LVLoader.GetLVReader();
            IsaGaeb2kHandler pWrite = pRead.KonvertToGaeb2k();
            if(pWrite==null) {
                textBox_Messages.Text=  "Konvertierung nicht möglich.\r\n\r\n"+
                                        pRead.GetMessages();
                return false;
            }
            
            textBox_Messages.Text=  bsFileName+"\r\n\r\n"+
                                    pRead.GetMessages();

            if(pWrite.SaveToFile(bsFileName)==true) {
                this.Text=bsFileName;
                System.Windows.Forms.MessageBox.Show("Die GAEB Datei wurde erstellt.");
                return true;
            }
            System.Windows.Forms.MessageBox.Show("Fehler beim Schreiben der GAEB Datei.");
            return false;
        }
        #endregion ========================================================
        #region Vom Windows Form Designer generierter Code
        /// <summary>
        /// Erforderliche Methode f?r die Designeruntersttzung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor ge?ndert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDIChildLVOther));
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBox_Images = new System.Windows.Forms.CheckBox();
            this.checkBox_HinweisOZ = new System.Windows.Forms.CheckBox();
            this.textBox_Messages = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            this.panel1.Controls.Add(this.checkBox_Images);
            this.panel1.Controls.Add(this.checkBox_HinweisOZ);
            this.panel1.Controls.Add(this.textBox_Messages);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(623, 402);
            this.panel1.TabIndex = 1;
            this.checkBox_Images.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.checkBox_Images.AutoSize = true;
            this.checkBox_Images.Location = new System.Drawing.Point(390, 351);
            this.checkBox_Images.Name = "checkBox_Images";
            this.checkBox_Images.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBox_Images.Size = new System.Drawing.Size(221, 17);
            this.checkBox_Images.TabIndex = 8;
            this.checkBox_Images.Text = "Image Inhalte aus GAEB XML übertragen";
            this.checkBox_Images.UseVisualStyleBackColor = true;
            this.checkBox_HinweisOZ.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.checkBox_HinweisOZ.AutoSize = true;
            this.checkBox_HinweisOZ.Location = new System.Drawing.Point(265, 374);
            this.checkBox_HinweisOZ.Name = "checkBox_HinweisOZ";
            this.checkBox_HinweisOZ.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBox_HinweisOZ.Size = new System.Drawing.Size(346, 17);
            this.checkBox_HinweisOZ.TabIndex = 7;
            this.checkBox_HinweisOZ.Text = "OZ-Attribut für Hinweise aus Önorm-Grundtextelementen ausgeben  ";
            this.checkBox_HinweisOZ.UseVisualStyleBackColor = true;
            this.textBox_Messages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Messages.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_Messages.Location = new System.Drawing.Point(12, 12);
            this.textBox_Messages.Multiline = true;
            this.textBox_Messages.Name = "textBox_Messages";
            this.textBox_Messages.ReadOnly = true;
            this.textBox_Messages.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_Messages.Size = new System.Drawing.Size(599, 322);
            this.textBox_Messages.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(623, 426);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MDIChildLVOther";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Protected so that MDIChildOnlv can write its pricing report into textBox_Messages.
        /// </summary>
        protected System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.TextBox textBox_Messages;
        protected System.Windows.Forms.CheckBox checkBox_Images;
        protected System.Windows.Forms.CheckBox checkBox_HinweisOZ;
    }
}
