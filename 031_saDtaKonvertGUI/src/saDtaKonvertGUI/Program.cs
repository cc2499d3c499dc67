/*
 * Turns on visual styles and runs the MDI frame. Because modal is fixed at 0, ModalMainForm is
 * never started here.
 */
using System;
using System.Windows.Forms;

namespace saDtaKonvertGUI
{
	static class Program
	{
		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(String[] args)
		{
			int modal = 0;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			if (modal != 0)
				Application.Run(new ModalMainForm());
			else
				Application.Run(new MDIFrame());
		}
	}
}
