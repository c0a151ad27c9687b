using System.Runtime.CompilerServices;
using System.Windows.Controls;
using BetterDP;

namespace ViewKit
{
    /// <summary>
    /// A panel base, usable as a XAML root. Get and Set back the [DP] properties of subclasses.
    /// </summary>
    public class ViewController : UserControl
    {
        protected T Get<T>([CallerMemberName] string name = null) => DP.Get<T>(this, name);

        protected void Set<T>(T value, [CallerMemberName] string name = null) => DP.Set(this, value, name);
    }
}
