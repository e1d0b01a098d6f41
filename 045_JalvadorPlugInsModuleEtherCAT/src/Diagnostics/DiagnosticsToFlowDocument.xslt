<?xml version="1.0" encoding="utf-8"?>
<!-- The diagnostics report (root ethercat_diagnostics_report) as a WPF FlowDocument (the report page shows and prints
     it): its title, the controller, each part's header and the lines the controller answered. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="/ethercat_diagnostics_report">
    <FlowDocument>
      <Paragraph FontSize="18" FontWeight="Bold"><xsl:value-of select="@title" /></Paragraph>
      <Paragraph><xsl:value-of select="controller/@title" /></Paragraph>
      <xsl:apply-templates select="*" />
    </FlowDocument>
  </xsl:template>
  <xsl:template match="*[@header]">
    <Paragraph FontWeight="Bold"><xsl:value-of select="@header" /></Paragraph>
    <xsl:if test="@sub_header"><Paragraph><xsl:value-of select="@sub_header" /></Paragraph></xsl:if>
    <xsl:apply-templates select="*" />
  </xsl:template>
  <xsl:template match="entry">
    <Paragraph>
      <Run><xsl:value-of select="@command" /><xsl:value-of select="@var" /><xsl:value-of select="@text" /></Run>
      <xsl:for-each select="result|text"><LineBreak /><Run><xsl:value-of select="." /></Run></xsl:for-each>
    </Paragraph>
  </xsl:template>
  <xsl:template match="*">
    <xsl:apply-templates select="*" />
  </xsl:template>
</xsl:stylesheet>
