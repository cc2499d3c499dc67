namespace teltaRia
{
	/// <summary>Bulgarian Cyrillic to and from its library romanization.</summary>
	public class clsBulgarian
	{
		static readonly TranslitTable table = new TranslitTable(
			"а=a б=b в=v г=g д=d е=e ж=zh з=z и=i й=ĭ к=k л=l м=m н=n о=o п=p р=r с=s т=t у=u ф=f х=kh ц=t︠s︡ ч=ch ш=sh щ=sht ъ=ŭ ь=ʹ ю=i︠u︡ я=i︠a︡");

		public string Bulgarian2Transliterated(string record) { return table.ToLatin(record); }
		public string Transliterated2Bulgarian(string record) { return table.FromLatin(record); }
	}
}
