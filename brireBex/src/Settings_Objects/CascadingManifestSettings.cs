/*
 * A value type holding the set of platform names a manifest supports. It compares by set contents
 * and has a factory that fills the set from every Models enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static NORSANEX.Manifests.SupportedOSes;

namespace brireBex.Settings_Objects
{
    struct CascadingManifestSettings : IEquatable<CascadingManifestSettings>
    {
        public HashSet<string> supportedPlatforms;

        #region EqualityComparer

        /// <summary>
        /// Two null sets are equal through ReferenceEquals. A null set and a non-null set are never
        /// equal.
        /// </summary>
        public bool Equals(CascadingManifestSettings other)
        {
            // Compares the set contents, so two separately built sets with
            // the same platforms are equal.
            return ReferenceEquals(this.supportedPlatforms, other.supportedPlatforms)
                || (this.supportedPlatforms != null && other.supportedPlatforms != null
                    && this.supportedPlatforms.SetEquals(other.supportedPlatforms));
        }

        #endregion

        #region Static Constructors

        public static CascadingManifestSettings NewWithAllPlatforms()
        {
            // Names are lowercased with ToLower, so a member named Foo is stored as "foo" and
            // lookups must use lowercase.
            return new CascadingManifestSettings
            {
                supportedPlatforms = new HashSet<string>(
                        Enum.GetNames(typeof(Models)).ToList().ConvertAll<string>(capitalized => capitalized.ToLower()))
            };
        }

        #endregion
    }
}
