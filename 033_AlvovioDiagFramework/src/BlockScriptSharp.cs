/*
 * A flow-document block that holds one ScriptSharp instance and passes its Code and both DLL list
 * properties straight through to it. The script runs with no arguments whenever the block's Loaded
 * event fires, so Code and the DLL lists must be set before the block is loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    /**
     * Embeds C# code in a flow doc.
     */

    public class BlockScriptSharp : System.Windows.Documents.Block

    {

        private ScriptSharp _ScriptSharp = new ScriptSharp();

        public BlockScriptSharp()

        {

            this.Loaded += new RoutedEventHandler(Script_Loaded);

        }

        public string Code

        {

            get { return _ScriptSharp.Code; }

            set { _ScriptSharp.Code = value; }

        }

        public List<string> DllsNet

        {

            get { return _ScriptSharp.DllsNet; }

            set { _ScriptSharp.DllsNet = value; }

        }

        public List<string> DllsBrileRo

        {

            get { return _ScriptSharp.DllsBrileRo; }

            set { _ScriptSharp.DllsBrileRo = value; }

        }

        private void Script_Loaded(object sender, RoutedEventArgs e)

        {

            // Runs with an empty argument array; the handler is never detached, so the script runs
            // again each time Loaded fires.
            _ScriptSharp.Run(new object[0]);

        }

    }

}
