/*
 * Builds a cross-industry invoice XML document for XRechnung by filling a fixed root template
 * through numbered step methods. The caller drives the sequence: S010 starts the document, then
 * come notes and line items, then S040 to open the header sections, then parties, references,
 * delivery data, currency, payment means, VAT breakdown, postponed negative lines, allowances and
 * charges, payment terms, the summation and finally S180 to get or save the document. Each step
 * method records its number in LastStep_G, and _CheckStepEnabled throws when the previous step
 * lies outside the range allowed for the new one, so calls that come out of order fail at once.
 * Monetary totals are gathered in double fields while items, VAT entries and allowances or charges
 * are added, and S170 writes them out at the end. Line items with a negative amount are not
 * written at once; they are stored and later turned into header allowances by S145.
 */
using System;
using System.Collections.Generic;
using System.IO;

using galveRa;

namespace lorriNo
{
    /// <summary>
    /// Diese Klasse erzeugt XML für XRechnung
    /// </summary>
    public class X86toXR_XRechnungWriter
    {
        /// <summary>
        /// Root template loaded by S010; it already declares the rsm, ram, udt, qdt and xsi
        /// prefixes, so the elements added later only need a prefix name such as ns_ram.
        /// </summary>
        const string m_xmlTemplate = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?><rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:qdt=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:100\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100 ../../../schemas/UN_CEFACT/CrossIndustryInvoice_100pD16B.xsd\"></rsm:CrossIndustryInvoice>";
        /// <summary>
        /// Written as the ID of the guideline context parameter in S010, next to the business
        /// process ID below.
        /// </summary>
        const string m_xmlConfirmation = "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0";
        const string m_XmlProcessDescr = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";

        /// <summary>
        /// Prefix names passed to AppendElement and addElementValue; they have to match the
        /// prefixes declared in m_xmlTemplate.
        /// </summary>
        const string ns_rsm = "rsm";
        const string ns_ram = "ram";
        const string ns_udt = "udt";

        /// <summary>
        /// Number of the last step method that passed _CheckStepEnabled. It starts at 0 and is set
        /// to 10 by S010, because step 10 falls into the default case and so is never
        /// range-checked. Every later step is checked against this value.
        /// </summary>
        int LastStep_G = 0;
        /// <summary>
        /// When true, S010 leaves out the TestIndicator and the document Name element. It is set
        /// again on every S010 call.
        /// </summary>
        bool EN16931_ElementsOnly_G = true;

        /// <summary>
        /// The document being built. S010 reloads it from the template, so one writer instance can
        /// produce several invoices one after another, though only one at a time.
        /// </summary>
        NavXmlDocument TempXmlRoot_GTT = new NavXmlDocument();
        /// <summary>
        /// Handles to the three top-level sections made in S010 and to the three header sections
        /// made in S040. Later steps append their elements to these handles rather than searching
        /// the tree.
        /// </summary>
        INavXml TempDocumentContext_GTT;
        INavXml TempDocument_GTT;
        INavXml TempTransaction_GTT;
        INavXml TempTradeAgreement_GTT;
        INavXml TempTradeDelivery_GTT;
        INavXml TempTradeSettlement_GTT;

        /// <summary>
        /// Running totals for the header summation. S010 sets them back to zero. Positive line
        /// items add to LineTotalAmount_G, _AddAllowanceOrCharge adds to the charge or allowance
        /// total, and S130 adds to the tax base, tax and grand totals.
        /// </summary>
        double LineTotalAmount_G = 0;
        double ChargeTotalAmount_G = 0;
        double AllowanceTotalAmount_G = 0;
        double TaxBaseTotalAmount_G = 0;
        double TaxTotalAmount_G = 0;
        double GrandTotalAmount_G = 0;

        /// <summary>
        /// Line items with a negative amount, kept until S145. The list is created on the first
        /// such item and stays null when there are none.
        /// </summary>
        List<X86toXR_XRechnungWriter_Postphoned> m_PostPhoned = null;

        /// <summary>
        /// Step 10: resets totals and the document, writes the context and header of the exchanged
        /// document, and clears the header-section handles. The default branch of _CheckStepEnabled
        /// does no range check for 10, so this can always be called to start over.
        /// </summary>
        public void S010m1_StartDocument(int TypeCode_P, string Number_P, DateTime DocumentDate_P, string HeadLine_P, bool parEN16931_ElementsOnly, bool TestIndicator_P)
        {
            _CheckStepEnabled(10);

            // Stored before anything is written because the checks below read the field, not the
            // parameter.
            EN16931_ElementsOnly_G = parEN16931_ElementsOnly;

            LineTotalAmount_G = 0;
            ChargeTotalAmount_G = 0;
            AllowanceTotalAmount_G = 0;
            TaxBaseTotalAmount_G = 0;
            TaxTotalAmount_G = 0;
            GrandTotalAmount_G = 0;

            // LoadXml replaces the whole previous tree. The three AppendElement calls then add the
            // top-level sections in this order, directly under the root.
            TempXmlRoot_GTT.LoadXml(m_xmlTemplate);
            TempDocumentContext_GTT = TempXmlRoot_GTT.AppendElement("ExchangedDocumentContext", ns_rsm);
            TempDocument_GTT = TempXmlRoot_GTT.AppendElement("ExchangedDocument", ns_rsm);
            TempTransaction_GTT = TempXmlRoot_GTT.AppendElement("SupplyChainTradeTransaction", ns_rsm);

            //1.5 StartDocument: Conformaty data
            if (TestIndicator_P && !EN16931_ElementsOnly_G)
            {
                // The test flag is only written when the caller asks for it and extended elements
                // are allowed; in EN16931-only mode it is dropped silently.
                _AddIndicator(TempDocumentContext_GTT, ns_ram, "TestIndicator", true);
            }
            // Business process first, then guideline, each as a parameter element holding a single
            // ID child made by _AddNamedID.
            _AddNamedID(TempDocumentContext_GTT, ns_ram, "BusinessProcessSpecifiedDocumentContextParameter", m_XmlProcessDescr);
            _AddNamedID(TempDocumentContext_GTT, ns_ram, "GuidelineSpecifiedDocumentContextParameter", m_xmlConfirmation);

            //1.10 StartDocument: Header-Data
            TempDocument_GTT.addElementValue("ID", ns_ram, Number_P);
            // The headline goes into the Name element only outside EN16931-only mode.
            if (!EN16931_ElementsOnly_G)
            {
                TempDocument_GTT.addElementValue("Name", ns_ram, HeadLine_P);
            }
            // The type code is written as the decimal text of the integer, with no check against a
            // code list.
            TempDocument_GTT.addElementValue("TypeCode", ns_ram, TypeCode_P.ToString());
            // The issue date is written in format 102 by _AddDate102.
            _AddDate102(TempDocument_GTT, ns_ram, "IssueDateTime", DocumentDate_P);

            // Header handles are cleared so a restarted document cannot append to sections of the
            // previous one; S040 creates them again.
            TempTradeAgreement_GTT = null;
            TempTradeDelivery_GTT = null ;
            TempTradeSettlement_GTT = null;
        }

        /// <summary>
        /// Notiz: NoteText_P kann auch mehrere Absätze enthalten.
        /// </summary>
        /// <param name="Note_P"></param>
        public void S020om_AddDocumentNote(string Note_P)
        {
            // Allowed only while the last step is 10 or 20, so all notes must come before the
            // first positive line item.
            _CheckStepEnabled(20);
            // Each call adds a separate IncludedNote element. The text goes into Content
            // unchanged, so line breaks in it are kept.
            var TempXmlNode_PTT = TempDocument_GTT.AppendElement("IncludedNote", ns_ram);
            TempXmlNode_PTT.addElementValue("Content", ns_ram, Note_P);
        }

        /// <summary>
        /// Positionszeile einfügen
        /// </summary>
        public void S030mm_AddItem(string parPositionNo, string parName, string parDescription, 
            double parVatPercent, string parVatCategory, string parVatExemption, double parUnitPrice, double parLineAmount,
            double parQuantity = 0, string parQuantityUnit = "C62", double parDiscount = 0, double parDiscountPercent = 0, 
            double parPricePerQuantity = 1, string parItemNo = null, string parBarcode = null, string parNote = null)
        {
            // Negative lines skip the step check and the XML completely. They are copied into
            // X86toXR_XRechnungWriter_Postphoned objects and later become header allowances in
            // S145. A line amount of exactly zero matches neither branch, so nothing is written or
            // stored for it.
            if(parLineAmount < 0)
            {
                // Every parameter is copied, but S145 later reads only the position number, item
                // number, name, description, amount and the VAT fields.
                X86toXR_XRechnungWriter_Postphoned o = new X86toXR_XRechnungWriter_Postphoned(parPositionNo, 
                parName, parDescription, parVatPercent, parVatCategory, parVatExemption, 
                parUnitPrice, parLineAmount, parQuantity , parQuantityUnit, parDiscount , parDiscountPercent , 
                parPricePerQuantity , parItemNo, parBarcode, parNote);

                if (m_PostPhoned == null)
                {
                    m_PostPhoned = new List<X86toXR_XRechnungWriter_Postphoned>();
                }

                // Items keep the order in which they were added, and S145 replays them in that
                // order.
                m_PostPhoned.Add(o);
            }
            else if(parLineAmount > 0) 
            { 
                // Step 30 is allowed after 10, 20 or 30, so positive items can follow each other
                // and the notes.
                _CheckStepEnabled(30);
                // The line item goes under SupplyChainTradeTransaction. Because S040 later appends
                // the header sections to the same parent, all line items come before them in the
                // output.
                var TempXmlNode_PTT = TempTransaction_GTT.AppendElement("IncludedSupplyChainTradeLineItem", ns_ram);
                var TempTradeAssociatedDocumentLineDocument = TempXmlNode_PTT.AppendElement("AssociatedDocumentLineDocument", ns_ram);
                // The position number is written as given, with no check for duplicates.
                TempTradeAssociatedDocumentLineDocument.addElementValue("LineID", ns_ram, parPositionNo);
                if (!string.IsNullOrEmpty(parNote))
                {
                    var sIncludedNote = TempTradeAssociatedDocumentLineDocument.AppendElement("IncludedNote", ns_ram);
                    sIncludedNote.addElementValue("Content", ns_ram, parNote);
                }

                // Within the product element the GlobalID (barcode) and the seller item number
                // come before Name and Description, and each one is written only when it is not
                // empty.
                INavXml TempTradeTradeProduct = TempXmlNode_PTT.AppendElement("SpecifiedTradeProduct", ns_ram);
                if (!string.IsNullOrEmpty(parBarcode))
                {
                    TempTradeTradeProduct.addElementValue("GlobalID", ns_ram, parBarcode);
                }
                if (!string.IsNullOrEmpty(parItemNo))
                {
                    TempTradeTradeProduct.addElementValue("SellerAssignedID", ns_ram, parItemNo);
                }
                TempTradeTradeProduct.addElementValue("Name", ns_ram, parName);
                // Unlike the other optional fields, only an empty string leaves Description out; a
                // null description still reaches addElementValue.
                if (parDescription != "")
                {
                    TempTradeTradeProduct.addElementValue("Description", ns_ram, parDescription);
                }

                // The unit price is formatted by _FormatAmount and written as the net price
                // ChargeAmount.
                var TempTradeLineTradeAgreement = TempXmlNode_PTT.AppendElement("SpecifiedLineTradeAgreement", ns_ram);
                var TempTradeNetPriceProductTradePrex = TempTradeLineTradeAgreement.AppendElement("NetPriceProductTradePrice", ns_ram);
                TempTradeNetPriceProductTradePrex.addElementValue("ChargeAmount", ns_ram, _FormatAmount(parUnitPrice));
                // BaseQuantity is written only when the price refers to a quantity other than 1.
                // Both 0 and 1 mean the default of one unit. Example: a price per 100 pieces
                // writes BaseQuantity "100" with the line's quantity unit, and without a unit
                // given the unitCode is C62.
                if (parPricePerQuantity != 0 && parPricePerQuantity != 1)
                {
                    var BaseQuantity = TempTradeNetPriceProductTradePrex.AppendElement("BaseQuantity", ns_ram);
                    BaseQuantity.Text = _FormatAmount(parPricePerQuantity);
                    BaseQuantity.addAttributeValue("unitCode", "", parQuantityUnit);
                }
                // A quantity of 0 leaves out the whole delivery element, so BilledQuantity is
                // present only when a quantity was given.
                if (parQuantity != 0)
                {
                    var TempXmlTradeLineTradeDelivery = TempXmlNode_PTT.AppendElement("SpecifiedLineTradeDelivery", ns_ram);
                    var BilledQuantity = TempXmlTradeLineTradeDelivery.AppendElement("BilledQuantity", ns_ram);
                    BilledQuantity.Text = _FormatAmount(parQuantity);
                    BilledQuantity.addAttributeValue("unitCode", "", parQuantityUnit);
                }

                // Line-level tax goes through _AddVat with zero base and tax and isSumItem false,
                // so it contains only TypeCode, CategoryCode and RateApplicablePercent; the
                // exemption reason is written only at header level.
                var TempTradeLineTradeSettlement = TempXmlNode_PTT.AppendElement("SpecifiedLineTradeSettlement", ns_ram);
                _AddVat(TempTradeLineTradeSettlement, "ApplicableTradeTax", 0, parVatPercent,
                    0, parVatCategory, parVatExemption, false);
                // A line allowance or charge is written when either the amount or the percent is
                // not zero.
                if (parDiscountPercent != 0 || parDiscount != 0)
                {
                    var TempSpecifiedTradeAllowanceCharge = TempTradeLineTradeSettlement.AppendElement("SpecifiedTradeAllowanceCharge", ns_ram);
                    // The sign of parDiscount selects the indicator: negative writes false, zero
                    // or positive writes true. A percent-only discount therefore gets true.
                    if (parDiscount < 0)
                    {
                        _AddIndicator(TempSpecifiedTradeAllowanceCharge, ns_ram, "ChargeIndicator", false);
                    }
                    else
                    {
                        _AddIndicator(TempSpecifiedTradeAllowanceCharge, ns_ram, "ChargeIndicator", true);
                    }
                    // The percent and the amount are written as absolute values, so the sign only
                    // shows up in the indicator. Example: parDiscount -5 and parDiscountPercent
                    // -10 give ChargeIndicator false, CalculationPercent 10 and ActualAmount 5.
                    if (parDiscountPercent != 0)
                    {
                        TempSpecifiedTradeAllowanceCharge.addElementValue("CalculationPercent", ns_ram, _FormatAmount(_ABS(parDiscountPercent)));
                    }
                    // ActualAmount is always present, and it is 0 when only a percent was passed.
                    TempSpecifiedTradeAllowanceCharge.addElementValue("ActualAmount", ns_ram, _FormatAmount(_ABS(parDiscount)));
                    // The Reason text depends only on whether an absolute discount amount was
                    // given, not on its sign or on the indicator above.
                    if (parDiscount != 0)
                    {
                        TempSpecifiedTradeAllowanceCharge.addElementValue("Reason", ns_ram, "Nachlass");
                    }
                    else
                    {
                        TempSpecifiedTradeAllowanceCharge.addElementValue("Reason", ns_ram, "Zuschlag");
                    }
                }

                // The line total is written as passed. The unit price, quantity and discount are
                // not used to recompute it.
                var TempTradeSpecifiedTradeSettlementLineMonetarySummation = TempTradeLineTradeSettlement.AppendElement("SpecifiedTradeSettlementLineMonetarySummation", ns_ram);
                TempTradeSpecifiedTradeSettlementLineMonetarySummation.addElementValue("LineTotalAmount", ns_ram, _FormatAmount(parLineAmount));

                // Only positive line amounts reach this sum; negative ones end up in the allowance
                // total through S145.
                LineTotalAmount_G += parLineAmount;
            }
        }

        /// <summary>
        /// Step 40 requires the last step to be exactly 30, so at least one positive line item must
        /// have been added. It creates the agreement, delivery and settlement header sections, and
        /// all later steps append to them.
        /// </summary>
        public void S040m1_ResumeItems()
        {
            _CheckStepEnabled(40);
            // These three sections are appended after all line items. Their order here is their
            // order in the output.
            TempTradeAgreement_GTT = TempTransaction_GTT.AppendElement("ApplicableHeaderTradeAgreement", ns_ram);
            TempTradeDelivery_GTT = TempTransaction_GTT.AppendElement("ApplicableHeaderTradeDelivery", ns_ram);
            TempTradeSettlement_GTT = TempTransaction_GTT.AppendElement("ApplicableHeaderTradeSettlement", ns_ram);
        }

        /// <summary>
        /// Bezug der Rechnung
        /// </summary>
        public void S050m1_AddBuyerReference(string ReferenceText_P)
        {
            // An empty reference skips both the step check and the element, so LastStep_G stays 40
            // and S060 is still allowed.
            if(ReferenceText_P != "") { 
                _CheckStepEnabled(50);
                TempTradeAgreement_GTT.addElementValue("BuyerReference", ns_ram, ReferenceText_P);
            }
        }

        /// <summary>
        /// Liefert UBL mit Verkäuferdaten
        /// ID: VAT=USt-Id / FC = SteNr
        /// </summary>
        public void S060m1_AddSellerTradeParty(X86toXR_Address a, String AccountNo = null)
        {
            // Step 60 is allowed after 40 or 50, so the buyer reference is optional but has to
            // come before the seller.
            _CheckStepEnabled(60);
            _AddTradeParty(TempTradeAgreement_GTT, "SellerTradeParty", a, AccountNo);
        }

        /// <summary>
        /// Liefert UBL mit Käuferdaten J
        /// </summary>
        public void S070m1_AddBuyerTradeParty(X86toXR_Address a, string AccountNo = null, string OrderNo = null, string ContractNo = null, string AssigmentNo = null)
        {
            // Step 70 must directly follow the seller (step 60). The party is written first, then
            // the optional referenced documents in the order assignment, order, contract.
            _CheckStepEnabled(70);
            _AddTradeParty(TempTradeAgreement_GTT, "BuyerTradeParty", a, AccountNo);
            // The assignment number is written as the seller order reference, and OrderNo below as
            // the buyer order reference. Each is written only when it is not empty.
            if (!string.IsNullOrEmpty(AssigmentNo))
            {
                var SellerOrderReferencedDocument = TempTradeAgreement_GTT.AppendElement("SellerOrderReferencedDocument", ns_ram);
                SellerOrderReferencedDocument.addElementValue("IssuerAssignedID", ns_ram, AssigmentNo);
            }
            if (!string.IsNullOrEmpty(OrderNo))
            {
                var BuyerOrderReferencedDocument = TempTradeAgreement_GTT.AppendElement("BuyerOrderReferencedDocument", ns_ram);
                BuyerOrderReferencedDocument.addElementValue("IssuerAssignedID", ns_ram, OrderNo);
            }
            if (!string.IsNullOrEmpty(ContractNo))
            {
                var ContractReferencedDocument = TempTradeAgreement_GTT.AppendElement("ContractReferencedDocument", ns_ram);
                ContractReferencedDocument.addElementValue("IssuerAssignedID", ns_ram, ContractNo);
            }
        }
        /// <summary>
        /// Rechnungs-Veranlasser-Leistungsdaten / Gutschrifts-Veranlasser-Leistungsdaten
        /// </summary>
        public void S080om_AddDocumentReference(string parID, string parTypeCode, string parName)
        {
            // Without an ID nothing is written and the step is not recorded. parName is not used
            // by this method.
            if (!string.IsNullOrEmpty(parID) )
            { 
                _CheckStepEnabled(80);
                var AdditionalReferencedDocument = TempTradeAgreement_GTT.AppendElement("AdditionalReferencedDocument", ns_ram);
                AdditionalReferencedDocument.addElementValue("IssuerAssignedID", ns_ram, parID);
                if (!string.IsNullOrEmpty(parTypeCode))
                {
                    AdditionalReferencedDocument.addElementValue("TypeCode", ns_ram, parTypeCode);
                }
            }
        }

        /// <summary>
        /// Liefert den UBL-Anhang als Binary Object (Base64-Codiert).
        /// </summary>
        public void S080om_AddAttachmentBase64(string parID, string parName, string parMimeCode, string publicFileName, string parBase64)
        {
            // Step 80 may repeat, so any number of attachments and document references can be
            // added after the buyer and before project info.
            _CheckStepEnabled(80);

            var TempTradeAdditionalReferencedDocument = TempTradeAgreement_GTT.AppendElement("AdditionalReferencedDocument", ns_ram);
            if (!string.IsNullOrEmpty(parID))
            {
                TempTradeAdditionalReferencedDocument.addElementValue("IssuerAssignedID", ns_ram, parID);
            }
            // The type code is fixed here; the caller cannot pick another one for attachments.
            TempTradeAdditionalReferencedDocument.addElementValue("TypeCode", ns_ram, "916");
            if (!string.IsNullOrEmpty(parName))
            {
                TempTradeAdditionalReferencedDocument.addElementValue("Name", ns_ram, parName);
            }
            var TempTradeAttachmentBinaryObject = TempTradeAdditionalReferencedDocument.AppendElement("AttachmentBinaryObject", ns_ram);
            TempTradeAttachmentBinaryObject.addAttributeValue("mimeCode", "", parMimeCode);
            TempTradeAttachmentBinaryObject.addAttributeValue("filename", "", publicFileName);
            TempTradeAttachmentBinaryObject.Text = parBase64;
        }

        /// <summary>
        /// Liefert den UBL-Anhang als Binary Object.
        /// </summary>
        public void S080om_AddAttachment(string parID, string parName, string parMimeCode, string publicFileName, ref byte[] parBlob)
        {
            _CheckStepEnabled(80);
            // The bytes are Base64-encoded in full in memory and then handed to the Base64
            // overload, which does the XML work.
            var v = System.Convert.ToBase64String(parBlob);
            S080om_AddAttachmentBase64(parID, parName, parMimeCode, publicFileName, v);
        }

        /// <summary>
        /// Liefert den UBL-Anhang als Binary Object.
        /// </summary>
        public void S080om_AddAttachment(string parID, string parName, string parMimeCode, string publicFileName, string bsFileName)
        {
            // Reads the whole file into one array and then delegates to the byte-array overload.
            // The file name given to the XML is publicFileName, not the local path.
            _CheckStepEnabled(80);

            // Datei in Bytearray lesen
            FileStream fs = new FileStream(bsFileName, FileMode.Open, FileAccess.Read);
            // The file length is cast to int for the array and the read count.
            long numBytes = fs.Length;
            byte[] mybytearray = new byte[numBytes];
            fs.Read(mybytearray, 0, (int)numBytes);
            fs.Close();

            S080om_AddAttachment(parID, parName, parMimeCode, publicFileName, ref mybytearray);
        }

        /// <summary>
        /// Projektreferenz
        /// </summary>
        public void S090o1_AddProjectInfo(string parID, string parName)
        {
            // Without a project ID nothing is written; without a name the ID is also used as the
            // name, so the element always has both children.
            if (!string.IsNullOrEmpty(parID))
            {
                _CheckStepEnabled(90);
                if (string.IsNullOrEmpty(parName))
                {
                    parName = parID;
                }
                var SpecifiedProcuringProject = TempTradeAgreement_GTT.AppendElement("SpecifiedProcuringProject", ns_ram);
                SpecifiedProcuringProject.addElementValue("ID", ns_ram, parID);
                SpecifiedProcuringProject.addElementValue("Name", ns_ram, parName);
            }
        }

        /// <summary>
        /// Liefert die UBL für Versandadresse.
        /// Wenn keines der Felder gefüllt ist, danmn wird der Code hier abgekürzt.
        /// </summary>
        public void S098o1_AddShipToTradeParty(X86toXR_Address a, string AccountNo = null)
        {
            // When every name line, street, city, postal code and the account number are empty,
            // the method returns before the step check, so LastStep_G stays unchanged and no
            // ShipToTradeParty is written.
            if (string.IsNullOrEmpty(a.Name1) && string.IsNullOrEmpty(a.Name2) && string.IsNullOrEmpty(a.Name3) && string.IsNullOrEmpty(a.Name4)
                && string.IsNullOrEmpty(a.Street) && string.IsNullOrEmpty(a.City) && string.IsNullOrEmpty(a.PCode) && string.IsNullOrEmpty(AccountNo))
            {
                return;
            }
            // Step 98 is allowed after any step from 70 to 90 and is added to the delivery
            // section, not the agreement section.
            _CheckStepEnabled(98);
            _AddTradeParty(TempTradeDelivery_GTT, "ShipToTradeParty", a, AccountNo);
        }

        /// <summary>
        /// Liefert den Leistungszeitpunkt (Lieferdatum) als UBL.
        /// </summary>
        public void S100o1_AddOccurrenceDate(DateTime parDate)
        {
            // Each call adds a delivery event with its occurrence date in format 102.
            _CheckStepEnabled(100);
            var SupplyChainEvent = TempTradeDelivery_GTT.AppendElement("ActualDeliverySupplyChainEvent", ns_ram);
            _AddDate102(SupplyChainEvent, ns_ram, "OccurrenceDateTime", parDate);
        }

        /// <summary>
        ///  Liefert die UBL für Währung
        /// </summary>
        public void S110m1_AddCurrencyCode(string parCurrency = null)
        {
            // Step 110 is required before payment means, VAT entries and the summation, because
            // S170 reads the currency code written here.
            _CheckStepEnabled(110);
            if (string.IsNullOrEmpty(parCurrency))
            {
                parCurrency = "EUR"; 
            }
            // A null or empty code becomes EUR, and any code is upper-cased, so "chf" is written
            // as "CHF".
            TempTradeSettlement_GTT.addElementValue("InvoiceCurrencyCode", ns_ram, parCurrency.ToUpperInvariant());
        }

        /// <summary>
        /// Liefert die UBL für Zahlungsmittel
        /// </summary>
        public void S120om_AddPaymentMeans(string parIBAN, string parBIC = null, string parBankName = null, string parAccountName = null, bool parSEPA = true)
        {
            // Step 120 may repeat, so several accounts can be listed; it must come after the
            // currency and before or between VAT entries.
            _CheckStepEnabled(120);
            var SpecifiedTradeSettlementPaymentMeans = TempTradeSettlement_GTT.AppendElement("SpecifiedTradeSettlementPaymentMeans", ns_ram);
            // The type code is 58 when parSEPA is true and 30 otherwise.
            SpecifiedTradeSettlementPaymentMeans.addElementValue("TypeCode", ns_ram, parSEPA ? "58" : "30");
            var PayeePartyCreditorFinancialAccount = SpecifiedTradeSettlementPaymentMeans.AppendElement("PayeePartyCreditorFinancialAccount", ns_ram);
            // Spaces are removed from the IBAN and BIC, so a grouped input such as "DE12 3456"
            // becomes "DE123456". A null IBAN is not guarded here.
            PayeePartyCreditorFinancialAccount.addElementValue("IBANID", ns_ram, parIBAN.Replace(" ", ""));
            if (!string.IsNullOrEmpty(parAccountName))
            {
                PayeePartyCreditorFinancialAccount.addElementValue("AccountName", ns_ram, parAccountName);
            }
            // The BIC goes into a separate institution element next to the account, and only when
            // it is given.
            if(!string.IsNullOrEmpty(parBIC))
            {
                var SpecifiedTradeSettlementPaymentMeans_Account = SpecifiedTradeSettlementPaymentMeans.AppendElement("PayeeSpecifiedCreditorFinancialInstitution", ns_ram);
                SpecifiedTradeSettlementPaymentMeans_Account.addElementValue("BICID", ns_ram, parBIC.Replace(" ", ""));
            }
        }

        /// <summary>
        /// Liefert die UBL für Ust-Aufstellung pro MwSt. I.
        /// </summary>
        public void S130mm_AddVAT(double parBaseAmount, double parPercent, double parTaxAmount, string parCategory, string parExemptionReason)
        {
            // One call per VAT rate or category. Header entries use isSumItem true, so the
            // calculated and basis amounts are always written, even when they are 0.
            _CheckStepEnabled(130);
            _AddVat(TempTradeSettlement_GTT, "ApplicableTradeTax", parBaseAmount, parPercent, parTaxAmount,
                parCategory, parExemptionReason, true);

            // These sums drive the summation. Example: entries of 100 at 19 and 50 at 7 add 150 to
            // the tax base, 22.5 to the tax and 172.5 to the grand total.
            TaxBaseTotalAmount_G += parBaseAmount;
            TaxTotalAmount_G += parTaxAmount;
            GrandTotalAmount_G += (parBaseAmount + parTaxAmount);
        }

        /// <summary>
        /// Detaillierte Leistungszeit.
        /// </summary>
        public void S140o1_AddBillingPeriod(DateTime parStart, DateTime parEnd)
        {
            // The billing period is written only when at least one date is later than
            // NavSystemTools.noDate, and each boundary is written only when it is set on its own.
            // Step 140 must follow directly on a VAT entry (step 130).
            if (parStart > NavSystemTools.noDate || parEnd > NavSystemTools.noDate)
            {
                _CheckStepEnabled(140);
                var TempXmlNode_PTT = TempTradeSettlement_GTT.AppendElement("BillingSpecifiedPeriod", ns_ram);
                if (parStart > NavSystemTools.noDate)
                {
                    _AddDate102(TempXmlNode_PTT, ns_ram, "StartDateTime", parStart);
                }
                if (parEnd > NavSystemTools.noDate)
                {
                    _AddDate102(TempXmlNode_PTT, ns_ram, "EndDateTime", parEnd);
                }
            }
        }

        /// <summary>
        /// Fügt die Rücklastschrift nachträglich ein.
        /// </summary>
        public void S145m1_ResolvePostPhoned()
        {
            // When no negative lines were stored, the method does nothing, not even the step
            // check, so LastStep_G stays at its previous value.
            if(m_PostPhoned != null)
            {
                _CheckStepEnabled(145);
                String bs;
                foreach (var a in m_PostPhoned)
                {
                    // The allowance reason is built from the position number, item number, name
                    // and description, each non-empty part followed by CRLF. Example: position "3"
                    // and name "Return" give "3\r\nReturn\r\n".
                    bs = "";
                    if (!string.IsNullOrEmpty(a.PositionNo))
                    {
                        bs += a.PositionNo + "\r\n";
                    }
                    if (!string.IsNullOrEmpty(a.ItemNo))
                    {
                        bs += a.ItemNo + "\r\n";
                    }
                    if (!string.IsNullOrEmpty(a.Name))
                    {
                        bs += a.Name + "\r\n";
                    }
                    if (!string.IsNullOrEmpty(a.Description))
                    {
                        bs += a.Description + "\r\n";
                    }
                    // The negative amount is negated so the allowance carries a positive
                    // ActualAmount. Example: a line amount of -12.5 becomes an allowance of 12.5
                    // with the line's VAT rate and category.
                    if (a.LineAmount < 0)
                    {
                        S150om_AddAllowance(0, 0, -a.LineAmount, bs, a.VatPercent, a.VatCategory, a.VatExemption);
                    }
                    else
                    {
                        S150om_AddCharge(0, 0, a.LineAmount, bs, a.VatPercent, a.VatCategory, a.VatExemption);
                    }
                }
            }
        }


        /// <summary>
        /// Liefert die UBL für Zu- /Abschlagsbetrag vor MwSt.
        /// </summary>
        public void S150om_AddAllowance(double parBaseAmount, double parPercent, 
            double parAmount, string parDescription, double parVATPercent, string parVatCategory, string parVatExemption)
        {
            // Step 150 accepts only a last step of 145 or 150, and the nested calls from S145
            // satisfy this because S145 records 145 first.
            _CheckStepEnabled(150);
            _AddAllowanceOrCharge(parBaseAmount, parPercent, parAmount, parDescription,
                parVATPercent, parVatCategory, parVatExemption, false);
        }


        /// <summary>
        /// Liefert die UBL für Zu- /Abschlagsbetrag vor MwSt.
        /// </summary>
        public void S150om_AddCharge(double parBaseAmount, double parPercent, double parAmount, 
            string parDescription, double parVATPercent, string parVatCategory, string parVatExemption)
        {
            // Same as S150om_AddAllowance except that the indicator is true, so the amount adds to
            // ChargeTotalAmount_G.
            _CheckStepEnabled(150);
            _AddAllowanceOrCharge(parBaseAmount, parPercent, parAmount, parDescription,
                parVATPercent, parVatCategory, parVatExemption, true);
        }

        /// <summary>
        /// Möglicherweise zur Zahlstellungsbedingung.
        /// </summary>
        public void S160o1_AddPaymentTermsDescription(string parDescription, System.DateTime parDueDate)
        {
            // The terms element is always created, even when the description is empty and the due
            // date is not set.
            _CheckStepEnabled(160);
            var TempTradePaymentTerms = TempTradeSettlement_GTT.AppendElement("SpecifiedTradePaymentTerms", ns_ram);
            if (!string.IsNullOrEmpty(parDescription))
            {
                TempTradePaymentTerms.addElementValue("Description", ns_ram, parDescription);
            }
            // The due date is written only when it is later than NavSystemTools.noDate.
            if(parDueDate > NavSystemTools.noDate)
            {
                _AddDate102(TempTradePaymentTerms, ns_ram, "DueDateDateTime", parDueDate);
            }
        }

        /// <summary>
        /// Liefert die UBL für Summe Rechnungsbetrag
        /// </summary>
        public void S170m1_AddSummation(double parPrepayedAmount)
        {
            // Step 170 is allowed after any step from 130 to 160, so S130 must have run at least
            // once. This is the last step before the document is taken out.
            _CheckStepEnabled(170);
            var TempTradeSpecifiedTradeSettlementHeaderMonetarySummation = TempTradeSettlement_GTT.AppendElement("SpecifiedTradeSettlementHeaderMonetarySummation", ns_ram);
            // LineTotalAmount, TaxBasisTotalAmount, TaxTotalAmount, GrandTotalAmount and
            // DuePayableAmount are always written; the charge, allowance and prepaid totals only
            // when they are not zero.
            TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("LineTotalAmount", ns_ram, _FormatAmount(LineTotalAmount_G));
            if (ChargeTotalAmount_G != 0)
            {
                TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("ChargeTotalAmount", ns_ram, _FormatAmount(ChargeTotalAmount_G));
            }
            if (AllowanceTotalAmount_G != 0)
            {
                TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("AllowanceTotalAmount", ns_ram, _FormatAmount(AllowanceTotalAmount_G));
            }
            // The tax basis and grand total come from the S130 entries, not from the line, charge
            // and allowance sums, so the caller has to keep them consistent.
            TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("TaxBasisTotalAmount", ns_ram, _FormatAmount(TaxBaseTotalAmount_G));
            TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("TaxTotalAmount", ns_ram, _FormatAmount(TaxTotalAmount_G));
            TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("GrandTotalAmount", ns_ram, _FormatAmount(GrandTotalAmount_G));
            if (parPrepayedAmount != 0)
            {
                TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("TotalPrepaidAmount", ns_ram, _FormatAmount(parPrepayedAmount));
            }
            // Example: a grand total of 119 and a prepaid amount of 19 give DuePayableAmount 100;
            // without prepayment the full grand total is due.
            TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.addElementValue("DuePayableAmount", ns_ram, _FormatAmount(GrandTotalAmount_G - parPrepayedAmount));

            // Only TaxTotalAmount gets the currencyID attribute. Its value is read back from the
            // InvoiceCurrencyCode that S110 wrote into the settlement section, which the step
            // order guarantees exists.
            var TempXmlNode2_PTT = TempTradeSpecifiedTradeSettlementHeaderMonetarySummation.GetChildByName("TaxTotalAmount");
            TempXmlNode2_PTT.addAttributeValue("currencyID", "", TempTradeSettlement_GTT.Get("InvoiceCurrencyCode"));
        }

        /// <summary>
        /// Erstellt und liefert das fertige Rechnungs-UBL zurück.
        /// Muss bei einem Prüfschritt aufgerufen werden, danach kann die Datei nicht mehr geändert werden.
        /// </summary>
        public NavXmlDocument S180mm_GetXmlDocument()
        {
            // Step 180 accepts a last step of 170 or 180, so the document can be fetched or saved
            // more than once after the summation. It returns the live document object, not a copy.
            _CheckStepEnabled(180);
            return TempXmlRoot_GTT;
        }
        public bool S180mm_Save(string bsFileName)
        {
            // Goes through S180mm_GetXmlDocument so saving is bound to the same step rule, and the
            // result of NavXmlDocument.Save is returned unchanged.
            NavXmlDocument doc=S180mm_GetXmlDocument();
            return doc.Save(bsFileName);
        }

        /// <summary>
        /// Shared by S150om_AddAllowance and S150om_AddCharge: writes one header
        /// SpecifiedTradeAllowanceCharge and adds the amount to the matching total. It does not
        /// check the step itself; the callers do.
        /// </summary>
        public void _AddAllowanceOrCharge(double parBaseAmount, double parPercent, double parAmount,
            string parDescription, double parVATPercent, string parVatCategory, string parVatExemption, bool bChargeIndicator)
        {
            // The element goes into the settlement section after whatever was appended there
            // before, such as VAT entries and payment means.
            var TempHeaderTradeSettlement = TempTradeSettlement_GTT.AppendElement("SpecifiedTradeAllowanceCharge", ns_ram);
            _AddIndicator(TempHeaderTradeSettlement, ns_ram, "ChargeIndicator", bChargeIndicator);
            // The percent and the basis amount are optional and are left out when they are 0. The
            // actual amount is always written and is not recalculated from them.
            if (parPercent != 0)
            {
                TempHeaderTradeSettlement.addElementValue("CalculationPercent", ns_ram, _FormatAmount(parPercent));
            }
            if (parBaseAmount != 0)
            {
                TempHeaderTradeSettlement.addElementValue("BasisAmount", ns_ram, _FormatAmount(parBaseAmount));
            }
            TempHeaderTradeSettlement.addElementValue("ActualAmount", ns_ram, _FormatAmount(parAmount));
            // Without a description the reason falls back to a fixed text that depends on the
            // indicator.
            if (string.IsNullOrEmpty(parDescription))
            {
                parDescription = bChargeIndicator ? "Zuschlag" : "Nachlass";
            }
            TempHeaderTradeSettlement.addElementValue("Reason", ns_ram, parDescription);

            // The VAT category of the allowance or charge uses the line-level form (isSumItem
            // false): no calculated amount, basis or exemption reason.
            _AddVat(TempHeaderTradeSettlement, "CategoryTradeTax", 0, parVATPercent, 0,
                 parVatCategory, parVatExemption, false);

            // The amount is added as passed; a negative amount would lower the total.
            if (bChargeIndicator)
            {
                ChargeTotalAmount_G += parAmount;
            }
            else
            {
                AllowanceTotalAmount_G += parAmount;
            }
        }

        /// <summary>
        /// Liefert die UBL für Seller und Buyer
        /// </summary>
        public void _AddTradeParty(INavXml parentElement, string bsElementName, X86toXR_Address a, String ID_P)
        {
            // Appends one party element under parentElement and fills ID, GlobalID, Name,
            // Description, contact, postal address and tax registrations in that order. Empty
            // values are left out, and only the country always gets a value.
            var TempTradeParty = parentElement.AppendElement(bsElementName, ns_ram);

            // All address fields are trimmed up front, and the comparisons below rely on that.
            var ILN = a.ILN.Trim();
            var Name1 = a.Name1.Trim();
            var Name2 = a.Name2.Trim();
            var Name3 = a.Name3.Trim();
            var Name4 = a.Name4.Trim();
            var Street = a.Street.Trim();
            var AdressLine2 = "";
            var CountryID = a._bridetia_CountryID.Trim();
            var PostalCode = a.PCode.Trim();
            var CityName = a.City.Trim();
            var Contact = a.Contact.Trim();
            var SalesTaxType = a.VATID.Trim();
            var TaxType = a.TaxNo.Trim();

            var TaxAdditional = a._bridetia_Additional.Trim();
            var TelephoneNr = a.Phone.Trim();
            var EMail = a.EMail.Trim();

            // nach oben ziehen
            if (string.IsNullOrEmpty(Name1))
            {
                Name1 = Name2.Trim();
                Name2 = Name3.Trim();
                Name3 = Name4.Trim();
                Name4 = "";
            }
            if (string.IsNullOrEmpty(Name2))
            {
                Name2 = Name3.Trim();
                Name3 = Name4.Trim();
                Name4 = "";
            }
            if (string.IsNullOrEmpty(Name3))
            {
                Name3 = Name4.Trim();
                Name4 = "";
            }
            // After the shifts, the non-empty name lines are joined into one Name with CRLF.
            // Example: Name1 "", Name2 "A", Name3 "", Name4 "B" shift to Name1 "A", Name2 "B", so
            // Name is "A\r\nB".
            if (!string.IsNullOrEmpty(Name2))
            {
                Name1 += "\r\n" + Name2;
            }
            if(!string.IsNullOrEmpty(Name3))
            {
                Name1 += "\r\n" + Name3;
            }
            if (!string.IsNullOrEmpty(Name4))
            {
                Name1 += "\r\n" + Name4;
            }

            // The ID is the account number passed by the caller, not a field of the address.
            if (!string.IsNullOrEmpty(ID_P))
            {
                TempTradeParty.addElementValue("ID", ns_ram, ID_P);
            }

            // EN6931 [BR-CL-25] identifiziert schemeID = EAN / GLN ist keine BIC-Nummer
            if (ILN.Trim() != "")
            {
                // GlobalID is written only when an ILN is set, with the fixed schemeID attribute
                // shown in the line below.
                var TempTradePartyGlobalID = TempTradeParty.AppendElement("GlobalID", ns_ram);
                TempTradePartyGlobalID.addAttributeValue("schemeID", "", "0088");
                TempTradePartyGlobalID.Text = ILN;
            }
            if (Name1.Trim() != "")
            {
                TempTradeParty.addElementValue("Name", ns_ram, Name1);
            }
            // _bridetia_Additional is written as the party Description.
            if (TaxAdditional.Trim() != "")
            {
                TempTradeParty.addElementValue("Description", ns_ram, TaxAdditional);
            }

            // As soon as one of contact, phone or e-mail is present, all three child elements are
            // written, and the missing ones get "n.a." from _CheckNA.
            if (Contact.Trim() != "" || TelephoneNr.Trim() != "" || EMail.Trim() != "")
            {
                var DefinedTradeContact = TempTradeParty.AppendElement("DefinedTradeContact", ns_ram);
                DefinedTradeContact.addElementValue("PersonName", ns_ram, _CheckNA(Contact));

                var TelephoneUniversalCommunication = DefinedTradeContact.AppendElement("TelephoneUniversalCommunication", ns_ram);
                TelephoneUniversalCommunication.addElementValue("CompleteNumber", ns_ram, _CheckNA(TelephoneNr));

                var EmailUniversalCommunication = DefinedTradeContact.AppendElement("EmailURIUniversalCommunication", ns_ram);
                EmailUniversalCommunication.addElementValue("URIID", ns_ram, _CheckNA(EMail));
            }

            // The postal address is always created. Example: an address with only a city still
            // gets CityName and CountryID.
            var TempTradePartyPostalTradeAddress = TempTradeParty.AppendElement("PostalTradeAddress", ns_ram);
            if (PostalCode.Trim() != "")
            {
                TempTradePartyPostalTradeAddress.addElementValue("PostcodeCode", ns_ram, PostalCode);
            }
            if (Street.Trim() != "")
            {
                TempTradePartyPostalTradeAddress.addElementValue("LineOne", ns_ram, Street);
            }
            if (AdressLine2.Trim() != "")
            {
                TempTradePartyPostalTradeAddress.addElementValue("LineTwo", ns_ram, AdressLine2);
            }
            if (CityName.Trim() != "")
            {
                TempTradePartyPostalTradeAddress.addElementValue("CityName", ns_ram, CityName);
            }
            // An empty country falls back to DE.
            if (CountryID.Trim() == "")
            {
                CountryID = "DE";
            }
            TempTradePartyPostalTradeAddress.addElementValue("CountryID", ns_ram, CountryID.Trim());

            // The VAT ID and the tax number each get their own SpecifiedTaxRegistration, with
            // schemeID VA or FC. When both are set, two registrations are written, VAT ID first.
            if (SalesTaxType.Trim() != "")
            {
                var TempTradePartySpecifiedTaxRegistration = TempTradeParty.AppendElement("SpecifiedTaxRegistration", ns_ram);
                var TempTradePartySpecifiedTaxRegistration2 = TempTradePartySpecifiedTaxRegistration.AppendElement("ID", ns_ram);
                TempTradePartySpecifiedTaxRegistration2.addAttributeValue("schemeID", "", "VA");
                TempTradePartySpecifiedTaxRegistration2.Text = SalesTaxType.Trim();
            }

            if (TaxType.Trim() != "")
            {
                var TempTradePartySpecifiedTaxRegistration = TempTradeParty.AppendElement("SpecifiedTaxRegistration", ns_ram);
                var TempTradePartySpecifiedTaxRegistration2 = TempTradePartySpecifiedTaxRegistration.AppendElement("ID", ns_ram);
                TempTradePartySpecifiedTaxRegistration2.addAttributeValue("schemeID", "", "FC");
                TempTradePartySpecifiedTaxRegistration2.Text = TaxType.Trim();
            }

        }

        /// <summary>
        /// I. Liefert die UBL für Ust-Aufstellung pro MwSt hier nur auf Kopfebene
        /// Alternativ wird die hier angeboten, um die beide MwSt-Elemente auf Positions- und Kopfebene aufbauen zu können.
        /// </summary>
        void _AddVat(INavXml parParent, string parName, double parBaseAmount, double parPercent, double parTaxAmount, 
            string parCategoryCode, string parExemptionReason, bool isSumItem)
        {
            // Shared by line-level, allowance or charge and header VAT entries; the caller chooses
            // the element name and passes isSumItem true only for header entries.
            var TempParentNode = parParent.AppendElement(parName, ns_ram);

            // Header entries always get CalculatedAmount and BasisAmount, even when they are 0.
            // Other entries get them only when they are not zero, which never happens with the
            // zeros the callers in this class pass.
            if (parTaxAmount != 0 || isSumItem)
            {
                TempParentNode.addElementValue("CalculatedAmount", ns_ram, _FormatAmount(parTaxAmount));
            }
            TempParentNode.addElementValue("TypeCode", ns_ram, "VAT");
            // The exemption reason is written only in header entries with a rate of 0. Example: a
            // 19 percent entry with a reason drops the reason, and a 0 percent entry keeps it.
            if (parExemptionReason != "" && parPercent == 0 && isSumItem)
            {
                TempParentNode.addElementValue("ExemptionReason", ns_ram, parExemptionReason);
            }
            if (parBaseAmount != 0 || isSumItem)
            {
                TempParentNode.addElementValue("BasisAmount", ns_ram, _FormatAmount(parBaseAmount));
            }
            TempParentNode.addElementValue("CategoryCode", ns_ram, parCategoryCode);
            TempParentNode.addElementValue("RateApplicablePercent", ns_ram, _FormatAmount(parPercent));
        }

        /// <summary>
        /// Hilfsfunktion Indicator-Element: Indicator schreiben
        /// </summary>
        void _AddIndicator(INavXml TempXmlNode_PTT, string NameSpace_P, string Name_P, bool Value_P)
        {
            // Writes the named element with a udt:Indicator child holding the lowercase text
            // "true" or "false".
            var TempXmlNode2_PTT = TempXmlNode_PTT.AppendElement(Name_P, NameSpace_P);
            if (Value_P)
            {
                TempXmlNode2_PTT.addElementValue("Indicator", ns_udt, "true");
            }
            else
            {
                TempXmlNode2_PTT.addElementValue("Indicator", ns_udt, "false");
            }
        }

        /// <summary>
        ///Hilfsfunktion ID-Element: Id-wert als Child mit schreiben
        /// </summary>
        void _AddNamedID(INavXml TempXmlNode_PTT, string NameSpace_P, string Name_P, string Value_P)
        {
            // The ID child uses the same prefix as the parent.
            var TempXmlNode2_PTT = TempXmlNode_PTT.AppendElement(Name_P, NameSpace_P);
            TempXmlNode2_PTT.addElementValue("ID", NameSpace_P, Value_P);
        }

        /// <summary>
        /// Hilfsfunktion schreibe datum im Format 102
        /// </summary>
        void _AddDate102(INavXml TempXmlNode_PTT, string NameSpace_P, string Name_P, DateTime Value_P)
        {
            // Hyphens are removed from the string NavSystemTools.DateToString returns, so a
            // year-month-day date with dashes becomes plain digits, as date format 102 requires.
            var STempDueDate_LTT = NavSystemTools.DateToString(Value_P, true).Replace("-","");

            var TempXmlNode2_PTT = TempXmlNode_PTT.AppendElement(Name_P, NameSpace_P);
            var TempXmlNode3_PTT = TempXmlNode2_PTT.AppendElement("DateTimeString", ns_udt);
            // The format attribute is written without a prefix, next to the digits in
            // udt:DateTimeString.
            TempXmlNode3_PTT.addAttributeValue("format", "", "102");
            TempXmlNode3_PTT.Text = STempDueDate_LTT;
        }
        

        /// <summary>
        /// Returns the absolute value; used for the line allowance or charge, whose sign is shown
        /// by the indicator instead.
        /// </summary>
        double _ABS(double d)
        {
            if (d < 0)
            {
                return -d;
            }
            else
            {
                return d;
            }
        }

        /// <summary>
        /// Konvertiert auf Dezimalzahl im Datenaustausschformat
        /// </summary>
        string _FormatAmount(double d)
        {
            // Every amount, percent and quantity in the document goes through here, with "."
            // passed to NavSystemTools.DoubleToCoreString as the decimal separator.
            return NavSystemTools.DoubleToCoreString(d, ".");
        }

        /// <summary>
        /// Diese Funktion prüft den Rahmen der aufrufbaren Funktionen über den Steuerungsparemter Step_P.
        /// Wird kein gültiger Wert bekommene, dann wird eine Exception ausgelöst.
        /// </summary>
        void _CheckStepEnabled(int parStep)
        {
            // Maps each step number to the range of previous steps that may come before it,
            // inclusive on both ends. Steps not listed, such as 10, pass without a check. Example:
            // S120 after S110 passes because 110 lies in 110..120, but S120 directly after S060
            // fails.
            switch (parStep)
            {
                case 20: 
                    _CheckStepEnabled2(parStep, 10, 20); 
                    break;
                case 30: 
                    _CheckStepEnabled2(parStep, 10, 30); 
                    break;
                case 40:
                    _CheckStepEnabled2(parStep, 30, 30);
                    break;
                case 50:
                    _CheckStepEnabled2(parStep, 40, 40);
                    break;
                case 60: 
                    _CheckStepEnabled2(parStep, 40, 50);
                    break;
                case 70: 
                    _CheckStepEnabled2(parStep, 60, 60);
                    break;
                case 80: 
                    _CheckStepEnabled2(parStep, 70, 80);
                    break;
                case 90: 
                    _CheckStepEnabled2(parStep, 70, 80);
                    break;
                case 98:
                    _CheckStepEnabled2(parStep, 70, 90);
                    break;
                case 100: 
                    _CheckStepEnabled2(parStep, 70, 98);
                    break;
                case 110:
                    _CheckStepEnabled2(parStep, 70, 100);
                    break;
                case 120:
                    _CheckStepEnabled2(parStep, 110, 120);
                    break;
                case 130:
                    _CheckStepEnabled2(parStep, 110, 130);
                    break;
                case 140:
                    _CheckStepEnabled2(parStep, 130, 130);
                    break;
                case 145:
                    _CheckStepEnabled2(parStep, 130, 140);
                    break;
                case 150:
                    _CheckStepEnabled2(parStep, 145, 150);
                    break;
                case 160:
                    _CheckStepEnabled2(parStep, 130, 150);
                    break;
                case 170:
                    _CheckStepEnabled2(parStep, 130, 160);
                    break;
                case 180:
                    _CheckStepEnabled2(parStep, 170, 180);
                    break;
                default:
                    break;
            }
            // Recorded only after the range check passed, so a step that fails does not change the
            // state.
            LastStep_G = parStep;
        }


        /// <summary>
        /// Throws when LastStep_G lies outside parMin..parMax. The message names the allowed range,
        /// the requested step and the last step.
        /// </summary>
        void _CheckStepEnabled2(int parStep, int parMin, int parMax)
        {
            if (LastStep_G < parMin || LastStep_G > parMax)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("Schritt muss zwischen {0} und {1} sein, um Scritt {2} auszuführen. Der letzte Schritt war {3}.",
                    parMin, parMax, parStep, LastStep_G);
                Error(sb.ToString());
            }
        }


        /// <summary>
        /// Turns null or empty into "n.a.", so required contact children are never empty.
        /// </summary>
        string _CheckNA(string parValue)
        {
            if (string.IsNullOrEmpty(parValue))
            {
                return "n.a.";
            }

            return parValue;
        }


        /// <summary>
        /// Throws a plain System.Exception carrying the message; callers get no more specific
        /// exception type to catch.
        /// </summary>
        void Error(string msg)
        {
            var e = new Exception(msg);
            throw e;
        }
    }
}
