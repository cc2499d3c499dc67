<?xml version="1.0" encoding="UTF-8"?>
<!-- OAI-PMH harvest crosswalk: the MARC21 (MARCXML) records of an OAI-PMH answer as one MARCXML collection. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>
  <xsl:template match="/">
    <marc:collection>
      <xsl:copy-of select="//marc:record"/>
    </marc:collection>
  </xsl:template>
</xsl:stylesheet>
