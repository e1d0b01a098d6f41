<?xml version="1.0" encoding="utf-8"?>
<!-- The diagnostics report (root ethercat_diagnostics_report) as plain text: its title, the controller, each part's
     header and the lines the controller answered. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:template match="/ethercat_diagnostics_report">
    <xsl:value-of select="@title" /><xsl:text>&#10;</xsl:text>
    <xsl:value-of select="controller/@title" /><xsl:text>&#10;</xsl:text>
    <xsl:apply-templates select="*" />
  </xsl:template>
  <xsl:template match="*[@header]">
    <xsl:text>&#10;</xsl:text><xsl:value-of select="@header" /><xsl:text>&#10;</xsl:text>
    <xsl:if test="@sub_header"><xsl:value-of select="@sub_header" /><xsl:text>&#10;</xsl:text></xsl:if>
    <xsl:apply-templates select="*" />
  </xsl:template>
  <xsl:template match="entry">
    <xsl:value-of select="@command" /><xsl:value-of select="@var" /><xsl:value-of select="@text" />
    <xsl:for-each select="result|text"><xsl:text> </xsl:text><xsl:value-of select="." /></xsl:for-each>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>
  <xsl:template match="*">
    <xsl:apply-templates select="*" />
  </xsl:template>
</xsl:stylesheet>
