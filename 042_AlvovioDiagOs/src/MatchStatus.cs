namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Overlap/containment results returned from IpAddressRange.Contains
    /// </summary>
    public struct MatchStatus
    {
        /// <summary>True iff entire range is contained within the subject</summary>
        public bool contained;
        /// <summary>True iff the given range overlaps the subject by at least one value</summary>
        public bool overlapped;

        /// <summary>Build result with where containment and overlapping are the same</summary>
        /// <param name="contained">Containment/overlapped status</param>
        public MatchStatus(bool contained)
        {
            // The single-flag form sets overlap equal to containment, for cases that are
            // all-or-nothing.
            this.contained = overlapped = contained;
        }

        /// <summary>Build from two statuses, with containment implying overlap</summary>
        /// <param name="contained">Fully contained status</param>
        /// <param name="overlapped">Partial match status</param>
        public MatchStatus(bool contained, bool overlapped)
        {
            this.contained = contained;
            // Containment forces overlap, so the pair contained true and overlapped false cannot
            // come from this constructor.
            this.overlapped = overlapped || contained;
        }

        public override string ToString()
        {
            if (contained && overlapped)
                return "Contained";
            else if (contained)     // implies !overlapped
                return "Invalid";
            else if (overlapped)    // implies !contained
                return "Overlapped";
            else
                return "Distinct";
        }
    }
}
