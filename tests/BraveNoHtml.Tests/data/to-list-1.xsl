<?xml version="1.0" encoding="UTF-8"?>
<!-- XSLT 1.0: the names of a list, sorted. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/list">
    <names><xsl:for-each select="item"><xsl:sort select="@name"/><name><xsl:value-of select="@name"/></name></xsl:for-each></names>
  </xsl:template>
</xsl:stylesheet>
