namespace meedit60.Properties
{
	/// <summary>
	/// Typed access to Resources.resx.
	/// </summary>
	internal static class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("meedit60.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static string sanborn3table
		{
			get { return ResourceManager.GetString("sanborn3table") ?? ""; }
		}
	}
}
