using System;

namespace System.Windows
{
    #region Enums

    /// <summary>
    /// Functions performed by the EnumerationCallback to affect enumeration.
    /// This enumeration has the FlagsAttribute applied so that return results can be combined and tested with
    /// bit masks. Production callers should only ever return one setting uncombined (most often trivial
    /// True/False, or SkipDescendants). Testing with masks is for assertion validation in debug builds.
    /// </summary>
    [Flags]
    public enum FilterPredicateResult
    {
        /// <summary>
        /// Do not return this entry to the caller.
        /// </summary>
        SkipEntry = 0,

        /// <summary>
        /// Return this entry to the caller.
        /// </summary>
        KeepEntry = 1,

        /// <summary>
        /// Stop calling this callback and walking the tree.
        /// </summary>
        Stop = 0x10,

        /// <summary>
        /// Return the entry that we've already found to the caller.
        /// </summary>
        KeepEntryAndStop = KeepEntry | Stop,
    }


    /// <summary>
    /// Return values for Action callbacks (as opposed to predicates)
    /// </summary>
    public enum ContinueCallbackResult
    {
        /// <summary>
        /// An error occurred in the callback
        /// </summary>
        Error,
        /// <summary>
        /// Stop enumerating; return from EnumerateTree.
        /// </summary>
        Stop,
        /// <summary>
        /// Keep enumerating.
        /// </summary>
        Continue,
    }
    #endregion
}
