/*
 * Abstract base for toolbar controls, exposing image, title, button text, command, border flag and
 * click handler as dependency properties for XAML. Subclasses supply the actual Button. The Click
 * property is attached to that button through a property-changed callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NORSANEX.UICustom
{
	public abstract class ToolbarItem
		: UserControl
	{
		public static DependencyProperty ImageProperty = DependencyProperty.Register(
			"Image", typeof(ImageSource), typeof(ToolbarItem),
			new PropertyMetadata(null));

		/// <summary>
		/// Title and ButtonText default to an empty string rather than null.
		/// </summary>
		public static DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title", typeof(string), typeof(ToolbarItem),
			new PropertyMetadata(string.Empty));

		public static DependencyProperty ButtonTextProperty = DependencyProperty.Register(
			"ButtonText", typeof(string), typeof(ToolbarItem),
			new PropertyMetadata(string.Empty));

		/// <summary>
		/// Typed as RoutedCommand, so other ICommand implementations cannot be assigned.
		/// </summary>
		public static DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command", typeof(RoutedCommand), typeof(ToolbarItem),
			new PropertyMetadata(null));

		public static DependencyProperty CommandParameterProperty = DependencyProperty.Register(
			"CommandParameter", typeof(object), typeof(ToolbarItem),
			new PropertyMetadata(null));

		/// <summary>
		/// Defaults to true.
		/// </summary>
		public static DependencyProperty BorderedProperty = DependencyProperty.Register(
			"Bordered", typeof(bool), typeof(ToolbarItem),
			new PropertyMetadata(true));

		/// <summary>
		/// Each non-null value is added to the subclass's Button.Click when it is set. If Button is
		/// null at that moment, the handler is not attached.
		/// </summary>
		public static DependencyProperty ClickProperty = DependencyProperty.Register(
			"Click", typeof(RoutedEventHandler), typeof(ToolbarItem),
			new PropertyMetadata(
			null,
			new PropertyChangedCallback(
				delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
				{
					var i = o as ToolbarItem;
					if (i != null && i.Button != null)
					{
						if (e.NewValue != null)
							i.Button.Click += e.NewValue as RoutedEventHandler;
					}
				}
				)));

		/// <summary>
		/// Must already be non-null when Click is assigned, or the handler will not be attached.
		/// </summary>
		public abstract Button Button { get; }

		public ImageSource Image
		{
			get { return (ImageSource)GetValue( ImageProperty ); }
			set { SetValue( ImageProperty, value ); }
		}

		public string ButtonText
		{
			get { return (string)GetValue( ButtonTextProperty ); }
			set { SetValue( ButtonTextProperty, value ); }
		}

		public string Title
		{
			get { return (string)GetValue( TitleProperty ); }
			set { SetValue( TitleProperty, value ); }
		}

		public RoutedCommand Command
		{ 
			get { return (RoutedCommand)GetValue ( CommandProperty ); }
			set { SetValue( CommandProperty, value ); }
		}

		public object CommandParameter
		{ 
			get { return GetValue ( CommandParameterProperty ); }
			set { SetValue( CommandParameterProperty, value ); }
		}

		public bool Bordered
		{ 
			get { return (bool)GetValue ( BorderedProperty ); }
			set { SetValue( BorderedProperty, value ); }
		}


		public RoutedEventHandler Click
		{ 
			get { return (RoutedEventHandler)GetValue ( ClickProperty ); }
			set { SetValue( ClickProperty, value ); }
		}
	}
}
