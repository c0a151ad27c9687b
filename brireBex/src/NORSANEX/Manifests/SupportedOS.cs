namespace NORSANEX.Manifests
{
    /// <summary>
    /// Availability of a domain or key on one model. Introduced, Deprecated and Removed hold a
    /// version, "all" (available since the first version) or "n/a" (not available). The property
    /// names are read by reflection for the availability table.
    /// </summary>
    public sealed record SupportedOS
    {
        public string Introduced { get; init; }
        public string Deprecated { get; init; }
        public string Removed { get; init; }
        public bool? Multiple { get; init; }
        public bool? DeviceChannel { get; init; }
        public bool? UserChannel { get; init; }
        public bool? Supervised { get; init; }
        public bool? RequiresDEP { get; init; }
        public bool? UserApprovedMDM { get; init; }
        public bool? AllowManualInstall { get; init; }
        public bool? AlwaysSkippable { get; init; }
        public UserEnrollment? UserEnrollment { get; init; }
        public SharedIPad? SharedIPad { get; init; }
    }
}
