<?xml version="1.0" encoding="utf-8"?>
<!-- A slave profile's report (root ethercat_profile_report, ProfileInfo.AsXml) as plain text: title, controller,
     vendor, product, the profile and its sections' entries. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:template match="/ethercat_profile_report">
    <xsl:value-of select="@title" /><xsl:text>&#10;</xsl:text>
    <xsl:for-each select="header/*[@text_to_display]"><xsl:value-of select="@text_to_display" /><xsl:text>&#10;</xsl:text></xsl:for-each>
    <xsl:value-of select="profile/@text_to_display" /><xsl:text>&#10;</xsl:text>
    <xsl:apply-templates select="profile/section" />
  </xsl:template>
  <xsl:template match="section|sub_section">
    <xsl:text>&#10;</xsl:text><xsl:value-of select="@name" /><xsl:text>&#10;</xsl:text>
    <xsl:apply-templates select="sub_section|entries" />
  </xsl:template>
  <xsl:template match="entries">
    <xsl:for-each select="entry"><xsl:value-of select="." /><xsl:text>&#10;</xsl:text></xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
