/*
 * Three address types that build on X86toXR_Address and add their own identifiers: AcctsPayNo for
 * X86toXR_Issuer, DebitorenNr and LeitwegID for X86toXR_Recipient, and CnstSiteIDNo for
 * X86toXR_CnstSite. Every override calls the base method first. The extra fields are then read or
 * written on the same node the base method received, next to Address rather than inside it.
 */
using saDtaConvert2;
using galveRa;
using System.Runtime.InteropServices;

namespace lorriNo
{
    [ComVisible(true)]

    public class X86toXR_Issuer: X86toXR_Address
    {
        public string AcctsPayNo { set; get; }
        /// <summary>
        /// Empty because the base constructor already calls the overriding Init, which resets
        /// AcctsPayNo as well.
        /// </summary>
        public X86toXR_Issuer()
        {
        }
        public override void Init()
        {
            base.Init();
            AcctsPayNo = "";
        }
        public override void FromGaeb2k(IsaGaeb2kStructure gaeb)
        {
            base.FromGaeb2k(gaeb);
            // Read from the passed structure itself, not from its Adresse element.
            AcctsPayNo = gaeb.GetValue("KreditorNr");
        }
        public override void ToGaebXml(INavXml gaeb, X86toXR_Settings settings)
        {
            base.ToGaebXml(gaeb, settings);

            if (!string.IsNullOrEmpty(AcctsPayNo))
            {
                gaeb.AppendElement("AcctsPayNo").Text = AcctsPayNo;
            }
        }
        public override void FromGaebXml(INavXml gaeb)
        {
            base.FromGaebXml(gaeb);
            AcctsPayNo = gaeb.Get("AcctsPayNo");
        }
    }    
    
    [ComVisible(true)]
    public class X86toXR_Recipient : X86toXR_Address
    {
        public string LeitwegID { set; get; }
        public string DebitorenNr { set; get; }
        public X86toXR_Recipient()
        {
        }
        public override void Init()
        {
            base.Init();
            LeitwegID = "";
            DebitorenNr = "";
            TaxNo = "";
        }
        /// <summary>
        /// TaxNo is cleared after both readers run, so a recipient never keeps the tax number the
        /// base read. ToGaebXml still writes TaxNo whenever it has been set to a non-blank value.
        /// </summary>
        public override void FromGaeb2k(IsaGaeb2kStructure gaeb)
        {
            base.FromGaeb2k(gaeb);
            LeitwegID = gaeb.GetValue("_GaebXml_LeitwegID");
            DebitorenNr = gaeb.GetValue("DebitorNr");
            TaxNo = "";
        }
        public override void ToGaebXml(INavXml gaeb, X86toXR_Settings settings)
        {
            base.ToGaebXml(gaeb, settings);

            if (!string.IsNullOrEmpty(DebitorenNr))
                gaeb.AppendElement("AcctRecNo").Text = DebitorenNr;
            if (!string.IsNullOrEmpty(LeitwegID))
                gaeb.AppendElement("LeitwegID", "bridetia").Text = LeitwegID;

        }
        public override void FromGaebXml(INavXml gaeb)
        {
            base.FromGaebXml(gaeb);
            // Reads back the AcctRecNo element that ToGaebXml writes from DebitorenNr.
            DebitorenNr = gaeb.Get("AcctRecNo");
            LeitwegID = gaeb.Get("LeitwegID");
            TaxNo = "";
        }
    }
    [ComVisible(true)]
    public class X86toXR_CnstSite : X86toXR_Address
    {
        public string CnstSiteIDNo { set; get; }
        public X86toXR_CnstSite()
        {
        }
        public override void Init()
        {
            base.Init();
            CnstSiteIDNo = "";
            // Unlike X86toXR_Recipient, the readers here do not clear TaxNo afterwards, so this
            // type keeps the tax number the base method read.
            TaxNo = "";
        }
        public override void FromGaeb2k(IsaGaeb2kStructure gaeb)
        {
            base.FromGaeb2k(gaeb);
            CnstSiteIDNo = gaeb.GetValue("AusfOrtIdNr");
        }
        public override void ToGaebXml(INavXml gaeb, X86toXR_Settings settings)
        {
            base.ToGaebXml(gaeb, settings);

            if (!string.IsNullOrEmpty(CnstSiteIDNo))
                gaeb.AppendElement("CnstSiteIDNo").Text = CnstSiteIDNo;
        }
        public override void FromGaebXml(INavXml gaeb)
        {
            base.FromGaebXml(gaeb);
            CnstSiteIDNo = gaeb.Get("CnstSiteIDNo");
        }
    }
}
