using System;
using System.Collections.Generic;
using System.Linq;
using NORSANEX;
using NORSANEX.AttributedString;
using NORSANEX.Manifests;
using brireBex.Prototype;
using brireBex.Extensions;
using brireBex.Properties;

namespace brireBex.AvailabilityTable;

/// <summary>
/// Represents availability information for a named qualifier, containing a dictionary mapping each supported OS model to a value that affects how the qualifier applies to that model.
/// </summary>
public class AvailabilityItem
{
    /// <summary>
    /// Localized label text, not the raw key name; the table compares against it to find rows.
    /// </summary>
    internal string Qualifier { get; }
    /// <summary>
    /// Values are strings or booleans; a model without an entry gets no cell.
    /// </summary>
    internal Dictionary<SupportedOSes.Models, object> Values { get; }
        
    private AvailabilityItem(string qualifier, Dictionary<SupportedOSes.Models, object> values)
    {
        this.Qualifier = qualifier;
        this.Values = values;
    }

    /// <summary>
    /// Gets a list of AvailabilityItem instances for a given domain. Each item represents a named qualifier and contains a dictionary mapping supported OS models to a value that indicates the behavior of that qualifier on that model. If the domain does not specify any supported OSes, an empty list is returned.
    /// </summary>
    /// <returns>A list of AvailabilityItem instances representing the supported OS behaviors for the domain.</returns>
    public static List<AvailabilityItem> GetAvailabilityItemsForDomain(PFMDomain domain)
    {
        var supportedOSes = domain.SupportedOSes;
        if (supportedOSes == null)
        {
            return new List<AvailabilityItem>();
        }
        // AlwaysSkippable is excluded for domains and Multiple for preference keys, so each view
        // shows only its own qualifiers.
        return GetPropertyAvailabilityItems(supportedOSes, new List<string> { "AlwaysSkippable" });
    }

    /// <summary>
    /// Gets a list of AvailabilityItem instances for a given preference key. Each item represents a named qualifier and contains a dictionary mapping supported OS models to a value that indicates the behavior of that qualifier on that model.
    /// </summary>
    /// <returns>A list of AvailabilityItem instances representing the supported OS behaviors for the preference key.</returns>
    public static List<AvailabilityItem> GetAvailabilityItemsForPreferenceKey(SupportedOSes resolvedSupportedOSes)
    {
        return GetPropertyAvailabilityItems(resolvedSupportedOSes, new List<string> { "Multiple" });
    }

    /// <summary>
    /// The order here sets the row order of the table, so Introduced comes first.
    /// </summary>
    private static List<string> SupportedOSKeyName = new List<string>
    {
        "Introduced",
        "Deprecated",
        "Removed",
        "Multiple",
        "DeviceChannel",
        "UserChannel",
        "Supervised",
        "RequiresDEP",
        "UserApprovedMDM",
        "AllowManualInstall",
        "UserEnrollment",
        "AlwaysSkippable"
    };
        
    private static List<AvailabilityItem> GetPropertyAvailabilityItems(SupportedOSes supportedOSes, List<string> excludedKeyNames)
    {
        var availabilityItems = new List<AvailabilityItem>();
        
        // Create a list of all models that have an introduction defined.
        var models = new List<SupportedOSes.Models>();
        foreach (var model in supportedOSes.AllModels)
        {
            var supportedOS = supportedOSes[model];
            // Only models with a real Introduced value, neither null nor "n/a", get any value in
            // any row.
            if (supportedOS != null && supportedOS.Introduced != null && supportedOS.Introduced != "n/a")
            {
                models.Add(model);
            }
        }
        
        foreach (var name in SupportedOSKeyName.Where(name => !excludedKeyNames.Contains(name)))
        {
            var values = new Dictionary<SupportedOSes.Models, object>();

            foreach (var model in models)
            {
                var supportedOS = supportedOSes[model];
                if (supportedOS != null)
                {
                    // Use reflection to get the value of the property with the same name as the key.
                    var value = typeof(SupportedOS)?.GetProperty(name)?.GetValue(supportedOS);

                    var normalizedValue = GetNormalizedItemValue(name, value);
                    if (normalizedValue != null)
                    {
                        values[model] = normalizedValue;
                    }
                }
            }

            // Create an AvailabilityItem for this key name. UserApprovedMDM and AlwaysSkippable are only shown if at least one model has them set.
            if (values.Count > 0)
            {
                // Rows whose values are all non-true are dropped only for UserApprovedMDM and
                // AlwaysSkippable; every other row with any value is kept.
                if (values.Values.FirstOrDefault(value => value is bool flag && flag) != null ||
                    name != "UserApprovedMDM" &&
                    name != "AlwaysSkippable")
                {
                    // Set values for models that don't have a value to false for boolean properties.
                    // We do not set this value if the property is Introduced. That means that the property was never introduced to that OS, and we want to show it as "not supported".
                    if (name != "Introduced")
                    {
                        // Filling missing models with false lets boolean rows show an explicit
                        // "no" cell instead of an empty one.
                        foreach (var model in models)
                        {
                            if (!values.ContainsKey(model))
                            {
                                values[model] = false;
                            }
                        }
                    }

                    var availabilityItem = new AvailabilityItem(GetAvailabilityItemQualifier(name), values);
                    availabilityItems.Add(availabilityItem);
                }
            }
        }

        return availabilityItems;
    }

    /// <summary>
    /// Unknown keys map to an empty string.
    /// </summary>
    internal static string GetAvailabilityItemQualifier(string keyName)
    {
        return keyName switch
        {
            "Introduced" => MainStrings.Introduced_PropertyInfo_Label,
            "Deprecated" => MainStrings.Deprecated_PropertyInfo_Label,
            "Removed" => MainStrings.Removed_PropertyInfo_Label,
            "DeviceChannel" => MainStrings.DeviceChannel_PropertyInfo_Label,
            "UserChannel" => MainStrings.UserChannel_PropertyInfo_Label,
            "Supervised" => MainStrings.RequiresSupervision_PropertyInfo_Label,
            "RequiresDEP" => MainStrings.RequiresADE_PropertyInfo_Label,
            "UserApprovedMDM" => MainStrings.UserApprovedMDM_PropertyInfo_Label,
            "AllowManualInstall" => MainStrings.ManualProfileInstallation_PropertyInfo_Label,
            "SharedIPad" => MainStrings.SharedIPadBehavior_PropertyInfo_Label,
            "UserEnrollment" => MainStrings.UserEnrollmentBehavior_PropertyInfo_Label,
            "AlwaysSkippable" => MainStrings.AlwaysSkippable_PropertyInfo_Label,
            "Multiple" => MainStrings.Multiple_PropertyInfo_Label,
            _ => ""
        };
    }
        
    private static object GetNormalizedItemValue(string propertyName, object value)
    {
        switch (propertyName)
        {
            // Introduced "all" gives null, so that model gets no Introduced cell and, in the
            // table, no column.
            case "Introduced" when value is string { } stringValue && stringValue == "all":
                // We need to return null for this one because it would be very long to display "all" in the column, and we only need to indicate that the item is supported starting from the displayed OS.
                return null; // Return null for all
            case "UserEnrollment":
                if (value is UserEnrollment userEnrollment)
                {
                    // Shows the mode's display name, or null when no mode is set.
                    return userEnrollment.Mode?.DisplayName();
                }
                return null;
            case "AllowManualInstall":
                if (value is bool allowManualInstall)
                {
                    // Inverted so the row reads as a manual-installation restriction: allowing
                    // manual install shows false.
                    return !allowManualInstall;
                }
                return null;
            default:
                return value; // Return the original value for other cases
        }
    }
}
