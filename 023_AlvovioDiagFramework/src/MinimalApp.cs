/*
 * A bare App that registers itself as App.Current when constructed, names the language database
 * file and reports the support-tool type. Title, VersionMajor and InitAppInBackground throw
 * NotSupportedException, so only members that avoid them can be used.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public sealed class MinimalApp : App
    {
        public MinimalApp()
        {
            Current = this;
        }

        public override string LangDbFileName
        {
            get { return "SdLang.SdDb"; }
        }

        public override string Title
        {
            get { throw new NotSupportedException(); }
        }

        public override string VersionMajor
        {
            get { throw new NotSupportedException(); }
        }

        public override AppType Type
        {
            get { return AppType.SupportTool; }
        }

        public override void InitAppInBackground()
        {
            throw new NotSupportedException();
        }
    }
}
