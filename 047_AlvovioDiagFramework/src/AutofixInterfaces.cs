using System;
using System.Collections.Generic;
using Alvovio.Help;
using Alvovio.Help.AutoFix;
using Alvovio.Help.UI;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Defines new operations on top of what IReporter provides, where these operations are specifc to reporters that could support various fixing utilities
    /// </summary>
    public abstract class ReporterWithAutofix : Reporter, IReporterWithAutofix
    {
        /// <summary>
        /// Defines the operations that need to be filled by the derived class if response of this can change during runtime or can't be decided at init phase
        /// </summary>
        protected internal abstract bool CanFixNow { get; }

        /// <summary>
        /// Identifies the fix this reporter offers; each derived reporter supplies its own value.
        /// </summary>
        public abstract String AutofixId { get; }

        /// <summary>
        /// A fix is offered only when the shared autofix check passes and the derived class also
        /// reports it can fix at this moment.
        /// </summary>
        public virtual Boolean CanFix { get { return AutofixUtils.CanFix(this) && CanFixNow; } }

        /// <summary>
        /// Null unless a derived class names an assembly that holds the fix.
        /// </summary>
        public virtual String AutofixDll
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Defines new operations on top of what IParameterizedReporter provides, where these operations are specifc to reporters that could support various fixing utilities
    /// </summary>
    public abstract class ParameterizedReporterWithAutofix : ParameterizedReporter, IReporterWithAutofix
    {
        /// <summary>
        /// Defines the operations that need to be filled by the derived class if response of this can change during runtime or can't be decided at init phase
        /// </summary>
        protected internal abstract bool CanFixNow { get; }

        public abstract String AutofixId { get; }

        /// <summary>
        /// Same rule as the non-parameterized base, but not virtual here, so derived classes cannot
        /// widen or narrow it.
        /// </summary>
        public Boolean CanFix { get { return AutofixUtils.CanFix(this) && CanFixNow; } }

        public virtual String AutofixDll
        {
            get
            {
                return null;
            }
        }
    }
    #region AutoFix2.0 / ScriptEngine Interfaces
    /// <summary>
    /// Defines new operations on top of what IReporter provides, where these operations are specifc to reporters that could support various fixing utilities
    /// </summary>
    public abstract class ReporterWithAutofix2 : Reporter, IReporterWithAutofix, IReporterWithAutofixActions
    {
        public abstract String AutofixId { get; }

        public abstract String AutofixDll { get; }

        /// <summary>
        /// Derived classes may narrow this per run; CanFix below reads only the feature switch, not
        /// this property.
        /// </summary>
        protected virtual bool CanFixNow { get { return AutofixUtils.IsAutofixFeatureEnabled; } }

        /// <summary>
        /// Depends only on whether the autofix feature is enabled, so reporters of this kind cannot
        /// veto a fix through CanFix.
        /// </summary>
        public Boolean CanFix { get { return AutofixUtils.IsAutofixFeatureEnabled; } }

        public virtual ICollection<IDebugActionItem> AutofixActions
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Binds a reporter to one Autofix2 type so the fix id and the assembly to load both follow
    /// from T.
    /// </summary>
    public abstract class ReporterWithAutofix2<T> : ReporterWithAutofix2 where T : Autofix2
    {
        /// <summary>
        /// The full type name of T is the fix id, so renaming or moving T changes the id.
        /// </summary>
        public sealed override string AutofixId
        {
            get { return typeof(T).FullName; }
        }

        /// <summary>
        /// File name of the module holding T, without a path, for example a name ending in ".dll".
        /// </summary>
        public sealed override string AutofixDll
        {
            get{ return typeof(T).Assembly.ManifestModule.Name; }
        }

        /// <summary>
        /// If the reporter is done and if the parent is generic or missing then it should be registered
        /// </summary>
        protected virtual bool IsReporterRegisterable
        {
            get
            {
                // A null or generic base type means T derives straight from a generic fix base
                // rather than from another concrete fix.
                var baseType = typeof (T).BaseType;
                // Only Info or NA count as done; any other status keeps the reporter unregistered.
                var isReporterDone = (Status == SdRptTbl.StatusType.Info || Status == SdRptTbl.StatusType.NA);
                return isReporterDone && (baseType == null || baseType.IsGenericType);
            }
        }

        /// <summary>
        /// Registration happens before base.Done so the factory holds the reporter by the time
        /// completion is processed.
        /// </summary>
        protected override void Done(SdCmdTbl.Status status)
        {
            if (IsReporterRegisterable)
            {
                SdFactory.Register(this);
            }
            base.Done(status);
        }

        /// <summary>
        /// Removes the instance from the factory first, so no registered reporter outlives its
        /// deleted rows.
        /// </summary>
        protected override object OnExecuteDeleteFromDb()
        {
            SdFactory.ClearInstance(this);
            return base.OnExecuteDeleteFromDb();
        }
    }
    #endregion
}
