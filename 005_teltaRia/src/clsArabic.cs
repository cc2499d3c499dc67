namespace teltaRia
{
	/// <summary>Arabic script to and from its library romanization (consonants and long vowels).</summary>
	public class clsArabic
	{
		static readonly TranslitTable table = new TranslitTable(
			"ا=ā ب=b ت=t ث=th ج=j ح=ḥ خ=kh د=d ذ=dh ر=r ز=z س=s ش=sh ص=ṣ ض=ḍ ط=ṭ ظ=ẓ ع=ʻ غ=gh ف=f ق=q ك=k ل=l م=m ن=n ه=h و=w ي=y ء=ʼ ى=á ة=h", false);

		public string Arabic2Transliterated(string record) { return table.ToLatin(record); }
		public string Transliterated2Arabic(string record) { return table.FromLatin(record); }
	}
}
