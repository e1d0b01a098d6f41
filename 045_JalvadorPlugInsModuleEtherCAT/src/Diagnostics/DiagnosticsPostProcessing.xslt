<?xml version="1.0" encoding="utf-8"?>
<!-- The step every diagnostics report format starts from (EtherCATDiagnosticInfoWizard.PrepareReport): the raw report
     as it was collected. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" />
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
