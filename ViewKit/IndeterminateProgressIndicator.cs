using System.Windows.Controls;

namespace ViewKit
{
    /// <summary>
    /// A progress bar that only shows that work is going on.
    /// </summary>
    public class IndeterminateProgressIndicator : ProgressBar
    {
        public IndeterminateProgressIndicator()
        {
            IsIndeterminate = true;
            MinWidth = 100;
            MinHeight = 6;
        }
    }
}
