/*
 * A read-only text window, opened as a tab in the frame, that shows a title and a message, such as
 * the load and conversion errors reported by MDIChildOnlv. The constructor sets Text and the
 * message before SetupMDIWindow attaches it, so the tab caption comes from the title. It overrides
 * no commands, so only Close is enabled in its Datei menu.
 */
using System.Windows.Forms;
using System.Drawing;

using saDtaConvert2;

namespace saDtaKonvertGUI {
    /// <summary>
    /// display a text message in a tab of mdi window
    /// </summary>
    public class MDIChildMessages : MDIChild {
        #region Initialisierung ========================================================
        
        public MDIChildMessages(MDIFrame wFrame,string bsTitle, string bsMessage) {
            // Erforderlich f?r die Windows-Form-Designerunterst?tzung
            InitializeComponent();
            this.Text=bsTitle;
            textMessages.Text=bsMessage;
            SetupMDIWindow(wFrame, wFrame.NextChildName, bsTitle,true);
        }
        #endregion  //Initialisierung

        #region Vom Windows Form Designer generierter Code
        /// <summary>
        /// Erforderliche Methode f?r die Designeruntersttzung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor ge?ndert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDIChildMessages));
            this.textMessages = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            this.textMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textMessages.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textMessages.Location = new System.Drawing.Point(12, 12);
            this.textMessages.Multiline = true;
            this.textMessages.Name = "textMessages";
            this.textMessages.ReadOnly = true;
            this.textMessages.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textMessages.Size = new System.Drawing.Size(599, 378);
            this.textMessages.TabIndex = 1;
            this.panel1.Controls.Add(this.textMessages);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(623, 402);
            this.panel1.TabIndex = 2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(623, 426);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MDIChildMessages";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textMessages;
    }
}
