using System.Collections.Generic;

namespace galveRa
{
	/// <summary>
	/// Dictionary parsed from "name=value;" lists (015's belveVel.TokenDictionary does the same in
	/// its own assembly, where it is internal).
	/// </summary>
	public class NavTokenDictinary : Dictionary<string, string>
	{
		public static NavTokenDictinary ListTokens(string bsSource)
		{
			NavTokenDictinary tokens = new NavTokenDictinary();
			foreach (string s1 in (bsSource ?? "").Split(';'))
			{
				if (s1.Length > 0)
				{
					string[] s2 = s1.Split('=');
					tokens[s2[0]] = (s2.Length > 1) ? s2[1] : "";
				}
			}
			return tokens;
		}
	}
}
