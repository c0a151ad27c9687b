/*
 * Immutable value read from a string-keyed dictionary fragment with three optional settings: a
 * mode and two channel flags. Each field becomes null when its key is missing, holds the wrong
 * type or, for the mode, has an unrecognised string. Two instances are equal only when all three
 * nullable fields match, and the hash is built from the same three values so that it agrees with
 * equality.
 */
using System;
using System.Collections.Generic;

namespace NORSANEX.Manifests
{
  //all fields are optional
  public readonly struct SharedIPad : IEquatable<SharedIPad>
  {
    public readonly SharedIPad.Modes? Mode;
    public readonly bool? DeviceChannel;
    public readonly bool? UserChannel;

        /// <summary>
        /// Lookup uses the dictionary's default case-sensitive comparer, so "Allowed" does not
        /// match and leaves Mode null.
        /// </summary>
        private static Dictionary<string, SharedIPad.Modes> modeStringsMap = new Dictionary<string, SharedIPad.Modes>
        {
            { "allowed", SharedIPad.Modes.Allowed},
            { "required", SharedIPad.Modes.Required},
            { "forbidden", SharedIPad.Modes.Forbidden},
            { "ignored", SharedIPad.Modes.Ignored}
        };

        public enum Modes
        {
            Allowed,
            Required,
            Forbidden,
            Ignored,
        }

        public SharedIPad(Dictionary<string, object> pfmFragment)
        {
            // Example: { "pfmx_mode": "required" } gives Mode = Required, while { "pfmx_mode": 1 }
            // gives null because the value is not a string.
            if (pfmFragment.TryGetValue("pfmx_mode", out var modeString) && modeString is string stringMode && modeStringsMap.TryGetValue(stringMode, out var mode))
                Mode = mode;
            else
                Mode = null;

            if (pfmFragment.TryGetValue("pfmx_device_channel", out var deviceChannel) && deviceChannel is bool boolDeviceChannel)
                DeviceChannel = boolDeviceChannel;
            else
                DeviceChannel = null;

            if (pfmFragment.TryGetValue("pfmx_user_channel", out var userChannel) && userChannel is bool boolUserChannel)
                UserChannel = boolUserChannel;
            else
                UserChannel = null;
        }

        /// <summary>
        /// Nullable comparison: null equals null, but null never equals false, so an absent flag
        /// differs from an explicit false.
        /// </summary>
        public bool Equals(SharedIPad other)
        {
            return (Mode == other.Mode) && (DeviceChannel == other.DeviceChannel) && (UserChannel == other.UserChannel);
        }

    public override bool Equals(object obj)
    {
      // A null or differently typed object returns false before the unboxing cast.
      if (!(obj is SharedIPad))
        return false;

      return Equals((SharedIPad) obj);
    }

    public override int GetHashCode()
    {
      return (Mode, DeviceChannel, UserChannel).GetHashCode();
    }

    public static bool operator ==(SharedIPad lhs, SharedIPad rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool operator !=(SharedIPad lhs, SharedIPad rhs)
    {
      return !lhs.Equals(rhs);
    }
  }
}
