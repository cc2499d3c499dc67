<?xml version="1.0" encoding="utf-8"?>
<!-- Renders the URL check results (url_report) by their type: html gives a table page, xml the
     results themselves. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/url_report[@type='xml']" priority="1">
    <xsl:copy-of select="."/>
  </xsl:template>
  <xsl:template match="/url_report">
    <html>
      <head><title>URL check report</title></head>
      <body>
        <h1>URL check report</h1>
        <p><xsl:value-of select="count(record)"/> records, <xsl:value-of select="count(record/url)"/> links,
          <xsl:value-of select="count(record/url[@valid='false'])"/> not valid.</p>
        <table border="1">
          <tr><th>Record</th><th>Title</th><th>Field</th><th>URL</th><th>Status</th><th>Message</th></tr>
          <xsl:for-each select="record/url">
            <tr>
              <xsl:if test="@valid='false'"><xsl:attribute name="style">color:red</xsl:attribute></xsl:if>
              <td><xsl:value-of select="../@id"/></td>
              <td><xsl:value-of select="../@title"/></td>
              <td><xsl:value-of select="@field"/></td>
              <td><a href="{.}"><xsl:value-of select="."/></a></td>
              <td><xsl:value-of select="@status"/></td>
              <td><xsl:value-of select="@message"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
