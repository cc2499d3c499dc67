/*
 * Drives a modal prompt for one line of text. The caller sets WindowTitle, WindowMessage and
 * DefaultValue before the window loads, and AwakeFromNib copies them into the controls and wires
 * the buttons. OK, or Enter on non-blank text, stores the field text in UserInput. OK and Cancel
 * both end the modal session with code 1 and close the window, so a cancel shows only as UserInput
 * keeping its earlier value, which is empty unless the caller set it.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmInputboxController")]
    public partial class frmInputboxController : NSWindowController
    {
	#region declarations
	private string pUserInput = string.Empty;
	public string UserInput
	{
		get { return pUserInput; }
		set { pUserInput = value; }
	}

	private string pWindowTitle = string.Empty;
	public string WindowTitle
	{
		get { return pWindowTitle; }
		set { pWindowTitle = value; }
	}

	private string pMessage = string.Empty;
	public string WindowMessage
	{
		get { return pMessage; }
		set { pMessage = value; }
	}

	private string pDefaultValue = string.Empty;
	public string DefaultValue
	{
		get { return pDefaultValue; }
		set { pDefaultValue = value; }
	}
	#endregion
	#region constructors
	public frmInputboxController (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmInputboxController (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// Loads the window from the nib named frmInputbox.
        /// </summary>
        public frmInputboxController () : base ("frmInputbox")
        {
        }

	#endregion

	#region overrides
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            cmdCancel.Activated += CmdCancel_Activated;
            cmdOK.Activated += CmdOK_Activated;
            txtInput.Activated += TxtInput_Activated;
            // These values are read only once, here, so setting the properties after the window
            // has loaded does not change what is shown.
            lbMessage.StringValue = WindowMessage;
            Window.Title = WindowTitle;
	    txtInput.StringValue = DefaultValue;

            helpers h = new helpers();
            h.SizeLabels(Window, null);
        }
	#endregion

	#region event handlers
	    private void TxtInput_Activated(object sender, EventArgs e)
	    {
		helpers o = new helpers();
		// Enter on an empty or whitespace-only field does nothing, but the OK button accepts blank
		// text.
		if (txtInput.StringValue.Trim().Length > 0 )
		{
		    CmdOK_Activated(sender, new EventArgs());
		}
	    }

	    private void CmdOK_Activated(object sender, EventArgs e)
	    {
		UserInput = txtInput.StringValue;
		// OK reuses Cancel's shutdown path after saving the input.
		CmdCancel_Activated(sender, new EventArgs());
	    }

	    private void CmdCancel_Activated(object sender, EventArgs e)
	    {
		// The code is 1 whether the user chose OK or Cancel.
		NSApplication.SharedApplication.StopModalWithCode(1);
		this.Close();
	    }
	#endregion
	#region properties
	new public frmInputbox Window {
	    // Casts the base window, so the nib's window must be a frmInputbox.
	    get { return (frmInputbox)base.Window; }
	}
	#endregion
    }
}
