<?xml version="1.0" encoding="UTF-8"?>
<!--
  Small stand-in for the KoSIT visualization step 2 of the same name (third-party, not in this
  repository): renders the main fields that cii-xr.xsl extracted as one HTML page.
-->
<xsl:stylesheet version="2.0"
  xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:xs="http://www.w3.org/2001/XMLSchema"
  xmlns:xr="urn:ce.eu:en16931:2017:xoev-de:kosit:standard:xrechnung-1"
  exclude-result-prefixes="xs xr">
  <xsl:output method="html" encoding="UTF-8" indent="yes"/>

  <xsl:template match="/xr:invoice">
    <html>
      <head>
        <meta charset="UTF-8"/>
        <title>Rechnung <xsl:value-of select="xr:Invoice_number"/></title>
        <style>body{font-family:sans-serif;font-size:10pt} table{border-collapse:collapse} td,th{border:1px solid #999;padding:2px 6px} .num{text-align:right}</style>
      </head>
      <body>
        <h1>Rechnung <xsl:value-of select="xr:Invoice_number"/></h1>
        <table>
          <tr><td>Rechnungsdatum</td><td><xsl:value-of select="xr:Invoice_issue_date"/></td></tr>
          <tr><td>Rechnungsart</td><td><xsl:value-of select="xr:Invoice_type_code"/></td></tr>
          <tr><td>Käuferreferenz (Leitweg-ID)</td><td><xsl:value-of select="xr:Buyer_reference"/></td></tr>
          <tr><td>Bestellnummer</td><td><xsl:value-of select="xr:Purchase_order_reference"/></td></tr>
          <tr><td>Fälligkeitsdatum</td><td><xsl:value-of select="xr:Payment_due_date"/></td></tr>
          <tr><td>Zahlungsbedingungen</td><td><xsl:value-of select="xr:Payment_terms"/></td></tr>
          <tr><td>IBAN</td><td><xsl:value-of select="string-join(xr:Payment_account_identifier, ', ')"/></td></tr>
        </table>
        <h2>Verkäufer</h2>
        <xsl:apply-templates select="xr:SELLER"/>
        <h2>Käufer</h2>
        <xsl:apply-templates select="xr:BUYER"/>
        <h2>Positionen</h2>
        <table>
          <tr><th>Pos.</th><th>Bezeichnung</th><th>Menge</th><th>Einheit</th><th>Preis</th><th>USt.</th><th>Netto</th></tr>
          <xsl:for-each select="xr:INVOICE_LINE">
            <tr>
              <td><xsl:value-of select="xr:Invoice_line_identifier"/></td>
              <td><xsl:value-of select="xr:Item_name"/></td>
              <td class="num"><xsl:value-of select="xr:Invoiced_quantity"/></td>
              <td><xsl:value-of select="xr:Invoiced_quantity_unit_of_measure_code"/></td>
              <td class="num"><xsl:value-of select="xr:amount(xr:Item_net_price)"/></td>
              <td><xsl:value-of select="concat(xr:Invoiced_item_VAT_category_code, ' ', xr:Invoiced_item_VAT_rate, '%')"/></td>
              <td class="num"><xsl:value-of select="xr:amount(xr:Invoice_line_net_amount)"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <xsl:if test="xr:DOCUMENT_LEVEL_ALLOWANCE_OR_CHARGE">
          <h2>Nachlässe und Zuschläge</h2>
          <table>
            <xsl:for-each select="xr:DOCUMENT_LEVEL_ALLOWANCE_OR_CHARGE">
              <tr><td><xsl:value-of select="if (xr:Charge = 'true') then 'Zuschlag' else 'Nachlass'"/></td><td><xsl:value-of select="xr:Reason"/></td><td class="num"><xsl:value-of select="xr:amount(xr:Amount)"/></td></tr>
            </xsl:for-each>
          </table>
        </xsl:if>
        <h2>Umsatzsteuer</h2>
        <table>
          <tr><th>Kategorie</th><th>Satz</th><th>Netto</th><th>Steuer</th><th>Befreiungsgrund</th></tr>
          <xsl:for-each select="xr:VAT_BREAKDOWN">
            <tr>
              <td><xsl:value-of select="xr:VAT_category_code"/></td>
              <td class="num"><xsl:value-of select="xr:VAT_category_rate"/>%</td>
              <td class="num"><xsl:value-of select="xr:amount(xr:VAT_category_taxable_amount)"/></td>
              <td class="num"><xsl:value-of select="xr:amount(xr:VAT_category_tax_amount)"/></td>
              <td><xsl:value-of select="xr:VAT_exemption_reason_text"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <h2>Summen (<xsl:value-of select="xr:Invoice_currency_code"/>)</h2>
        <table>
          <xsl:for-each select="xr:DOCUMENT_TOTALS/*[normalize-space(.) != '']">
            <tr><td><xsl:value-of select="translate(local-name(), '_', ' ')"/></td><td class="num"><xsl:value-of select="xr:amount(.)"/></td></tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="xr:SELLER | xr:BUYER">
    <p>
      <xsl:for-each select="xr:Name, xr:Address_line_1, concat(xr:Post_code, ' ', xr:City), xr:Country_code">
        <xsl:if test="normalize-space(.) != ''"><xsl:value-of select="."/><br/></xsl:if>
      </xsl:for-each>
      <xsl:if test="normalize-space(xr:VAT_identifier) != ''">USt-IdNr.: <xsl:value-of select="xr:VAT_identifier"/><br/></xsl:if>
      <xsl:if test="normalize-space(xr:Tax_registration_identifier) != ''">Steuernummer: <xsl:value-of select="xr:Tax_registration_identifier"/><br/></xsl:if>
      <xsl:if test="normalize-space(xr:Contact_point) != ''">Kontakt: <xsl:value-of select="xr:Contact_point"/></xsl:if>
    </p>
  </xsl:template>

  <!-- An amount with two decimals and a comma, e.g. 1234.5 as 1.234,50. -->
  <xsl:decimal-format name="de" decimal-separator="," grouping-separator="."/>
  <xsl:function name="xr:amount" as="xs:string">
    <xsl:param name="v"/>
    <xsl:sequence select="if (normalize-space(string($v[1])) castable as xs:decimal) then format-number(xs:decimal(normalize-space(string($v[1]))), '#.##0,00', 'de') else string($v[1])"/>
  </xsl:function>
</xsl:stylesheet>
