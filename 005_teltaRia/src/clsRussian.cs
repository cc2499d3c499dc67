namespace teltaRia
{
	/// <summary>Russian Cyrillic to and from its library romanization.</summary>
	public class clsRussian
	{
		static readonly TranslitTable table = new TranslitTable(
			"а=a б=b в=v г=g д=d е=e ё=ë ж=z︠h︡ з=z и=i й=ĭ к=k л=l м=m н=n о=o п=p р=r с=s т=t у=u ф=f х=kh ц=t︠s︡ ч=ch ш=sh щ=shch ъ=ʺ ы=y ь=ʹ э=ė ю=i︠u︡ я=i︠a︡");

		public string Russian2Transliterated(string record) { return table.ToLatin(record); }
		public string Transliterated2Russian(string record) { return table.FromLatin(record); }
	}
}
