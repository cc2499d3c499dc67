/*
 * Adds pricing to the LV window. OnCmdVerpreisen asks for a second LV file, loads it, converts it
 * to GAEB-2000 and has this window's reader take prices from it. Load and conversion failures open
 * an MDIChildMessages window. A successful pricing sets m_bVerpreist, which disables further
 * pricing and switches Save As to an ONLV target, with GAEB as the alternative.
 */
using System;
using System.IO;
using System.Windows.Forms;
using saDtaKonvertGUI ;

using saDtaConvert2;

namespace saDtaKonvertGUI {
    /// <summary>
    /// Shows available infos of source file and offers converting
    /// </summary>
    public class MDIChildOnlv : MDIChildLVOther {
        /// <summary>
        /// False until a pricing succeeds; nothing in this class resets it.
        /// </summary>
        private bool m_bVerpreist;

        public MDIChildOnlv(MDIFrame wFrame,IsaLVLoader lvSource) : base(wFrame,lvSource){
            m_bVerpreist=false;
        }
        
        public override bool VerpreisenEnabled {
            get {
                return (m_bVerpreist==false);
            }
        }
        public override bool OnCmdVerpreisen() {

            saLVFileSelectDlg selLvDlg = new saLVFileSelectDlg();

            string  bsFName     = selLvDlg.GetOpenFileName();

            // An empty file name ends the command with no change.
            if(bsFName.Equals(""))
                return false;

            saLVLoader  loader      = new saLVLoader();
            if(loader.LoadFile(bsFName)==false) {
                string bsMsg    =bsFName+
                                "\r\n\r\nKein LV geladen.\r\n\r\n"+
                                loader.GetMessages();
                MDIChildMessages msg =new MDIChildMessages(m_FrameWindow,loader.GetOrgFileName(),bsMsg); 

                msg.Show();
                return false;
            }
            IsaGaeb2kHandler gaebLV     = loader.GetLVReader().KonvertToGaeb2k();
            if(gaebLV==null) {
                string bsMsg    =bsFName+
                                "\r\n\r\nFehler bei GAEB konvertierung.\r\n\r\n"+
                                loader.GetLVReader().GetMessages();
                
                MDIChildMessages msg =new MDIChildMessages(m_FrameWindow,loader.GetOrgFileName(),bsMsg); 

                msg.Show();
                return false;
            }

            // Prices go into this window's own reader; on success the report text is replaced and
            // m_bVerpreist disables the command.
            if(m_LVLoader.GetLVReader().AddPricesFromGaeb2k(gaebLV.GetGAEB())==true) {
                string bsMsg    =bsFName+
                                "\r\n\r\n"+m_LVLoader.GetLVReader().GetMessages();

                textBox_Messages.Text=bsMsg;
                m_bVerpreist=true;
                return true;
            }
            System.Windows.Forms.MessageBox.Show("Fehler beim Verpreisen");
            return false;
        }
        
        /// <summary>
        /// Before pricing this behaves like the base. Afterwards the proposed name gains
        /// "-verpreist" and ".onlv", so "C:\x\lv.onlv" becomes "C:\x\lv-verpreist.onlv".
        /// </summary>
        public override bool OnCmdSaveAs() {
            if(m_bVerpreist==false)
                return base.OnCmdSaveAs();

            IsaLVReader pRead           = m_LVLoader.GetLVReader();
            SaveFileDialog saveDlg          = new SaveFileDialog();
            
            string          bsSrcExt    = Path.GetExtension(GetSourceFileName());
            string          bsTarget    = GetSourceFileName().Substring(0, GetSourceFileName().Length - bsSrcExt.Length)+"-verpreist";
            string          bsTargetExt = ".onlv";
            string          bsTargetExt2= ".p"+pRead.GetRecommendedDP().ToString();

            saveDlg.Filter                  = "Önorm A2063|*"+bsTargetExt+"|GAEB-Dateien|*"+bsTargetExt2;
            saveDlg.CheckFileExists         = false;
            saveDlg.DereferenceLinks        = true;
            saveDlg.Title                   = "verpreistes LV speichern";
            saveDlg.FileName                = bsTarget+bsTargetExt;
            if(saveDlg.ShowDialog() == DialogResult.OK) {
                // Any extension other than ".onlv", including the GAEB filter's, is saved through
                // SaveToGaeb2k.
                if(Path.GetExtension(saveDlg.FileName)!=bsTargetExt)
                    return SaveToGaeb2k(saveDlg.FileName);
                
                // A failed offer save returns false without a message.
                if(pRead.SaveDocumentAsOffer(saveDlg.FileName)==true) {
                    this.Text=saveDlg.FileName;
                    System.Windows.Forms.MessageBox.Show("Die verpreisete Önorm-Datei wurde erstellt.");
                    return true;
                }
            }
            return false;
        }
    }
}
