using System;
using System.Collections.Generic;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// One domain whose manifest an update added, changed or removed.
    /// </summary>
    public class UpdateResultsItem
    {
        public enum Kinds
        {
            Added,
            Updated,
            Removed
        }

        public string Domain { get; set; }
        public string Title { get; set; }
        public Kinds Kind { get; set; }

        /// <summary>
        /// When the source manifest was last changed (UTC); null for a removed one.
        /// </summary>
        public DateTime? ModificationTime { get; set; }
    }

    /// <summary>
    /// The results of the last check of an online repository that found changes.
    /// </summary>
    public class LastUpdates
    {
        public DateTime UpdateTime { get; set; }
        public List<UpdateResultsItem> UpdateResultsItems { get; set; } = new List<UpdateResultsItem>();
    }
}
