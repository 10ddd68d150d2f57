/*
 * Turns a type's readable public instance properties, or a provider's column definitions, into
 * lists of presenter objects that the caller builds. Both list builders call a factory delegate
 * once for each kept item, in source order. When there is nothing to convert, they return an empty
 * array instead of a list. DataGridColumnDefinition holds its display values (content, sort value
 * and brush) as WPF dependency properties, and its id, title and layout settings as plain
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalvoRa
{
    public class PropertyInfoEngine
    {
        /// <summary>
        /// Identity factory used by the non-generic GetProperties: each PropertyInfo is returned
        /// unchanged as its own presenter.
        /// </summary>
        static CreateUiPresenter<PropertyInfo> DefaultCreateUiPresenter = delegate( PropertyInfo prop)
        {
            return prop; 
        };

        /// <summary>
        /// Only properties with a getter reach the factory, so the result can be shorter than the
        /// capacity reserved from propArray. Example: a type with two readable properties and one
        /// set-only property yields a two-item list. With no public instance properties the result
        /// is a zero-length array, and as an IList it throws NotSupportedException on Add or
        /// Remove.
        /// </summary>
        public static IList<T> GetProperties<T>(Type type, CreateUiPresenter<T> createUiPresenter)
        {
            PropertyInfo[] propArray = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            if (propArray != null && propArray.Length > 0)
            {
                IList<T> filteredProps = new List<T>(propArray.Length);
                foreach (PropertyInfo prop in propArray)
                {
                    if (prop.CanRead)
                    {
                        filteredProps.Add(createUiPresenter(prop));
                    }
                }
                return filteredProps;
            }
            else
            {
                return new T[0];
            }
        }

        public static IList<PropertyInfo> GetProperties(Type type)
        {
            return GetProperties<PropertyInfo>(type, DefaultCreateUiPresenter);
        }

        // Generate a list of presentors based on the column definitions provided.
        public delegate T CreateUiFromDefPresenter<T>(DataGridColumnDefinition defInfo, int columnId);

        /// <summary>
        /// The factory's second argument is the definition's zero-based position in
        /// provider.ColumnDefs, so three definitions get 0, 1 and 2. A null or empty ColumnDefs
        /// gives a zero-length array, not a list.
        /// </summary>
        public static IList<T> GetColumnDefinitions<T>(IColumnDefinitionProvider provider, CreateUiFromDefPresenter<T> createUiPresenter)
        {
            IList<DataGridColumnDefinition> columnDefs = provider.ColumnDefs;

            if (columnDefs != null && columnDefs.Count > 0)
            {
                IList<T> filteredProps = new List<T>(columnDefs.Count);

                int dex=0;
                foreach (DataGridColumnDefinition colDef in columnDefs)
                {
                    filteredProps.Add(createUiPresenter(colDef, dex));
                    dex++;
                }
                return filteredProps;
            }
            else
            {
                return new T[0];
            }
        }
    }

    public class DataGridColumnDefinition : DependencyObject
    {
        /// <summary>
        /// Static initializers run in textual order, so each name field must stay above the
        /// DependencyProperty that registers with it. Registration reads the name only once, when
        /// the type is first initialized.
        /// </summary>
        public static string ContentPropertyName = "Content";
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(ContentPropertyName, typeof(string), typeof(DataGridColumnDefinition), new PropertyMetadata(null));

        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static string SortContentPropertyName = "SortContent";
        public static readonly DependencyProperty SortContentProperty =
            DependencyProperty.Register(SortContentPropertyName, typeof(object), typeof(DataGridColumnDefinition), new PropertyMetadata(null));

        public object SortContent
        {
            get { return GetValue(SortContentProperty); }
            set { SetValue(SortContentProperty, value); }
        }

        public static string ForegroundBrushPropertyName = "ForegroundBrush";
        public static readonly DependencyProperty ForegroundBrushProperty =
            DependencyProperty.Register(ForegroundBrushPropertyName, typeof(System.Windows.Media.Brush), typeof(DataGridColumnDefinition), new PropertyMetadata(null));

        public System.Windows.Media.Brush ForegroundBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(ForegroundBrushProperty); }
            set { SetValue(ForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Alignment starts as Left. SortContentIsNumber stays false, and the three dependency
        /// properties stay null until set.
        /// </summary>
        public DataGridColumnDefinition(string columnId, string headerTitle)
        {
            this.Alignment = TextAlignment.Left;
            this.ColumnId = columnId;
            this.HeaderTitle = headerTitle;
        }

        public string ColumnId { get; set; }
        public string HeaderTitle { get; set; }
        public TextAlignment Alignment { get; set; }
        public bool SortContentIsNumber { get; set; }
    }
}
