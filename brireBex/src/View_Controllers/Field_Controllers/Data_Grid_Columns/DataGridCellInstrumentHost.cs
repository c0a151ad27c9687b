/*
 * Hosts one grid cell's content and sets that content's DataContext by hand from its own. A change
 * of DataContext and a change of Content both rerun ResetContentDataContext, so the content gets
 * the right key whichever of the two is assigned last.
 */
using System.Windows;
using System.Windows.Controls;
using brireBex.Model;

namespace brireBex.View_Controllers.Field_Controllers.Data_Grid_Columns
{
    class DataGridCellInstrumentHost : ContentControl
    {
        public string BindingName { get; set; }

        public DataGridCellInstrumentHost() : base()
        {
            DataContextChanged += DataGridCellInstrumentHost_DataContextChanged;
        }

        private void DataGridCellInstrumentHost_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResetContentDataContext();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ResetContentDataContext();
        }

        void ResetContentDataContext()
        {
            if (!(Content is FrameworkElement contentElement)) return;

            // A row item that is not a PreferenceKey, including null, clears the content's
            // DataContext instead of letting it inherit that item.
            if (!(DataContext is PreferenceKey dataItemPreferenceKey))
            {
                contentElement.DataContext = null;
                return;
            }

            if (BindingName != null)
            {
                // BindingName is a path for GetPreferenceKeyByPath on the row's key. The key it
                // returns becomes the content's DataContext.
                PreferenceKey targetPreferenceKey = dataItemPreferenceKey.GetPreferenceKeyByPath(BindingName);
                contentElement.DataContext = targetPreferenceKey;
            }
            else
            {
                contentElement.DataContext = dataItemPreferenceKey;
            }
        }
    }
}
