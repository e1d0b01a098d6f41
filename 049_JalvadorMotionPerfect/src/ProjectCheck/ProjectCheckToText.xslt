<?xml version="1.0" encoding="utf-8"?>
<!-- The project check report (project_check_report: header, section/sub_section/entry) as plain text. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:variable name="nl" select="'&#13;&#10;'" />
  <xsl:template match="/project_check_report">
    <xsl:value-of select="concat(@title, $nl)" />
    <xsl:value-of select="concat(header/motion_perfect/@title, $nl)" />
    <xsl:value-of select="concat(header/controller/@title, $nl)" />
    <xsl:for-each select="section">
      <xsl:value-of select="concat($nl, @header, $nl)" />
      <xsl:for-each select="sub_section">
        <xsl:value-of select="concat('  ', @header, $nl)" />
        <xsl:for-each select="entry">
          <xsl:value-of select="concat('    ', @header, ' ', @value, $nl)" />
        </xsl:for-each>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
