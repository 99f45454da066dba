/*
 * Times a sequence of named steps. The stopwatch starts when the timer is constructed, and each
 * Checkpoint stores the milliseconds since the previous checkpoint, or since construction for the
 * first one. ToString lists the stored steps one per line, and Report passes that list to
 * SdMessageBox.Show.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Calculates in milliseconds the elapsed time since the last checkpoint.
    /// </summary>
    public class DebugTimer {
        /// <param name="operation"> Name of the action </param>
        public void Checkpoint(string operation) {
            var current_elapsed = watch.ElapsedMilliseconds;
            // Checkpoints taken at 120 ms and 450 ms of elapsed time store 120 and 330.
            var since_last = current_elapsed - last_elapsed;
            last_elapsed = current_elapsed;
            Durations.Add(new KeyValuePair<string, long>(operation, since_last));
        }

        public override string ToString() {
            var sb = new StringBuilder();
            foreach (var kvp in Durations) {
                sb.AppendDelimited(kvp.Key + " - " + kvp.Value + " ms", Environment.NewLine);
            }
            return sb.ToString();
        }

        public void Report(string header = "") {
            // An empty header adds no blank line above the list.
            if (header != "")
                header += Environment.NewLine;
            SdMessageBox.Show(header + ToString());
        }

        private Stopwatch watch = Stopwatch.StartNew();
        private long last_elapsed = 0;
        public List<KeyValuePair<string, long>> Durations = new List<KeyValuePair<string, long>>();
    }
}
