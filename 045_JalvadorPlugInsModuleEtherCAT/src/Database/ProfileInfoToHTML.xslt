<?xml version="1.0" encoding="utf-8"?>
<!-- A slave profile's report (root ethercat_profile_report, ProfileInfo.AsXml) as HTML: title, controller, vendor,
     product, the profile and its sections' entries. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/ethercat_profile_report">
    <html>
      <head><title><xsl:value-of select="@title" /></title></head>
      <body>
        <h1><xsl:value-of select="@title" /></h1>
        <xsl:for-each select="header/*[@text_to_display]"><p><xsl:value-of select="@text_to_display" /></p></xsl:for-each>
        <h2><xsl:value-of select="profile/@text_to_display" /></h2>
        <xsl:apply-templates select="profile/section" />
      </body>
    </html>
  </xsl:template>
  <xsl:template match="section|sub_section">
    <h3><xsl:value-of select="@name" /></h3>
    <xsl:apply-templates select="sub_section|entries" />
  </xsl:template>
  <xsl:template match="entries">
    <xsl:for-each select="entry"><p><xsl:value-of select="." /></p></xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
