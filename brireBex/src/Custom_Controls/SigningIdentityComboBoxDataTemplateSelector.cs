/*
 * Picks a DataTemplate for each signing identity combo box item by its Kind, looking the template
 * up by resource key from the container; any other item gets null.
 */
using System.Windows;
using System.Windows.Controls;
using brireBex.View_Models;

namespace brireBex.Custom_Controls {
    public class SigningIdentityComboBoxDataTemplateSelector : DataTemplateSelector {
        /// <summary>
        /// Single instance that can be referenced instead of creating one per use.
        /// </summary>
        public static SigningIdentityComboBoxDataTemplateSelector Shared = new SigningIdentityComboBoxDataTemplateSelector();

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (!(container is FrameworkElement element)) {
                return null;
            }

            if (item is SigningIdentityComboBoxItem selectionItem) {
                string resourceKey;
                switch (selectionItem.Kind) {
                case SigningIdentityComboBoxItem.ItemKind.DoNotSign:
                    resourceKey = "DoNotSignTemplate";
                    break;
                case SigningIdentityComboBoxItem.ItemKind.NoIdentities:
                    resourceKey = "NoIdentitiesTemplate";
                    break;
                case SigningIdentityComboBoxItem.ItemKind.Separator:
                    resourceKey = "SeparatorTemplate";
                    break;
                // Any other kind uses the certificate template.
                default:
                    resourceKey = "CertificateTemplate";
                    break;
                }

                // FindResource throws when the key is not in scope; that case and a resource that
                // is not a DataTemplate both end in null.
                try {
                    if (element.FindResource(resourceKey) is DataTemplate dataTemplate) {
                        return dataTemplate;
                    }
                }
                catch {
                    // Ignore
                }
            }

            return null;
        }
    }
}
