/*
 * Shows a window beside a chosen element, with an arrow on one edge pointing at it.
 * ShowRelativeToElement records the element and subscribes to the parent window's moves. After
 * that, load, size changes and parent moves each recompute Top and Left from the element's screen
 * position and the arrow's offset inside the window. Escape closes the popover. When
 * CloseOnDeactivate is true, losing activation also closes it, first notifying content derived
 * from PopoverWindowContent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace NORSANEX.UICustom.Popover
{
	/// <summary>
	/// Base for popover content that needs a notice before a deactivation close; the default does
	/// nothing.
	/// </summary>
	public abstract class PopoverWindowContent : UserControl
	{
		public virtual void PopoverWillClose() {  }
	}

	/// <summary>
	/// Interaction logic for PopoverWindow.xaml
	/// </summary>
	public partial class PopoverWindow
		: Window
	{
		#region properties

		public enum Edge
		{
			Left,
			Top,
			Right,
			Bottom
		}

		/// <summary>
		/// Selects the arrow element and the placement rule. Left is the default and also the
		/// fallback in positioning.
		/// </summary>
		public static readonly DependencyProperty ArrowEdgeProperty = DependencyProperty.Register ("ArrowEdge", typeof(Edge), 
            typeof(PopoverWindow), new PropertyMetadata (Edge.Left));
		
		public static readonly DependencyProperty PopoverContentProperty = DependencyProperty.Register("PopoverContent", typeof(UserControl), 
			typeof(PopoverWindow), new PropertyMetadata(null));

		/// <summary>
		/// Defaults to true, so losing activation closes the popover unless this is turned off.
		/// </summary>
		public static readonly DependencyProperty CloseOnDeactivateProperty = DependencyProperty.Register("CloseOnDeactivate",
		                                                                                                  typeof (bool),
		                                                                                                  typeof (PopoverWindow),
		                                                                                                  new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), 
			typeof(PopoverWindow), new FrameworkPropertyMetadata(new CornerRadius(5)));


		public UserControl PopoverContent
		{
			get { return (UserControl) GetValue (PopoverContentProperty); }
			set { SetValue (PopoverContentProperty, value); }
		}

		public Edge ArrowEdge
		{
			get { return (Edge) GetValue (ArrowEdgeProperty); }
			set { SetValue (ArrowEdgeProperty, value); }
		}

		public bool CloseOnDeactivate
		{
			get { return (bool)GetValue(CloseOnDeactivateProperty); }
			set { SetValue(CloseOnDeactivateProperty, value); }
		}

		public new CornerRadius CornerRadius
		{
			get { return (CornerRadius) GetValue (CornerRadiusProperty); }
			set { SetValue (CornerRadiusProperty, value); }
		}

		#endregion

		/// <summary>
		/// Element the popover points at; while it is null, positioning does nothing.
		/// </summary>
		protected FrameworkElement _RelativeElement;

		public PopoverWindow()
		{
			Loaded += _OnLoaded;
			SizeChanged += _OnSizeChanged;

			InitializeComponent();
		}

		/// <summary>
		/// Positioning here can return early if the window is not loaded yet; the Loaded handler
		/// repeats it once layout exists.
		/// </summary>
		public void ShowRelativeToElement( FrameworkElement element )
		{
			_RelativeElement = element;
			PreviewKeyDown += _PopoverWindow_PreviewKeyDown;

            if (element != null && element.Window() != null)
            {
                var parentWindow = element.Window();
                parentWindow.LocationChanged += _OnParentWindowLocationChanged;
                // Unsubscribes on close so the parent window stops calling into a closed popover.
                Closed += (s, e) => parentWindow.LocationChanged -= _OnParentWindowLocationChanged;
            }

			_UpdatePosition();

			Show();
		}

		/// <summary>
		/// Converts the element's top-left corner to device-independent units, then aligns the
		/// chosen arrow with the element. For Left, take an element at Y 100 and 40 tall, and an
		/// arrow at Y 30 inside the popover and 20 tall: Top = 100 + 20 - 30 - 10 = 80, which puts
		/// the arrow's centre at 120, the element's centre. Right and Bottom use ActualWidth and
		/// ActualHeight, which is why size changes reposition the window.
		/// </summary>
		protected void _UpdatePosition( )
		{
			// Arrow offsets from TranslatePoint are not meaningful before layout.
			if (!IsLoaded)
				return;

			if (_RelativeElement == null)
				return;

			var window = _RelativeElement.Window();
			if (window == null)
				return;
			if (window.Screen() == null)
				return;

        // Translate local point to screen (absolute position)
        var position = _RelativeElement.PointToScreen(new Point(0, 0));

        var source = PresentationSource.FromVisual(_RelativeElement.Window());
        // PointToScreen returns physical pixels, and this scales them to the units that Top and
        // Left use; for example, 150 px at 150% scaling becomes 100.
        position = source.CompositionTarget.TransformFromDevice.Transform(position);

			FrameworkElement arrow;

			Point arrowExtent;

			switch ( ArrowEdge )
			{
				case Edge.Left:
				default:
					arrow = _LeftArrow;
					arrowExtent = arrow.TranslatePoint(new Point(0.0, 0.0), this);
					Top = position.Y + _RelativeElement.ActualHeight / 2.0 - arrowExtent.Y - (arrow.ActualHeight / 2.0);
					Left = position.X + _RelativeElement.ActualWidth - (arrowExtent.X) + 2 ;
					break;

				case Edge.Top:
					arrow = _TopArrow;
					arrowExtent = arrow.TranslatePoint(new Point(0.0, 0.0), this);
					Top = position.Y + _RelativeElement.ActualHeight - (arrowExtent.Y) + 10;
					Left = position.X - arrowExtent.X - arrow.ActualWidth / 2.0 + _RelativeElement.ActualWidth / 2;
					break;

				case Edge.Right:
					arrow = _RightArrow;
					arrowExtent = arrow.TranslatePoint(new Point(0.0, 0.0), this);
					Top = position.Y - (ActualHeight / 2) + (ActualHeight - (arrowExtent.Y + arrow.ActualHeight)) -2.5;
					Left = position.X - ActualWidth - 2;
					break;


				case Edge.Bottom:
					arrow = _BottomArrow;
					arrowExtent = arrow.TranslatePoint(new Point(0.0, 0.0), this);
					Top = position.Y - ActualHeight + (ActualHeight - (arrowExtent.Y + arrow.ActualHeight)) - 10;
					Left = position.X - arrowExtent.X - arrow.ActualWidth / 2.0 + _RelativeElement.ActualWidth / 2;
					break;
			}
		}

		/// <summary>
		/// Removes itself so that any later Loaded event does not run it again.
		/// </summary>
		protected void _OnLoaded( object sender, RoutedEventArgs e )
		{
			_UpdatePosition();

			// don't need this anymore
			Loaded -= _OnLoaded;
		}

		void _PopoverWindow_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			if (e.Key == Key.Escape)
			{
                // Detached first so this close does not also take the deactivation path, which
                // would call PopoverWillClose and Close again.
                Deactivated -= _Window_OnDeactivated;
				Close();
			}
		}

		/// <summary>
		/// Content is notified before Close, and any exception from Close is discarded, so
		/// deactivation never throws.
		/// </summary>
		private void _Window_OnDeactivated( object sender, EventArgs e )
		{
			if (CloseOnDeactivate)
			{
				if (PopoverContent is PopoverWindowContent)
					((PopoverWindowContent)PopoverContent).PopoverWillClose();

                try
                {
                    Close();
                }
                catch {}
			}
		}

		private void _OnParentWindowLocationChanged( object sender, EventArgs e )
		{
			_UpdatePosition();
		}

		private void _OnSizeChanged( object sender, SizeChangedEventArgs e )
		{
			_UpdatePosition();
		}
	}
}
