namespace meUTF2MARC
{
	/// <summary>
	///    Summary description for ASCII.
	/// </summary>
	public class ASCII
	{
		/// <summary>
		/// This class has no table or lookup and does not implement ICharSet.
		/// </summary>
		public ASCII()
		{
		}
	}
}
