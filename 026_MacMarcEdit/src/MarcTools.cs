/*
 * Binds a window from an interface file to managed code under the Objective-C name MarcTools,
 * adding no behavior of its own.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("MarcTools")]
	public class MarcTools : NSWindow
	{
		#region Constructors
		public MarcTools (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Called when the window is unarchived from its interface file.
		/// </summary>
		[Export ("initWithCoder:")]
		public MarcTools (NSCoder coder) : base (coder)
		{
		}
		#endregion
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
