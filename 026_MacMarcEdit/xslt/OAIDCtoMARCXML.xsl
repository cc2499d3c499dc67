<?xml version="1.0" encoding="UTF-8"?>
<!-- OAI-PMH harvest crosswalk: the Dublin Core (oai_dc) records of an OAI-PMH answer as MARCXML:
     title 245, first creator 100 (others 700), subject 650, description 520, publisher and date 260,
     identifier 856 (an address) or 024, language 546. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim"
  xmlns:oai_dc="http://www.openarchives.org/OAI/2.0/oai_dc/" xmlns:dc="http://purl.org/dc/elements/1.1/" exclude-result-prefixes="oai_dc dc">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>
  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//oai_dc:dc"/>
    </marc:collection>
  </xsl:template>
  <xsl:template name="field">
    <xsl:param name="tag"/><xsl:param name="ind1" select="' '"/><xsl:param name="ind2" select="' '"/><xsl:param name="code" select="'a'"/>
    <marc:datafield tag="{$tag}" ind1="{$ind1}" ind2="{$ind2}"><marc:subfield code="{$code}"><xsl:value-of select="normalize-space(.)"/></marc:subfield></marc:datafield>
  </xsl:template>
  <xsl:template match="oai_dc:dc">
    <marc:record>
      <marc:leader>00000nam a2200000 u 4500</marc:leader>
      <xsl:for-each select="dc:identifier[not(starts-with(., 'http'))]"><xsl:call-template name="field"><xsl:with-param name="tag" select="'024'"/><xsl:with-param name="ind1" select="'8'"/></xsl:call-template></xsl:for-each>
      <xsl:for-each select="dc:creator[1]"><xsl:call-template name="field"><xsl:with-param name="tag" select="'100'"/><xsl:with-param name="ind1" select="'1'"/></xsl:call-template></xsl:for-each>
      <xsl:for-each select="dc:title[1]"><xsl:call-template name="field"><xsl:with-param name="tag" select="'245'"/><xsl:with-param name="ind1" select="'0'"/><xsl:with-param name="ind2" select="'0'"/></xsl:call-template></xsl:for-each>
      <xsl:if test="dc:publisher or dc:date">
        <marc:datafield tag="260" ind1=" " ind2=" ">
          <xsl:for-each select="dc:publisher"><marc:subfield code="b"><xsl:value-of select="normalize-space(.)"/></marc:subfield></xsl:for-each>
          <xsl:for-each select="dc:date"><marc:subfield code="c"><xsl:value-of select="normalize-space(.)"/></marc:subfield></xsl:for-each>
        </marc:datafield>
      </xsl:if>
      <xsl:for-each select="dc:description"><xsl:call-template name="field"><xsl:with-param name="tag" select="'520'"/></xsl:call-template></xsl:for-each>
      <xsl:for-each select="dc:language"><xsl:call-template name="field"><xsl:with-param name="tag" select="'546'"/></xsl:call-template></xsl:for-each>
      <xsl:for-each select="dc:subject"><xsl:call-template name="field"><xsl:with-param name="tag" select="'650'"/><xsl:with-param name="ind2" select="'4'"/></xsl:call-template></xsl:for-each>
      <xsl:for-each select="dc:creator[position() &gt; 1]"><xsl:call-template name="field"><xsl:with-param name="tag" select="'700'"/><xsl:with-param name="ind1" select="'1'"/></xsl:call-template></xsl:for-each>
      <xsl:for-each select="dc:identifier[starts-with(., 'http')]"><xsl:call-template name="field"><xsl:with-param name="tag" select="'856'"/><xsl:with-param name="ind1" select="'4'"/><xsl:with-param name="code" select="'u'"/></xsl:call-template></xsl:for-each>
    </marc:record>
  </xsl:template>
</xsl:stylesheet>
