/*
 * Declares a delegate type for handlers that receive a sender and EventArgs.
 */
using System;

namespace mengine60
{
    /// <summary>
    /// Any void method taking (object, EventArgs) can be assigned to it.
    /// </summary>
    public delegate void ProcessedRecord(object sender, EventArgs e);

}
