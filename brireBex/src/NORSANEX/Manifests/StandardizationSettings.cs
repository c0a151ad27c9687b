using System;
using System.Collections.Generic;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// How an updating repository converts the manifests it reads into standardized ones.
    /// </summary>
    public class StandardizationSettings
    {
        public bool HidePayloadTopLevelKeys { get; set; }
        public List<Uri> IconSearchDirectories { get; set; }
        public List<string> SortOrder { get; set; }
        public bool ScrubThirdPartyPlaceholders { get; set; }
        public Uri SupportSearchDirectory { get; set; }
        public string SupportVersion { get; set; }
    }
}
