using System.Collections.Generic;

namespace lorriNo
{
	/// <summary>
	/// One VAT key of the GAEB file's _telvovia_MWStKennzeichenListe: booking group plus VAT key,
	/// the category it belongs to, its rate and the reason for an exemption.
	/// </summary>
	public class CMwstKennzeichen
	{
		public string BuchGrp { get; set; }
		public string KzMwst { get; set; }
		public string Kategorie { get; set; }
		public double Satz { get; set; }
		public string Text { get; set; }
		public CMwstReason Reason { get; set; }

		public static string BuildKey(string bsBuchGrp, string bsKzMwst)
		{
			return (bsBuchGrp ?? "").Trim() + "|" + (bsKzMwst ?? "").Trim();
		}
	}

	/// <summary>VAT keys by BuildKey(BuchGrp, KzMwst); the first entry of a key stays.</summary>
	public class CMwstKennzeichenDictionary : Dictionary<string, CMwstKennzeichen>
	{
		public void Add(CMwstKennzeichen kz)
		{
			string bsKey = CMwstKennzeichen.BuildKey(kz.BuchGrp, kz.KzMwst);
			if (!ContainsKey(bsKey))
				Add(bsKey, kz);
		}
	}

	/// <summary>VAT keys by category; several keys share one category, the first one stands for it.</summary>
	public class CMwstKategorieDictionary : Dictionary<string, CMwstKennzeichen>
	{
		public void Add(CMwstKennzeichen kz)
		{
			string bsKey = kz.Kategorie ?? "";
			if (!ContainsKey(bsKey))
				Add(bsKey, kz);
		}
	}
}
