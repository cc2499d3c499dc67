using System;
using System.Linq;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The Register name must match the class name referenced in the XIB layout, or the window
	/// cannot be instantiated from it.
	/// </summary>
	[Register("frmFixedElements")]
	public class frmFixedElements :AppKit.NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmFixedElements(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmFixedElements(NSCoder coder) : base (coder)
		{
		}
		
		#endregion

		/// <summary>
		/// Runs after every outlet from the layout is connected, so setup touching controls belongs
		/// here.
		/// </summary>
		public override void AwakeFromNib() {
			base.AwakeFromNib ();
		}
	}
}
