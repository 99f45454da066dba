/*
 * Builds a hardware evaluation report for one server. RunReport takes the inherited
 * graph-and-table report, adds titles and an intro paragraph that states the required cores, CPU
 * speed and RAM, and then appends whatever findings RunFindings yields. RunFindings checks
 * GetCPUInfo and GetTotalRam against the thresholds and produces zero, one or two findings.
 */
namespace Alvovio.Diag.Products {
    using Alvovio.Diag.Framework;
    using System.Collections.Generic;
    using Alvovio.Diag.Framework.PsDoc;

    public class RPS_EnforceSystemEval : RPS_EnforceOSHardware {
        public override string Title {
            get {
                return LtString.Format("SubHeaderSystemEval_LT", "Enforce");
            }
        }

        protected override PsReport RunReport() {
            PsReport_MultiReport report = new PsReport_MultiReport();
            PsReport_WithGraph item = this.RunBaseReport(true);
            item.Graph.Title = LtString.Format("HeaderXServerHardware_LT", "Enforce");
            item.Table.Title = LtString.Format("{1}: {2}", "AnalysisForServer_LT", this.GetComputerName());
            // The required core, speed and RAM values are turned into strings and passed as
            // arguments to the localized intro text.
            item.AddParagraphBefore(LtString.Format("EnforceSystemEvalText_LT", "Enforce", _RequiredCpuCores.ToString(), _RequiredCpuSpeedGhz.ToString(), _RequiredRAMGB.ToString()), Translate.Default);
            report.SubReports.Add(item);
            // RunFindings is a lazy iterator. AddRange enumerates it here, so the CPU and RAM
            // checks run at this point.
            report.SubReports.AddRange(this.RunFindings());
            return report;
        }

        private IEnumerable<PsReport> RunFindings() {
            double cpuSpeed;
            int cpuCount;
            this.GetCPUInfo(out cpuSpeed, out cpuCount);
            List<SpanBase> list = new List<SpanBase>();
            // Speed is compared against the literal 2.7, while the core count uses
            // _RequiredCpuCores. For example, a 2.4 GHz CPU adds the speed sentence.
            if (cpuSpeed < 2.7) {
                list.Add(LtString.Format("DLPPsEnforceHardwareFindingCpuSpeed_LT", "Enforce"));
            }
            if (cpuCount < _RequiredCpuCores) {
                list.Add(LtString.Format("DLPPsEnforceHardwareFindingCpuCount_LT", "Enforce"));
            }
            // Speed and core failures share a single finding. When both fail, their sentences are
            // joined with one space, and the shared CPU impact and recommendation are attached.
            if (list.Count > 0) {
                Paragraph finding = new Paragraph();
                bool is_first = true;
                foreach (SpanBase span in list) {
                    if (!is_first) {
                        finding.Spans.Add(" ");
                    }
                    is_first = false;
                    finding.Spans.Add(span);
                }
                yield return new PsReport_Findings { 
                    Finding = finding,
                    PotentialImpacts = new Paragraph("DLPPsEnforceHardwareImpactCpu_LT", Translate.Default),
                    Recommendation = new Paragraph("DLPPsEnforceHardwareRecommendationCpu_LT", Translate.Default)
                };
            }
            // The RAM check is independent of the CPU checks, so a RAM finding can be yielded with
            // or without a CPU finding.
            if (base.GetTotalRam() < _RequiredRAMGB) {
                yield return new PsReport_Findings { 
                    Finding = new Paragraph(LtString.Format("DLPPsEnforceHardwareFindingRAM_LT", "Enforce"), Translate.Default),
                    PotentialImpacts = new Paragraph(LtString.Format("DLPPsEnforceHardwareImpactRAM_LT", "Enforce"), Translate.Default),
                    Recommendation = new Paragraph("DLPPsEnforceHardwareRecommendationRAM_LT", Translate.Default)
                };
            }
        }
    }
}
