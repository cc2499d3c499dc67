<?xml version="1.0" encoding="UTF-8"?>
<!-- UNIMARC (in MARCXML form) to MARC 21 as mnemonic text, the form the engine compiles after a stylesheet
     (mengine60.ReadMARCXMLStreamtoMnemonic), in its plainest form: the leader, 001 and 005, and the
     fields below subfield by subfield ("a=e": $a becomes $e); other fields are left out. Used by the
     UNIMARC tool (frmUnimarcController). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:template match="/">
    <xsl:apply-templates select="//marc:record"/>
  </xsl:template>
  <xsl:template match="marc:record">
    <xsl:value-of select="concat('=LDR  ', marc:leader, '&#10;')"/>
    <xsl:for-each select="marc:controlfield[@tag='001' or @tag='005']"><xsl:value-of select="concat('=', @tag, '  ', ., '&#10;')"/></xsl:for-each>
    <xsl:apply-templates select="marc:datafield"/>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>
  <xsl:template match="marc:datafield"/>
  <xsl:template match="marc:datafield[@tag='010']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'020'"/><xsl:with-param name="codes" select="'a=a b=q d=c'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='011']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'022'"/><xsl:with-param name="codes" select="'a=a'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='700']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'100'"/><xsl:with-param name="ind1" select="'1'"/><xsl:with-param name="codes" select="'a=a f=d'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='710']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'110'"/><xsl:with-param name="ind1" select="'2'"/><xsl:with-param name="codes" select="'a=a b=b'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='200']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'245'"/><xsl:with-param name="ind1" select="'1'"/><xsl:with-param name="ind2" select="'0'"/><xsl:with-param name="codes" select="'a=a e=b f=c h=n i=p'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='205']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'250'"/><xsl:with-param name="codes" select="'a=a'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='210']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'260'"/><xsl:with-param name="codes" select="'a=a c=b d=c'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='215']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'300'"/><xsl:with-param name="codes" select="'a=a c=b d=c'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='300']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'500'"/><xsl:with-param name="codes" select="'a=a'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='600']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'600'"/><xsl:with-param name="ind1" select="'1'"/><xsl:with-param name="ind2" select="'0'"/><xsl:with-param name="codes" select="'a=a f=d x=x'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='606']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'650'"/><xsl:with-param name="ind2" select="'0'"/><xsl:with-param name="codes" select="'a=a x=x z=y y=z'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='607']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'651'"/><xsl:with-param name="ind2" select="'0'"/><xsl:with-param name="codes" select="'a=a x=x'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='701']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'700'"/><xsl:with-param name="ind1" select="'1'"/><xsl:with-param name="codes" select="'a=a f=d'"/></xsl:call-template></xsl:template>
  <xsl:template match="marc:datafield[@tag='856']"><xsl:call-template name="field"><xsl:with-param name="tag" select="'856'"/><xsl:with-param name="ind1" select="'4'"/><xsl:with-param name="codes" select="'u=u z=z'"/></xsl:call-template></xsl:template>
  <!-- one field: the new tag and indicators, and each subfield whose code the list maps -->
  <xsl:template name="field">
    <xsl:param name="tag"/><xsl:param name="ind1" select="' '"/><xsl:param name="ind2" select="' '"/><xsl:param name="codes"/>
    <xsl:value-of select="concat('=', $tag, '  ', translate(concat($ind1, $ind2), ' ', '\'))"/>
    <xsl:for-each select="marc:subfield">
      <xsl:variable name="to" select="substring(substring-after(concat(' ', $codes), concat(' ', @code, '=')), 1, 1)"/>
      <xsl:if test="$to != ''"><xsl:value-of select="concat('$', $to, .)"/></xsl:if>
    </xsl:for-each>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>
</xsl:stylesheet>
