using System.Linq;
using System.IO;
using System.Collections.Generic;
using PlistCS;
using NORSANEX.Manifests;

namespace brireBex.Prototype
{
    /// <summary>
    /// Represents a PFM_Extended.plist file found in a version directory of a PFM repository structure
    /// </summary>
    public class PFMExtendedFile
    {
        /// <summary>
        /// Reads the path specified (which should end in a PFM_Extended.plist file) and returns a new PFMExtendedFile created from that file system content.
        /// </summary>
        public static PFMExtendedFile NewPFMExtendedFile(string path)
        {
            // Returns null for a missing file, any read error, or a root that is not a dictionary.
            if (!File.Exists(path)) { return null; }

            object readResult;
            try
            {
                readResult = Plist.readPlist(path);
            }
            catch
            {
                return null;
            }

            if (!(readResult is Dictionary<string, object> extendedDictionary)) { return null; }

            // Third-party files are converted; if conversion yields null the unconverted
            // dictionary is used instead.
            if (ThirdPartyManifest.ContainsThirdPartyExtendedMarkers(extendedDictionary))
            {
                var cydaTraExtended = ThirdPartyManifest.ConvertToCydaTra(extendedDictionary);
                if (cydaTraExtended != null)
                {
                    return new PFMExtendedFile(cydaTraExtended);
                }
            }
            return new PFMExtendedFile(extendedDictionary);
        }

        public Dictionary<string, object> pfmDictionary { get; private set; }

        /// <summary>
        /// Private, so instances come only from NewPFMExtendedFile.
        /// </summary>
        private PFMExtendedFile(Dictionary<string, object> pfmDictionary)
        {
            this.pfmDictionary = pfmDictionary;
        }
    }
}
