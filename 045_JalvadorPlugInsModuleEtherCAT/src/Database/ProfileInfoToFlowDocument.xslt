<?xml version="1.0" encoding="utf-8"?>
<!-- A slave profile's report (root ethercat_profile_report, ProfileInfo.AsXml) as a WPF FlowDocument: title,
     controller, vendor, product, the profile and its sections' entries. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="/ethercat_profile_report">
    <FlowDocument>
      <Paragraph FontSize="18" FontWeight="Bold"><xsl:value-of select="@title" /></Paragraph>
      <xsl:for-each select="header/*[@text_to_display]"><Paragraph><xsl:value-of select="@text_to_display" /></Paragraph></xsl:for-each>
      <Paragraph FontWeight="Bold"><xsl:value-of select="profile/@text_to_display" /></Paragraph>
      <xsl:apply-templates select="profile/section" />
    </FlowDocument>
  </xsl:template>
  <xsl:template match="section|sub_section">
    <Paragraph FontWeight="Bold"><xsl:value-of select="@name" /></Paragraph>
    <xsl:apply-templates select="sub_section|entries" />
  </xsl:template>
  <xsl:template match="entries">
    <xsl:for-each select="entry"><Paragraph><xsl:value-of select="." /></Paragraph></xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
