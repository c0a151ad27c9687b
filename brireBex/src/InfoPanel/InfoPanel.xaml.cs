/*
 * Opens the bound view model's documentation URI when the hyperlink is clicked; nothing happens
 * without that view model or URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using brireBex.Extensions;
using System.Diagnostics;

namespace brireBex.InfoPanel
{
	public partial class InfoPanel : UserControl
	{
		public InfoPanel()
		{
			InitializeComponent();
		}

		private void Hyperlink_Click(object sender, System.Windows.RoutedEventArgs e)
		{

			if (this.DataContext is InfoPanelViewModel vm)
			{

				if (vm.DocumentationUri is Uri documentationUri)
				{
					// UseShellExecute lets the system's default handler open the URI.
					var procInfo = new ProcessStartInfo() {
						FileName = documentationUri.AbsoluteUri,
						UseShellExecute = true,
					};

					Process.Start(procInfo);
				}
			}
		}
	}
}
