/*
 * Turns a list of invoice lines, discounts and payment means into a UBL invoice built with
 * UblSharp types, serializes it to XML and returns it as an XmlDocument together with the order id
 * used as UUID. It also packs five seller and total fields into a base64 tag-length-value string
 * for a QR code. The two-argument constructor sets the note type, the common configuration and the
 * seller identifications, and every later call reads those fields. Objects made with the
 * parameterless constructor therefore fail on the first configuration access. Each line passes
 * through prepareOrder into an invoice line and a tax subtotal, and FillTaxTotal merges subtotals
 * per tax category. GenerateInvoice then sums, rounds and reconciles the totals before
 * serializing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;


namespace ZatcaParser
{
    public class ZatcaClass
    {
        /// <summary>
        /// Type code and subtype name from NoteType.GetNoteType for the chosen note type;
        /// GenerateInvoice writes them as the value and the name attribute of InvoiceTypeCode.
        /// </summary>
        string invoiceTypeCode;
        string invoiceSubType;
        /// <summary>
        /// Seller identifications built once in the constructor; GenerateInvoice copies this list
        /// into the supplier party with the List copy constructor, so it must not be null by then.
        /// </summary>
        List<PartyIdentificationType> partyIdTypes;
        ZatcaCommonConfig zatcaCommonConfig;
        /// <summary>
        /// Decides which buyer data GenerateInvoice may attach: a guest name for the simplified
        /// kinds, full customer data for the standard kinds.
        /// </summary>
        EnumNoteType enumNoteType;
        /// <summary>
        /// Leaves every field null; GenerateInvoice and GenerateQrCodePhase1 dereference
        /// zatcaCommonConfig and throw NullReferenceException on such an instance.
        /// </summary>
        public ZatcaClass()
        {

        }
        public ZatcaClass(EnumNoteType _enumNoteType, ZatcaCommonConfig _zatcaCommonConfig) : this()
        {
            enumNoteType = _enumNoteType;
            var _noteType = NoteType.GetNoteType(_enumNoteType);
            invoiceTypeCode = _noteType.Item1;
            invoiceSubType = _noteType.Item2;
            zatcaCommonConfig = _zatcaCommonConfig;
            // Must run after zatcaCommonConfig is assigned, because SetPartyIdentificationTypes
            // reads CRNNumber from it.
            partyIdTypes = SetPartyIdentificationTypes(_zatcaCommonConfig.SellerID);
        }
        /// <summary>
        /// Parses a comma-separated list of scheme codes and returns one PartyIdentificationType
        /// for each recognized code, each carrying the CRNNumber of the common configuration as its
        /// value. A null input throws on Length. An empty input returns null, which the List copy
        /// constructors in GenerateInvoice reject with ArgumentNullException. Input with no
        /// recognized code returns an empty list.
        /// </summary>
        private List<PartyIdentificationType> SetPartyIdentificationTypes(String partyIds)
        {
            List<PartyIdentificationType> _partyIdTypes = null;
            if (partyIds.Length > 0)
            {
                _partyIdTypes = new List<PartyIdentificationType>();
                // Entries are not trimmed: "CRN, TIN" yields only CRN, since " TIN" with its
                // leading space matches none of the six codes. Repeated codes such as "CRN,CRN"
                // add one entry per occurrence.
                foreach (var item in partyIds.Split(','))
                {
                    var upperItem = item.ToUpper();
                    // Matching is case-insensitive through ToUpper, so "crn" is accepted and
                    // stored with schemeID "CRN".
                    if ((upperItem == "CRN")
                        || (upperItem == "TIN")
                        || (upperItem == "MOM")
                        || (upperItem == "MLS")
                        || (upperItem == "SAG")
                        || (upperItem == "OTH"))
                    {
                        _partyIdTypes.Add(new PartyIdentificationType
                        {
                            ID = new IdentifierType
                            {
                                schemeID = item.ToUpper(),
                                Value = zatcaCommonConfig.CRNNumber
                            }
                        });

                    }
                }
            }
            return _partyIdTypes;
        }
        /// <summary>
        /// Maps one ZatcaInvoiceLine to a UBL invoice line plus the tax subtotal it contributes.
        /// Amounts on the line are per-unit prices multiplied by the quantity and passed through
        /// Round2. The subtotal instead takes the precomputed NettoResultSum and TaxResultSum
        /// unrounded; GenerateInvoice rounds them only after FillTaxTotal has summed them per
        /// category.
        /// </summary>
        private (InvoiceLineType il, TaxSubtotalType subtotal, List<AllowanceChargeType> allowanceCharges) prepareOrder(ZatcaInvoiceLine zatcaInvoiceLine)
        {
            // Both lists stay null here, so neither the line nor its price carries an allowance or
            // charge, and the third tuple element is null; discounts are turned into
            // document-level entries in GenerateInvoice instead.
            List<AllowanceChargeType> acts = null;
            List<AllowanceChargeType> lace = null;
            // The quantity is always written with unit code PCE. LineExtensionAmount is NetPrice
            // times Amount, e.g. a net price of 12.50 and a quantity of 2 give 25.00 before
            // Round2, while PriceAmount is the rounded NetPrice alone.
            var il = new InvoiceLineType
            {
                ID = new IdentifierType
                {
                    Value = $"{zatcaInvoiceLine.Id}"
                },
                InvoicedQuantity = new QuantityType
                {
                    unitCode = "PCE",
                    Value = zatcaInvoiceLine.Amount
                },
                LineExtensionAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2((zatcaInvoiceLine.NetPrice) * zatcaInvoiceLine.Amount, true)
                },
                TaxTotal = new List<TaxTotalType>
                {
                    new TaxTotalType
                    {
                        // TaxAmount is TaxPrice times the quantity and RoundingAmount is the gross
                        // Price times the quantity, so Price 14.375, TaxPrice 1.875 and quantity 2
                        // give 28.75 and 3.75 before Round2.
                        TaxAmount = new AmountType
                        {
                            currencyID = zatcaCommonConfig.Currency,
                            Value = ZatcaHelpers.Round2((zatcaInvoiceLine.TaxPrice) * zatcaInvoiceLine.Amount, true)
                        },
                        RoundingAmount = new AmountType
                        {
                            currencyID = zatcaCommonConfig.Currency,
                            Value = ZatcaHelpers.Round2((zatcaInvoiceLine.Price) * zatcaInvoiceLine.Amount, true)
                        }
                    }
                },
                Item = new ItemType
                {
                    Name = zatcaInvoiceLine.ProductName,
                    SellersItemIdentification = new ItemIdentificationType
                    {
                        ID = new IdentifierType { Value = zatcaInvoiceLine.ProductNumber }
                    },
                    ClassifiedTaxCategory = new List<TaxCategoryType>
                    {
                        new TaxCategoryType
                        {
                            // TaxItemKey is the category identifier that FillTaxTotal and the
                            // discount grouping in GenerateInvoice compare by string equality, so
                            // keys differing only in case form separate groups.
                            ID = new IdentifierType
                            {
                                Value = zatcaInvoiceLine.TaxItemKey,
                            },
                            Percent = new PercentType
                            {
                                Value = zatcaInvoiceLine.TaxItemTotalVat
                            },
                            TaxScheme = new TaxSchemeType
                            {
                                ID = new IdentifierType
                                {
                                    Value = zatcaCommonConfig.TaxScheme
                                }
                            }
                        }
                    }
                },
                Price = new PriceType
                {
                    PriceAmount = new AmountType
                    {
                        currencyID = zatcaCommonConfig.Currency,
                        Value = ZatcaHelpers.Round2(zatcaInvoiceLine.NetPrice, true)
                    },
                    AllowanceCharge = lace
                },
                AllowanceCharge = acts
            };
            // Takes ID, Percent and TaxScheme from the line's single classified tax category, so
            // the subtotal is grouped under the same key as the line.
            var subTotal = new TaxSubtotalType
            {
                TaxableAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = zatcaInvoiceLine.NettoResultSum
                },
                TaxAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = zatcaInvoiceLine.TaxResultSum
                },
                TaxCategory = new TaxCategoryType
                {
                    ID = il.Item.ClassifiedTaxCategory[0].ID,
                    Percent = il.Item.ClassifiedTaxCategory[0].Percent,
                    TaxScheme = il.Item.ClassifiedTaxCategory[0].TaxScheme
                }
            };
            return (il, subTotal, acts);
        }

        /// <summary>
        /// Adds a line's subtotal into the TaxTotal for its tax category, creating that TaxTotal
        /// with zero amounts the first time a category key appears. Lines keyed S, S and Z thus
        /// yield two entries, the first holding the sums of both S lines. Each entry holds exactly
        /// one subtotal, which the lookup relies on by reading index 0. The list is changed in
        /// place, so the caller sees the result.
        /// </summary>
        private void FillTaxTotal(ref List<TaxTotalType> taxTotals, TaxSubtotalType subtotal)
        {
            // The ID value of each stored category is compared with Equals, so a stored null key
            // would throw NullReferenceException here.
            var classifiedTotal = taxTotals.FirstOrDefault(x => x.TaxSubtotal[0].TaxCategory.ID.Value.Equals(subtotal.TaxCategory.ID.Value));
            if (classifiedTotal == null)
            {
                classifiedTotal = new TaxTotalType
                {
                    TaxAmount = new AmountType
                    {
                        currencyID = zatcaCommonConfig.Currency,
                        Value = 0
                    },
                    TaxSubtotal = new List<TaxSubtotalType>
                    {
                        new TaxSubtotalType
                        {
                            TaxableAmount = new AmountType
                            {
                                currencyID = zatcaCommonConfig.Currency,
                                Value = 0
                            },
                            TaxAmount = new AmountType
                            {
                                currencyID = zatcaCommonConfig.Currency,
                                Value = 0
                            },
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
                taxTotals.Add(classifiedTotal);
            }
            // The entry's TaxAmount and its single subtotal's TaxAmount grow by the same amount,
            // so they stay equal until GenerateInvoice rounds both.
            classifiedTotal.TaxAmount.Value += subtotal.TaxAmount.Value;
            classifiedTotal.TaxSubtotal[0].TaxAmount.Value += subtotal.TaxAmount.Value;
            classifiedTotal.TaxSubtotal[0].TaxableAmount.Value += subtotal.TaxableAmount.Value;
        }
        /// <summary>
        /// Builds the QR payload from totals only. Each line passes through prepareOrder just to
        /// read its subtotal tax amount, which is the line's TaxResultSum, while the total with tax
        /// is the sum of ResultSum. Both are written with two decimals.
        /// </summary>
        public string GenerateQrCodePhase1(List<ZatcaInvoiceLine> zatcaInvoiceLines, DateTime dt)
        {
            ZatcaNotifyHelpers.DebugEventPublish("ZatcaClass.GenerateQrCodePhase1 :: started");
            decimal totalAmount = 0;
            decimal totalTaxAmount = 0;
            foreach (var item in zatcaInvoiceLines)
            {
                var il = prepareOrder(item);
                totalTaxAmount += il.subtotal?.TaxAmount?.Value ?? 0;
                totalAmount += item.ResultSum;
            }

            var sellerName = zatcaCommonConfig.SellerName;
            // A CompanyID longer than 15 characters is cut to its first 12; one of 15 or fewer
            // passes unchanged.
            var taxId = zatcaCommonConfig.CompanyID.Length > 15 ? zatcaCommonConfig.CompanyID.Substring(0, 12) : zatcaCommonConfig.CompanyID;
            // In this custom format T and Z are copied as literal characters, so the time in dt
            // gets a trailing Z without any conversion to UTC; en-US sets the digits and
            // separators.
            var timestamp = dt.ToString("yyyy-MM-ddTHH:mm:ssZ", new CultureInfo("en-US"));
            // Unlike the timestamp, these two use the current culture, so a culture with a comma
            // decimal separator would write 115,00 instead of 115.00.
            var totalAmountText = totalAmount.ToString("0.00");
            var totalVat = totalTaxAmount.ToString("0.00");
            // Tags 1 to 5 are emitted in list order: seller name, tax number, timestamp, total
            // with tax and tax total.
            var sp = new List<Tuple<int, string>>
            {
                new Tuple<int, string>(1, sellerName),
                new Tuple<int, string>(2, taxId),
                new Tuple<int, string>(3, timestamp),
                new Tuple<int, string>(4, totalAmountText),
                new Tuple<int, string>(5, totalVat)
            };
            var res = new MemoryStream();
            foreach (var item in sp)
            {
                // Each field is a tag byte, one length byte, then the value's UTF-8 bytes. The
                // length counts bytes, not characters, so an Arabic name of 10 letters has length
                // 20, and tag 4 with "115.00" gives bytes 4, 6, then the six characters.
                res.Append((byte)item.Item1);
                var bytes = System.Text.Encoding.UTF8.GetBytes(item.Item2);
                res.Append((byte)Convert.ToInt32(bytes.Length));
                res.Append(bytes);
            }
            // The concatenated records become one base64 string, which is also published as a
            // debug event.
            var _qrCodeData = Convert.ToBase64String(res.ToArray());
            ZatcaNotifyHelpers.DebugEventPublish("ZatcaClass.GenerateQrCodePhase1 :: Result : " + _qrCodeData);
            ZatcaNotifyHelpers.DebugEventPublish("ZatcaClass.GenerateQrCodePhase1 :: finished");
            return _qrCodeData;
        }

        /// <summary>
        /// Builds and serializes the invoice. It converts the lines, groups discounts into
        /// document-level allowances and charges, sums tax per category, reconciles the rounded
        /// totals and adds payment means, supplier and buyer parties. It then serializes with cac,
        /// cbc and ext prefixes and reloads the text into an XmlDocument. orderId becomes both the
        /// UUID and the returned uuid. zatcaInvoiceLines and zatcaPaymentMeans must be non-null
        /// because both are enumerated. orderResultSum, default 0, is used as both the
        /// tax-inclusive and the payable amount.
        /// </summary>
        public (XmlDocument xd, string uuid) GenerateInvoice(string orderId, string guestName, string number, List<ZatcaInvoiceLine> zatcaInvoiceLines, List<ZatcaPaymentMean> zatcaPaymentMeans, bool isRefund, ZatcaCustomerConfig customerData = null, decimal orderResultSum = 0, string previousPIH = null)
        {
            ZatcaNotifyHelpers.InfoEventPublish("Generating invoice started...");
            // The suffix S or R is appended to orderId for OrderReference, so a sale for order 42
            // is referenced as 42S and its refund as 42R.
            string invNumber = "S";
            if (isRefund)
            {
                invNumber = "R";
            }
            string uuid = orderId;

            // With no previous hash supplied, ZatcaSignClass.NullPIH is used, so the PIH reference
            // is always written.
            if (string.IsNullOrEmpty(previousPIH))
            {
                previousPIH = ZatcaSignClass.NullPIH;
            }
            // Local time is used for IssueDate and IssueTime; any offset that serialization writes
            // after the time is stripped further down.
            DateTime currentIssueDate = DateTime.Now;
            // The PIH value is base64-decoded to text, and that text's UTF-8 bytes become the
            // embedded attachment.
            var bytePIH = System.Text.Encoding.UTF8.GetBytes(ZatcaHelpers.Base64Decode(previousPIH));
            var taxTotals = new List<TaxTotalType>();
            // Holds only the overall tax amount; it is placed first in the invoice's TaxTotal
            // list, ahead of the per-category entries collected in taxTotals.
            var taxTotal = new TaxTotalType
            {
                TaxAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = 0
                }
            };
            var invoiceLines = new List<InvoiceLineType>();
            var allowanceCharges = new List<AllowanceChargeType>();
            decimal totalDiscounts = 0;
            decimal totalSurcharges = 0;
            foreach (var item in zatcaInvoiceLines)
            {
                var res = prepareOrder(item);
                invoiceLines.Add(res.il);
                // Discounts of a line are skipped entirely when their NettoSum values add up to
                // zero, e.g. +5 and -5 on the same line.
                if (item.Discounts != null && item.Discounts.Any())
                {
                    if (item.Discounts.Sum(x => x.NettoSum) != 0)
                    {
                        foreach (var dsc in item.Discounts)
                        {
                            // Discounts merge into one document-level entry when they share
                            // direction, reason name and the line's tax category key; otherwise a
                            // new entry is added. A negative rounded NettoSum marks a charge.
                            var alc = allowanceCharges.FirstOrDefault(x =>
                                x.ChargeIndicator.Value == (ZatcaHelpers.Round2(dsc.NettoSum, false) < 0)
                                && x.AllowanceChargeReason[0].Value.Equals(dsc.Name)
                                && x.TaxCategory[0].ID.Value.Equals(item.TaxItemKey));
                            if (alc == null)
                            {
                                // The amount is stored as an absolute value, and the reason code
                                // is SU for a negative NettoSum and DI otherwise. NettoSum -3
                                // gives a charge of 3 with code SU, and NettoSum 5 gives an
                                // allowance of 5 with code DI.
                                allowanceCharges.Add(new AllowanceChargeType
                                {
                                    ChargeIndicator = new IndicatorType
                                    {
                                        Value = ZatcaHelpers.Round2(dsc.NettoSum, false) < 0
                                    },
                                    AllowanceChargeReason = new List<TextType>
                                    {
                                        new TextType
                                        {
                                            Value = dsc.Name
                                        }
                                    },
                                    AllowanceChargeReasonCode = new CodeType
                                    {
                                        Value = dsc.NettoSum < 0 ? "SU" : "DI"
                                    },
                                    Amount = new AmountType
                                    {
                                        currencyID = zatcaCommonConfig.Currency,
                                        Value = Math.Abs(dsc.NettoSum)
                                    },
                                    TaxCategory = new List<TaxCategoryType>
                                    {
                                        new TaxCategoryType
                                        {
                                            // The tax category comes from the current line's
                                            // classified category, so each allowance or charge is
                                            // tied to its line's rate and key.
                                            TaxExemptionReason = null,
                                            ID = res.il.Item.ClassifiedTaxCategory[0].ID,
                                            Name = null,
                                            Percent = res.il.Item.ClassifiedTaxCategory[0].Percent,
                                            BaseUnitMeasure = null,
                                            PerUnitAmount = null,
                                            TaxExemptionReasonCode = null,
                                            TierRange = null,
                                            TierRatePercent = null,
                                            TaxScheme = res.il.Item.ClassifiedTaxCategory[0].TaxScheme,
                                        }
                                    }

                                });
                            }
                            else
                            {
                                // Merged entries accumulate absolute amounts; rounding happens
                                // once, in the loop after the reconciliation.
                                alc.Amount.Value += Math.Abs(dsc.NettoSum);
                            }
                            // The sign of Sum decides whether a discount counts toward the
                            // discount or the surcharge total, while the amount added comes from
                            // NettoSum.
                            if (dsc.Sum > 0)
                            {
                                totalDiscounts += dsc.NettoSum;
                            }
                            else
                            {
                                totalSurcharges += Math.Abs(dsc.NettoSum);
                            }
                        }
                    }
                }
                // Runs for every line, whether or not it has discounts.
                FillTaxTotal(ref taxTotals, res.subtotal);
            }
            // Category amounts are rounded only after all lines are summed, so each category total
            // is rounded once rather than per line.
            taxTotals.ForEach(x =>
            {
                x.TaxAmount.Value = ZatcaHelpers.Round2(x.TaxAmount.Value, true);
                x.TaxSubtotal[0].TaxAmount.Value = ZatcaHelpers.Round2(x.TaxSubtotal[0].TaxAmount.Value, true);
                x.TaxSubtotal[0].TaxableAmount.Value = ZatcaHelpers.Round2(x.TaxSubtotal[0].TaxableAmount.Value, true);
            });
            // The overall tax amount is the rounded sum of the already rounded category amounts.
            taxTotal.TaxAmount.Value = ZatcaHelpers.Round2(taxTotals?.Sum(s => s.TaxAmount.Value) ?? 0, true);
            // total1 is the sum of the line extension amounts, total2 the sum of the lines'
            // NettoResultSum, and total3 is total1 adjusted by surcharges and discounts. total2 is
            // written as TaxExclusiveAmount, and its gap to total3 is moved into one allowance or
            // charge.
            decimal total1 = ZatcaHelpers.Round2(invoiceLines.Sum(x => x.LineExtensionAmount.Value), true);
            decimal total2 = ZatcaHelpers.Round2(zatcaInvoiceLines.Sum(x => x.NettoResultSum), true);
            decimal total3 = ZatcaHelpers.Round2(ZatcaHelpers.Round2(invoiceLines.Sum(x => x.LineExtensionAmount.Value), true) + totalSurcharges - totalDiscounts, true);
            decimal _totalDiffAmount1 = 0;
            decimal _totalDiffAmount2 = 0;
            // Only one direction absorbs the gap: the first charge when there are surcharges,
            // otherwise the first allowance when there are discounts. For example, line extensions
            // of 100.00, surcharges of 3.00 and a NettoResultSum total of 103.01 give total3
            // 103.00 and a gap of 0.01. The first charge then becomes 3.01, and ChargeTotalAmount
            // becomes 3.01.
            if (totalSurcharges > 0)
            {
                _totalDiffAmount1 = total2 - total3;
                allowanceCharges.FirstOrDefault(x => x.ChargeIndicator.Value).Amount.Value += _totalDiffAmount1;
            }
            else if (totalDiscounts > 0)
            {
                _totalDiffAmount2 = total2 - total3;
                allowanceCharges.FirstOrDefault(x => !x.ChargeIndicator.Value).Amount.Value += _totalDiffAmount2;
            }
            // Each amount is rounded after the gap is added, and the optional parts of every entry
            // are cleared to null.
            foreach (var alc in allowanceCharges)
            {
                alc.Amount.Value = ZatcaHelpers.Round2(alc.Amount.Value, true);
                alc.MultiplierFactorNumeric = null;
                alc.PrepaidIndicator = null;
                alc.SequenceNumeric = null;
                alc.BaseAmount = null;
                alc.AccountingCostCode = null;
                alc.AccountingCost = null;
                alc.PerUnitAmount = null;
                alc.TaxTotal = null;
            }
            // ChargeTotalAmount and AllowanceTotalAmount are present only when their totals are
            // positive, and each includes the gap moved in above.
            var legalMonetaryTotal = new MonetaryTotalType
            {
                LineExtensionAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = total1
                },
                TaxExclusiveAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = total2
                },
                TaxInclusiveAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2(orderResultSum, true)
                },
                ChargeTotalAmount = totalSurcharges > 0 ? new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2(totalSurcharges + _totalDiffAmount1, true)
                } : null,
                AllowanceTotalAmount = totalDiscounts > 0 ? new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2(totalDiscounts + _totalDiffAmount2, true)
                } : null,
                PayableAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2(orderResultSum, true)
                }
            };
            // Each payment mean becomes a PaymentMeansType whose code is the string form of
            // CodeType and whose instruction note is NotePayment.
            var _pm = new List<PaymentMeansType>();
            foreach (var shortPayment in zatcaPaymentMeans)
            {
                _pm.Add(new PaymentMeansType
                {
                    PaymentMeansCode = new CodeType { Value = $"{shortPayment.CodeType}" },
                    InstructionNote = new List<TextType> { new TextType { Value = shortPayment.NotePayment } }
                });
            }


            // ID and the ICV reference both carry number, or an empty string when it is null. The
            // buyer party starts empty and is replaced below only when the note type matches the
            // buyer data supplied.
            var invoice = new InvoiceType
            {
                ProfileID = "reporting:1.0",
                ID = new IdentifierType { Value = number ?? "" },
                UUID = new IdentifierType { Value = uuid },
                IssueDate = new DateType { ValueString = currentIssueDate.ToString("yyyy-MM-dd") },
                IssueTime = new TimeType() { ValueString = currentIssueDate.ToString("HH:mm:ss") },
                InvoiceTypeCode = new CodeType
                {
                    name = this.invoiceSubType,
                    Value = this.invoiceTypeCode
                },
                DocumentCurrencyCode = zatcaCommonConfig.Currency,
                TaxCurrencyCode = zatcaCommonConfig.Currency,
                OrderReference = new OrderReferenceType
                {
                    ID = new IdentifierType { Value = string.Concat(orderId, invNumber) }
                },
                AdditionalDocumentReference = new List<DocumentReferenceType>
                {
                    new DocumentReferenceType
                    {
                        ID = "ICV",
                        UUID = number ?? ""
                    },
                    new DocumentReferenceType
                    {
                        ID = "PIH",
                        Attachment = new AttachmentType
                        {
                            EmbeddedDocumentBinaryObject = new BinaryObjectType
                            {
                                mimeCode = "text/plain",
                                Value = bytePIH
                            }
                        }
                    }
                },
                AccountingSupplierParty = new SupplierPartyType
                {
                    Party = new PartyType
                    {
                        PartyIdentification = new List<PartyIdentificationType>(partyIdTypes),
                        PartyLegalEntity = new List<PartyLegalEntityType>
                        {
                            new PartyLegalEntityType
                            {
                                // Same seller name as tag 1 of the QR payload.
                                RegistrationName = zatcaCommonConfig.SellerName
                            }
                        },
                        PostalAddress = new AddressType
                        {
                            StreetName = zatcaCommonConfig.StreetName,
                            BuildingNumber = zatcaCommonConfig.BuildingNumber,
                            PlotIdentification = zatcaCommonConfig.PlotIdentification,
                            CitySubdivisionName = zatcaCommonConfig.CitySubdivision,
                            CityName = zatcaCommonConfig.CityName,
                            PostalZone = zatcaCommonConfig.PostalZone,
                            CountrySubentity = zatcaCommonConfig.CountrySubentity,
                            Country = new CountryType
                            {
                                IdentificationCode = zatcaCommonConfig.Country
                            }
                        },
                        PartyTaxScheme = new List<PartyTaxSchemeType>
                        {
                            new PartyTaxSchemeType
                            {
                                // CompanyID is written in full here, unlike the QR payload, which
                                // cuts values longer than 15 characters.
                                CompanyID = zatcaCommonConfig.CompanyID,
                                TaxScheme = new TaxSchemeType
                                {
                                    ID = zatcaCommonConfig.TaxScheme
                                }
                            }
                        }
                    }
                },
                AccountingCustomerParty = new CustomerPartyType(),
                PaymentMeans = _pm,
                TaxTotal = new List<TaxTotalType>
                {
                    taxTotal
                },
                LegalMonetaryTotal = legalMonetaryTotal,
                InvoiceLine = invoiceLines,
                AllowanceCharge = allowanceCharges.Any() ? allowanceCharges : null
            };
            // Appending after construction keeps the overall TaxTotal first and the per-category
            // totals after it in document order.
            invoice.TaxTotal.AddRange(taxTotals);
            if (isRefund)
            {
                // A refund points back to the sale through orderId plus S, the same value the sale
                // wrote as its OrderReference.
                invoice.BillingReference = new List<BillingReferenceType>
                {
                    new BillingReferenceType{
                        InvoiceDocumentReference= new DocumentReferenceType
                        {
                            ID = new IdentifierType { Value = orderId + "S" }
                        }
                    }
                };
            }


            // The guest name is used only for the three simplified note types; for any other type
            // it is ignored.
            if (!string.IsNullOrEmpty(guestName))
            {
                if ((enumNoteType == EnumNoteType.SimplifiedCreditNote) || (enumNoteType == EnumNoteType.SimplifiedDebitNote) || (enumNoteType == EnumNoteType.SimplifiedTaxInvoice))
                {
                    invoice.AccountingCustomerParty = new CustomerPartyType
                    {
                        Party = new PartyType
                        {
                            PartyLegalEntity = new List<PartyLegalEntityType>
                            {
                                new PartyLegalEntityType
                                {
                                    RegistrationName = guestName
                                }
                            }
                        }
                    };
                }
            }

            if (customerData != null)
            {
                // Full customer data is used only for the three standard note types, and these do
                // not overlap with the simplified ones, so at most one of the two blocks replaces
                // the empty buyer party. The customer identifications come from CustomerID through
                // SetPartyIdentificationTypes, so an empty CustomerID makes the List copy throw
                // ArgumentNullException.
                if ((enumNoteType == EnumNoteType.InvoiceCreditNote) || (enumNoteType == EnumNoteType.InvoiceDebitNote) || (enumNoteType == EnumNoteType.TaxInvoice))
                {
                    invoice.AccountingCustomerParty = new CustomerPartyType
                    {
                        Party = new PartyType
                        {
                            PartyIdentification = new List<PartyIdentificationType>(SetPartyIdentificationTypes(customerData.CustomerID)),
                            PartyLegalEntity = new List<PartyLegalEntityType>
                            {
                                new PartyLegalEntityType
                                {
                                    RegistrationName = customerData.CustomerName
                                }
                            },
                            PostalAddress = new AddressType
                            {
                                StreetName = customerData.StreetName,
                                BuildingNumber = customerData.BuildingNumber,
                                PlotIdentification = customerData.PlotIdentification,
                                CitySubdivisionName = customerData.CitySubdivision,
                                CityName = customerData.CityName,
                                PostalZone = customerData.PostalZone,
                                CountrySubentity = customerData.CountrySubentity,
                                Country = new CountryType
                                {
                                    IdentificationCode = customerData.Country
                                }
                            },
                            PartyTaxScheme = new List<PartyTaxSchemeType>
                            {
                                new PartyTaxSchemeType
                                {
                                    CompanyID = customerData.CompanyID,
                                    TaxScheme = new TaxSchemeType
                                    {
                                        ID = customerData.TaxScheme
                                    }
                                }
                            }
                        }
                    };
                }
            }

            // These prefixes bind the UBL aggregate, basic and extension namespaces and produce
            // element names such as cbc:IssueTime, which the regex below matches literally.
            var nss = new XmlSerializerNamespaces();
            nss.Add("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            nss.Add("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            nss.Add("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            invoice.Xmlns = nss;
            ZatcaNotifyHelpers.InfoEventPublish("Generation completed...");
            ZatcaNotifyHelpers.InfoEventPublish("Saving as UTF-8 ...");
            var _xmlString = string.Empty;
            var _xd = invoice.ToXDocument();
            using (Utf8StringWriter sw = new Utf8StringWriter())
            {
                _xd.Save(sw);
                _xmlString = sw.ToString();
                // Removes a timezone offset from IssueTime, e.g.
                // <cbc:IssueTime>14:05:09+03:00</cbc:IssueTime> becomes
                // <cbc:IssueTime>14:05:09</cbc:IssueTime>; a time without an offset does not match
                // and is left as is.
                var _replaceIssueTimeRegex = new Regex("<cbc:IssueTime>(\\d{2}:\\d{2}:\\d{2})([\\+|-]\\d{2}:\\d{2})</cbc:IssueTime>");
                if (_replaceIssueTimeRegex.IsMatch(_xmlString))
                {
                    _xmlString = _replaceIssueTimeRegex.Replace(_xmlString, "<cbc:IssueTime>$1</cbc:IssueTime>");
                }
                ZatcaNotifyHelpers.InfoEventPublish("Saved as UTF-8.");
            }
            // An empty serialization result is raised as an exception instead of being returned as
            // an empty document.
            if (string.IsNullOrEmpty(_xmlString))
            {
                throw new Exception("Xml not created.");

            }
            // PreserveWhitespace keeps the whitespace nodes of the serialized string when it is
            // loaded.
            var xd = new XmlDocument() { PreserveWhitespace = true };
            xd.LoadXml(_xmlString);
            return (xd, uuid);
        }
    }
}
