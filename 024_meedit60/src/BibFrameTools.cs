using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using melinked_data;
using static melinked_data.resolve_element;

namespace meedit60
{
	/// <summary>
	/// Reads the linked data profile (rules and collections) and adds the URIs of resolved
	/// headings to the records ($0 by default).
	/// </summary>
	public class BibFrameTools
	{
		public enum processing_instructions
		{
			None, Names, NameConference, TopicalPlaces, FormGenre, Titles
		}

		public class FIELD_RULE
		{
			public string tag = "";
			public string subfield = "";
			public string uri = "0";
			public Hashtable ind2 = new Hashtable();
			public processing_instructions special_instructions = processing_instructions.None;
		}

		internal meedit60 parent_Object = null;
		public string MARCEDIT_VERSION = "7.0";

		// The built-in profile (Resources/linked_data_profile.xml), as text.
		public string ReturnInternalRulesFile()
		{
			using (Stream s = typeof(BibFrameTools).Assembly.GetManifestResourceStream("meedit60.linked_data_profile.xml"))
			using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
				return sr.ReadToEnd();
		}

		// rules gets one FIELD_RULE a tag; a filter (a vocabulary label) keeps the rules that use it.
		public void LoadRules(string rules_xml, ref Hashtable rules, string filter)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(rules_xml);
			foreach (XmlElement f in doc.SelectNodes("/marcedit_linked_data_profile/rules/field"))
			{
				FIELD_RULE fr = new FIELD_RULE { tag = f.GetAttribute("tag"), subfield = f.GetAttribute("subfields") };
				if (f.GetAttribute("uri").Length > 0)
					fr.uri = f.GetAttribute("uri");
				processing_instructions pi;
				if (Enum.TryParse(f.GetAttribute("instructions"), true, out pi))
					fr.special_instructions = pi;
				foreach (XmlElement i in f.SelectNodes("ind2"))
				{
					if (string.IsNullOrEmpty(filter) || i.InnerText.Trim() == filter)
						fr.ind2[i.GetAttribute("value")] = i.InnerText.Trim();
				}
				if (fr.ind2.Count > 0 || string.IsNullOrEmpty(filter))
					rules[fr.tag] = fr;
			}
		}

		// collections gets label => { name, uri, path, pattern } for each label of a collection.
		public void LoadCollections(string rules_xml, ref Hashtable collections, string filter, bool fast)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(rules_xml);
			foreach (XmlNode c in doc.SelectNodes("/marcedit_linked_data_profile/collections/collection"))
			{
				string[] v = new string[] { "name", "uri", "path", "pattern" }.Select(n => c.SelectSingleNode(n)?.InnerText ?? "").ToArray();
				foreach (XmlNode l in c.SelectNodes("label"))
				{
					if (string.IsNullOrEmpty(filter) || l.InnerText == filter)
						collections[l.InnerText] = v;
				}
			}
		}

		public LinkResolverService GetVocabService(string p)
		{
			switch ((p ?? "").Trim().ToLower())
			{
				case "lcsh": return LinkResolverService.HeadingsFromWeb;
				case "lcnaf": case "naf": return LinkResolverService.LCNames;
				case "lcgft": return LinkResolverService.LCGenreForms;
				case "lcshac": return LinkResolverService.LCChildrens;
				case "lcmpt": return LinkResolverService.LCMedium;
				default: return LinkResolverService.None;
			}
		}

		/// <summary>
		/// hOptions: RULESFILE (profile path; else the built-in one), LIMITCOLLECTION (one
		/// vocabulary), AUTOSUBJECT (6XX with no source given are tried as lcsh), LCID (1XX/7XX with no
		/// source given are tried as LC names). Writes sDest (or returns the text) and returns "" on failure.
		/// </summary>
		public string BuildLinks(string sSource, string sDest, Hashtable hOptions, bool isFile = true)
		{
			try
			{
				Hashtable rules = new Hashtable();
				string rulesFile = hOptions["RULESFILE"] as string;
				LoadRules(!string.IsNullOrEmpty(rulesFile) && File.Exists(rulesFile) ? File.ReadAllText(rulesFile, Encoding.UTF8) : ReturnInternalRulesFile(),
					ref rules, hOptions["LIMITCOLLECTION"] as string ?? "");
				resolve_element resolver = new resolve_element();
				resolver.MARCEDIT_VERSION = MARCEDIT_VERSION;
				if (parent_Object != null && resolver.PublicProxy == null)
					resolver.PublicProxy = parent_Object.PublicProxy;
				bool auto = hOptions["AUTOSUBJECT"] is bool && (bool)hOptions["AUTOSUBJECT"];
				bool lcid = hOptions["LCID"] is bool && (bool)hOptions["LCID"];
				Encoding enc = parent_Object != null ? parent_Object.FileEncoding : new UTF8Encoding(false);
				Hashtable cache = new Hashtable();

				var records = helpers.ReadRecords(sSource, isFile, enc);
				for (int rec = 0; rec < records.Count; rec++)
				{
					var r = records[rec];
					for (int i = 0; i < r.Count; i++)
					{
						FIELD_RULE fr = rules[helpers.Tag(r[i])] as FIELD_RULE;
						if (fr == null || r[i].Length < 10 || r[i].IndexOf("$" + fr.uri + "http") > -1)
							continue;
						string vocab = fr.ind2[r[i].Substring(7, 1)] as string;
						if (vocab == null && auto && r[i].StartsWith("=6"))
							vocab = "lcsh";
						if (vocab == null && lcid && (r[i].StartsWith("=1") || r[i].StartsWith("=7")))
							vocab = "lcnaf";
						LinkResolverService service = GetVocabService(vocab);
						if (fr.special_instructions == processing_instructions.Names || fr.special_instructions == processing_instructions.NameConference)
							service = service == LinkResolverService.None ? service : LinkResolverService.LCNames;
						if (service == LinkResolverService.None)
							continue;
						bool name = service == LinkResolverService.LCNames;
						string heading = name ? resolver.NormalizeNameEx(r[i].Substring(8), fr.subfield, true) : resolver.NormalizeSubjectEx(r[i].Substring(8), fr.subfield, false);
						string key = service + "|" + heading;
						if (!cache.ContainsKey(key))
						{
							Hashtable metadata = new Hashtable();
							cache[key] = resolver.ResolveTerm(heading, service, "", ref metadata, "", "", resolver.PublicProxy);
						}
						string uri = (string)cache[key];
						if (uri.Length > 0)
						{
							helpers.LogString((rec + 1).ToString(), r[i], r[i] + "$" + fr.uri + uri, "Build Links");
							r[i] = r[i] + "$" + fr.uri + uri;
						}
					}
					parent_Object?.EventPump("");
				}
				return helpers.WriteRecords(records, isFile, enc, sDest);
			}
			catch (Exception ex)
			{
				if (parent_Object != null)
					parent_Object.LastError = ex.Message;
				return "";
			}
		}
	}
}
