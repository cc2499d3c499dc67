namespace CraftsStammDatanorm
{
    using craftsMgt.Database;
    using System.Collections.Generic;

    /// <summary>
    /// Reads the lines of one Datanorm version: checks their unit codes and hands their records to
    /// the handler.
    /// </summary>
    interface IDatanormFileReader
    {
        string LastError { get; set; }

        void CheckLine(string bsLine, CMengeneinheiten me, bool enableInteractive, Dictionary<string, string> undefinedUnits);

        /// <summary>
        /// False stops the import.
        /// </summary>
        bool ProcessLine(string bsLine, DatanormHandler handler);
    }

    /// <summary>
    /// What a DatanormThread is doing.
    /// </summary>
    enum DatanormThreadState
    {
        waiting,
        check_unitcodes_running,
        check_unitcodes_canceled,
        check_unitcodes_completed,
        import_running,
        import_canceled,
        import_completed,
    }
}
