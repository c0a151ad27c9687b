/*
 * Maps UserEnrollment and SharedIPad mode enums to fixed English labels for display, and returns
 * null for any value outside the four named modes. AvailabilityItem uses the user-enrollment
 * variant for its table values, where a null label is treated like an unset value.
 */
using NORSANEX.Manifests;

namespace brireBex.Extensions;

/// <summary>
/// Internal extensions to provide display names for string enums.
/// </summary>
internal static class DisplayNameExtensions
{
    internal static string DisplayName(this UserEnrollment.Modes mode)
    {
        return mode switch
        {
            UserEnrollment.Modes.Allowed => "Allowed",
            UserEnrollment.Modes.Required => "Required",
            UserEnrollment.Modes.Forbidden => "Forbidden",
            UserEnrollment.Modes.Ignored => "Ignored",
            _ => null
        };
    }

    internal static string DisplayName(this SharedIPad.Modes mode)
    {
        return mode switch
        {
            SharedIPad.Modes.Allowed => "Allowed",
            SharedIPad.Modes.Forbidden => "Forbidden",
            SharedIPad.Modes.Ignored => "Ignored",
            SharedIPad.Modes.Required => "Required",
            _ => null
        };
    }
}
