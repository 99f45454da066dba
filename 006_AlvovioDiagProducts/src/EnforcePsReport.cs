/*
 * Base class for Enforce reports that fixes ShortName to "Enforce" and reads the ComputerName
 * system variable from Db, with string.Empty passed as the last argument.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products {
  public abstract class EnforcePsReport : PsReporter {
    public override string ShortName {
      get {
        return "Enforce";
      }
    }

    protected string GetComputerName() {
      return SdVar.Get<string>(Db, "ComputerName", SdVarTbl.VarType.System, string.Empty);
    }
  }
}
