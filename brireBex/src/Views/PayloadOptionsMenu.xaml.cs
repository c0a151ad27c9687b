/*
 * A context menu whose items are defined entirely in its XAML.
 */
using ViewKit;

namespace brireBex.Views
{
	public partial class PayloadOptionsMenu : ContextMenu
	{
		public PayloadOptionsMenu()
		{
			this.InitializeComponent();
		}
	}
}
