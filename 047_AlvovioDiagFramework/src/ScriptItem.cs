/*
 * Defines the base item that script commands register by name in their script root. It also
 * defines a compound statement that runs its children in order and a Continue statement that
 * throws LoopContinueException. A ScriptItem can set its own IsDcAutoError flag and the script
 * root's, and it keeps a title and message for that error. Registration adds the item to the
 * root's item list, keyed by Name. The overload taking a ScriptCmd turns a failed add into a
 * logged error and a BadScript status.
 */
using System;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Reporting;
using Alvovio.Help.Globals;
using Alvovio.Help.Pings;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Framework
{
    #region ScriptItem
    public class ScriptItem
    {
        public String Name { get; set; }
        public ErrorHandling AutoError { get; set; }
        public String DcErrorMesg { get; private set; }
        public String DcErrorTitle { get; private set; }
        internal Boolean IsDcAutoError { get; private set; }
        public ProgressController ProgressController { get; set; }
        private Object Item { get; set; }

        protected virtual LogCmds LogCmds { get { return null; } }

        /// <summary>
        /// Aliases share underlying values: Auto equals ErrorNotPresent, and Nothing, Suppress,
        /// Warning and WriteStderr all equal Code. Code that compares or switches on these values
        /// cannot tell the aliases apart.
        /// </summary>
        public enum ErrorHandling
        {
            ErrorNotPresent,
            ErrorAccessing,
            Code,

            // the names the registry and product collectors use: an auto error when the item is not
            // present (Auto), or none, the collector only logs it
            Auto = ErrorNotPresent, Nothing = Code, Suppress = Code, Warning = Code, WriteStderr = Code
        }

        public ScriptItem()
        {
            this.Item = null;
            IsDcAutoError = false;
        }

        public ScriptItem(String name)
            : this()
        {
            Name = name;
        }

        public virtual void LookupFromResources(ScriptCmd scriptCmd)
        {
            return;
        }

        public void SetIsDcAutoErrorTrue(Statement statement, string errorTitle, string errMesg = "")
        {
            IsDcAutoError = true;
            // Setting the root's flag is best effort: any exception here is swallowed, and the
            // item's own flag, title and message are still set.
            try
            {
                statement.GetScriptRoot().IsDcAutoError = true;
            }
            catch (Exception)
            { }
            DcErrorTitle = errorTitle;
            DcErrorMesg = errMesg;
        }

        public void Register(Statement statement)
        {
            // An item with a null or empty Name is never added to the root's list.
            if (!String.IsNullOrEmpty(Name))
            {
                try
                {
                    // An ArgumentException from this add goes on to the caller.
                    statement.GetScriptRoot().GetScriptItemList().Add(Name, this);
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
            }
        }

        public SdCmdTbl.Status Register(ScriptCmd scriptCmd, ObjectName source, SdCmdTbl.Status inStatus)
        {
            try
            {
                // Any exception from registering, such as a duplicate name, is logged as an error
                // on the command's database and returns BadScript; otherwise inStatus passes
                // through unchanged.
                Register(scriptCmd);
            }
            catch
            {
                new SdCmdLog(source, SdCmdLogTbl.EntryType.Err, "Duplicate StatementItem Name: " + Name).Write(scriptCmd.Db);
                return SdCmdTbl.Status.BadScript;
            }
            return inStatus;
        }

        public virtual void AddNoDataTest(Reporter dataReporter)
        {
        }
    }
    #endregion

    #region CompoundCmdItem
    [ContentProperty("Statements")]
    public abstract class CompoundStatement : Statement, ICompoundStatement
    {
        public NodeCollection<IStatement> Statements { get; private set; }

        protected CompoundStatement()
            : base()
        {
            Statements = new NodeCollection<IStatement>(this);
        }

        protected CompoundStatement(INode parent)
            : base(parent)
        {
            Statements = new NodeCollection<IStatement>(this);
        }

        protected override Object OnExecute()
        {
            // Children run in collection order; an exception from any child, LoopContinueException
            // included, skips the rest and goes on to the caller.
            foreach (IStatement IStatement in Statements)
            {
                IStatement.Execute();
            }
            return null;
        }
    }

    #endregion CompoundCmdItem
    #region Continue
    public class Continue : Statement
    {
        protected override Object OnExecute()
        {
             // Both the normal and the delete-from-db paths throw, so Continue never returns a
             // value.
             throw new LoopContinueException();
        }

        protected override Object OnExecuteDeleteFromDb()
        {
            throw new LoopContinueException();
        }
    }
    #endregion
}
