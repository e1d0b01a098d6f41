<?xml version="1.0" encoding="utf-8"?>
<!-- The project check report (project_check_report: header, section/sub_section/entry) as an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/project_check_report">
    <html>
      <body>
        <h1><xsl:value-of select="@title" /></h1>
        <p><xsl:value-of select="header/motion_perfect/@title" /></p>
        <p><xsl:value-of select="header/controller/@title" /></p>
        <xsl:for-each select="section">
          <h2><xsl:value-of select="@header" /></h2>
          <xsl:for-each select="sub_section">
            <h3><xsl:value-of select="@header" /></h3>
            <table>
              <xsl:for-each select="entry">
                <tr>
                  <td><xsl:value-of select="@header" /></td>
                  <td><xsl:value-of select="@value" /></td>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:for-each>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
