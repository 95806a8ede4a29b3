<?xml version="1.0" encoding="utf-8"?>
<!-- The trace report: turns the Traces.xml that ManageXsltReport.GenerateXml writes into Report.html. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" encoding="windows-1252" />

  <xsl:template match="/Report">
    <html>
      <head>
        <title>Report</title>
        <style>
          table { border-collapse: collapse; }
          td, th { border: 1px solid #999; padding: 2px 6px; text-align: left; }
          tr.error { color: #b00; font-weight: bold; }
        </style>
      </head>
      <body>
        <h1>Report</h1>
        <table>
          <tr><th>Date</th><td><xsl:value-of select="Properties/Date" /></td></tr>
          <tr><th>DataSource</th><td><xsl:value-of select="Properties/DataSource" /></td></tr>
          <tr><th>ConnectionString</th><td><xsl:value-of select="Properties/ConnectionString" /></td></tr>
        </table>
        <h2>Traces</h2>
        <table>
          <tr><th>Request</th><th>Value</th></tr>
          <xsl:for-each select="Traces/Trace">
            <tr>
              <xsl:if test="IsInError = 'True'">
                <xsl:attribute name="class">error</xsl:attribute>
              </xsl:if>
              <td><xsl:value-of select="Request" /></td>
              <td><xsl:value-of select="Value" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
