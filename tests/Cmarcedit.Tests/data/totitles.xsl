<?xml version="1.0" encoding="utf-8"?>
<!-- the plain title list back to MARCXML -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="xml" indent="yes"/>
  <xsl:template match="/">
    <marc:collection>
      <xsl:for-each select="//title">
        <marc:record>
          <marc:leader>00000nam a2200000 a 4500</marc:leader>
          <marc:controlfield tag="001"><xsl:value-of select="@id"/></marc:controlfield>
          <marc:datafield tag="245" ind1="0" ind2="0"><marc:subfield code="a"><xsl:value-of select="."/></marc:subfield></marc:datafield>
        </marc:record>
      </xsl:for-each>
    </marc:collection>
  </xsl:template>
</xsl:stylesheet>
