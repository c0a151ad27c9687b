using System.Collections.Generic;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// A titled display group of a manifest's top-level keys.
    /// </summary>
    public class Group
    {
        public string Title { get; init; }
        public IEnumerable<KeySchema> KeySchemas { get; init; }
    }
}
