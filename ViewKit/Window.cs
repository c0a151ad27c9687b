using System.Runtime.CompilerServices;
using BetterDP;

namespace ViewKit
{
    /// <summary>
    /// The kit's window base. Get and Set back the [DP] properties of subclasses.
    /// </summary>
    public class Window : System.Windows.Window
    {
        protected T Get<T>([CallerMemberName] string name = null) => DP.Get<T>(this, name);

        protected void Set<T>(T value, [CallerMemberName] string name = null) => DP.Set(this, value, name);
    }
}
