<?xml version="1.0" encoding="UTF-8"?>
<!--
  Small stand-in for the KoSIT visualization step 1 of the same name (third-party, not in this
  repository): maps an XRechnung in UN/CEFACT CII syntax to a flat list of the invoice's main
  fields, which xrechnung-html.xsl renders.
-->
<xsl:stylesheet version="2.0"
  xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100"
  xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100"
  xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100"
  xmlns:xr="urn:ce.eu:en16931:2017:xoev-de:kosit:standard:xrechnung-1"
  exclude-result-prefixes="rsm ram udt">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <xsl:template match="/rsm:CrossIndustryInvoice">
    <xsl:variable name="tx" select="rsm:SupplyChainTradeTransaction"/>
    <xsl:variable name="agr" select="$tx/ram:ApplicableHeaderTradeAgreement"/>
    <xsl:variable name="set" select="$tx/ram:ApplicableHeaderTradeSettlement"/>
    <xsl:variable name="sum" select="$set/ram:SpecifiedTradeSettlementHeaderMonetarySummation"/>
    <xr:invoice>
      <xr:Invoice_number><xsl:value-of select="rsm:ExchangedDocument/ram:ID"/></xr:Invoice_number>
      <xr:Invoice_issue_date><xsl:value-of select="xr:date(rsm:ExchangedDocument/ram:IssueDateTime/udt:DateTimeString)"/></xr:Invoice_issue_date>
      <xr:Invoice_type_code><xsl:value-of select="rsm:ExchangedDocument/ram:TypeCode"/></xr:Invoice_type_code>
      <xr:Invoice_currency_code><xsl:value-of select="$set/ram:InvoiceCurrencyCode"/></xr:Invoice_currency_code>
      <xr:Buyer_reference><xsl:value-of select="$agr/ram:BuyerReference"/></xr:Buyer_reference>
      <xr:Purchase_order_reference><xsl:value-of select="$agr/ram:BuyerOrderReferencedDocument/ram:IssuerAssignedID"/></xr:Purchase_order_reference>
      <xr:Payment_due_date><xsl:value-of select="xr:date($set/ram:SpecifiedTradePaymentTerms/ram:DueDateDateTime/udt:DateTimeString)"/></xr:Payment_due_date>
      <xr:Payment_terms><xsl:value-of select="$set/ram:SpecifiedTradePaymentTerms/ram:Description"/></xr:Payment_terms>
      <xr:SELLER><xsl:apply-templates select="$agr/ram:SellerTradeParty"/></xr:SELLER>
      <xr:BUYER><xsl:apply-templates select="$agr/ram:BuyerTradeParty"/></xr:BUYER>
      <xsl:for-each select="$set/ram:SpecifiedTradeSettlementPaymentMeans/ram:PayeePartyCreditorFinancialAccount">
        <xr:Payment_account_identifier><xsl:value-of select="ram:IBANID"/></xr:Payment_account_identifier>
      </xsl:for-each>
      <xr:DOCUMENT_TOTALS>
        <xr:Sum_of_Invoice_line_net_amount><xsl:value-of select="$sum/ram:LineTotalAmount"/></xr:Sum_of_Invoice_line_net_amount>
        <xr:Sum_of_allowances_on_document_level><xsl:value-of select="$sum/ram:AllowanceTotalAmount"/></xr:Sum_of_allowances_on_document_level>
        <xr:Sum_of_charges_on_document_level><xsl:value-of select="$sum/ram:ChargeTotalAmount"/></xr:Sum_of_charges_on_document_level>
        <xr:Invoice_total_amount_without_VAT><xsl:value-of select="$sum/ram:TaxBasisTotalAmount"/></xr:Invoice_total_amount_without_VAT>
        <xr:Invoice_total_VAT_amount><xsl:value-of select="$sum/ram:TaxTotalAmount[1]"/></xr:Invoice_total_VAT_amount>
        <xr:Invoice_total_amount_with_VAT><xsl:value-of select="$sum/ram:GrandTotalAmount"/></xr:Invoice_total_amount_with_VAT>
        <xr:Paid_amount><xsl:value-of select="$sum/ram:TotalPrepaidAmount"/></xr:Paid_amount>
        <xr:Amount_due_for_payment><xsl:value-of select="$sum/ram:DuePayableAmount"/></xr:Amount_due_for_payment>
      </xr:DOCUMENT_TOTALS>
      <xsl:for-each select="$set/ram:ApplicableTradeTax">
        <xr:VAT_BREAKDOWN>
          <xr:VAT_category_code><xsl:value-of select="ram:CategoryCode"/></xr:VAT_category_code>
          <xr:VAT_category_rate><xsl:value-of select="ram:RateApplicablePercent"/></xr:VAT_category_rate>
          <xr:VAT_category_taxable_amount><xsl:value-of select="ram:BasisAmount"/></xr:VAT_category_taxable_amount>
          <xr:VAT_category_tax_amount><xsl:value-of select="ram:CalculatedAmount"/></xr:VAT_category_tax_amount>
          <xr:VAT_exemption_reason_text><xsl:value-of select="ram:ExemptionReason"/></xr:VAT_exemption_reason_text>
        </xr:VAT_BREAKDOWN>
      </xsl:for-each>
      <xsl:for-each select="$set/ram:SpecifiedTradeAllowanceCharge">
        <xr:DOCUMENT_LEVEL_ALLOWANCE_OR_CHARGE>
          <xr:Charge><xsl:value-of select="ram:ChargeIndicator/udt:Indicator"/></xr:Charge>
          <xr:Amount><xsl:value-of select="ram:ActualAmount"/></xr:Amount>
          <xr:Reason><xsl:value-of select="ram:Reason"/></xr:Reason>
        </xr:DOCUMENT_LEVEL_ALLOWANCE_OR_CHARGE>
      </xsl:for-each>
      <xsl:for-each select="$tx/ram:IncludedSupplyChainTradeLineItem">
        <xr:INVOICE_LINE>
          <xr:Invoice_line_identifier><xsl:value-of select="ram:AssociatedDocumentLineDocument/ram:LineID"/></xr:Invoice_line_identifier>
          <xr:Item_name><xsl:value-of select="ram:SpecifiedTradeProduct/ram:Name"/></xr:Item_name>
          <xr:Invoiced_quantity><xsl:value-of select="ram:SpecifiedLineTradeDelivery/ram:BilledQuantity"/></xr:Invoiced_quantity>
          <xr:Invoiced_quantity_unit_of_measure_code><xsl:value-of select="ram:SpecifiedLineTradeDelivery/ram:BilledQuantity/@unitCode"/></xr:Invoiced_quantity_unit_of_measure_code>
          <xr:Item_net_price><xsl:value-of select="ram:SpecifiedLineTradeAgreement/ram:NetPriceProductTradePrice/ram:ChargeAmount"/></xr:Item_net_price>
          <xr:Invoiced_item_VAT_category_code><xsl:value-of select="ram:SpecifiedLineTradeSettlement/ram:ApplicableTradeTax/ram:CategoryCode"/></xr:Invoiced_item_VAT_category_code>
          <xr:Invoiced_item_VAT_rate><xsl:value-of select="ram:SpecifiedLineTradeSettlement/ram:ApplicableTradeTax/ram:RateApplicablePercent"/></xr:Invoiced_item_VAT_rate>
          <xr:Invoice_line_net_amount><xsl:value-of select="ram:SpecifiedLineTradeSettlement/ram:SpecifiedTradeSettlementLineMonetarySummation/ram:LineTotalAmount"/></xr:Invoice_line_net_amount>
        </xr:INVOICE_LINE>
      </xsl:for-each>
    </xr:invoice>
  </xsl:template>

  <xsl:template match="ram:SellerTradeParty | ram:BuyerTradeParty">
    <xr:Name><xsl:value-of select="ram:Name"/></xr:Name>
    <xr:Identifier><xsl:value-of select="ram:ID"/></xr:Identifier>
    <xr:Address_line_1><xsl:value-of select="ram:PostalTradeAddress/ram:LineOne"/></xr:Address_line_1>
    <xr:Post_code><xsl:value-of select="ram:PostalTradeAddress/ram:PostcodeCode"/></xr:Post_code>
    <xr:City><xsl:value-of select="ram:PostalTradeAddress/ram:CityName"/></xr:City>
    <xr:Country_code><xsl:value-of select="ram:PostalTradeAddress/ram:CountryID"/></xr:Country_code>
    <xr:Contact_point><xsl:value-of select="ram:DefinedTradeContact/ram:PersonName"/></xr:Contact_point>
    <xr:VAT_identifier><xsl:value-of select="ram:SpecifiedTaxRegistration/ram:ID[@schemeID='VA']"/></xr:VAT_identifier>
    <xr:Tax_registration_identifier><xsl:value-of select="ram:SpecifiedTaxRegistration/ram:ID[@schemeID='FC']"/></xr:Tax_registration_identifier>
  </xsl:template>

  <!-- Date format 102 (yyyyMMdd) as yyyy-MM-dd. -->
  <xsl:function name="xr:date" as="xs:string" xmlns:xs="http://www.w3.org/2001/XMLSchema">
    <xsl:param name="d"/>
    <xsl:variable name="s" select="normalize-space(string($d[1]))"/>
    <xsl:sequence select="if (string-length($s) = 8) then concat(substring($s, 1, 4), '-', substring($s, 5, 2), '-', substring($s, 7, 2)) else $s"/>
  </xsl:function>
</xsl:stylesheet>
