/*
 * Combo box that lists the signing certificates returned by SigningServices and picks a template
 * for each one through the selector class below. With no certificates, the list holds a single
 * disabled item whose text is bound to NoIdentitiesText. Turning AllowNoSigning on puts the
 * Certificate.DoNotSign sentinel and a separator at the top and selects it. The insert works
 * because the constructor always installs an ObservableCollection<object> as ItemsSource.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using brireBex.Model;
using brireBex.Properties;
using brireBex.SigningAndEncryption;

namespace brireBex.View_Controllers.Custom_Controls
{
  public class SigningIdentityComboBoxDataTemplateSelector : DataTemplateSelector
  {
    /// <summary>
    /// Returns null for containers that are not FrameworkElements and for items that are not
    /// Certificates, such as the separator or the disabled placeholder, so those keep default
    /// rendering.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      var element = container as FrameworkElement;

      if (element == null) return null;

      if (item is Certificate)
      {
        // Reference comparison against the shared sentinel picks the do-not-sign template.
        if (item == Certificate.DoNotSign)
          return element.FindResource("DoNotSignDataTemplate") as DataTemplate;
        return element.FindResource("CertificateDataTemplate") as DataTemplate;
      }

      return null;
    }
  }

  /// <summary>
  ///   Interaction logic for SigningIdentitiesComboBox.xaml
  /// </summary>
  public partial class SigningIdentitiesComboBox : ComboBox
  {
    public static DependencyProperty AllowNoSigningProperty = DependencyProperty.Register(nameof(AllowNoSigning),
      typeof(bool), typeof(SigningIdentitiesComboBox),
      new UIPropertyMetadata(false, OnAllowNoSigningChanged));

    public static DependencyProperty NoSigningTextProperty = DependencyProperty.Register(nameof(NoSigningText),
      typeof(string), typeof(SigningIdentitiesComboBox),
      new UIPropertyMetadata(MainStrings.DoNotSign_SigningIdentitiesPopUp_Label));

    public static DependencyProperty NoIdentitiesTextProperty = DependencyProperty.Register(
      nameof(NoIdentitiesText),
      typeof(string), typeof(SigningIdentitiesComboBox),
      new UIPropertyMetadata(WindowsStrings.NoSigningIdentities_Error_Label));

    public SigningIdentitiesComboBox()
    {
      InitializeComponent();

      ItemTemplateSelector = new SigningIdentityComboBoxDataTemplateSelector();
      // SelectedValue therefore yields the chosen certificate's CommonName.
      SelectedValuePath = "CommonName";

      ObservableCollection<object> itemsSource;
      var certs = SigningServices.AllSigningCertificates();
      if (certs.Count > 0)
      {
        itemsSource = new ObservableCollection<object>(certs);
      }
      else
      {
        var noIdentitiesItem = new ComboBoxItem
        {
          IsEnabled = false
        };
        // Binding to this control, rather than copying the string, lets a later change to
        // NoIdentitiesText update the placeholder.
        noIdentitiesItem.SetBinding(ContentProperty, new Binding
        {
          Source = this,
          Path = new PropertyPath("NoIdentitiesText")
        });
        itemsSource = new ObservableCollection<object>();
        itemsSource.Add(noIdentitiesItem);
      }

      ItemsSource = itemsSource;
    }

    public bool AllowNoSigning
    {
      get => (bool) GetValue(AllowNoSigningProperty);
      set => SetValue(AllowNoSigningProperty, value);
    }

    public string NoSigningText
    {
      get => (string) GetValue(NoSigningTextProperty);
      set => SetValue(NoSigningTextProperty, value);
    }

    public string NoIdentitiesText
    {
      get => (string) GetValue(NoIdentitiesTextProperty);
      set => SetValue(NoIdentitiesTextProperty, value);
    }

    public static void OnAllowNoSigningChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      // The Contains check stops a second pair from being inserted if the property is turned on
      // again. Turning it off does not remove the pair. Because the default is false, only a
      // change to true triggers the insert.
      if (o is SigningIdentitiesComboBox s && s.ItemsSource is ObservableCollection<object> items &&
          s.AllowNoSigning && !items.Contains(Certificate.DoNotSign))
      {
        items.Insert(0, Certificate.DoNotSign);
        // Index 1 places the separator between the sentinel and the first certificate.
        items.Insert(1, new Separator());
        s.SelectedIndex = 0;
      }
    }
  }
}
