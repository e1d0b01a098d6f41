<?xml version="1.0" encoding="utf-8"?>
<!-- The diagnostics report (root ethercat_diagnostics_report) as HTML: its title, the controller, then each part with
     a header (master, slaves, their sections, summary) and the lines the controller answered. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/ethercat_diagnostics_report">
    <html>
      <head><title><xsl:value-of select="@title" /></title></head>
      <body>
        <h1><xsl:value-of select="@title" /></h1>
        <p><xsl:value-of select="controller/@title" /></p>
        <xsl:apply-templates select="*" />
      </body>
    </html>
  </xsl:template>
  <xsl:template match="*[@header]">
    <h2><xsl:value-of select="@header" /></h2>
    <xsl:if test="@sub_header"><p><xsl:value-of select="@sub_header" /></p></xsl:if>
    <xsl:apply-templates select="*" />
  </xsl:template>
  <xsl:template match="entry">
    <p>
      <xsl:value-of select="@command" /><xsl:value-of select="@var" /><xsl:value-of select="@text" />
      <xsl:for-each select="result|text"><br /><xsl:value-of select="." /></xsl:for-each>
    </p>
  </xsl:template>
  <xsl:template match="*">
    <xsl:apply-templates select="*" />
  </xsl:template>
</xsl:stylesheet>
