/*
 * Defines a delegate type that takes a sender object and EventArgs and returns nothing.
 */
using System;

namespace me_taskbroker
{
	public delegate void ProcessedRecord(object sender, EventArgs e);
}
