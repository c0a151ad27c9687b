/*
 * Fills a combo box with the certificates from SigningServices, shown through a template selector,
 * with the common name as the selected value. When there are no certificates, the list holds one
 * disabled item whose text is bound to NoIdentitiesText. Setting AllowNoSigning to true puts the
 * DoNotSign entry and a separator at the top of the same collection and selects that entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using brireBex.Model;
using brireBex.SigningAndEncryption;
using System;
using brireBex.Properties;

namespace brireBex.Custom_Controls
{
    public partial class SigningIdentitiesComboBox : ComboBox
    {
        /// <summary>
        /// Defaults to false, so no "do not sign" entry appears unless this is set. Each change
        /// runs OnAllowNoSigningChanged.
        /// </summary>
        public static DependencyProperty AllowNoSigningProperty = DependencyProperty.Register("AllowNoSigning", typeof(bool), typeof(SigningIdentitiesComboBox), new UIPropertyMetadata(false, OnAllowNoSigningChanged));
        public bool AllowNoSigning
        {
            get { return (bool)GetValue(AllowNoSigningProperty); }
            set { SetValue(AllowNoSigningProperty, value); }
        }

        public static DependencyProperty NoSigningTextProperty = DependencyProperty.Register("NoSigningText", typeof(string), typeof(SigningIdentitiesComboBox), new UIPropertyMetadata(MainStrings.DoNotSign_SigningIdentitiesPopUp_Label));
        public string NoSigningText
        {
            get { return (string)GetValue(NoSigningTextProperty); }
            set { SetValue(NoSigningTextProperty, value); }
        }

        /// <summary>
        /// Becomes the content of the disabled placeholder item that the constructor adds when no
        /// certificates exist.
        /// </summary>
        public static DependencyProperty NoIdentitiesTextProperty = DependencyProperty.Register("NoIdentitiesText", typeof(string), typeof(SigningIdentitiesComboBox), new UIPropertyMetadata(WindowsStrings.NoSigningIdentities_Error_Label));
        public string NoIdentitiesText
        {
            get { return (string)GetValue(NoIdentitiesTextProperty); }
            set { SetValue(NoIdentitiesTextProperty, value); }
        }

        public SigningIdentitiesComboBox()
        {
            InitializeComponent();

            ItemTemplateSelector = new SigningIdentityComboBoxDataTemplateSelector();
            // SelectedValue then gives the chosen certificate's CommonName, which is null for
            // Certificate.DoNotSign.
            SelectedValuePath = nameof(Certificate.CommonName);

            // The item type is object so the list can mix certificates, a ComboBoxItem and a
            // Separator. OnAllowNoSigningChanged only edits an ItemsSource of exactly this
            // collection type.
            ObservableCollection<object> certifcateContents;
            List<Certificate> identities = SigningServices.AllSigningCertificates();
            if (identities.Count > 0)
            {
                certifcateContents = new ObservableCollection<object>(identities);
            }
            else
            {
                ComboBoxItem id = new ComboBoxItem()
                {
                    IsEnabled = false
                };
                // The binding uses this control as its source, so a later change to
                // NoIdentitiesText also updates the placeholder.
                id.SetBinding(ContentControl.ContentProperty, new Binding() { Source = this, Path = new PropertyPath(nameof(NoIdentitiesText)) });
                certifcateContents = new ObservableCollection<object>();
                certifcateContents.Add(id);
            }
            ItemsSource = certifcateContents;
        }

        public static void OnAllowNoSigningChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // If ItemsSource has been replaced with any other kind of collection, the change is
            // ignored.
            if (o is SigningIdentitiesComboBox sicbox && sicbox.ItemsSource is ObservableCollection<object> certContents)
            {
                // The Contains check stops a second DoNotSign from being added. Setting the
                // property back to false leaves the inserted entries where they are.
                if (sicbox.AllowNoSigning && !certContents.Contains(Certificate.DoNotSign))
                {
                    certContents.Insert(0, Certificate.DoNotSign);
                    // After this, the first real entry is at index 2. With no certificates, the
                    // disabled placeholder ends up at index 2.
                    certContents.Insert(1, new Separator());
                    sicbox.SelectedIndex = 0;
                }
            }
        }
    }
}
