/*
 * Holds the options for a load-point scan. Each of the four scan areas has a flag pair saying
 * whether it is selected and whether it has run. A list of extra files or directories to scan can
 * be added. A new LpSettings selects only the load-point area, and Clone gives an editable copy.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Smr
{
    public class LpScanBool
    {
        public bool IsSelected { get; set; }
        public bool HasRun { get; set; }

        public LpScanBool()
        {
            IsSelected = false;
            HasRun = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so HasRun starts false.
        /// </summary>
        public LpScanBool(bool isSelected) : this()
        {
            IsSelected = isSelected;
        }
    }

    public class ScanMore
    {
        public enum ScanMoreType
        {
            File,
            Directory,
            DirWithSubs
        }

        public ScanMoreType Type { get; set; }
        /// <summary>
        /// Gives a display label. DirWithSubs maps to "Directory with Subs"; the other members show
        /// their enum names.
        /// </summary>
        public string TypeStr
        {
            get
            {
                switch (Type)
                {
                    case ScanMoreType.DirWithSubs:
                        return "Directory with Subs";
                }
                return Type.ToString();
            }
        }
        public string Path { get; set; }

        public ScanMore(ScanMoreType type, string path)
        {
            Type = type;
            Path = path;
        }
    }

    public class LpSettings
    {
        public LpScanBool ScanLP { get; set; }
        public LpScanBool ScanProgramFiles { get; set; }
        public LpScanBool ScanAdditional { get; set; }
        public LpScanBool ScanProduct { get; set; }
        public List<ScanMore> ScanMoreList { get; set; }

        public LpSettings() {
            ScanMoreList = new List<ScanMore>();
            // Of the four areas, only the load-point scan is selected by default.
            ScanLP = new LpScanBool(true);
            ScanProgramFiles = new LpScanBool();
            ScanAdditional = new LpScanBool();
            ScanProduct = new LpScanBool();
        }

        public LpSettings Clone()
        {
            // The settings panel edits the clone, so the choices and the list are copied: a
            // cancelled edit leaves the source as it was.
            LpSettings clone = MemberwiseClone() as LpSettings;
            clone.ScanLP = new LpScanBool(ScanLP.IsSelected) { HasRun = ScanLP.HasRun };
            clone.ScanProgramFiles = new LpScanBool(ScanProgramFiles.IsSelected) { HasRun = ScanProgramFiles.HasRun };
            clone.ScanAdditional = new LpScanBool(ScanAdditional.IsSelected) { HasRun = ScanAdditional.HasRun };
            clone.ScanProduct = new LpScanBool(ScanProduct.IsSelected) { HasRun = ScanProduct.HasRun };
            // The new list holds the same ScanMore objects as the source. Adding or removing
            // entries in the clone leaves the source list unchanged, but a change to an entry's
            // Type or Path shows in both.
            clone.ScanMoreList = new List<ScanMore>(ScanMoreList);
            return clone;
        }
    }
}
