/*
 * Represents one heading row in the section list, keyed by a domain category, with shared static
 * rows for the configured group and the system, application and user groups. The display name
 * comes from localized strings per category. Any category without a title, such as Root, yields an
 * empty name and a collapsed row.
 */
using System;
using System.Windows;

using brireBex.Prototype;

namespace brireBex.View_Controllers {
    public class SectionGroupRow : IEquatable<SectionGroupRow> {
        static public SectionGroupRow ConfiguredGroup = new SectionGroupRow(PFMDomain.Category.Root);
        static public SectionGroupRow AvailableSystemGroup = new SectionGroupRow(PFMDomain.Category.System);
        static public SectionGroupRow AvailableApplicationGroup = new SectionGroupRow(PFMDomain.Category.Application);
        static public SectionGroupRow AvailableUserGroup = new SectionGroupRow(PFMDomain.Category.User);

        public PFMDomain.Category Category { get; private set; }

        public string Name {
            get {
                switch (Category) {
                    case PFMDomain.Category.System:
                        return Properties.MainStrings.System_SectionGroup_Title;
                    case PFMDomain.Category.Application:
                        return Properties.MainStrings.Application_SectionGroup_Title;
                    case PFMDomain.Category.User:
                        return Properties.MainStrings.User_SectionGroup_Title;
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Derived from Name on every read, so it never needs a separate update.
        /// </summary>
        public Visibility Visibility {
            get {
                if (string.IsNullOrEmpty(Name)) {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public SectionGroupRow(PFMDomain.Category category) {
            Category = category;
        }

        /// <summary>
        /// Explicit implementation, so only calls through an IEquatable&lt;SectionGroupRow&gt;
        /// reference, such as EqualityComparer&lt;SectionGroupRow&gt;.Default, compare by Category;
        /// object.Equals is not overridden here.
        /// </summary>
        bool IEquatable<SectionGroupRow>.Equals(SectionGroupRow other) {
            return Category == other.Category;
        }
    }
}
