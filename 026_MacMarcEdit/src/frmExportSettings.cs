using System;

using System.Linq;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the export settings XIB; it adds no behavior of its own.
	/// </summary>
	[Register ("frmExportSettings")]
	public class frmExportSettings : AppKit.NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmExportSettings (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmExportSettings (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib(){
			base.AwakeFromNib ();
		}
	
		#endregion
	}
}
