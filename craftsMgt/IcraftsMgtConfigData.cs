namespace craftsMgt
{
    /// <summary>
    /// The selected configuration of the crafts suite (partial: each user adds the members it reads).
    /// </summary>
    public partial interface IcraftsMgtConfigData
    {
        /// <summary>
        /// Connection string of the crafts database (for the SQLite stand-in "Data Source=file").
        /// </summary>
        string sqlConnectString { get; }
    }
}
