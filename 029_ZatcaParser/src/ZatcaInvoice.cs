/*
 * Turns a list of invoice lines, payment means and optional customer data into a serialized UBL
 * invoice, returned as an XmlDocument together with the order id. It also encodes seller name, VAT
 * number, time and totals into a base64 tag-length-value string. The constructor fixes the type
 * code and subtype from the note type, stores the shared config and derives the seller's party
 * identifiers once; both public methods then read that state. Each line passes through
 * prepareOrder to become a UBL line plus a tax subtotal, and FillTaxTotal merges those subtotals
 * by tax category ID. GenerateInvoice then folds line discounts into document-level allowances,
 * computes the monetary totals, fills the customer party by note type and strips any offset from
 * the issue time after serialization.
 */
using UblSharp;
using UblSharp.CommonAggregateComponents;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using ZatcaParser.Helpers;
using EncodingClass = System.Text.Encoding;
using UblSharp.UnqualifiedDataTypes;
using QRCoder;

namespace ZatcaParser
{
    /// <summary>
    /// Holds per-document settings fixed at construction (type codes, config, seller identifiers)
    /// and builds invoice XML and the QR payload from them; all instance fields are readonly, so
    /// one instance serves one note type and one config.
    /// </summary>
    public class ZatcaInvoice
    {
        #region variable declaration

        /// <summary>
        /// Type code and subtype both come from NoteType.GetNoteType and are written together into
        /// the InvoiceTypeCode element.
        /// </summary>
        private readonly string invoiceTypeCode;
        private readonly string invoiceSubType;
        /// <summary>
        /// Seller identifiers, built once from SellerID and copied into a new list for each
        /// invoice.
        /// </summary>
        private readonly List<PartyIdentificationType> partyIdTypes;
        private readonly ZatcaCommonConfig zatcaCommonConfig;
        /// <summary>
        /// Selects which branch in GenerateInvoice may fill the customer party: the guest name for
        /// simplified types, full customer data for standard ones.
        /// </summary>
        private readonly EnumNoteType enumNoteType;

        #endregion

        #region constructor

        /// <summary>
        /// Leaves every readonly field null or default; only the other constructor sets the config
        /// that the methods read.
        /// </summary>
        public ZatcaInvoice()
        {
        }

        /// <summary>
        /// Resolves the type code pair and builds the seller identifiers up front so each generated
        /// invoice reuses them.
        /// </summary>
        public ZatcaInvoice(EnumNoteType _enumNoteType, ZatcaCommonConfig _zatcaCommonConfig) : this()
        {
            enumNoteType = _enumNoteType;
            var invoiceTypes = NoteType.GetNoteType(_enumNoteType);
            invoiceTypeCode = invoiceTypes.Item1;
            invoiceSubType = invoiceTypes.Item2;
            // The config must be stored before the next line, because SetPartyIdentificationTypes
            // reads zatcaCommonConfig.CRNNumber through the field.
            zatcaCommonConfig = _zatcaCommonConfig;
            partyIdTypes = SetPartyIdentificationTypes(_zatcaCommonConfig.SellerID);
        }

        #endregion

        #region methods

        /// <summary>
        /// Builds one identifier per recognized scheme name in a comma-separated list; every
        /// identifier gets the same value, the config's CRNNumber, and only the scheme differs.
        /// </summary>
        private List<PartyIdentificationType> SetPartyIdentificationTypes(string partyIds)
        {
            // Stays null for an empty input string, so callers get null rather than an empty list.
            List<PartyIdentificationType> partyIdTypes = null;
            if (partyIds.Length > 0)
            {
                partyIdTypes = new List<PartyIdentificationType>();
                // Parts are not trimmed, so "CRN, TIN" yields " TIN", which matches no scheme and
                // is dropped; a repeated name adds a duplicate entry.
                foreach (var item in partyIds.Split(','))
                {
                    // Upper-casing makes the match case-insensitive, and the stored schemeID is
                    // always upper case.
                    var uItem = item.ToUpper();
                    if (uItem == "CRN"
                        || uItem == "TIN"
                        || uItem == "MOM"
                        || uItem == "MLS"
                        || uItem == "SAG"
                        || uItem == "OTH")
                    {
                        partyIdTypes.Add(new PartyIdentificationType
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

            return partyIdTypes;
        }

        /// <summary>
        /// Maps one input line to a UBL invoice line and a matching tax subtotal; the callers use
        /// the line (Item1) and the subtotal (Item2).
        /// </summary>
        private (InvoiceLineType, TaxSubtotalType, List<AllowanceChargeType>) prepareOrder(ZatcaInvoiceLine zatcaInvoiceLine
        )
        {
            List<AllowanceChargeType> orderDiscount = null;
            List<AllowanceChargeType> articleDiscount = null;
            // Quantity uses the fixed unit code PCE, and line amounts are unit values times
            // quantity, each rounded with Round2; for example NetPrice 8.70 and Amount 3 give a
            // line extension of 26.10.
            var invoiceLine = new InvoiceLineType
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
                    Value = ZatcaHelpers.Round2(zatcaInvoiceLine.NetPrice * zatcaInvoiceLine.Amount, true)
                },
                TaxTotal = new List<TaxTotalType>
                {
                    new TaxTotalType
                    {
                        // Tax and rounding amounts use different unit prices: TaxPrice times
                        // Amount for the tax and Price times Amount for the rounding amount, so
                        // Price 11.50, TaxPrice 1.50 and Amount 2 give 3.00 and 23.00.
                        TaxAmount = new AmountType
                        {
                            currencyID = zatcaCommonConfig.Currency,
                            Value = ZatcaHelpers.Round2(zatcaInvoiceLine.TaxPrice * zatcaInvoiceLine.Amount, true)
                        },
                        RoundingAmount = new AmountType
                        {
                            currencyID = zatcaCommonConfig.Currency,
                            Value = ZatcaHelpers.Round2(zatcaInvoiceLine.Price * zatcaInvoiceLine.Amount, true)
                        }
                    }
                },
                Item = new ItemType
                {
                    Name = zatcaInvoiceLine.ProductName,
                    SellersItemIdentification = new ItemIdentificationType
                    {
                        ID = new IdentifierType
                        {
                            Value = zatcaInvoiceLine.ProductNumber,
                        },
                    },
                    ClassifiedTaxCategory = new List<TaxCategoryType>
                    {
                        new TaxCategoryType
                        {
                            // The tax category key becomes the category ID that FillTaxTotal later
                            // groups by.
                            ID = new IdentifierType
                            {
                                Value = zatcaInvoiceLine.TaxItemKey,
                            },
                            Percent = new PercentType
                            {
                                Value = zatcaInvoiceLine.TaxItemTotalVat,
                            },
                            TaxScheme = new TaxSchemeType
                            {
                                ID = new IdentifierType
                                {
                                    Value = zatcaCommonConfig.TaxScheme,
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
                    AllowanceCharge = articleDiscount
                },
                AllowanceCharge = orderDiscount
            };

            // Taxable and tax amounts are the line's NettoResultSum and TaxResultSum taken as
            // given, not the computed line amounts, and are not rounded here; rounding happens
            // once per category after summation in GenerateInvoice.
            var taxSubtotal = new TaxSubtotalType
            {
                TaxableAmount = new AmountType { currencyID = zatcaCommonConfig.Currency, Value = zatcaInvoiceLine.NettoResultSum },
                TaxAmount = new AmountType { currencyID = zatcaCommonConfig.Currency, Value = zatcaInvoiceLine.TaxResultSum },
                TaxCategory = new TaxCategoryType
                {
                    ID = invoiceLine.Item.ClassifiedTaxCategory[0].ID,
                    Percent = invoiceLine.Item.ClassifiedTaxCategory[0].Percent,
                    TaxScheme = invoiceLine.Item.ClassifiedTaxCategory[0].TaxScheme,
                }
            };
            var res = (invoiceLine, taxSubtotal, orderDiscount);
            return res;
        }

        /// <summary>
        /// Adds one line's subtotal into the running per-category totals, creating a zeroed total
        /// the first time a category ID appears.
        /// </summary>
        private void FillTaxTotal(ref List<TaxTotalType> taxTotals, TaxSubtotalType subtotal)
        {
            // Matches on the category ID value only, so two lines with the same ID but different
            // percents share one total; each entry has a first subtotal because all entries are
            // created below.
            var taxTotal = taxTotals.FirstOrDefault(x => x.TaxSubtotal[0].TaxCategory.ID.Value.Equals(subtotal.TaxCategory.ID.Value));
            if (taxTotal == null)
            {
                // New totals start at zero and take the incoming category, so the additions below
                // produce the first value as well as later ones.
                taxTotal = new TaxTotalType()
                {
                    TaxAmount = new AmountType
                    {
                        currencyID = zatcaCommonConfig.Currency,
                        Value = 0
                    },
                    TaxSubtotal = new List<TaxSubtotalType>()
                    {
                        new TaxSubtotalType
                        {
                            TaxableAmount = new AmountType {currencyID = zatcaCommonConfig.Currency, Value = 0},
                            TaxAmount = new AmountType {currencyID = zatcaCommonConfig.Currency, Value = 0},
                            TaxCategory = subtotal.TaxCategory,
                            CalculationSequenceNumeric = null,
                            TransactionCurrencyTaxAmount = null,
                            Percent = null,
                            BaseUnitMeasure = null,
                            PerUnitAmount = null,
                            TierRange = null,
                            TierRatePercent = null
                        }
                    },
                };
                taxTotals.Add(taxTotal);
            }

            // The same tax amount goes into both the total and its single subtotal, keeping them
            // equal; for example category S with line taxes 1.50 and 3.00 ends at 4.50 in both.
            taxTotal.TaxAmount.Value += subtotal.TaxAmount
                .Value;
            taxTotal.TaxSubtotal[0].TaxAmount.Value += subtotal.TaxAmount.Value;
            taxTotal.TaxSubtotal[0].TaxableAmount.Value += subtotal.TaxableAmount.Value;
        }

        /// <summary>
        /// Builds the phase-1 QR text: five tagged fields (seller name, VAT number, timestamp,
        /// total, tax) laid out as tag, length and UTF-8 bytes, then base64 encoded.
        /// </summary>
        public string GenerateQrCodePhase1(List<ZatcaInvoiceLine> zatcaInvoiceLines, DateTime dt)
        {
            ZatcaNotifyHelpers.DebugEventPublish("ZatcaClass.GenerateQrCodePhase1 :: started");
            decimal res = 0;
            decimal taxRes = 0;
            foreach (var item in zatcaInvoiceLines)
            {
                // prepareOrder runs only to get each line's tax subtotal; the total sums ResultSum
                // directly from the inputs.
                var invoiceLine = prepareOrder(item);
                taxRes += invoiceLine.Item2?.TaxAmount?.Value ?? 0;
                res += item.ResultSum;
            }

            var seller = zatcaCommonConfig.SellerName;
            // An ID longer than 15 characters is cut to its first 12; one of 15 or fewer is used
            // whole.
            var vat = zatcaCommonConfig.CompanyID.Length > 15
                ? zatcaCommonConfig.CompanyID.Substring(0, 12)
                : zatcaCommonConfig.CompanyID;
            // T and Z are not date format specifiers, so they appear as literal characters, and dt
            // is written as given without conversion.
            var time = dt.ToString("yyyy-MM-ddTHH:mm:ssZ", new CultureInfo("en-US"));
            // The "0.00" pattern formats with the current culture, so the decimal separator
            // follows that culture.
            var total = res.ToString("0.00");
            var sum_of_tax = taxRes.ToString("0.00");
            // Tag numbers 1 to 5 fix the field order in the encoded payload.
            List<Tuple<int, String>> list = new List<Tuple<int, String>>();
            list.Add(new Tuple<int, String>(1, seller));
            list.Add(new Tuple<int, String>(2, vat));
            list.Add(new Tuple<int, String>(3, time));
            list.Add(new Tuple<int, String>(4, total));
            list.Add(new Tuple<int, String>(5, sum_of_tax));
            var ms = new MemoryStream();
            foreach (var t in list)
            {
                // Each field is written as a tag byte, a length byte and its UTF-8 bytes; for
                // example seller "ABC" becomes 0x01, 0x03 and the three letter bytes.
                ms.Append((byte)t.Item1);
                var bytes = EncodingClass.UTF8.GetBytes(t.Item2);
                // The length is the UTF-8 byte count, not the character count, and the cast to
                // byte keeps only the low 8 bits, so a value longer than 255 bytes no longer
                // matches its length byte.
                ms.Append((byte)Convert.ToInt32(bytes.Length));
                ms.Append(bytes);
            }

            var theBArray = ms.ToArray();
            var final = Convert.ToBase64String(theBArray);
            ZatcaNotifyHelpers.DebugEventPublish("ZatcaClass.GenerateQrCodePhase1 :: Result : " + final);
            ZatcaNotifyHelpers.DebugEventPublish("ZatcaClass.GenerateQrCodePhase1 :: finished");
            return final;
        }

        /// <summary>
        /// Assembles the full invoice: lines, document allowances, per-category tax totals,
        /// monetary totals, payment means, parties and references, then serializes it and reloads
        /// the text as an XmlDocument.
        /// </summary>
        public (XmlDocument xmlDocument, string invoiceID) GenerateInvoice(string orderId, string guestName,
            string number,
            List<ZatcaInvoiceLine> zatcaInvoiceLines,
            List<ZatcaPaymentMean> zatcaPaymentMeans,
            bool isRefund,
            ZatcaCustomerConfig customerData = null, decimal orderResultSum = 0, string previousPIH = null)
        {
            ZatcaNotifyHelpers.InfoEventPublish("Generating invoice started...");
            // Invoice Refund or Sales
            var type = "S";
            if (isRefund)
            {
                type = "R";
            }

            var id = orderId;
            // Without a previous hash the default comes from decoding NullPIH; either way the
            // value must itself be base64 text, since it is decoded again into the bytes embedded
            // as the PIH attachment.
            if (string.IsNullOrEmpty(previousPIH))
                previousPIH = ZatcaHelpers.Base64Decode(ZatcaSignClass.NullPIH);

            // Local time, used for both IssueDate and IssueTime.
            var now = DateTime.Now;
            byte[] sha = Convert.FromBase64String(previousPIH);
            var taxTotals = new List<TaxTotalType>();
            // Header tax total without subtotals; its amount is set after all per-category totals
            // are rounded.
            var taxTotal = new TaxTotalType
            {
                TaxAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = 0
                }
            };
            var invLines = new List<InvoiceLineType>();
            var allowances = new List<AllowanceChargeType>();
            // orderCharge sums discounts whose Sum is positive, articleCharge those whose Sum is
            // zero or negative; these drive the reconciliation step and the charge and allowance
            // totals.
            decimal orderCharge = 0;
            decimal articleCharge = 0;
            foreach (var item in zatcaInvoiceLines)
            {
                var invoiceLine = prepareOrder(item);
                invLines.Add(invoiceLine.Item1);

                if (item.Discounts != null && item.Discounts.Any())
                {
                    // A line whose discounts net to zero adds no allowances at all.
                    var totalDiscount = item.Discounts.Sum(x => x.NettoSum);
                    if (totalDiscount != 0)
                    {
                        foreach (var dsc in item.Discounts)
                        {
                            // Relational < binds tighter than ==, so this compares ChargeIndicator
                            // with whether the rounded NettoSum is negative; since every allowance
                            // is created with ChargeIndicator false, only a discount whose rounded
                            // NettoSum is not negative can merge into an earlier entry with the
                            // same name and tax category.
                            var allowance = allowances.FirstOrDefault(x =>
                                x.ChargeIndicator.Value ==
                                ZatcaHelpers.Round2(dsc.NettoSum, false) < 0
                                && x.AllowanceChargeReason[0].Value.Equals(dsc.Name)
                                && x.TaxCategory[0].ID.Value.Equals(item.TaxItemKey));

                            if (allowance == null)
                            {
                                // Negative NettoSum gets reason code SU and otherwise DI; the
                                // amount is stored as an absolute value, and the tax category is
                                // taken from the current line.
                                allowances.Add(new AllowanceChargeType
                                {
                                    ChargeIndicator = new IndicatorType { Value = false },
                                    AllowanceChargeReason = new List<TextType>
                                    {
                                        new TextType { Value = dsc.Name }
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
                                            TaxExemptionReason = null,
                                            ID = invoiceLine.Item1.Item.ClassifiedTaxCategory[0].ID,
                                            Name = null,
                                            Percent = invoiceLine.Item1.Item.ClassifiedTaxCategory[0].Percent,
                                            BaseUnitMeasure = null,
                                            PerUnitAmount = null,
                                            TaxExemptionReasonCode = null,
                                            TierRange = null,
                                            TierRatePercent = null,
                                            TaxScheme = invoiceLine.Item1.Item.ClassifiedTaxCategory[0].TaxScheme
                                        }
                                    }
                                });
                            }
                            else
                            {
                                // Merging adds the absolute amount, so repeated discounts of the
                                // same name and category accumulate into one allowance.
                                allowance.Amount.Value += Math.Abs(dsc.NettoSum);
                            }

                            // The split tests the sign of Sum while the amounts added come from
                            // NettoSum; orderCharge adds the signed value, articleCharge the
                            // absolute one.
                            if (dsc.Sum > 0)
                            {
                                orderCharge += dsc.NettoSum;
                            }
                            else
                            {
                                articleCharge += Math.Abs(dsc.NettoSum);
                            }
                        }
                    }
                }

                // Every line, with or without discounts, feeds its subtotal into the per-category
                // totals.
                FillTaxTotal(ref taxTotals, invoiceLine.Item2);
            }

            // Rounding runs once on each accumulated sum rather than on every line, so per-line
            // rounding differences do not pile up.
            taxTotals.ForEach(x =>
            {
                x.TaxAmount.Value = ZatcaHelpers.Round2(x.TaxAmount.Value, true);
                x.TaxSubtotal[0].TaxAmount.Value = ZatcaHelpers.Round2(x.TaxSubtotal[0].TaxAmount.Value, true);
                x.TaxSubtotal[0].TaxableAmount.Value = ZatcaHelpers.Round2(x.TaxSubtotal[0].TaxableAmount.Value, true);
            });
            // The header amount is the sum of the already rounded category amounts, rounded again.
            taxTotal.TaxAmount.Value =
                ZatcaHelpers.Round2(taxTotals?.Sum(s => s.TaxAmount.Value) ?? 0, true);

            // Line extension total is the sum of the rounded line amounts; the tax-exclusive
            // amount instead sums the raw NettoResultSum values.
            decimal totalValueVat = ZatcaHelpers.Round2(invLines.Sum(x => x.LineExtensionAmount.Value), true);
            decimal taxExclusiveAmount =
                ZatcaHelpers.Round2(zatcaInvoiceLines.Sum(x => x.NettoResultSum), true);
            // Expected tax-exclusive amount rebuilt from the line extensions and the charges, used
            // to find the rounding gap below.
            decimal taxInclusiveAmount2 =
                ZatcaHelpers.Round2(
                    ZatcaHelpers.Round2(invLines.Sum(x => x.LineExtensionAmount.Value), true) + articleCharge - orderCharge,
                    true);

            // The gaps keep their values of zero unless their branch runs, so adding them to the
            // totals below is harmless otherwise.
            decimal distance = 0;
            decimal distance2 = 0;
            if (articleCharge > 0)
            {
                distance = taxExclusiveAmount - taxInclusiveAmount2;
                allowances.FirstOrDefault(x => x.ChargeIndicator.Value).Amount.Value += distance;
            }
            else if (orderCharge > 0)
            {
                // The gap is pushed onto the first allowance and into AllowanceTotalAmount; for
                // example line extensions 100.00, orderCharge 10.00 and NettoResultSum total 90.01
                // give 90.00 expected, a gap of 0.01 and an allowance total of 10.01.
                distance2 = taxExclusiveAmount - taxInclusiveAmount2;
                allowances.FirstOrDefault(x => !x.ChargeIndicator.Value).Amount.Value += distance2;
            }

            // Each allowance amount is rounded, and optional fields are set to null so they are
            // not written.
            foreach (var item in allowances)
            {
                item.Amount.Value = ZatcaHelpers.Round2(item.Amount.Value, true);
                item.MultiplierFactorNumeric = null;
                item.PrepaidIndicator = null;
                item.SequenceNumeric = null;
                item.BaseAmount = null;
                item.AccountingCostCode = null;
                item.AccountingCost = null;
                item.PerUnitAmount = null;
                item.TaxTotal = null;
            }

            // Tax-inclusive and payable amounts both come from orderResultSum, which defaults to 0
            // when not passed; charge and allowance totals are only present when their sums are
            // positive.
            var legalMonetaryTotal = new MonetaryTotalType
            {
                LineExtensionAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = totalValueVat,
                },
                TaxExclusiveAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = taxExclusiveAmount
                },
                TaxInclusiveAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2(orderResultSum, true)
                },
                ChargeTotalAmount = articleCharge > 0
                    ? new AmountType
                    {
                        currencyID = zatcaCommonConfig.Currency,
                        Value = ZatcaHelpers.Round2(articleCharge + distance, true)
                    }
                    : null,
                AllowanceTotalAmount = orderCharge > 0
                    ? new AmountType
                    {
                        currencyID = zatcaCommonConfig.Currency,
                        Value = ZatcaHelpers.Round2(orderCharge + distance2, true)
                    }
                    : null,
                PayableAmount = new AmountType
                {
                    currencyID = zatcaCommonConfig.Currency,
                    Value = ZatcaHelpers.Round2(orderResultSum, true),
                },
            };

            var paymentMeans = new List<PaymentMeansType>();
            foreach (var item in zatcaPaymentMeans)
            {
                // The payment means code is the text form of CodeType, and each entry carries its
                // note as the single instruction note.
                paymentMeans.Add(new PaymentMeansType
                {
                    PaymentMeansCode = new CodeType
                    {
                        Value = $"{item.CodeType}"
                    },
                    InstructionNote = new List<TextType>
                    {
                        new TextType
                        {
                            Value = item.NotePayment
                        }
                    }
                });
            }

            // UUID and order reference come from orderId, while ID and the ICV reference use
            // number, which falls back to an empty string when null.
            var invoice = new InvoiceType
            {
                ProfileID = "reporting:1.0",
                ID = new IdentifierType { Value = number ?? "" },
                UUID = new IdentifierType { Value = id },
                IssueDate = new DateType { ValueString = now.ToString("yyyy-MM-dd") },
                IssueTime = new TimeType { ValueString = now.ToString("HH:mm:ss") },
                InvoiceTypeCode = new CodeType { name = invoiceSubType, Value = invoiceTypeCode },
                DocumentCurrencyCode = zatcaCommonConfig.Currency,
                TaxCurrencyCode = zatcaCommonConfig.Currency,
                OrderReference = new OrderReferenceType { ID = new IdentifierType { Value = id + type } },
                AdditionalDocumentReference = new List<DocumentReferenceType>
                {
                    new DocumentReferenceType { ID = "ICV", UUID = number ?? "" },
                    new DocumentReferenceType
                    {
                        ID = "PIH",
                        Attachment = new AttachmentType
                        {
                            EmbeddedDocumentBinaryObject = new BinaryObjectType
                            {
                                mimeCode = "text/plain",
                                Value = sha
                            }
                        }
                    }
                },
                AccountingSupplierParty = new SupplierPartyType()
                {
                    Party = new PartyType
                    {
                        PartyIdentification = new List<PartyIdentificationType>(partyIdTypes),
                        PartyLegalEntity = new List<PartyLegalEntityType>
                        {
                            new PartyLegalEntityType { RegistrationName = zatcaCommonConfig.SellerName },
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
                                IdentificationCode = zatcaCommonConfig.Country,
                            }
                        },
                        PartyTaxScheme = new List<PartyTaxSchemeType>
                        {
                            new PartyTaxSchemeType
                            {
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
                PaymentMeans = paymentMeans,
                TaxTotal = new List<TaxTotalType> { taxTotal },
                LegalMonetaryTotal = legalMonetaryTotal,
                InvoiceLine = invLines,
                AllowanceCharge = allowances.Any() ? allowances : null
            };
            // The header total without subtotals stays first, followed by one total per tax
            // category.
            invoice.TaxTotal.AddRange(taxTotals);
            if (isRefund)
            {
                // A refund references the sale of the same order, matching the S-suffixed order
                // reference written when that order was sold.
                invoice.BillingReference = new List<BillingReferenceType>()
                {
                    new BillingReferenceType()
                    {
                        InvoiceDocumentReference = new DocumentReferenceType
                        {
                            ID = orderId + "S",
                        }
                    }
                };
            }

            if (!string.IsNullOrEmpty(guestName))
            {
                // The guest name is used only for simplified note types; standard types ignore it.
                if (
                    enumNoteType == EnumNoteType.SimplifiedCreditNote ||
                    enumNoteType == EnumNoteType.SimplifiedDebitNote ||
                    enumNoteType == EnumNoteType.SimplifiedTaxInvoice)
                {
                    invoice.AccountingCustomerParty = new CustomerPartyType()
                    {
                        Party = new PartyType()
                        {
                            PartyLegalEntity = new List<PartyLegalEntityType>
                            {
                                new PartyLegalEntityType { RegistrationName = guestName },
                            }
                        }
                    };
                }
            }

            if (customerData != null)
            {
                // Full customer data is used only for the standard types, which do not overlap
                // with the simplified ones, so at most one branch replaces the customer party.
                if (enumNoteType == EnumNoteType.InvoiceCreditNote ||
                    enumNoteType == EnumNoteType.InvoiceDebitNote ||
                    enumNoteType == EnumNoteType.StandardTaxInvoice)
                {
                    invoice.AccountingCustomerParty = new CustomerPartyType()
                    {
                        Party = new PartyType()
                        {
                            PartyIdentification =
                                new List<PartyIdentificationType>(SetPartyIdentificationTypes(customerData.CustomerID)),
                            PartyLegalEntity = new List<PartyLegalEntityType>
                            {
                                new PartyLegalEntityType { RegistrationName = customerData.CustomerName },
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
                                    IdentificationCode = customerData.Country,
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

            // These prefixes set how the aggregate, basic and extension namespaces are named in
            // the serialized output.
            invoice.Xmlns = new XmlSerializerNamespaces();
            invoice.Xmlns.Add("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            invoice.Xmlns.Add("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            invoice.Xmlns.Add("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");

            ZatcaNotifyHelpers.InfoEventPublish("Generation completed...");
            ZatcaNotifyHelpers.InfoEventPublish("Saving as UTF-8 ...");
            string xml = string.Empty;
            // Serializes through a writer that produces UTF-8 text, which the regex below then
            // edits as a string.
            XDocument xInvoice = invoice.ToXDocument();
            using (Utf8StringWriter sniffer = new Utf8StringWriter())
            {
                xInvoice.Save(sniffer);
                xml = sniffer.ToString();
                // Matches an IssueTime holding a time followed by a signed offset, so
                // "12:30:05+03:00" becomes "12:30:05"; a time without an offset is left unchanged.
                var pattern = $"<cbc:IssueTime>(\\d{{2}}:\\d{{2}}:\\d{{2}})([\\+|-]\\d{{2}}:\\d{{2}})</cbc:IssueTime>";
                var regex = new Regex(pattern);
                if (regex.IsMatch(xml))
                {
                    xml = regex.Replace(xml, "<cbc:IssueTime>$1</cbc:IssueTime>");
                }

                ZatcaNotifyHelpers.InfoEventPublish("Saved as UTF-8.");
            }

            // An empty serialization result stops generation with an exception rather than
            // returning an empty document.
            if (string.IsNullOrEmpty(xml))
            {
                throw new Exception("Xml not created.");
            }

            // PreserveWhitespace keeps the text exactly as serialized when it is loaded into the
            // document.
            XmlDocument xmlDoc = new XmlDocument() { PreserveWhitespace = true };
            xmlDoc.LoadXml(xml);
            // The returned id is the orderId passed in, the same value written as the invoice
            // UUID.
            return (xmlDoc, id);
        }

        #endregion
    }
}
