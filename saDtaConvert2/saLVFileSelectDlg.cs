using System.Windows.Forms;

namespace saDtaConvert2
{
    /// <summary>The open dialog for the LV formats the loader reads; "" when cancelled.</summary>
    public class saLVFileSelectDlg
    {
        public string GetOpenFileName()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Leistungsverzeichnis öffnen";
                dlg.Filter = "Leistungsverzeichnisse|*.x8?;*.X8?;*.p8?;*.P8?;*.d8?;*.D8?;*.d90;*.D90;*.onlv;*.ONLV;*.oen;*.OEN|"
                           + "GAEB DA XML|*.x8?;*.X8?|GAEB 2000|*.p8?;*.P8?|GAEB 90|*.d8?;*.D8?;*.d90;*.D90|"
                           + "ÖNORM|*.onlv;*.ONLV;*.oen;*.OEN|Alle Dateien|*.*";
                dlg.CheckFileExists = true;
                return (dlg.ShowDialog() == DialogResult.OK) ? dlg.FileName : "";
            }
        }
    }
}
