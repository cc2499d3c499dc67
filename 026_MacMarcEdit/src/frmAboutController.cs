/*
 * Controls the about window, which is loaded from the nib named frmAbout. Once AwakeFromNib runs
 * and the outlets are connected, it paints the window white and fills the table with fixed rows
 * through a TableController. It then hooks the close button, writes a version string read from the
 * main bundle's info dictionary, and finally hands the window to helpers.SizeLabels.
 * ReleaseDesignerOutlets disposes the outlet objects when it is called.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register("frmAboutController")]
	public class frmAboutController : AppKit.NSWindowController
	{
		/// <summary>
		/// Casts the base window to frmAbout, so a nib whose window is another class makes this
		/// property throw InvalidCastException.
		/// </summary>
		public frmAbout Window
		{
			get { return (frmAbout)base.Window; }
		}
		/// <summary>
		/// Keeps the TableController that BuildList creates referenced after that method returns.
		/// </summary>
		TableController tableController;

		/// <summary>
		/// Outlets are filled when the nib loads and stay null before that.
		/// </summary>
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSImageView imgURL { get; set; }

		[Outlet]
		AppKit.NSTextField lbVersion { get; set; }

		[Outlet]
		AppKit.NSTableView lsttable { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and then nulls it, so a second call skips outlets that
		/// were already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (imgURL != null)
			{
				imgURL.Dispose();
				imgURL = null;
			}

			if (lsttable != null)
			{
				lsttable.Dispose();
				lsttable = null;
			}

			if (lbVersion != null)
			{
				lbVersion.Dispose();
				lbVersion = null;
			}
		}

		public frmAboutController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public frmAboutController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Passes the nib name to the base class, which loads the window from frmAbout.
		/// </summary>
		public frmAboutController() : base("frmAbout")
		{
		}
		/// <summary>
		/// Everything below touches outlets, so it must run here, after the nib has connected them,
		/// and not in a constructor.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			this.Window.BackgroundColor = NSColor.White;
			
			BuildList();
			// Each run of AwakeFromNib adds one more subscription of the close handler.
			this.cmdClose.Activated += CmdClose_Activated;

			// CFBundleVersion supplies the last part of the label, and CFBundleShortVersionString
			// supplies the front. For example, short version 7.2 and build 100 give "Version :
			// 7.2.100".
			var mjr = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
			var mnr = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];

			this.lbVersion.StringValue = "Version : " + mnr.ToString() + "." + mjr.ToString();

			// Runs after every label's text has been set above.
			helpers h = new helpers();
			h.SizeLabels(this.Window);
		}

		/// <summary>
		/// Closes the window through the window controller.
		/// </summary>
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Builds a new TableController over lsttable and clears it, then adds forty-one rows. Each
		/// row is a TObject whose first argument is a name and whose other nine arguments are empty
		/// strings.
		/// </summary>
		private void BuildList()
		{
			this.tableController = new TableController(lsttable);
			this.tableController.ClearItems();

			this.tableController.Add(new TObject("Alex Brandt", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Bianca Holm", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Carl Ostrander", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Dana Whitfield", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Elena Marsh", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Felix Hartung", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Greta Lindqvist", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Hugo Benning", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Ines Carvalho", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Jonas Ferreby", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Kira Valdane", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Leon Strand", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Mara Quillon", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Nora Hestvik", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Oscar Pellam", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Paula Renwick", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Quentin Harlow", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Rita Sandoval", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Simon Thorne", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Tessa Wolcott", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Ulla Bergholm", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Victor Emsley", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Wanda Kessler", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Xavier Lund", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Yara Okonkwo", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Zoe Marlow", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Adam Feld", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Brenda Ashcombe", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Colin Varga", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Diane Rourke", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Elliot Sayer", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Fiona Grell", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Gavin Prout", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Hanna Vesel", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Ivan Korda", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Julia Stennet", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Kurt Albright", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Lena Morrow", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Miles Garrick", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Nadia Pell", "", "", "", "", "", "", "", "", ""));
			this.tableController.Add(new TObject("Owen Tallis", "", "", "", "", "", "", "", "", ""));
		}
	}
}
