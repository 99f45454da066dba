/*
 * Reports three named server attributes per monitor from Sec840_ServerDetailInfo, with aliases
 * ending in _LT, and puts a paragraph formatted from the same three names before the table.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products {
  public class RPS_DetectionAdvancedSettings : EnforcePsReport {
    public override string Title {
      get { return "SubHeaderAdvancedServerSettings_LT"; }
    }

    protected override PsReport RunReport() {
      // These three values feed both the IN filter of the query and the paragraph below, so
      // changing one here changes both.
      var one = "BoxMonitor.FileReaderMemory";
      var two = "ContentExtraction.MaxContentSize";
      var three = "FileReader.MaxFileSize";
      var html = RunSqlReport(@"Select MONITORNAME as DlpMonitorName_LT, NAME as DlpAttributeName_LT, VALUE as DlpAttributeValue_LT from  Sec840_ServerDetailInfo WHERE NAME IN ('" + one + "', '" + two + "', '" + three + "')", null, "AdvancedServerSettings_LT");
      html.AddParagraphBefore(LtString.Format("AdvancedServerSettings2_LT", one, two, three), PsDoc.Translate.NoChange);
      return html;
    }
  }
}
