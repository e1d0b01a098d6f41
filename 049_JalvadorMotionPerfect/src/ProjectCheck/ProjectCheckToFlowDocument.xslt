<?xml version="1.0" encoding="utf-8"?>
<!-- The project check report (project_check_report: header, section/sub_section/entry) as a FlowDocument to print. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/project_check_report">
    <FlowDocument>
      <Paragraph FontSize="18"><xsl:value-of select="@title" /></Paragraph>
      <Paragraph><xsl:value-of select="header/motion_perfect/@title" /></Paragraph>
      <Paragraph><xsl:value-of select="header/controller/@title" /></Paragraph>
      <xsl:for-each select="section">
        <Paragraph FontSize="16"><xsl:value-of select="@header" /></Paragraph>
        <xsl:for-each select="sub_section">
          <Paragraph FontWeight="Bold"><xsl:value-of select="@header" /></Paragraph>
          <xsl:for-each select="entry">
            <Paragraph><xsl:value-of select="concat(@header, ' ', @value)" /></Paragraph>
          </xsl:for-each>
        </xsl:for-each>
      </xsl:for-each>
    </FlowDocument>
  </xsl:template>
</xsl:stylesheet>
