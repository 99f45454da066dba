/*
 * Deletes the database data for a list of script files, giving all of them one new scan guid. A
 * file that fails does not stop the loop, but any failure makes the method return false. An
 * OperationCanceledException from a file passes out and skips the files after it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xaml;
using System.Xml.XPath;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using System;

namespace Alvovio.Diag.Framework
{    
    public class ScriptEngineDelete
    {
        private List<DeleteScriptFile> _Files;

        public ScriptEngineDelete(List<DeleteScriptFile> files)
        {
            _Files = files;
        }

        public bool DeleteFromDb(BackgroundWorker worker)
        {
            var success = true;
            var scanGuid = SdGuid.Guid();
            foreach (DeleteScriptFile df in _Files)
            {
                if (!df.DeleteFromDb(worker, scanGuid)) success = false;
            }
            return success;
        }
    }
}
