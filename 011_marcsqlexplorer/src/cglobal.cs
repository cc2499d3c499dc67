using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections;

namespace marc_sql_explorer
{
	public class cglobal
	{
	
		#region Global Variables
		
		//00 primary pieces essential to global class
		public const string US_ENGLISH = "us-english.xml"; //just in case of a missing language file
		private static string pmonopath = "";
		private static NormalizationForm pUTFNormalization = NormalizationForm.FormD;
		private static bool pdebug_mode = false;
		private static bool pIsWindows = false;
		
		/// <summary>
		/// Count of open editor instances, kept in sync by callers through gEditors.
		/// </summary>
		private static int pEditors = 0; //how many instances of the editor are open
		private static frmMain pfrmMain; //Form collection not working anymore ... so saving the pointer here	
		
		//01 display variables
		private static float dpi_mod = 1.0f; //override this
		
		//02 startup variables
		private static string planguage; //language abbreviation (not full for awhile, eg. 'en' for English)
		private static string plang_path; //path to language file
		
		//050 custom variables
		public static ArrayList TmpColl = new ArrayList();

		private static mglobal pmglobal;
		private static cxmlini pcxmlini;

		//99 default mirror
		private static XmlDocument pobjDoc;

		
		#endregion	
		#region Properties
		
		public static NormalizationForm UTFNormalization
		{
			get { return pUTFNormalization; }
			set { pUTFNormalization = value; }
		}
		
		public static bool Debug_Mode
		{
			get { return pdebug_mode; }
			set { pdebug_mode = value; }
		}
		
		public static string MonoPath
		{
			get
			{
				return pmonopath;
			}
			set
			{
				pmonopath = value;
			}
		}
		
		public static float DPI_MOD
		{
			get
			{
				return dpi_mod;
			}
			set
			{
				dpi_mod = value;
			}
		}
		
		public static bool IsWindows
		{
			get
			{
				return pIsWindows;
			}
			set
			{
				// Setting this flag also refreshes MonoPath from the settings file, falling back
				// to "mono". pcxmlini must be assigned before this setter runs.
				string sMonoPath = "";
				
				//get the mono path from settings
				pcxmlini.GetSettings(mglobal.XMLPath(), "settings", "mono_path", "mono", ref sMonoPath);
				MonoPath = sMonoPath;
				pIsWindows = value;
			}
		}
		
		public static int gEditors
		{
			get
			{
				return pEditors;
			}
			set
			{
				pEditors = value;
			}
		}
		
		public static frmMain gfrmMain
		{
			//Form collection not working anymore even in static class
			get { return pfrmMain; }
			set
			{
				// A null assignment still leaves a usable main form, so callers can read gfrmMain
				// without a null check afterwards.
				if (value == null)
				{
					pfrmMain = new frmMain();
				}
				else
				{
					pfrmMain = value;
				}
				
				// Scale factor relative to the 96 dpi baseline; a 120 dpi screen gives 1.25 and
				// 144 dpi gives 1.5. It is recomputed every time the main form is assigned.
				DPI_MOD = (float)pfrmMain.CreateGraphics().DpiX / 96.0f;
			}
		}
		
		public static string gLanguage
		{
			get {return planguage;}
			set {planguage = value;}
		}
		
		public static string Lang_Path
		{
			get {return plang_path;}
			set {plang_path = value;}
		}
		
		public static mglobal mglobal
		{
			get {return pmglobal;}
			set {pmglobal=value;}
		}
		
		public static cxmlini cxmlini
		{
			get {return pcxmlini;}
			set {pcxmlini=value;}
		}
		
		public static XmlDocument objDoc
		{
			get {return pobjDoc;}
			set {pobjDoc=value;}
		}
		
		#endregion
		
//-----------------------------

		public static void DeleteTemp(ArrayList list)
		{
			// Every entry must be a string path, or the foreach cast throws before any deletion. A
			// missing file is skipped, and a file that fails to delete is ignored, so one locked
			// file does not stop the rest.
			foreach (string item in list)
			{
				try
				{
					if (File.Exists(item))
					{
						File.Delete(item);
					}
				}
				//ignore if we raise real error
				catch (Exception) {}
			}
			//clear out the list
			list.Clear();
		}

	} //-- end global class
}
