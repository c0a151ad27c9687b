/*
 * A toggle button whose empty OnToggle means clicks never change IsChecked.
 */
using System.Windows.Controls.Primitives;

namespace brireBex.Custom_Controls {
    class NonTogglingToggleButton : ToggleButton {
        protected override void OnToggle() { }
    }
}
