namespace teltaRia
{
	/// <summary>Modern Greek to and from its library romanization (letter by letter).</summary>
	public class clsGreek
	{
		static readonly TranslitTable table = new TranslitTable(
			"α=a β=v γ=g δ=d ε=e ζ=z η=ē θ=th ι=i κ=k λ=l μ=m ν=n ξ=x ο=o π=p ρ=r σ=s ς=s τ=t υ=y φ=ph χ=ch ψ=ps ω=ō ά=a έ=e ή=ē ί=i ό=o ύ=y ώ=ō");

		public string Greek2Transliterated(string record) { return table.ToLatin(record); }
		public string Transliterated2Greek(string record) { return table.FromLatin(record); }
	}
}
