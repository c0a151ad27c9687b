namespace NORSANEX.Manifests
{
    public class DomainIconRecord
    {
        public byte[] Data { get; init; }

        /// <summary>
        /// True for a plain two-tone icon to be tinted, false for one shown as it is.
        /// </summary>
        public bool IsTemplate { get; init; }
    }
}
