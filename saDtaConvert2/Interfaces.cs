using System;

namespace saDtaConvert2
{
    /// <summary>
    /// Origin format of a loaded bill of quantities (LV).
    /// GAEB: GAEB DA XML (.x81-.x89). LVGaeb81/83/85/86: GAEB 2000 (.p81-.p89) by data phase
    /// (82 counts as 81, 84 as 83, 89 as 86). LVGaebO81: GAEB 2000 without a data phase.
    /// LVGaeb90: GAEB 90 (.d81-.d90). OENORM: ÖNORM record file. ONLV: ÖNORM A 2063 XML (.onlv).
    /// </summary>
    public enum LVType
    {
        GAEB,
        LVGaeb81,
        LVGaeb83,
        LVGaeb85,
        LVGaeb86,
        LVGaeb90,
        LVGaebO81,
        OENORM,
        ONLV
    }

    /// <summary>An item of a GAEB 2000 structure: a value (attribute) or a sub structure.</summary>
    public interface IsaGaeb2kElement
    {
        string GetName();
        bool IsAttribute();
        bool IsStructure();
    }

    /// <summary>A named value of a GAEB 2000 structure.</summary>
    public interface IsaGaeb2kAttribute : IsaGaeb2kElement
    {
        string GetPlainText();
    }

    /// <summary>
    /// A GAEB 2000 structure (#begin[Name] ... #end[Name]). Its items are values and sub
    /// structures in file order; GetFirstChild/GetNextSibling walk the sub structures only.
    /// </summary>
    public interface IsaGaeb2kStructure : IsaGaeb2kElement
    {
        IsaGaeb2kStructure GetElementByName(string bsName, bool bRecursive);
        IsaGaeb2kElement GetItemByName(string bsName);
        string GetValue(string bsName);
        double GetValueD(string bsName);
        int GetValueI(string bsName);
        IsaGaeb2kStructure GetFirstChild();
        IsaGaeb2kStructure GetNextSibling();
        int GetCount();
        IsaGaeb2kElement GetItem(int index);
        IsaGaeb2kStructure AddNewStructure(string bsName);
        IsaGaeb2kAttribute AddNewAttribute(string bsName, string bsValue);
    }

    /// <summary>A GAEB 2000 document: its root structure and the writer.</summary>
    public interface IsaGaeb2kHandler
    {
        IsaGaeb2kStructure GetGAEB();
        bool SaveToFile(string bsFileName);
    }

    /// <summary>The reader of one loaded LV.</summary>
    public interface IsaLVReader
    {
        LVType GetOrgType();
        int GetOrgDP();
        int GetRecommendedDP();
        string GetTitle();
        string GetMessages();
        IsaGaeb2kHandler KonvertToGaeb2k();
        bool AddPricesFromGaeb2k(IsaGaeb2kStructure gaebPrices);
        bool SaveDocumentAsOffer(string bsFileName);
    }

    public interface IsaLVLoader
    {
        bool LoadFile(string bsFileName);
        string GetMessages();
        string GetOrgFileName();
        IsaLVReader GetLVReader();
        IsaGaeb2kHandler CreateNewGaeb2k();
    }

    /// <summary>The transfer settings; every instance works on the one saved settings store.</summary>
    public interface IsaGaebSettings
    {
        bool GetTransferImages2Gaeb2k();
        void SetTransferImages2Gaeb2k(bool bValue);
        bool GetEnableOenormRemarksWithOZ();
        void SetEnableOenormRemarksWithOZ(bool bValue);
        void SetIgnoreStlbBauInfos(bool bValue);
        void SetIgnoreCtlgInfos(bool bValue);
        void SetIgnoreQtySplit(bool bValue);
        void SetGaeb2000PlainTextAllways(bool bValue);
        void SetGaeb90ZA86ReplaceLangtext(bool bValue);
    }
}
