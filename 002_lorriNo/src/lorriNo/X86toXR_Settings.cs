/*
 * Holds the options for turning GAEB data into an XRechnung invoice, stores them in an XML
 * settings file and refreshes the per-invoice values from a parsed GAEB tree. The constructor
 * calls Init, which resets the persisted options, the recipient, issuer and construction-site
 * objects and the attachment table to defaults. FromXml calls Init again before reading, so a
 * section skipped through a Load flag ends up at its defaults, not at its earlier value. Save
 * writes the AutoSave, x89b, XRechnung, recipient, issuer and attachment data that Load reads back
 * through FromXml. UpdateFromGaeb overwrites the invoice values from a reader and returns German
 * warning text for whatever it could not determine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.Windows.Forms;

namespace lorriNo
{
  /*/ ================================================================================= /*/
  /**/	[System.Runtime.InteropServices.ComVisible(true)]
  public class X86toXR_Settings
  /*/ ================================================================================= /*/
  {
	public String BRIDETIA_namespace	{	get	{ return "BrideTia:GAEB:custom:elements"; }	}
	public String BRIDETIA_prefix		{	get	{ return "bridetia"; }	}
	public bool X89B_MitVortexten		{	get; set;	}
	public bool X89B_MitHinweisen		{	get; set;	}
	public bool X89B_MitTitelText		{	get; set;	}
	public bool X89B_MitPosText		{	get; set;	}
	public bool SourceX89Prefers {	get; set; }	// Ist die Zeile in der Source.xml bzw. x89b-Datei auch mit L-Text gefüllt, hat diese Vorrang vor dem Tag <BrutoLV>
	public bool ShowHtmlResultWithShell {	get; set; }	// nach der Erstellung auch den Browser zum Anzeigen starten?
	
	/// <summary>
	/// Init replaces all three party objects with new instances, so a reference a caller took
	/// before Init, Load or FromXml no longer points at the object these properties return.
	/// </summary>
	private X86toXR_Recipient m_Recipient	=null;
	private X86toXR_Issuer m_Issuer			=null;
	private X86toXR_CnstSite m_CnstSite=null;
	public X86toXR_Recipient Recipient	{	get { return m_Recipient;	} }
	public X86toXR_Issuer	Issuer		{	get { return m_Issuer;		} }
	public X86toXR_CnstSite CnstSite	{	get	{	return m_CnstSite;	} }
	
  //=====================================================================================
  #region Parameter, die nicht gespeichert oder angezeigt werden
  public bool	AutoSave {get; set;}
  public string	InvoiceNo {get; set;}
  public DateTime InvoiceDate {get; set;}
  /// <summary>
  /// String view of InvoiceDate built with the shared date helpers; the three date pairs below
  /// follow the same pattern, so parsing rules live in the helper, not here.
  /// </summary>
  public string str_InvoiceDate
  { get {	return galveRa.NavSystemTools.DateToString(InvoiceDate, false);	}
	  set {	InvoiceDate = galveRa.NavSystemTools.DateFromString(value);		}
  }
  public DateTime DueDate {get; set;}
  public string str_DueDate
  { get {	return galveRa.NavSystemTools.DateToString(DueDate, false);	}
	  set {	DueDate = galveRa.NavSystemTools.DateFromString(value);		}
  }
  public DateTime StartingDate {get; set;}
  public string str_StartingDate
  { get	{	return galveRa.NavSystemTools.DateToString(StartingDate, false);	}
	  set	{	StartingDate = galveRa.NavSystemTools.DateFromString(value);		}
  }
  public DateTime EndingDate {get; set;}
  public string str_EndingDate
  { get	{	return galveRa.NavSystemTools.DateToString(EndingDate, false);	}
	  set	{	EndingDate = galveRa.NavSystemTools.DateFromString(value);		}
  }
  #endregion Parameter, die nicht gespeichert oder angezeigt werden
  //=====================================================================================
	public int InvoiceTypeCode {get; set;}
	/// <summary>
	/// Parsing goes through the helper rather than int.Parse, so the helper decides what an
	/// unparsable text becomes.
	/// </summary>
	public string str_InvoiceTypeCode { get { return InvoiceTypeCode.ToString(); } set { InvoiceTypeCode=galveRa.NavSystemTools.StringToInt(value, false); } }
	public string InvoiceOutline {get; set;}
	public bool EN16931only {get; set;}
	public double VAT {get; set;}
	/// <summary>
	/// A negative VAT means the rate is chosen automatically: the getter then shows the fixed text
	/// "(automatisch)", and the setter ignores any input until VAT is set non-negative through the
	/// typed property. Otherwise the parsed value is rounded to two decimals.
	/// </summary>
	public string str_VAT
	{	get { return VAT<0 ? "(automatisch)" : galveRa.NavSystemTools.DoubleToString(VAT, 12, 2, false).TrimStart(' '); }
		set { if(!(VAT<0)) VAT=galveRa.NavSystemTools.round(galveRa.NavSystemTools.StringToDouble(value, false), 2); }
	}
	/// <summary>
	/// Parsed input is rounded to two decimals before it is stored, so a text such as "12.345" is
	/// kept rounded rather than with three places.
	/// </summary>
	public string str_AdvancePayment
	{	get { return galveRa.NavSystemTools.DoubleToString(AdvancePayment, 12, 2, false).TrimStart(' '); }
		set { AdvancePayment=galveRa.NavSystemTools.round(galveRa.NavSystemTools.StringToDouble(value, false),2); }
	}
	public double AdvancePayment	{	get;set;	}
	public string ZeroVatReason {	get; set;	}
	public string ZeroVatCategory {	get ; set;	}
	public string PaymentTerms {	get; set; }	// Zahlungsbedingung
	public bool AttachmentX89b { get; set; }
	public bool CreateHtmlVersion { get; set; }
	public bool RecipientFromGaeb { get; set; }
	public bool IssuerFromGaeb { get; set; }
	public bool CnstSiteFromGaeb { get; set; }
	public String AwardNo			{get; set;}
	public String ObjectNo			{get; set;}
	public String OrderNo			{get; set;}
	public String ContractNo		{get; set;}
	public String AssignmentNo		{get; set;}
	public String ProjectID			{get; set;}
	public String ProjectName		{get; set;}
	
	#region Attachments
	/// <summary>
	/// Maps attachment name to its stored text; Init creates a new empty table, so it is non-null
	/// after construction and is emptied by every Init or Load.
	/// </summary>
	private Dictionary<string, string> m_Attachments;
	public int AttachmentCount	{get { return (m_Attachments == null) ? 0 : m_Attachments.Count; }}
	public string GetAttachmentName(int n)
	{
		if(n<0 || n>=AttachmentCount) return null;
		// The keys are copied to an array on each call and indexed in the dictionary's enumeration
		// order; Save walks indexes 0 to AttachmentCount-1 to write every entry.
		return m_Attachments.Keys.ToArray()[n];
	}
	public string GetAttachment(string bsKey)
	{
		if(!GetAttachmentExists(bsKey)) return null;
		return m_Attachments[bsKey];
	}
	public string GetAttachmentData(string bsKey)
	{
		string s=GetAttachment(bsKey);
		// Returns the part after the first comma; for a stored value such as
		// "data:application/pdf;base64,AAAA" this yields "AAAA".
		return s.Split(',')[1];
	}
	public string GetAttachmentHeader(string bsKey)
	{
		string s=GetAttachment(bsKey);
		// Takes the part before the first comma and then the part after its first colon; for
		// "data:application/pdf;base64,AAAA" this yields "application/pdf;base64".
		return s.Split(',')[0].Split(':')[1];
	}
	public bool GetAttachmentExists(String bsKey)
	{
		return m_Attachments!=null && m_Attachments.ContainsKey(bsKey);
	}
	public void RegisterAttachment(String name, String data)
	{
		// An existing name is not overwritten, so the first registration wins; a settings file
		// with repeated names keeps only the first entry on Load.
		if(!m_Attachments.ContainsKey(name))
			m_Attachments.Add(name, data);
	}
	public void RemoveAttachment(String name)
	{
		if(m_Attachments.ContainsKey(name))
			m_Attachments.Remove(name);
	}
	#endregion Attachments
	
	/// <summary>
	/// Chooses the file extension from the first three characters of the recipient's Leitweg-ID.
	/// For example, "993-…" gives ".csv", "992-…" gives ".csv" except for the one ID compared here,
	/// which falls through to ".xml", and any other prefix, or an ID of three or fewer characters,
	/// gives ".xml".
	/// </summary>
	public string GetExtension_x89b()
	{
		if(Recipient.LeitwegID.Length>3)
		{
			switch(Recipient.LeitwegID.Substring(0, 3))
			{
			  case "992":
				if(Recipient.LeitwegID!="992-90009-96")
					return ".csv";
				break;
			  case "993":
				return ".csv";
			}
		}
		return ".xml";
	}
	
	private X86toXR_Units m_Unitcodes;
	public X86toXR_Units	Unitcodes		{	get	{	return m_Unitcodes;		} }
	private X86toXR_MimeTypes m_MimeTypes;
	public X86toXR_MimeTypes	MimeTypes		{	get	{	return m_MimeTypes;		} }
	
	public X86toXR_Settings()
	{
		AutoSave=false;
		InvoiceNo="";
		InvoiceDate=galveRa.NavSystemTools.noDate;
		// Unit codes and MIME types are created only here and not in Init, so they survive Init
		// and Load.
		m_Unitcodes=new X86toXR_Units(null);
		m_MimeTypes=new X86toXR_MimeTypes(null);
		Init();
	}
	public void Init()
	{
		this.X89B_MitVortexten		=false;
		this.X89B_MitHinweisen		=false;
		this.X89B_MitTitelText		=true;
		this.X89B_MitPosText		=true;
		this.SourceX89Prefers		=true;
		this.ShowHtmlResultWithShell=true;
		
		m_Recipient=new X86toXR_Recipient();
		m_Issuer=new X86toXR_Issuer();
		m_CnstSite=new X86toXR_CnstSite();
		
		// Init returns every persisted option to these defaults; InvoiceNo, InvoiceDate and
		// AutoSave are set only by the constructor, so Init leaves them as they are.
		InvoiceTypeCode			=380; // 380:Rechnung, 384:Korrigierte Rechnung, 326:Teilrechnung
		InvoiceOutline			="Rechnung";
		EN16931only				=true;
		VAT						=19; // 0=Umsatzsteuerbefreit, <0=automatisch
		PaymentTerms			="";
		AttachmentX89b			=false;
		RecipientFromGaeb		=true;
		IssuerFromGaeb			=true;
		CnstSiteFromGaeb		=true;
		DueDate					=galveRa.NavSystemTools.noDate;
		// A new table drops all registered attachments, which FromXml depends on to avoid keeping
		// entries from an earlier load.
		m_Attachments			=new Dictionary<string, string>();
		OrderNo					="";
		ContractNo				="";
		AssignmentNo			="";
		ProjectID				="";
		ProjectName				="";
		ObjectNo				="";
		AwardNo					="";
		// The zero-VAT category and reason default to reverse charge; FromXml restores the
		// category if a file holds an empty one.
		ZeroVatCategory			="AE";
		ZeroVatReason			="VAT Reverse Charge";
		StartingDate			=galveRa.NavSystemTools.noDate;
		EndingDate				=galveRa.NavSystemTools.noDate;
	}

  //=====================================================================================
  //-------------------------------------------------------------------------------------
	public bool Save(string bsFileName=null)
  //-------------------------------------------------------------------------------------
  {	var doc=new galveRa.NavXmlDocument("Settings");
	// AutoSave is written as an attribute of the root, while the x89b and XRechnung options go
	// into child elements through Set.
	doc.AppendAttribute("AutoSave").Text	=galveRa.NavSystemTools.BoolToString(AutoSave);

	var x89b=doc.AppendElement("x89b");
	x89b.Set("Vortexte",		galveRa.NavSystemTools.BoolToString(X89B_MitVortexten)				);
	x89b.Set("Hinweise",		galveRa.NavSystemTools.BoolToString(X89B_MitHinweisen)				);
	x89b.Set("Titeltexte",		galveRa.NavSystemTools.BoolToString(X89B_MitTitelText)				);
	x89b.Set("Positionstexte",	galveRa.NavSystemTools.BoolToString(X89B_MitPosText)				);
	x89b.Set("SourceX89Prefers",galveRa.NavSystemTools.BoolToString(SourceX89Prefers)	);
  
	var invoice=doc.AppendElement("XRechnung");
	invoice.Set("TypeCode",		InvoiceTypeCode.ToString()							);
	invoice.Set("Outline",		InvoiceOutline							);
	invoice.Set("EN16931only",	galveRa.NavSystemTools.BoolToString(EN16931only)	);
	invoice.Set("VAT",			galveRa.NavSystemTools.DoubleToCoreString(VAT, ".")				);
	invoice.Set("PaymentTerms",	PaymentTerms							);
	invoice.Set("ZeroVatCategory",ZeroVatCategory);
	invoice.Set("ZeroVatReason",ZeroVatReason);
	invoice.Set("AttachmentX89b",galveRa.NavSystemTools.BoolToString(AttachmentX89b)		);
	invoice.Set("CreateHtmlVersion",galveRa.NavSystemTools.BoolToString(CreateHtmlVersion)		);
	invoice.Set("RecipientFromGaeb",galveRa.NavSystemTools.BoolToString(RecipientFromGaeb));
	invoice.Set("IssuerFromGaeb",	galveRa.NavSystemTools.BoolToString(IssuerFromGaeb));
	invoice.Set("CnstSiteFromGaeb",	galveRa.NavSystemTools.BoolToString(CnstSiteFromGaeb));
		
	// The party objects write their own child elements and get this settings object passed in.
	Recipient.ToGaebXml(doc.AppendElement("Recipient"	), this);
	Issuer.ToGaebXml	(doc.AppendElement("Issuer"		), this);

	if(AttachmentCount>0)
	{
		var attachments=doc.AppendElement("Attachments");
		for(int i=0; i<AttachmentCount; i++)
		{
			var key=GetAttachmentName(i);
			var nd=attachments.AppendElement("Attachment");
			nd.AppendAttribute("name").Text	=key;
			nd.Text=GetAttachment(key);
		}
	}
	
	// Without an explicit name the file goes to the per-user folder that GetDefaulFileName returns
	// for saving.
	var ok=doc.Save(bsFileName!=null ? bsFileName : GetDefaulFileName(true));
	// Unit codes are saved only for a default-path save whose settings write succeeded, and only
	// when they changed; the result is false if either save fails.
	if(ok && bsFileName==null && m_Unitcodes.Modified)
		ok=m_Unitcodes.Save(null);
	return ok;
}

  //=====================================================================================
  //-------------------------------------------------------------------------------------
	public bool Load(string bsFileName=null, bool bX89B=true,bool bRecipient=true, bool bIssuer=true, bool bXRechnung=true)
  //-------------------------------------------------------------------------------------
  {
	// Returns false without touching any property when the file cannot be loaded; on success
	// FromXml resets to defaults first, then applies the sections whose flags are set.
	var doc=new galveRa.NavXmlDocument("Settings");
	if(!doc.Load(bsFileName!=null ? bsFileName : GetDefaulFileName(false)))
		return false;
	FromXml(doc, bX89B,bRecipient,bIssuer,bXRechnung);
	return true;
  }
  
  //-------------------------------------------------------------------------------------
	private void FromXml(galveRa.INavXml xml, bool bX89B,bool bRecipient, bool bIssuer, bool bXRechnung)
  //-------------------------------------------------------------------------------------
  {
	// Resetting first gives every value a default even if the file lacks its element, and it
	// empties the attachment table before the file's attachments are registered.
	Init();
	for(var nd=xml.FirstChild; nd!=null; nd=nd.NextSibling)
	{
		switch(nd.Name)
		{
		  case "AutoSave":
			AutoSave =galveRa.NavSystemTools.StringToBool(nd.Text, false);
			break;
		  case "x89b":
			if(bX89B)
			{
				X89B_MitVortexten	=nd.GetBool("Vortexte");
				X89B_MitHinweisen	=nd.GetBool("Hinweise");
				X89B_MitTitelText	=nd.GetBool("Titeltexte");
				X89B_MitPosText		=nd.GetBool("Positionstexte");
				SourceX89Prefers	=nd.GetBool("SourceX89Prefers");
			} break;
		  case "XRechnung":
			if(bXRechnung)
			{
				InvoiceTypeCode		=nd.GetLong("TypeCode");
				InvoiceOutline		=nd.Get("Outline");
				EN16931only			=nd.GetBool("EN16931only");
				VAT					=nd.GetDouble("VAT");
				PaymentTerms		=nd.Get("PaymentTerms");
				ZeroVatCategory		=nd.Get("ZeroVatCategory");
				ZeroVatReason		=nd.Get("ZeroVatReason");
				AttachmentX89b		=nd.GetBool("AttachmentX89b");
				CreateHtmlVersion	=nd.GetBool("CreateHtmlVersion");
				RecipientFromGaeb	=nd.GetBool("RecipientFromGaeb");
				IssuerFromGaeb		=nd.GetBool("IssuerFromGaeb");
				CnstSiteFromGaeb		=nd.GetBool("CnstSiteFromGaeb");
				// An empty or missing category would leave zero-VAT invoices without one, so the
				// default "AE" is restored here.
				if(string.IsNullOrEmpty(ZeroVatCategory)) ZeroVatCategory="AE";
			} break;
		  case "Recipient":
			if(bRecipient)
				Recipient.FromGaebXml(nd);
			break;
		  case "Issuer":
			if(bIssuer)
				Issuer.FromGaebXml(nd);
			break;
		  case "Attachments":
			// Only children named Attachment are read; each goes through RegisterAttachment, so
			// repeated names keep their first value.
			for(var item=nd.FirstChild; item!=null; item=item.NextSibling)
				if(item.Name=="Attachment")
					this.RegisterAttachment(item.Get("name"), item.Text);
			break;
		}
	}
  }
  
  //=====================================================================================
  //-------------------------------------------------------------------------------------
	private string GetDefaulFileName(bool forSave)
  //-------------------------------------------------------------------------------------
  {	String s=galveRa.NavSystemTools.GetTelvoViaUserFolder("X86toXR");
	// Saving always targets the per-user folder. Loading falls back to a fixed folder under local
	// application data, then to the module folder, whose file is returned without an existence
	// check.
	String fn="\\X86toXR_Settings.xml";
	if(!forSave && !System.IO.File.Exists(s+fn))
	{
		s=System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)+@"\it-crafts\X86toXR";
		if(!System.IO.File.Exists(s+fn))
		{
			s=galveRa.NavSystemTools.GetModuleFolder();
		}
	}
	return s+fn;
  }

  //=====================================================================================
  //-------------------------------------------------------------------------------------
	public string UpdateFromGaeb(X86toXR_X86Reader Reader)
  //-------------------------------------------------------------------------------------
  {
	// Every warning found below adds one line to this builder, and an empty result means all
	// checks passed.
	var output=new StringBuilder("");
	var bMwstOk=false;
	var bRecipientOk=false;
	var bInvoiceNumberOk=false;
	var bInvoiceDateOk=false;
	var bDueDateOk=false;
	var bLeitwegIDOk=false;
	// The per-invoice values are cleared first so nothing from an earlier invoice survives; both
	// dates start at today and are replaced only when the GAEB data supplies them.
	AdvancePayment=0;
	InvoiceNo="";
	InvoiceDate=galveRa.NavSystemTools.today;
	DueDate=InvoiceDate;
	OrderNo="";
	ContractNo="";
	AssignmentNo="";
	ProjectID="";
	ProjectName="";
	AwardNo="";
	ObjectNo="";
	StartingDate=galveRa.NavSystemTools.noDate;
	EndingDate=galveRa.NavSystemTools.noDate;
	
	// Die Rechnung
	var Bill=Reader.Gaeb2000Root.GetElementByName("Rechnung", false);
	// A document with no Rechnung element is read from its Vergabe element instead; if neither
	// exists, every later lookup yields null and only warnings are produced.
	if(Bill==null)
		Bill=Reader.Gaeb2000Root.GetElementByName("Vergabe", false);

	// Das LV
	var LV=(Bill==null) ? null : Bill.GetElementByName("LV", false);

	// Die LVInfo
	var LVInfo=(LV==null) ? null : LV.GetElementByName("LVInfo", false);

	// die ReInfo
	var InvoiceHeader	= (Bill==null) ? null : Bill.GetElementByName("_GaebXml_InvoiceHeader", false);
	var ReInfo			= (Bill==null) ? null : Bill.GetElementByName("ReInfo", false);
	var MwstList = (Bill==null) ? null : Bill.GetElementByName("_telvovia_MWStKennzeichenListe", false);

	
	
	
	if(LV==null)
		output.AppendLine("Es wurde kein LV gefunden.");
	if(LVInfo==null)
		output.AppendLine("Es wurde kein LV gefunden.");
	
	//--------------------------
	// Recipient
	if(RecipientFromGaeb && Bill!=null)
	{
		// The recipient is reset, filled from AG, then overwritten by the invoice-recipient
		// element if there is one. Recipient data counts as found only when that second element
		// exists.
		this.m_Recipient.Init();
		var AG=Bill.GetElementByName("AG", false);		if(AG!=null) this.m_Recipient.FromGaeb2k(AG);
		var InvoiceRecipient=Bill.GetElementByName("_GebXml_InvoiceRecipient", false);
		if(InvoiceRecipient!=null)
		{
			// The debtor number from the AG pass is put back after the override, so the
			// invoice-recipient element cannot replace it.
			var DebitorenNr=this.m_Recipient.DebitorenNr;
			this.m_Recipient.FromGaeb2k(InvoiceRecipient);
			this.m_Recipient.DebitorenNr=DebitorenNr;
			bRecipientOk=true;
			// The Leitweg-ID is only checked for being non-empty, and only when the
			// invoice-recipient element exists; otherwise a warning is always produced.
			bLeitwegIDOk= !string.IsNullOrEmpty(m_Recipient.LeitwegID);
		}
	}
	
	//--------------------------
	// Issuer
	if(IssuerFromGaeb && Bill!=null)
	{
		this.m_Issuer.Init();
		var AN=Bill.GetElementByName("AN", false);		if(AN!=null) this.m_Issuer.FromGaeb2k(AN);
		var InvoiceCreator=Bill.GetElementByName("_GebXml_InvoiceCreator", false);
		if(InvoiceCreator!=null)
		{
			// As with the recipient, the accounts-payable number from the AN pass is kept across
			// the override. Mandatory-details text is copied only when it is non-empty.
			var AcctsPayNo=this.m_Issuer.AcctsPayNo;
			this.m_Issuer.FromGaeb2k(InvoiceCreator);
			this.m_Issuer.AcctsPayNo=AcctsPayNo;
			if(!string.IsNullOrEmpty(InvoiceCreator.GetValue("_GaebXml_Pflichtangaben")))
				this.m_Issuer._bridetia_Additional=InvoiceCreator.GetValue("_GaebXml_Pflichtangaben");
		}
	}

	//--------------------------
	// CnstSite
	if(this.CnstSiteFromGaeb && Bill!=null)
	{
		this.m_CnstSite.Init();
		var AusfOrt=Bill.GetElementByName("AusfOrt", false);		if(AusfOrt!=null) this.m_CnstSite.FromGaeb2k(AusfOrt);
	}
	
	//--------------------------
	if(MwstList!=null)
	{
		// A VAT-code list switches VAT to -1, the automatic mode shown by str_VAT. If neither this
		// list nor a USt value exists, VAT keeps its previous value and a warning is added.
		bMwstOk=true;
		this.VAT=-1;
	}
	else if(LVInfo!=null && LVInfo.GetItemByName("USt")!=null)
	{
		bMwstOk=true;
		this.VAT=LVInfo.GetValueD("USt");
	}
	
	// Rechnungsinfos
	if(this.InvoiceNo=="" && InvoiceHeader!=null)
	{
		this.InvoiceNo		=InvoiceHeader.GetValue("_GaebXml_InvoiceNo");
		bInvoiceNumberOk		=(this.InvoiceNo!="");
		this.InvoiceDate		=galveRa.NavSystemTools.DateFromString(InvoiceHeader.GetValue("_GaebXml_InvoiceDate"));
		// An invoice date is accepted only on or after a fixed cutoff; an unparsed or earlier date
		// leaves the flag false so the ReInfo block can try again.
		bInvoiceDateOk			=(this.InvoiceDate>=galveRa.NavSystemTools.DateFromString("2020-10-01"));
		this.DueDate			=galveRa.NavSystemTools.DateFromString(InvoiceHeader.GetValue("_GaebXml_DueDate"));
		// The due date counts as valid only when the invoice date is valid and the due date is not
		// earlier than it.
		bDueDateOk				=bInvoiceDateOk
							&& this.InvoiceDate<=this.DueDate;
		this.StartingDate		=galveRa.NavSystemTools.DateFromString(InvoiceHeader.GetValue("_GaebXml_ServiceProvisionStartDate"));
		this.EndingDate			=galveRa.NavSystemTools.DateFromString(InvoiceHeader.GetValue("_GaebXml_ServiceProvisionEndDate"));
		this.AwardNo			=InvoiceHeader.GetValue("_GaebXml_AwardNo");
		this.ObjectNo			=InvoiceHeader.GetValue("_GaebXml_ObjectNo");
		this.OrderNo			=InvoiceHeader.GetValue("_GaebXml_OrderNo");
		this.ContractNo			=InvoiceHeader.GetValue("_GaebXml_ContractNo");
		this.AssignmentNo		=InvoiceHeader.GetValue("_GaebXml_AssignmentNo");
		this.ProjectID			=InvoiceHeader.GetValue("_GaebXml_ProjectID");
		this.ProjectName		=InvoiceHeader.GetValue("_GaebXml_ProjectName");
	}
	// ReInfo only fills what the invoice header left invalid. A valid header date with an invalid
	// due date is not repaired here, because the due date is recomputed only with the invoice
	// date.
	if(ReInfo!=null)
	{	if(!bInvoiceNumberOk)
		{
			this.InvoiceNo	=ReInfo.GetValue("ReNr");
			bInvoiceNumberOk=(this.InvoiceNo!="");
		}
		if(!bInvoiceDateOk)
		{
			this.InvoiceDate=galveRa.NavSystemTools.DateFromString(ReInfo.GetValue("ReDatum"));
			bInvoiceDateOk=(this.InvoiceDate>=galveRa.NavSystemTools.DateFromString("2020-10-01"));
			this.DueDate	=this.InvoiceDate;
			bDueDateOk		=false;
			if(bInvoiceDateOk)
			{	int ZahlZiel=ReInfo.GetValueI("ZahlZiel");
				if(ZahlZiel>0)
				{	this.DueDate=this.InvoiceDate.AddDays(ZahlZiel);
					bDueDateOk=true;
				}
			}
		}
	}
	
	if(!bInvoiceNumberOk)
		output.AppendLine("Es konnte keine Rechnungsnummer ermittelt werden.");
	if(!bInvoiceDateOk)
		output.AppendLine("Das Rechnungsdatum stimmt vermutlich nicht.");
	if(!bDueDateOk)
		output.AppendLine("Das Fälligkeitsdatum konnte nicht ermittelt werden oder stimmt nicht.");
	if(!bRecipientOk)
		output.AppendLine("Überprüfen Sie die Angaben zum Rechnungsempfänger.");
	if(!bLeitwegIDOk)
		output.AppendLine("Überprüfen Sie die Leitweg-ID.");
	if(!bMwstOk)
		output.AppendLine("Es wurde kein Mehrwertsteuersatz gefunden.");
	// The closing request is added only if at least one warning was written, so callers can treat
	// an empty string as success.
	if(output.Length>0)
		output.AppendLine("\r\nBitte tragen Sie die fehlenden Angaben in den Einstellungen nach.");
	return output.ToString();
  }
  //=====================================================================================
	
  }//public class X86toXR_Settings
  //=====================================================================================
}
