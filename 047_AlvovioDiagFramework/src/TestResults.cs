/*
 * Collects test results grouped by status and turns them into grid rows. Add files each result
 * under its status and merges that status into Status. After results are added,
 * FillGridWithResults adds one row per result to Grid, in status-key order. Each row has an
 * expander, a status cell, and either a linked text cell for a TestResultEx with KBs or a plain
 * text cell, with the result's child Tests grid attached.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Rdts = Alvovio.Diag.Tables.SdRptTbl;
using Alvovio.Diag.Framework.Grid;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// TestResults encapsulates the results of one test, so that we may getter-setter easily the #of good, bad test results
    /// Id is common to all the TestResults so that we may show with some CLI magic the # of bad/warning/good...
    /// Status is max of the maintained results
    /// TestResultList either gets input or aggregates test results
    /// </summary>
    public class TestResults
    {
        [XmlIgnore]
        public string Id { get; set; }
        [XmlIgnore]
        public ShGrid Grid { get; set; }
        public Rdts.StatusType Status { get; set; }
        /// <summary>
        /// Builds a new flat list on each read, ordered by status key and then by insertion order,
        /// so changes to the returned list do not reach _Results.
        /// </summary>
        public List<TestResult> TestResultList
        {
            get
            {
                var list = new List<TestResult>();
                foreach (var item in _Results)
                    list.AddRange(item.Value);

                return list;
            }
            // Appends each item through Add instead of replacing what is there, which keeps the
            // grouping and Status in step.
            set
            {
                foreach (var item in value)
                    Add(item);
            }
        }
        public bool HasResults
        {
            get { return _Results.Count > 0; }
        }

        /// <summary>
        /// The sorted keys make results come out grouped in StatusType key order; within a key,
        /// results keep the order in which they were added.
        /// </summary>
        SortedDictionary<Rdts.StatusType, List<TestResult>> _Results = new SortedDictionary<Rdts.StatusType, List<TestResult>>();
        #region ctor
        public TestResults()
        {
            // Three headers in order (expander, status, text), matching the three cells
            // CreateStatusRow adds to each row.
            Grid = new ShGrid();
            Grid.Headers.Add(new ExpanderHeader());
            Grid.Headers.Add(new StatusHeader());
            Grid.Headers.Add(new Header());
            Grid.ShowGridLines = false;
        }
        public TestResults(string id)
            : this()
        {
            Id = id;
        }
        public TestResults(string id, Rdts.StatusType status)
            : this(id)
        {
            Status = status;
        }
        #endregion

        public void Add(TestResult testResult)
        {
            if (!_Results.ContainsKey(testResult.Status))
            {
                _Results.Add(testResult.Status, new List<TestResult>());
            }

            _Results[testResult.Status].Add(testResult);
            // Status merges the new result's status rather than taking it.
            Status = Rdts.UpdateStatus(Status, testResult.Status);
        }

        // Fill the Grid with Results list
        public void FillGridWithResults()
        {
            // Rows are added without clearing Grid first, so calling this twice repeats every row.
            foreach (KeyValuePair<Rdts.StatusType, List<TestResult>> resultsContainer in _Results)
            {
                Add(resultsContainer.Value);
            }
        }

        private void Add(List<TestResult> list)
        {
            foreach (var testResult in list)
            {
                // Child tests are sorted by their status column only when they have rows.
                if (testResult.Tests != null && testResult.Tests.AreTestsPresent)
                {
                    testResult.Tests.Sort();
                }

                Grid.Rows.Add(CreateStatusRow(testResult));
            }
        }

        StatusRow CreateStatusRow(TestResult testResult)
        {
            StatusRow row = new StatusRow(testResult.Status);
            ExpanderCell expCell = new ExpanderCell();
            row.Cells.Add(expCell);
            row.Cells.Add(new StatusCell(testResult.Status));
            // A TestResultEx without Kbs gets a plain text cell.
            if (testResult is TestResultEx && (testResult as TestResultEx).Kbs != null && (testResult as TestResultEx).Kbs.Count > 0)
            {
                row.Cells.Add(CreateTextUrl(testResult as TestResultEx));
            }
            else
            {
                row.Cells.Add(CreateTextCell(testResult));
            }

            // The expander is shown only when there are child test rows to open.
            if(testResult.Tests != null && testResult.Tests.AreTestsPresent)
                expCell.IsDisplayed = true;

            return row;
        }

        #region TextUrl CreateTextUrl(TestResultEx testResult) private
        TextUrl CreateTextUrl(TestResultEx testResult)
        {
            TextUrl cell = new TextUrl(testResult.Result);
            // The result's child Tests grid hangs off the cell as its nested grid.
            cell.ShGrid = testResult.Tests;
            foreach (var kb in testResult.Kbs)
            {
                // Each KB becomes one link through ToUrl, in the order of Kbs.
                cell.Urls.Add(kb.ToUrl());
            }
            return cell;
        }
        #endregion

        TextCell CreateTextCell(TestResult testResult)
        {
            TextCell cell = new TextCell(testResult.Result);
            cell.ShGrid = testResult.Tests;

            return cell;
        }
    }
}
