<?xml version="1.0" encoding="UTF-8"?>
<!-- XSLT 2.0: the items grouped by kind, with string-join (neither exists in XSLT 1.0). -->
<xsl:stylesheet version="2.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:template match="/list">
    <xsl:for-each-group select="item" group-by="@kind">
      <xsl:sort select="current-grouping-key()"/>
      <xsl:value-of select="concat(current-grouping-key(), ': ', string-join(current-group()/@name, ','), '&#10;')"/>
    </xsl:for-each-group>
  </xsl:template>
</xsl:stylesheet>
