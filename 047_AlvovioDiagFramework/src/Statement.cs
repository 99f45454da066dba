/*
 * Gives commands a public Execute and ExecuteDeleteFromDb, each forwarding to an abstract hook
 * that subclasses such as ScriptCmd implement and returning whatever the hook returns.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public abstract class Statement : CmdNode, IStatement
    {
        protected abstract object OnExecute();
        protected abstract object OnExecuteDeleteFromDb();

        protected Statement() {}
        protected Statement(INode parent) : base(parent) { }
        
        #region IStatement Members
        
        public object Execute()
        {
            return OnExecute();
        }
        
        public object ExecuteDeleteFromDb()
        {
            return OnExecuteDeleteFromDb();
        }
        #endregion
    }    
}
