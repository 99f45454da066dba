/*
 * Defines the schema for three tables of process data and a row type that reads one of them. Each
 * table class has a private name constant, a Fields enum whose members carry column type and index
 * attributes, and one static property per member that builds a Field from the table name and that
 * member. Process binds its properties to ProcessTbl columns through FieldProperty attributes and
 * inherits its lookups from TableRow. LookupNameByPID uses that inherited lookup with a SqlWhere
 * filter on the process ID column. The module and thread tables point back to a process through an
 * indexed Integer ProcessIDFK column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using System.Diagnostics;
using System.Security.Policy;

namespace Alvovio.Diag.Tables {
  /// <summary>
  /// Maps to ProcessModuleTbl.  Easy way to list down the modules for a process.
  /// </summary>
  public class ProcessModuleTbl : Table {
    /// <summary>
    /// Table name used by ToString and by every static Field property below, so renaming the table
    /// means changing only this constant.
    /// </summary>
    private const string _tableName = "ProcessModuleTbl";

    /// <summary>
    /// Called on the type, this returns the table name; the new modifier marks that this static
    /// method hides the inherited ToString rather than overriding it.
    /// </summary>
    new public static string ToString() {
      return _tableName;
    }
    /// <summary>
    /// Columns of the module table; the FieldEnum attribute on each member gives its storage type
    /// and, where present, an index.
    /// </summary>
    public enum Fields {
      /// <summary>
      /// Indexed Integer column of the same type as ProcessTbl.ProcessID_LTH, which ties each
      /// module row to a process ID.
      /// </summary>
      [FieldEnum(FieldType.Integer, FieldIndex.Index)]    ProcessIDFK,
      [FieldEnum(FieldType.Varchar)]                      ModuleName_LTH,
      /// <summary>
      /// Indexed BigInt column, the same width as the BigInt ProcessTbl.FileIdFK column.
      /// </summary>
      [FieldEnum(FieldType.BigInt, FieldIndex.Index)]     FileUidFK
    }
    public ProcessModuleTbl.Fields Columns { get; private set; }

    /// <summary>
    /// Each read constructs a new Field from the table name and the matching enum member; nothing
    /// is cached, so these accessors share no state.
    /// </summary>
    public static Field ProcessIDFK { get { return new Field(_tableName, Fields.ProcessIDFK); } }
    public static Field ModuleName_LTH { get { return new Field(_tableName, Fields.ModuleName_LTH); } }
    public static Field FileUidFK { get { return new Field(_tableName, Fields.FileUidFK); } }
  }

  /// <summary>
  /// Row type for ProcessTbl, bound to it by the TableRow type arguments, with each FieldProperty
  /// attribute naming the column a property maps to. Apart from PriorityClass, property types
  /// follow column types: Integer to int, BigInt to long, Varchar to string, Bool to Boolean,
  /// DateTime to DateTime.
  /// </summary>
  public class Process : TableRow<Process, ProcessTbl>, IGetMissingFileXRef<Process>, IGetMissingXRef<Process> {
    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.ProcessID_LTH)]
    public int ProcessId { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.ProcessName_LTH)]
    public string Name { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.MainWindowTitle_LTH)]
    public string WindowTitle { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.Bit_LTH)]
    public int Bit { get; set; }

    /// <summary>
    /// Declared long to match the BigInt FileIdFK column, which is the column
    /// LookupMissingFileXRefList passes on.
    /// </summary>
    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.FileIdFK)]
    public long FileId { get; set; }

    /// <summary>
    /// The one property bound to two columns: the Varchar PriorityClass_LTHD and the Integer
    /// PriorityClassI both feed this single ProcessPriorityClass value.
    /// </summary>
    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PriorityClass_LTHD, ProcessTbl.Fields.PriorityClassI)]
    public ProcessPriorityClass PriorityClass { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.HandleCount_LTH)]
    public int HandleCount { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.ModuleCount_LTH)]
    public int ModuleCount { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.ThreadCount_LTH)]
    public int ThreadCount { get; set; }

    /// <summary>
    /// MaxWorkingSet and MinWorkingSet are int over Integer columns, unlike the 64-bit memory sizes
    /// that follow, which are long over BigInt columns.
    /// </summary>
    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.MaxWorkingSet_LTH)]
    public int MaxWorkingSet { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.MinWorkingSet_LTH)]
    public int MinWorkingSet { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.NonpagedSystemMemorySize64_LTH)]
    public long NonpagedSystemMemorySize { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PagedMemorySize64_LTH)]
    public long PagedMemorySize { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PeakPagedMemorySize64_LTH)]
    public long PeakPagedMemorySize { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PeakVirtualMemorySize64_LTH)]
    public long PeakVirtualMemorySize { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PeakWorkingSet64_LTH)]
    public long PeakWorkingSet { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PrivateMemorySize64_LTH)]
    public long PrivateMemorySize { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.VirtualMemorySize64_LTH)]
    public long VirtualMemorySize { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.WorkingSet64_LTH)]
    public long WorkingSet { get; set; }

    /// <summary>
    /// Bound only to the Integer ProcessorAffinityI; the Varchar ProcessorAffinity_LTH column has
    /// no property on this class.
    /// </summary>
    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.ProcessorAffinityI)]
    public int ProcessorAffinityMask { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.UIResponding_LTH)]
    public Boolean IsUiResponding { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.SessionId_LTH)]
    public Int32 SessionId { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.StartTime_LTH)]
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Processor times are whole seconds held as long over BigInt columns.
    /// </summary>
    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.PrivilegedProcessorTimeSecs_LTH)]
    public long PrivilegedProcessorTimeSecs { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.TotalProcessorTimeSecs_LTH)]
    public long TotalProcessorTimeSecs { get; set; }

    [FieldProperty(typeof(ProcessTbl), ProcessTbl.Fields.UserProcessorTimeSecs_LTH)]
    public long UserProcessorTimeSecs { get; set; }

    /// <summary>
    /// Helper function to look a process up by pid.
    /// </summary>
    /// <param name="pid"></param>
    /// <returns></returns>
    public static String LookupNameByPID(Db db, int pid) {
      // Builds a filter with a single equality test and passes it to the inherited Lookup; for
      // example, a pid of 4 yields ProcessTbl.ProcessID_LTH EQ 4.
      SqlWhere where = new SqlWhere();
      where.And(ProcessTbl.ProcessID_LTH, SqlWhere.Operator.EQ, pid);
      var proc = Lookup(db, where);
      // Only the Name of the looked-up row is returned; the other columns read into it are
      // dropped.
      return proc.Name;
    }

    /// <summary>
    /// Reads no instance state. It forwards db to FsFiles.GetMissingFileXRefs, with Process and
    /// ProcessTbl as type arguments and ProcessTbl.FileIdFK as the column linking a process row to
    /// a file.
    /// </summary>
    public ICollection<Process> LookupMissingFileXRefList(Db db) { return FsFiles.GetMissingFileXRefs<Process, ProcessTbl>(db, ProcessTbl.FileIdFK); }
  }

  /// <summary>
  /// Schema for process rows. Process names every member of Fields in a FieldProperty attribute
  /// except PagedSystemMemorySize64_LTH and ProcessorAffinity_LTH.
  /// </summary>
  public class ProcessTbl : Table {
    private const string _tableName = "ProcessTbl";

    new public static string ToString() {
      return _tableName;
    }
    public enum Fields {
      /// <summary>
      /// The only indexed column of this table, and the one LookupNameByPID filters on.
      /// </summary>
      [FieldEnum(FieldType.Integer, FieldIndex.Index)]    ProcessID_LTH,
      [FieldEnum(FieldType.Varchar)]                      ProcessName_LTH,
      [FieldEnum(FieldType.Varchar)]                      MainWindowTitle_LTH,
      [FieldEnum(FieldType.Integer)]                      Bit_LTH,
      [FieldEnum(FieldType.BigInt)]                       FileIdFK,
      /// <summary>
      /// PriorityClassI and PriorityClass_LTHD form an Integer and Varchar pair that Process binds
      /// to its single PriorityClass property.
      /// </summary>
      [FieldEnum(FieldType.Integer)]                      PriorityClassI,
      [FieldEnum(FieldType.Varchar)]                      PriorityClass_LTHD,
      [FieldEnum(FieldType.Integer)]                      HandleCount_LTH,
      [FieldEnum(FieldType.Integer)]                      ModuleCount_LTH,
      [FieldEnum(FieldType.Integer)]                      ThreadCount_LTH,
      [FieldEnum(FieldType.Integer)]                      MaxWorkingSet_LTH,
      [FieldEnum(FieldType.Integer)]                      MinWorkingSet_LTH,
      [FieldEnum(FieldType.BigInt)]                       NonpagedSystemMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       PagedMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       PagedSystemMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       PeakPagedMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       PeakVirtualMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       PeakWorkingSet64_LTH,
      [FieldEnum(FieldType.BigInt)]                       PrivateMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       VirtualMemorySize64_LTH,
      [FieldEnum(FieldType.BigInt)]                       WorkingSet64_LTH,
      /// <summary>
      /// The Integer half of the affinity pair, bound to Process.ProcessorAffinityMask; its Varchar
      /// partner on the next line has no property on Process.
      /// </summary>
      [FieldEnum(FieldType.Integer)]                      ProcessorAffinityI,
      [FieldEnum(FieldType.Varchar)]                      ProcessorAffinity_LTH,
      [FieldEnum(FieldType.Bool)]                         UIResponding_LTH,
      [FieldEnum(FieldType.Integer)]                      SessionId_LTH,
      [FieldEnum(FieldType.DateTime)]                     StartTime_LTH,
      [FieldEnum(FieldType.BigInt)]                       PrivilegedProcessorTimeSecs_LTH,
      [FieldEnum(FieldType.BigInt)]                       TotalProcessorTimeSecs_LTH,
      [FieldEnum(FieldType.BigInt)]                       UserProcessorTimeSecs_LTH
    }
    public ProcessTbl.Fields Columns { get; private set; }

    /// <summary>
    /// Of these accessors, the Process helpers above use ProcessID_LTH and FileIdFK.
    /// </summary>
    public static Field ProcessID_LTH { get { return new Field(_tableName, Fields.ProcessID_LTH); } }
    public static Field ProcessName_LTH { get { return new Field(_tableName, Fields.ProcessName_LTH); } }
    public static Field MainWindowTitle_LTH { get { return new Field(_tableName, Fields.MainWindowTitle_LTH); } }
    public static Field Bit_LTH { get { return new Field(_tableName, Fields.Bit_LTH); } }
    public static Field FileIdFK { get { return new Field(_tableName, Fields.FileIdFK); } }
    public static Field PriorityClassI { get { return new Field(_tableName, Fields.PriorityClassI); } }
    public static Field PriorityClass_LTHD { get { return new Field(_tableName, Fields.PriorityClass_LTHD); } }
    public static Field HandleCount_LTH { get { return new Field(_tableName, Fields.HandleCount_LTH); } }
    public static Field ModuleCount_LTH { get { return new Field(_tableName, Fields.ModuleCount_LTH); } }
    public static Field ThreadCount_LTH { get { return new Field(_tableName, Fields.ThreadCount_LTH); } }
    public static Field MaxWorkingSet_LTH { get { return new Field(_tableName, Fields.MaxWorkingSet_LTH); } }
    public static Field MinWorkingSet_LTH { get { return new Field(_tableName, Fields.MinWorkingSet_LTH); } }
    public static Field NonpagedSystemMemorySize64_LTH { get { return new Field(_tableName, Fields.NonpagedSystemMemorySize64_LTH); } }
    public static Field PagedMemorySize64_LTH { get { return new Field(_tableName, Fields.PagedMemorySize64_LTH); } }
    public static Field PagedSystemMemorySize64_LTH { get { return new Field(_tableName, Fields.PagedSystemMemorySize64_LTH); } }
    public static Field PeakPagedMemorySize64_LTH { get { return new Field(_tableName, Fields.PeakPagedMemorySize64_LTH); } }
    public static Field PeakVirtualMemorySize64_LTH { get { return new Field(_tableName, Fields.PeakVirtualMemorySize64_LTH); } }
    public static Field PeakWorkingSet64_LTH { get { return new Field(_tableName, Fields.PeakWorkingSet64_LTH); } }
    public static Field PrivateMemorySize64_LTH { get { return new Field(_tableName, Fields.PrivateMemorySize64_LTH); } }
    public static Field VirtualMemorySize64_LTH { get { return new Field(_tableName, Fields.VirtualMemorySize64_LTH); } }
    public static Field WorkingSet64_LTH { get { return new Field(_tableName, Fields.WorkingSet64_LTH); } }
    public static Field ProcessorAffinityI { get { return new Field(_tableName, Fields.ProcessorAffinityI); } }
    public static Field ProcessorAffinity_LTH { get { return new Field(_tableName, Fields.ProcessorAffinity_LTH); } }
    public static Field UIResponding_LTH { get { return new Field(_tableName, Fields.UIResponding_LTH); } }
    public static Field SessionId_LTH { get { return new Field(_tableName, Fields.SessionId_LTH); } }
    public static Field StartTime_LTH { get { return new Field(_tableName, Fields.StartTime_LTH); } }
    public static Field PrivilegedProcessorTimeSecs_LTH { get { return new Field(_tableName, Fields.PrivilegedProcessorTimeSecs_LTH); } }
    public static Field TotalProcessorTimeSecs_LTH { get { return new Field(_tableName, Fields.TotalProcessorTimeSecs_LTH); } }
    public static Field UserProcessorTimeSecs_LTH { get { return new Field(_tableName, Fields.UserProcessorTimeSecs_LTH); } }
  }

  /// <summary>
  /// Schema for per-thread rows, linked back to a process through the indexed ProcessIDFK column.
  /// </summary>
  public class ProcessThreadTbl : Table {
    private const string _tableName = "ProcessThreadTbl";

    new public static string ToString() {
      return _tableName;
    }
    public enum Fields {
      [FieldEnum(FieldType.Integer, FieldIndex.Index)]    ProcessIDFK,
      [FieldEnum(FieldType.Integer)]                      ThreadID_LTH,
      [FieldEnum(FieldType.Integer)]                      PriorityLevelI,
      [FieldEnum(FieldType.Varchar)]                      PriorityLevel_LTHD,
      /// <summary>
      /// Processor times are BigInt second counts, matching the columns of the same names in
      /// ProcessTbl.
      /// </summary>
      [FieldEnum(FieldType.BigInt)]                       PrivilegedProcessorTimeSecs_LTH,
      [FieldEnum(FieldType.BigInt)]                       TotalProcessorTimeSecs_LTH,
      [FieldEnum(FieldType.BigInt)]                       UserProcessorTimeSecs_LTH,
      [FieldEnum(FieldType.DateTime)]                     StartTime_LTH,
      [FieldEnum(FieldType.Integer)]                      ThreadStateI,
      [FieldEnum(FieldType.Varchar)]                      ThreadState_LTHD,
      [FieldEnum(FieldType.Integer)]                      WaitReasonI,
      [FieldEnum(FieldType.Varchar)]                      WaitReason_LTHD
    }
    public ProcessThreadTbl.Fields Columns { get; private set; }

    /// <summary>
    /// As in the other tables, each read builds a new Field from this table's name and the enum
    /// member.
    /// </summary>
    public static Field ProcessIDFK { get { return new Field(_tableName, Fields.ProcessIDFK); } }
    public static Field ThreadID_LTH { get { return new Field(_tableName, Fields.ThreadID_LTH); } }
    public static Field PriorityLevelI { get { return new Field(_tableName, Fields.PriorityLevelI); } }
    public static Field PriorityLevel_LTHD { get { return new Field(_tableName, Fields.PriorityLevel_LTHD); } }
    public static Field PrivilegedProcessorTimeSecs_LTH { get { return new Field(_tableName, Fields.PrivilegedProcessorTimeSecs_LTH); } }
    public static Field TotalProcessorTimeSecs_LTH { get { return new Field(_tableName, Fields.TotalProcessorTimeSecs_LTH); } }
    public static Field UserProcessorTimeSecs_LTH { get { return new Field(_tableName, Fields.UserProcessorTimeSecs_LTH); } }
    public static Field StartTime_LTH { get { return new Field(_tableName, Fields.StartTime_LTH); } }
    public static Field ThreadStateI { get { return new Field(_tableName, Fields.ThreadStateI); } }
    public static Field ThreadState_LTHD { get { return new Field(_tableName, Fields.ThreadState_LTHD); } }
    public static Field WaitReasonI { get { return new Field(_tableName, Fields.WaitReasonI); } }
    public static Field WaitReason_LTHD { get { return new Field(_tableName, Fields.WaitReason_LTHD); } }
  }
}
