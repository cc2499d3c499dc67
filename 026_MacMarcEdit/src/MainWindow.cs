/*
 * Declares the main window's Cocoa class, with the handle and coder constructors the runtime uses
 * to create it from a nib.
 */
using System;

using Foundation;
using AppKit;
using System.Linq;

namespace Mac_MarcEdit
{
	[Register("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow(IntPtr handle) : base(handle)
		{
		}

		// Called when created from a XIB file
		[Export("initWithCoder:")]
		public MainWindow(NSCoder coder) : base(coder)
		{          
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
