<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the third-party MARC 21 to BIBFRAME 2 stylesheet, which can't be had here: maps a
     few MARCXML fields (title 245, creator 100/110, subjects 650/651, edition 250, publication
     260/264, extent 300, ISBN 020) to a BIBFRAME 2 Work and Instance in RDF/XML.
     Parameters: baseuri, idfield (a tag, or tag$subfield such as 035$a), serialization. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:rdf="http://www.w3.org/1999/02/22-rdf-syntax-ns#"
    xmlns:rdfs="http://www.w3.org/2000/01/rdf-schema#"
    xmlns:bf="http://id.loc.gov/ontologies/bibframe/"
    exclude-result-prefixes="marc">
  <xsl:output method="xml" encoding="utf-8" indent="yes"/>
  <xsl:param name="baseuri" select="'http://example.org/'"/>
  <xsl:param name="idfield" select="'001'"/>
  <xsl:param name="serialization" select="'rdfxml'"/>
  <xsl:variable name="base">
    <xsl:value-of select="$baseuri"/>
    <xsl:if test="substring($baseuri, string-length($baseuri)) != '/'">/</xsl:if>
  </xsl:variable>

  <xsl:template match="/">
    <rdf:RDF>
      <xsl:apply-templates select="//marc:record"/>
    </rdf:RDF>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="tag" select="substring($idfield, 1, 3)"/>
    <xsl:variable name="code" select="substring($idfield, 5, 1)"/>
    <xsl:variable name="rawid">
      <xsl:choose>
        <xsl:when test="$code != ''"><xsl:value-of select="marc:datafield[@tag=$tag]/marc:subfield[@code=$code]"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="marc:controlfield[@tag=$tag]"/></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="id">
      <xsl:choose>
        <xsl:when test="normalize-space($rawid) != ''"><xsl:value-of select="translate(normalize-space($rawid), ' ()', '_')"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="position()"/></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <bf:Work rdf:about="{$base}{$id}#Work">
      <bf:title>
        <bf:Title><bf:mainTitle><xsl:value-of select="normalize-space(marc:datafield[@tag='245']/marc:subfield[@code='a'])"/></bf:mainTitle></bf:Title>
      </bf:title>
      <xsl:for-each select="marc:datafield[@tag='100' or @tag='110']">
        <bf:contribution>
          <bf:PrimaryContribution>
            <bf:agent><bf:Agent><rdfs:label><xsl:value-of select="normalize-space(marc:subfield[@code='a'])"/></rdfs:label></bf:Agent></bf:agent>
          </bf:PrimaryContribution>
        </bf:contribution>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='650' or @tag='651']">
        <bf:subject>
          <bf:Topic>
            <xsl:if test="marc:subfield[@code='0'][starts-with(., 'http')]"><xsl:attribute name="rdf:about"><xsl:value-of select="marc:subfield[@code='0'][starts-with(., 'http')]"/></xsl:attribute></xsl:if>
            <rdfs:label><xsl:for-each select="marc:subfield[contains('avxyz', @code)]"><xsl:if test="position() &gt; 1">--</xsl:if><xsl:value-of select="normalize-space(.)"/></xsl:for-each></rdfs:label>
          </bf:Topic>
        </bf:subject>
      </xsl:for-each>
      <bf:hasInstance rdf:resource="{$base}{$id}#Instance"/>
    </bf:Work>
    <bf:Instance rdf:about="{$base}{$id}#Instance">
      <bf:instanceOf rdf:resource="{$base}{$id}#Work"/>
      <bf:title>
        <bf:Title><bf:mainTitle><xsl:value-of select="normalize-space(marc:datafield[@tag='245']/marc:subfield[@code='a'])"/></bf:mainTitle></bf:Title>
      </bf:title>
      <xsl:for-each select="marc:datafield[@tag='250']/marc:subfield[@code='a']">
        <bf:editionStatement><xsl:value-of select="normalize-space(.)"/></bf:editionStatement>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='260' or @tag='264']">
        <bf:provisionActivity>
          <bf:Publication>
            <xsl:for-each select="marc:subfield[@code='a']"><bf:place><bf:Place><rdfs:label><xsl:value-of select="normalize-space(.)"/></rdfs:label></bf:Place></bf:place></xsl:for-each>
            <xsl:for-each select="marc:subfield[@code='b']"><bf:agent><bf:Agent><rdfs:label><xsl:value-of select="normalize-space(.)"/></rdfs:label></bf:Agent></bf:agent></xsl:for-each>
            <xsl:for-each select="marc:subfield[@code='c']"><bf:date><xsl:value-of select="normalize-space(.)"/></bf:date></xsl:for-each>
          </bf:Publication>
        </bf:provisionActivity>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='300']/marc:subfield[@code='a']">
        <bf:extent><bf:Extent><rdfs:label><xsl:value-of select="normalize-space(.)"/></rdfs:label></bf:Extent></bf:extent>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='020']/marc:subfield[@code='a']">
        <bf:identifiedBy><bf:Isbn><rdf:value><xsl:value-of select="normalize-space(.)"/></rdf:value></bf:Isbn></bf:identifiedBy>
      </xsl:for-each>
    </bf:Instance>
  </xsl:template>
</xsl:stylesheet>
