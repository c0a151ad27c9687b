using System.Collections.Generic;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// User-enrollment behaviour of a domain or key; Mode is null when the fragment gives none.
    /// </summary>
    public readonly record struct UserEnrollment(UserEnrollment.Modes? Mode)
    {
        public enum Modes
        {
            Allowed,
            Required,
            Forbidden,
            Ignored,
        }

        /// <summary>
        /// Reads "pfmx_mode" with the same strings as the shared-iPad fragment.
        /// </summary>
        public UserEnrollment(Dictionary<string, object> pfmFragment) : this((Modes?)new SharedIPad(pfmFragment).Mode)
        {
        }
    }
}
