/*
 * A button whose GlyphScale dependency property, defaulting to 1, is recomputed from its Width on
 * each size change, so content bound to it scales with the button.
 */
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Custom_Controls
{
	public partial class DocumentationButton : Button
	{
		public static readonly DependencyProperty GlyphScaleProperty = DependencyProperty.Register("GlyphScale", typeof(double), typeof(DocumentationButton), new PropertyMetadata(1d));
		public double GlyphScale
		{
			get { return (double)GetValue(GlyphScaleProperty); }
			set { SetValue(GlyphScaleProperty, value); }
		}

		public DocumentationButton() : base()
		{
			InitializeComponent();
			SizeChanged += DocumentationButton_SizeChanged;
		}

		private void DocumentationButton_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// This uses the set Width, not ActualWidth. A Width of 40 gives a scale of 2, and an
			// unset Width (NaN) gives NaN.
			GlyphScale = this.Width / 20;
		}
	}
}
