using System;

namespace meedit60
{
	// The handler type of meedit60.UpdateStatus; the sender is a meedit60 that carries the message.
	public delegate void ProcessedRecord(object sender, EventArgs e);
}
