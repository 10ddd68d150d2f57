using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JalvoRa.DataGridView
{
    /// <summary>
    /// A grid column that can be switched off: disabling it keeps its last width and shows it
    /// 0 wide, enabling it restores that width. Each switch is announced through PropertyChanged
    /// as "IsEnabled", which the grid turns into a ColumnStateChange.
    /// </summary>
    public class DataGridViewColumn : GridViewColumn
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(DataGridViewColumn),
                                        new PropertyMetadata(true, OnIsEnabledChanged));

        private double _lastWidth = double.NaN;

        public DataGridViewColumn()
        {
        }

        /// <summary>
        /// The sort key is what the grid's sorter takes: a property name of the row items, or the
        /// index of a column definition.
        /// </summary>
        public DataGridViewColumn(string header, object sortProperty)
        {
            Header = header;
            SortProperty = sortProperty;
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public object SortProperty { get; set; }

        public bool IsDefaultSortColumn { get; set; }

        /// <summary>
        /// The column's own change notification, open to subscribers on the column itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { ((INotifyPropertyChanged)this).PropertyChanged += value; }
            remove { ((INotifyPropertyChanged)this).PropertyChanged -= value; }
        }

        /// <summary>
        /// Remembers the current width, which enabling the column restores.
        /// </summary>
        protected void SetLastWidth()
        {
            _lastWidth = Width;
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridViewColumn column = (DataGridViewColumn)d;
            if ((bool)e.NewValue)
            {
                column.Width = column._lastWidth;
            }
            else
            {
                column.SetLastWidth();
                column.Width = 0;
            }
            column.OnPropertyChanged(new PropertyChangedEventArgs(IsEnabledProperty.Name));
        }

        public static bool IsEnabledPropertyChanged(PropertyChangedEventArgs e)
        {
            return e.PropertyName == IsEnabledProperty.Name;
        }

        public static ColumnStateChangeAction GetActionFromPropertyChanged(DataGridViewColumn column, PropertyChangedEventArgs e)
        {
            return column.IsEnabled ? ColumnStateChangeAction.Enabled : ColumnStateChangeAction.Disabled;
        }
    }
}
