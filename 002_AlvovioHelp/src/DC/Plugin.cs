/*
 * Keeps one static registry of plugin instances for each type argument T and fills it from
 * assembly files, logging each file's outcome to the user database and optionally to a progress
 * report.
 */
namespace Alvovio.Help.DC
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Help.ProgressCmds;

/// <summary>
/// Loads one assembly file, creates every concrete type in it that is assignable to T, calls the named init
/// method on each instance and adds it to the shared list for T.
/// </summary>
public class Plugin<T>
    {
    /// <summary>
    /// Static fields of a generic class are separate for each closed type, so Plugin&lt;A&gt; and
    /// Plugin&lt;B&gt; keep different lists. All access locks on the list's SyncRoot.
    /// </summary>
    private static readonly List<T>    _PluginList   = new List<T>();
    private readonly        ProgressReport _ProgressReport;
    private readonly        string         _File;
    private readonly        string         _InitFunction;

    public Plugin(string file, string initFunction, ProgressReport progressReport)
        {
        _File           = file;
        _InitFunction   = initFunction;
        _ProgressReport = progressReport;
        }

    public static void ClearPluginList()
        {
        lock (((System.Collections.ICollection)_PluginList).SyncRoot)
            {
            _PluginList.Clear();
            }
        }

    public static IEnumerable<T> GetPluginList()
        {
        IEnumerable<T> retVal;

        lock (((System.Collections.ICollection)_PluginList).SyncRoot)
            {
#pragma warning disable 1635
            // Callers get a read-only copy, so later loads or clears do not change a list already
            // returned.
            retVal = new List<T>(_PluginList).AsReadOnly();
#pragma warning restore 1635
            }

        return retVal;
        }

    public void Load()
        {
        Load(null);
        }

    public void Load(SymThreadPool pool)
        {
        // The exception is kept and the database is opened afterwards, so both outcomes are logged
        // through the same code.
        Exception       ex       = null;
        ObjectName      source   = new ObjectName();
        string          fileName = Path.GetFileName(_File);
        
        try
            {
            LoadPlugin();
            }
        catch (Exception exception)
            {
            ex = exception;
            }

        using (Db db = Globals.UserSdb.Current.OpenDb())
            {
            if (null != ex)
                {
                DbLog.Entry(db, DbLog.EntryType.Error, source, string.Format("Plugin loading: {0}\n{1}", fileName, ex));
                ex.ReportToAlvovio(" Plugin loading: " + fileName);
                }
            else
                DbLog.Entry(db, DbLog.EntryType.Success, source, fileName);
            }
    
        // The progress report is optional; with null, only the database log records the result.
        if (null != _ProgressReport)    
            _ProgressReport.Overall.Enqueue(new Message((ex == null ? "Loaded: " : "Failed to load: ") + fileName) );
        }

    private void LoadPlugin()
        {
        Assembly assembly = VerifiedAssembly.LoadFile(_File);
        Type[]   types    = assembly.GetTypes();

        foreach (Type type in types)
            {
            if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
                {
                T    instance = (T)Activator.CreateInstance(type);
                // GetMethod finds only public methods by name; if none matches, Invoke throws, and
                // Load logs that as a failure.
                var  minfo    = instance.GetType().GetMethod(_InitFunction);

                // The argument array has one null element, so the init method must accept exactly
                // one parameter.
                minfo.Invoke(instance, new object[1]);

                lock (((System.Collections.ICollection)_PluginList).SyncRoot)
                    {
                    // Instances from earlier types in this file stay in the list even if a later
                    // type fails.
                    _PluginList.Add(instance);
                    }
                }
            }
        }
    }
}
