/*
 * Builds a UBL invoice as an XmlDocument, and a Base64 QR payload, from a list of invoice lines, a
 * seller config and a note type fixed at construction. GenerateInvoice turns each line into an
 * InvoiceLineType and a tax subtotal through PrepareOrder. It groups the subtotals by tax category
 * ID and merges line discounts into document-level allowance and charge entries. It then shifts
 * the first allowance or charge by the gap to the net line total, adds parties, payment means and
 * monetary totals, and serializes with UBL namespace prefixes. The constructor state is only read
 * by the builders, and each call builds new objects. GenerateQrCodePhase1 is separate and uses
 * PrepareOrder only to get each line's tax amount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonBasicComponents;
using UblSharp.UnqualifiedDataTypes;
using System.Text.RegularExpressions;
using ZatcaParser.Extensions;
using ZatcaParser.Logging;

namespace ZatcaParser.Invoice
{
    /// <summary>
    /// Holds one seller configuration and one note type. Each public call builds a fresh document
    /// from the lines passed in.
    /// </summary>
    public class ZatcaInvoice
    {
        /// <summary>
        /// The type code and subtype both come from NoteType.GetNoteType. They are written as the
        /// value and the name attribute of InvoiceTypeCode.
        /// </summary>
        private readonly string invoiceTypeCode;
        private readonly string invoiceSubType;
        /// <summary>
        /// Seller party identifications built once in the constructor. This is null when SellerID
        /// is an empty string.
        /// </summary>
        private readonly List<PartyIdentificationType> partyIdTypes;
        private readonly ZatcaCommonConfig zatcaCommonConfig;
        private readonly EnumNoteType enumNoteType;

        /// <summary>
        /// Assignment order matters here: zatcaCommonConfig must be set before
        /// SetPartyIdentificationTypes runs, because that method reads CRNNumber from the field.
        /// </summary>
        public ZatcaInvoice(EnumNoteType enumNoteType, ZatcaCommonConfig zatcaCommonConfig)
        {
            this.enumNoteType = enumNoteType;
            (string invoiceTypeCode, string invoiceSubType) = NoteType.GetNoteType(enumNoteType);
            this.invoiceTypeCode = invoiceTypeCode;
            this.invoiceSubType = invoiceSubType;
            this.zatcaCommonConfig = zatcaCommonConfig;
            this.partyIdTypes = SetPartyIdentificationTypes(zatcaCommonConfig.SellerID);
        }

        /// <summary>
        /// Splits a comma-separated list of scheme tags and keeps only CRN, TIN, MOM, MLS, SAG and
        /// OTH, matched without regard to case. Each kept tag becomes a PartyIdentificationType
        /// whose value is always zatcaCommonConfig.CRNNumber, whatever string was passed in.
        /// </summary>
        private List<PartyIdentificationType> SetPartyIdentificationTypes(string partyIds)
        {
            List<PartyIdentificationType> partyIdTypes = null;
            // An empty string returns null rather than an empty list. A string with no recognised
            // tags returns an empty list.
            if (partyIds.Length > 0)
            {
                partyIdTypes = new List<PartyIdentificationType>();
                foreach (string partyId in partyIds.Split(','))
                {
                    // Tokens are not trimmed, so "crn,TIN" yields CRN and TIN, while "CRN, TIN"
                    // yields only CRN because " TIN" fails the comparison.
                    string idTag = partyId.ToUpper();
                    if (idTag == "CRN" || idTag == "TIN" || idTag == "MOM" || idTag == "MLS" || idTag == "SAG" || idTag == "OTH")
                    {
                        partyIdTypes.Add(new PartyIdentificationType() { ID = new IdentifierType() { schemeID = partyId.ToUpper(), Value = this.zatcaCommonConfig.CRNNumber } });
                    }
                }
            }

            return partyIdTypes;
        }

        /// <summary>
        /// Builds the line first, because the subtotal copies its tax category from the line's
        /// first ClassifiedTaxCategory, the only one BuildInvoiceLine creates.
        /// </summary>
        private (InvoiceLineType, TaxSubtotalType) PrepareOrder(ZatcaInvoiceLine zatcaInvoiceLine)
        {
            InvoiceLineType il = BuildInvoiceLine(zatcaInvoiceLine);
            var subtotal = BuildLineTaxSubtotal(zatcaInvoiceLine, il.Item.ClassifiedTaxCategory[0]);
            return (il, subtotal);

        }

        /// <summary>
        /// Maps one input line to a UBL line with the quantity in unit "PCE". Line amounts are unit
        /// prices times Amount, each passed through Round2.
        /// </summary>
        private InvoiceLineType BuildInvoiceLine(ZatcaInvoiceLine zatcaInvoiceLine)
        {
            var invoiceLine = new InvoiceLineType()
            {
                ID = new IdentifierType() { Value = $"{zatcaInvoiceLine.Id}" },
                InvoicedQuantity = new QuantityType() { unitCode = "PCE", Value = zatcaInvoiceLine.Amount },
                LineExtensionAmount = new AmountType() { currencyID = zatcaCommonConfig.Currency, Value = (zatcaInvoiceLine.NetPrice * zatcaInvoiceLine.Amount).Round2() },
                TaxTotal = new List<TaxTotalType>()
                {
                    new TaxTotalType
                    {
                        // For example, NetPrice 10, TaxPrice 1.50, Price 11.50 and Amount 3 give a
                        // LineExtensionAmount of 30, a TaxAmount of 4.50 and a RoundingAmount of
                        // 34.50.
                        TaxAmount = new AmountType()
                        {
                            currencyID = zatcaCommonConfig.Currency,
                            Value = (zatcaInvoiceLine.TaxPrice * zatcaInvoiceLine.Amount).Round2()
                        },
                        RoundingAmount = new AmountType()
                        {
                            currencyID = zatcaCommonConfig.Currency,
                            Value = (zatcaInvoiceLine.Price * zatcaInvoiceLine.Amount).Round2()
                        }
                    }
                },

                Item = new ItemType()
                {
                    Name = zatcaInvoiceLine.ProductName,
                    SellersItemIdentification = new ItemIdentificationType()
                    {
                        ID = new IdentifierType()
                        {
                            Value = zatcaInvoiceLine.ProductNumber
                        }
                    },

                    ClassifiedTaxCategory = new List<TaxCategoryType>()
                    {
                        new TaxCategoryType()
                        {
                            // The category ID is the line's TaxItemKey. Both FillTaxTotal and
                            // ProcessLineDiscounts later group by this ID.
                            ID = new IdentifierType()
                            {
                                Value = zatcaInvoiceLine.TaxItemKey
                            },

                            Percent = new PercentType()
                            {
                                Value = zatcaInvoiceLine.TaxItemTotalVat
                            },
                            TaxScheme = new TaxSchemeType()
                            {
                                ID = new IdentifierType()
                                {
                                    Value = zatcaCommonConfig.TaxScheme
                                }
                            }
                        }
                    }
                },

                Price = new PriceType()
                {
                    PriceAmount = new AmountType()
                    {
                        currencyID = zatcaCommonConfig.Currency,
                        Value = zatcaInvoiceLine.NetPrice.Round2()
                    }
                }
            };

            return invoiceLine;
        }

        /// <summary>
        /// Takes the taxable and tax amounts straight from NettoResultSum and TaxResultSum, not
        /// from the line's price products, and leaves them unrounded. It builds new category
        /// objects holding the copied ID, percent and scheme values.
        /// </summary>
        private TaxSubtotalType BuildLineTaxSubtotal(ZatcaInvoiceLine zatcaInvoiceLine, TaxCategoryType lineTaxCategory)
        {
            var subtotal = new TaxSubtotalType()
            {
                TaxableAmount = new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = zatcaInvoiceLine.NettoResultSum
                },
                TaxAmount = new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = zatcaInvoiceLine.TaxResultSum
                },
                TaxCategory = new TaxCategoryType()
                {
                    ID = new IdentifierType() { Value = lineTaxCategory.ID.Value },
                    Percent = new PercentType()
                    {
                        Value = lineTaxCategory.Percent.Value
                    },
                    TaxScheme = new TaxSchemeType() { ID = new IdentifierType() { Value = lineTaxCategory.TaxScheme.ID.Value } },
                }
            };
            return subtotal;
        }

        /// <summary>
        /// Accumulates subtotals into one TaxTotalType per tax category ID, matched against the
        /// first subtotal of each existing total. The list is changed in place.
        /// </summary>
        private void FillTaxTotal(ref List<TaxTotalType> taxTotals, TaxSubtotalType subtotal)
        {
            // For example, two lines in category "S" with tax 1.50 and 2.25 end up as one total
            // whose TaxAmount and subtotal TaxAmount are both 3.75.
            var taxTotal = taxTotals.FirstOrDefault(x => x.TaxSubtotal[0].TaxCategory.ID.Value.Equals(subtotal.TaxCategory.ID.Value));
            if (taxTotal == null)
            {
                taxTotal = new TaxTotalType()
                {
                    TaxAmount = new AmountType() { currencyID = zatcaCommonConfig.Currency, Value = 0 },
                    TaxSubtotal = new List<TaxSubtotalType>()
                    {
                        new TaxSubtotalType()
                        {
                            // The new subtotal starts at zero and shares the incoming subtotal's
                            // TaxCategory object. The shared amount fields below then add the
                            // first line's values.
                            TaxableAmount = new AmountType(){currencyID = zatcaCommonConfig.Currency, Value = 0},
                            TaxAmount = new AmountType() { currencyID = zatcaCommonConfig.Currency, Value = 0 },
                            TaxCategory = subtotal.TaxCategory,
                            CalculationSequenceNumeric = null,
                            TransactionCurrencyTaxAmount = null,
                            Percent = null,
                            BaseUnitMeasure = null,
                            PerUnitAmount = null,
                            TierRange = null,
                            TierRatePercent = null
                        }
                    }
                };
                taxTotals.Add(taxTotal);
            }

            taxTotal.TaxAmount.Value += subtotal.TaxAmount.Value;
            taxTotal.TaxSubtotal[0].TaxAmount.Value += subtotal.TaxAmount.Value;
            taxTotal.TaxSubtotal[0].TaxableAmount.Value += subtotal.TaxableAmount.Value;
        }

        /// <summary>
        /// Sums each line's ResultSum as the VAT-inclusive total, and each line's TaxResultSum
        /// (read through PrepareOrder) as the VAT total. It then encodes five tagged fields as TLV
        /// and returns them as Base64.
        /// </summary>
        public string GenerateQrCodePhase1(List<ZatcaInvoiceLine> zatcaInvoiceLines, DateTime dt)
        {
            ZatcaLogger.Debug($"ZatcaClass.GenerateQrCodePhase1 :: started");
            decimal resultSum = 0;
            decimal taxResultSum = 0;
            foreach (var zatcaInvoiceLine in zatcaInvoiceLines)
            {
                var invoiceLineData = PrepareOrder(zatcaInvoiceLine);
                taxResultSum += invoiceLineData.Item2?.TaxAmount?.Value ?? default;
                resultSum += zatcaInvoiceLine.ResultSum;
            }

            var sellerName = zatcaCommonConfig.SellerName;
            // A CompanyID longer than 15 characters is cut to its first 12. A CompanyID of 15
            // characters or fewer is used unchanged.
            var ID = zatcaCommonConfig.CompanyID.Length > 15 ? zatcaCommonConfig.CompanyID.Substring(0, 12) : zatcaCommonConfig.CompanyID;
            // The en-US culture fixes the digits and separators. dt is formatted as given, with no
            // time-zone conversion, and T and Z are written as literal characters.
            var dateTimeStamp = dt.ToString("yyyy-MM-ddTHH:mm:ssZ", new System.Globalization.CultureInfo("en-US"));
            // For example, a resultSum of 34.5 becomes "34.50".
            var sumPriceWithVat = resultSum.ToString("0.00");
            var sumVat = taxResultSum.ToString("0.00");

            List<Tuple<int, string>> tuples = new List<Tuple<int, string>>();
            tuples.Add(new Tuple<int, string>(1, sellerName));
            tuples.Add(new Tuple<int, string>(2, ID));
            tuples.Add(new Tuple<int, string>(3, dateTimeStamp));
            tuples.Add(new Tuple<int, string>(4, sumPriceWithVat));
            tuples.Add(new Tuple<int, string>(5, sumVat));


            var memory = new MemoryStream();

            foreach (var item in tuples)
            {
                // Each field is one tag byte, then one length byte, then the UTF-8 value bytes.
                // The length is the UTF-8 byte count, not the character count. A value of more
                // than 255 bytes does not fit the single length byte.
                memory.Append((byte)item.Item1);
                var data = System.Text.Encoding.UTF8.GetBytes(item.Item2);
                memory.Append((byte)Convert.ToInt32(data.Length));
                memory.Append(data);
            }

            string result = Convert.ToBase64String(memory.ToArray());

            ZatcaLogger.Debug($"ZatcaClass.GenerateQrCodePhase1 :: Result : {result}");
            ZatcaLogger.Debug($"ZatcaClass.GenerateQrCodePhase1 :: finished");
            return result;
        }

        /// <summary>
        /// Builds the lines, tax totals and allowances, and applies the rounding adjustment. It
        /// then assembles the UBL InvoiceType and serializes it. orderResultSum feeds both
        /// TaxInclusiveAmount and PayableAmount, so leaving it at its default of 0 makes both zero.
        /// </summary>
        public XmlDocument GenerateInvoice(string orderId, string guestName, string number, List<ZatcaInvoiceLine> zatcaInvoiceLines, List<ZatcaPaymentMean> zatcaPaymentMeans, bool isRefund, ZatcaCustomerConfig customerData = null, decimal orderResultSum = 0, string previousPIH = null)
        {
            ZatcaLogger.Info("Generating invoice started...");

            // The tag is appended to orderId for OrderReference: "S" for a sale, "R" for a refund.
            var tag = "S";
            if (isRefund)
            {
                tag = "R";
            }

            string id = orderId;
            if (string.IsNullOrEmpty(previousPIH))
            {
                // The default hash is run through Base64Decode here and through
                // Convert.FromBase64String below. So the decoded default, like any caller-supplied
                // previousPIH, must itself be Base64 text, or FromBase64String throws
                // FormatException.
                previousPIH = ZatcaSignClass.NullPIH.Base64Decode();
            }

            // The issue date and time use the local clock at generation time, not a
            // caller-supplied time.
            var now = DateTime.Now;

            var previousInvoiceHash = System.Convert.FromBase64String(previousPIH);

            // The last two tuple items are, by position, the allowance and charge totals from
            // ProcessLineDiscounts, despite the variable names. They are passed on to the next two
            // calls in the same positions.
            var (invoiceLines, existAllowanceChargeTypes, taxTotals, taxTotal, taxExclusiveAmountByIL, taxExclusiveAmountByNetto) = BuildInvoiceLinesTaxTotalsAndAllowances(zatcaInvoiceLines);

            decimal lineExtensionAmountByIL = invoiceLines.Sum(x => x.LineExtensionAmount.Value).Round2();
            // Sums the net line totals from the input lines, not from the built UBL lines. This
            // becomes TaxExclusiveAmount and the target for the rounding adjustment.
            decimal lineExtensionAmountByNetto = zatcaInvoiceLines.Sum(x => x.NettoResultSum).Round2();

            // Must run after the allowance and charge entries are complete, because it changes the
            // amount of the first charge or first allowance entry in place.
            var (chargeAdd, allowAdd) = ApplyAllowanceChargeRoundingAdjustment(existAllowanceChargeTypes, invoiceLines, lineExtensionAmountByNetto, taxExclusiveAmountByIL, taxExclusiveAmountByNetto);

            var monetaryTotal = BuildLegalMonetaryTotal(lineExtensionAmountByIL, lineExtensionAmountByNetto, orderResultSum, taxExclusiveAmountByNetto, chargeAdd, taxExclusiveAmountByIL, allowAdd);

            var paymentMeansTypes = BuildPaymentMeans(zatcaPaymentMeans);

            InvoiceType result = new InvoiceType
            {
                ProfileID = "reporting:1.0",
                ID = new IdentifierType() { Value = number ?? "" },
                UUID = new IdentifierType() { Value = id },
                IssueDate = new DateType() { ValueString = now.ToString("yyyy-MM-dd") },
                IssueTime = new TimeType() { ValueString = now.ToString("HH:mm:ss") },
                InvoiceTypeCode = new CodeType() { name = invoiceSubType, Value = invoiceTypeCode },
                DocumentCurrencyCode = zatcaCommonConfig.Currency,
                TaxCurrencyCode = zatcaCommonConfig.Currency,
                OrderReference = new OrderReferenceType() { ID = new IdentifierType() { Value = id + tag } },
                AdditionalDocumentReference = new List<DocumentReferenceType>
                {
                    new DocumentReferenceType
                    {
                        // The ICV reference carries the invoice number in its UUID. The PIH
                        // reference embeds the decoded previous-invoice hash bytes as a text/plain
                        // attachment.
                        ID = "ICV",
                        UUID = number ?? ""
                    },
                    new DocumentReferenceType
                    {
                        ID = "PIH",
                        Attachment = new AttachmentType()
                    {
                        EmbeddedDocumentBinaryObject = new BinaryObjectType()
                        {
                            mimeCode = "text/plain",
                            Value = previousInvoiceHash
                        }
                   }
                    }
                },
                AccountingSupplierParty = BuildSupplierParty(),
                AccountingCustomerParty = BuildCustomerParty(guestName, customerData),
                PaymentMeans = paymentMeansTypes,
                TaxTotal = new List<TaxTotalType>() { taxTotal },
                LegalMonetaryTotal = monetaryTotal,
                InvoiceLine = invoiceLines,
                AllowanceCharge = existAllowanceChargeTypes.Any() ? existAllowanceChargeTypes : null
            };

            // The first TaxTotal is the overall one with no subtotals. The per-category totals
            // follow it in the order their categories first appeared among the lines.
            result.TaxTotal.AddRange(taxTotals);

            if (isRefund)
            {
                result.BillingReference = new List<BillingReferenceType>
                {
                    new BillingReferenceType
                    {
                        // A refund references the sale document built for the same orderId, whose
                        // OrderReference ends in "S".
                        InvoiceDocumentReference = new DocumentReferenceType()
                        {
                            ID = new IdentifierType()
                            {
                                Value = orderId + "S"
                            }
                        }
                    }
                };
            }

            return SerializeToXml(result);
        }

        /// <summary>
        /// Runs every line through PrepareOrder, ProcessLineDiscounts and FillTaxTotal. It then
        /// rounds each category total and sets the overall tax to the sum of the rounded category
        /// amounts. The tuple order is lines, allowance entries, category totals, overall total,
        /// allowance sum, charge sum.
        /// </summary>
        private (List<InvoiceLineType>, List<AllowanceChargeType>, List<TaxTotalType>, TaxTotalType, decimal, decimal) BuildInvoiceLinesTaxTotalsAndAllowances(List<ZatcaInvoiceLine> zatcaInvoiceLines)
        {
            List<TaxTotalType> taxTotals = new List<TaxTotalType>();
            TaxTotalType taxTotal = new TaxTotalType() { TaxAmount = new AmountType() { currencyID = zatcaCommonConfig.Currency, Value = 0 } };
            List<InvoiceLineType> invoiceLines = new List<InvoiceLineType>();
            List<AllowanceChargeType> existAllowanceChargeTypes = new List<AllowanceChargeType>();

            decimal allowance = 0;
            decimal charge = 0;

            foreach (var item in zatcaInvoiceLines)
            {
                (var il, var subtotal) = PrepareOrder(item);
                invoiceLines.Add(il);
                ProcessLineDiscounts(item, il.Item.ClassifiedTaxCategory[0], existAllowanceChargeTypes, ref allowance, ref charge);
                FillTaxTotal(ref taxTotals, subtotal);
            }
            // Rounding happens only after every line has been added, so each category total is
            // rounded once rather than per line.
            taxTotals.ForEach((x) => { x.TaxAmount.Value = x.TaxAmount.Value.Round2(); x.TaxSubtotal[0].TaxAmount.Value = x.TaxSubtotal[0].TaxAmount.Value.Round2(); x.TaxSubtotal[0].TaxableAmount.Value = x.TaxSubtotal[0].TaxableAmount.Value.Round2(); });
            // For example, category totals of 3.75 and 1.50 give an overall TaxAmount of 5.25.
            taxTotal.TaxAmount.Value = (taxTotals?.Sum(s => s.TaxAmount.Value) ?? 0).Round2();

            return (invoiceLines, existAllowanceChargeTypes, taxTotals, taxTotal, allowance, charge);
        }

        /// <summary>
        /// Merges a line's discounts into document-level entries keyed by charge flag, discount
        /// name and the line's tax category ID. The same discount name on two lines in one category
        /// adds into a single entry.
        /// </summary>
        private void ProcessLineDiscounts(ZatcaInvoiceLine item, TaxCategoryType lineTaxCategory, List<AllowanceChargeType> existAllowanceChargeTypes, ref decimal allowance, ref decimal charge)
        {
            // Discounts whose NettoSum values cancel out, such as +5 and −5, are skipped entirely
            // and add to neither total.
            if (item.Discounts == null || !item.Discounts.Any() || item.Discounts.Sum(x => x.NettoSum) == 0)
            {
                return;
            }

            foreach (var dsc in item.Discounts)
            {
                // A negative rounded NettoSum marks a charge. The reason code just below tests the
                // unrounded NettoSum instead.
                var isCharge = dsc.NettoSum.Round2(false) < 0;
                var existAllowanceChargeType = existAllowanceChargeTypes.FirstOrDefault(x =>
                    x.ChargeIndicator.Value == isCharge && x.AllowanceChargeReason[0].Value.Equals(dsc.Name) && x.TaxCategory[0].ID.Value.Equals(item.TaxItemKey));

                if (existAllowanceChargeType == null)
                {
                    existAllowanceChargeTypes.Add(new AllowanceChargeType()
                    {
                        ChargeIndicator = new IndicatorType
                        {
                            Value = isCharge
                        },
                        AllowanceChargeReason = new List<TextType>()
                        {
                            new TextType()
                            {
                                Value = dsc.Name
                            }
                        },
                        AllowanceChargeReasonCode = new CodeType() { Value = dsc.NettoSum < 0 ? "SU" : "DI" },
                        Amount = new AmountType() { currencyID = zatcaCommonConfig.Currency, Value = Math.Abs(dsc.NettoSum) },
                        TaxCategory = new List<TaxCategoryType>() {
                            new TaxCategoryType() {
                                // ID, Percent and TaxScheme are the line's own category objects,
                                // not copies, so the entry shares them with the invoice line.
                                TaxExemptionReason = null,
                                ID =lineTaxCategory.ID,
                                Name = null,
                                Percent = lineTaxCategory.Percent,
                                BaseUnitMeasure = null,
                                PerUnitAmount = null,
                                TaxExemptionReasonCode = null,
                                TierRange = null,
                                TierRatePercent = null,
                                TaxScheme = lineTaxCategory.TaxScheme
                            }
                        }
                    });
                }
                else
                {
                    // Entry amounts are stored as absolute values, so charges and allowances both
                    // accumulate as positive numbers.
                    existAllowanceChargeType.Amount.Value += Math.Abs(dsc.NettoSum);
                }

                // The running totals are chosen by the sign of dsc.Sum rather than NettoSum. An
                // allowance adds the signed NettoSum, and a charge adds its absolute value.
                if (dsc.Sum > 0) { allowance += dsc.NettoSum; }
                else { charge += Math.Abs(dsc.NettoSum); }
            }
        }
        /// <summary>
        /// Recomputes the net base from the UBL lines plus charges minus allowances. The gap to the
        /// input-line net total goes onto the first charge entry when any charge exists, otherwise
        /// onto the first allowance entry. It returns the gap applied as (chargeAdd, allowAdd),
        /// with the unused one 0.
        /// </summary>
        private (decimal, decimal) ApplyAllowanceChargeRoundingAdjustment(List<AllowanceChargeType> existAllowanceChargeTypes, List<InvoiceLineType> invoiceLines, decimal taxExclusiveAmountByNetto, decimal allowance, decimal charge)
        {
            // For example, lines summing to 30.00 with allowance 3.00 and no charge give a base of
            // 27.00. A net total of 26.99 then gives allowAdd = −0.01, which is added to the first
            // allowance entry.
            decimal lineExtensionAmountByIL = (invoiceLines.Sum(x => x.LineExtensionAmount.Value).Round2() + charge - allowance).Round2();
            decimal chargeAdd = 0;
            decimal allowAdd = 0;
            if (charge > 0)
            {
                chargeAdd = taxExclusiveAmountByNetto - lineExtensionAmountByIL;
                existAllowanceChargeTypes.FirstOrDefault(x => x.ChargeIndicator.Value).Amount.Value += chargeAdd;
            }
            else if (allowance > 0)
            {
                allowAdd = taxExclusiveAmountByNetto - lineExtensionAmountByIL;
                existAllowanceChargeTypes.FirstOrDefault(x => !x.ChargeIndicator.Value).Amount.Value += allowAdd;
            }

            // Every entry's amount is rounded, and the listed optional members are cleared. This
            // leaves only the indicator, reason, reason code, amount and tax category set.
            foreach (var item in existAllowanceChargeTypes)
            {
                item.Amount.Value = item.Amount.Value.Round2();
                item.MultiplierFactorNumeric = null;
                item.PrepaidIndicator = null;
                item.SequenceNumeric = null;
                item.BaseAmount = null;
                item.AccountingCostCode = null;
                item.AccountingCost = null;
                item.PerUnitAmount = null;
                item.TaxTotal = null;
            }


            return (chargeAdd, allowAdd);
        }


        /// <summary>
        /// Charge and allowance totals appear only when their unadjusted sums are positive. Each is
        /// that sum plus the rounding gap, for example allowance 3.00 plus allowAdd −0.01 gives
        /// 2.99.
        /// </summary>
        private MonetaryTotalType BuildLegalMonetaryTotal(decimal lineExtensionAmountByIL, decimal taxExclusiveAmountByNetto, decimal orderResultSum, decimal charge, decimal chargeAdd, decimal allowance, decimal allowAdd)
        {
            var monetaryTotal = new MonetaryTotalType
            {
                LineExtensionAmount = new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = lineExtensionAmountByIL
                },
                TaxExclusiveAmount = new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = taxExclusiveAmountByNetto
                },
                TaxInclusiveAmount = new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = orderResultSum.Round2()
                },
                ChargeTotalAmount = charge <= 0 ? null : new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = (charge + chargeAdd).Round2()
                },
                AllowanceTotalAmount = allowance <= 0 ? null : new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = (allowance + allowAdd).Round2()
                },
                PayableAmount = new AmountType()
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = orderResultSum.Round2()
                }
            };

            return monetaryTotal;
        }
        /// <summary>
        /// Produces one PaymentMeansType per input entry, in the same order. The code is CodeType
        /// formatted as a string, and the single instruction note is NotePayment.
        /// </summary>
        private List<PaymentMeansType> BuildPaymentMeans(List<ZatcaPaymentMean> zatcaPaymentMeans)
        {
            var paymentMeansTypes = new List<PaymentMeansType>();
            foreach (var zatcaPaymentMean in zatcaPaymentMeans)
            {
                paymentMeansTypes.Add(new PaymentMeansType()
                {
                    PaymentMeansCode = new CodeType()
                    {
                        Value = $"{zatcaPaymentMean.CodeType}"
                    },
                    InstructionNote = new List<TextType>()
                    {
                        new TextType
                        {
                            Value = zatcaPaymentMean.NotePayment
                        }
                    }
                });
            }

            return paymentMeansTypes;
        }

        private SupplierPartyType BuildSupplierParty()
        {
            // The identification list is copied into a new List, so the invoice does not hold the
            // field's list object, though the items inside are shared.
            return new SupplierPartyType()
            {
                Party = new PartyType()
                {
                    PartyIdentification = new List<PartyIdentificationType>(partyIdTypes),
                    PartyLegalEntity = new List<PartyLegalEntityType>()
                    {
                        new PartyLegalEntityType()
                        {
                            RegistrationName = zatcaCommonConfig.SellerName
                        }
                    },
                    PostalAddress = new AddressType()
                    {
                        StreetName = zatcaCommonConfig.StreetName,
                        BuildingNumber = zatcaCommonConfig.BuildingNumber,
                        PlotIdentification = zatcaCommonConfig.PlotIdentification,
                        CitySubdivisionName = zatcaCommonConfig.CitySubdivision,
                        CityName = zatcaCommonConfig.CityName,
                        PostalZone = zatcaCommonConfig.PostalZone,
                        CountrySubentity = zatcaCommonConfig.CountrySubentity,
                        Country = new CountryType()
                        {
                            IdentificationCode = zatcaCommonConfig.Country
                        }
                    },
                    PartyTaxScheme = new List<PartyTaxSchemeType>()
                    {
                        new PartyTaxSchemeType()
                        {
                            CompanyID = zatcaCommonConfig.CompanyID,
                            TaxScheme = new TaxSchemeType()
                            {
                                ID = zatcaCommonConfig.TaxScheme
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Three outcomes are possible. A non-empty guestName with a simplified type gives a party
        /// with only the guest as legal name. Customer data with InvoiceCreditNote,
        /// InvoiceDebitNote or the enum's default value gives a full party. Any other combination
        /// gives an empty CustomerPartyType.
        /// </summary>
        private CustomerPartyType BuildCustomerParty(string guestName, ZatcaCustomerConfig customerData)
        {
            if (!string.IsNullOrEmpty(guestName))
            {
                // A guest name with a type not listed here falls through to the customerData check
                // below.
                if (enumNoteType == EnumNoteType.SimplifiedCreditNote || enumNoteType == EnumNoteType.SimplifiedDebitNote || enumNoteType == EnumNoteType.SimplifiedTaxInvoice)
                {
                    return new CustomerPartyType()
                    {
                        Party = new PartyType()
                        {
                            PartyLegalEntity = new List<PartyLegalEntityType>
                            {
                                new PartyLegalEntityType
                                {
                                    RegistrationName = new NameType()
                                    {
                                        Value = guestName
                                    }
                                }
                            }
                        }
                    };
                }
            }

            if (customerData != null)
            {
                if (enumNoteType == EnumNoteType.InvoiceCreditNote || enumNoteType == EnumNoteType.InvoiceDebitNote || enumNoteType == default)
                {
                    // Customer identifications go through SetPartyIdentificationTypes, so their
                    // values are the seller's CRNNumber. An empty CustomerID makes that method
                    // return null, which is passed to the List constructor.
                    return new CustomerPartyType()
                    {
                        Party = new PartyType
                        {
                            PartyIdentification = new List<PartyIdentificationType>(this.SetPartyIdentificationTypes(customerData.CustomerID)),
                            PartyLegalEntity = new List<PartyLegalEntityType>()
                                {
                                    new PartyLegalEntityType()
                                    {
                                        RegistrationName =  customerData.CustomerName
                                    }
                                },
                            PostalAddress = new AddressType()
                            {
                                StreetName = customerData.StreetName,
                                BuildingNumber = customerData.BuildingNumber,
                                PlotIdentification = customerData.PlotIdentification,
                                CitySubdivisionName =customerData.CitySubdivision,
                                CityName = customerData.CityName,
                                PostalZone = customerData.PostalZone,
                                CountrySubentity = customerData.CountrySubentity,
                                Country = new CountryType()
                                {
                                    IdentificationCode = customerData.Country
                                }
                            },
                            PartyTaxScheme = new List<PartyTaxSchemeType>()
                            {
                                new PartyTaxSchemeType()
                                {
                                    CompanyID = customerData.CompanyID,
                                    TaxScheme = new TaxSchemeType()
                                    {
                                        ID = customerData.TaxScheme
                                    }
                                }
                            }
                        }
                    };
                }
            }

            return new CustomerPartyType();
        }

        /// <summary>
        /// Registers the cac, cbc and ext prefixes and converts the invoice with ToXDocument. It
        /// writes the result through Utf8StringWriter, post-processes the text, and reloads it into
        /// an XmlDocument.
        /// </summary>
        private XmlDocument SerializeToXml(InvoiceType result)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("cac", @"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            ns.Add("cbc", @"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.Add("ext", @"urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");

            result.Xmlns = ns;

            ZatcaLogger.Info("Generation completed...");
            ZatcaLogger.Info("Saving as UTF-8 ...");

            string xmlString = string.Empty;

            var xDocument = result.ToXDocument();
            using (Utf8StringWriter str = new Utf8StringWriter())
            {
                xDocument.Save(str);
                xmlString = str.ToString();
                // Strips a time-zone offset from IssueTime, so
                // "<cbc:IssueTime>14:05:09+03:00</cbc:IssueTime>" becomes
                // "<cbc:IssueTime>14:05:09</cbc:IssueTime>". The character class also accepts a
                // '|' before the offset.
                var regex = new Regex(@"<cbc:IssueTime>(\d{2}:\d{2}:\d{2})([\+|-]\d{2}:\d{2})</cbc:IssueTime>");
                if (regex.IsMatch(xmlString))
                {
                    xmlString = regex.Replace(xmlString, "<cbc:IssueTime>$1</cbc:IssueTime>");
                }
                ZatcaLogger.Info("Saved as UTF-8.");
            }

            // An empty serialization result throws here instead of failing later in LoadXml.
            if (string.IsNullOrEmpty(xmlString))
            {
                throw new Exception("Xml not created.");
            }

            // PreserveWhitespace keeps the text exactly as it was serialized when loaded into the
            // returned document.
            var xDoc = new XmlDocument() { PreserveWhitespace = true };
            xDoc.LoadXml(xmlString);

            return xDoc;
        }
    }
}
