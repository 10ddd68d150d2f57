/*
 * Orders grid rows for expanded cluster-chart nodes across several sort columns. For each column
 * from GetSortColumnList, a direction of 1 or -1 comes from _sortingColumns, and the first column
 * giving a non-zero result decides the order. Integer columns index each row's ColumnDefs, while
 * string columns name an int property that is read by reflection from ExpandedNodeModel.
 */
using System;
using System.Windows.Controls;
using JalvoRa;
using JalvoRa.DataGridView;

namespace NodeLinkChart.Model.ClusterChart
{
    class ExpandedNodeSort : GridViewCustomMultiComparer
    {
        public override int Compare(object x, object y)
        {
            int result = 0;
            IColumnDefinitionProvider dpx = x as IColumnDefinitionProvider;
            IColumnDefinitionProvider dpy = y as IColumnDefinitionProvider;

#pragma warning disable 612,618
            // Rows that provide no column definitions sort before rows that do, and two such rows
            // compare equal.
            if (dpx == null)
            {
                if (dpy == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (dpy == null)
                {
                    return 1;
                }
            }

            foreach (object column in GetSortColumnList())
            {
                // A stored value of 0 keeps ascending order; any other value reverses every result
                // for this column.
                int direction = (int)_sortingColumns[column] == 0 ? 1 : -1;
                int? firebirdSortColumnIndex = column as int?;
                if (firebirdSortColumnIndex == null)
                {
                    // check if str
                    if (column is string)
                    {
                        ExpandedNodeModel nodex = x as ExpandedNodeModel;
                        ExpandedNodeModel nodey = y as ExpandedNodeModel;
                        // The named property is looked up on the runtime type; if either value is
                        // not an int, the column is skipped and the next one is tried.
                        int? ix = nodex.GetType().GetProperty(column as string).GetValue(nodex, null) as int?;
                        int? iy = nodey.GetType().GetProperty(column as string).GetValue(nodey, null) as int?;
                        if (ix != null && iy != null)
                        {
                            // Returns here even when the values are equal, so a tie on this column
                            // yields 0 without consulting later columns.
                            return (direction * (ix < iy ? -1 : (ix == iy) ? 0 : 1));
                        }
                        continue;
                    }
                    continue;
                }

                // A row whose ColumnDefs is too short for the index lacks that column; with
                // direction 1, index 4, x holding 3 definitions and y holding 5, the result is -1.
                if (firebirdSortColumnIndex >= dpx.ColumnDefs.Count)
                {
                    if (firebirdSortColumnIndex >= dpy.ColumnDefs.Count)
                    {
                        // both pulse informations, don't compare
                        continue;
                    }

                    // indicates that y will be more to the top
                    return -1 * direction;

                } 
                else {
                    if (firebirdSortColumnIndex >= dpy.ColumnDefs.Count)
                    {

                        // x will be above y
                        return 1 * direction;
                    }
                }

                
                DataGridColumnDefinition cdx = dpx.ColumnDefs[firebirdSortColumnIndex ?? default(int)];
                DataGridColumnDefinition cdy = dpy.ColumnDefs[firebirdSortColumnIndex ?? default(int)];

                // x's definition alone picks the kind of comparison: text Content when SortContent
                // is null, numeric when flagged, otherwise SortContent converted to strings.
                if (cdx.SortContent == null)
                {
                    result = 
                        direction * string.Compare(cdx.Content, cdy.Content);
                }
                else if (cdx.SortContentIsNumber)
                {
                    double l, r;
                    // SortContent values that are not doubles count as 0.
                    l = (cdx.SortContent as double?) ?? 0;
                    r = (cdy.SortContent as double?) ?? 0;
                    result =
                        direction * (l < r ? -1 : (l == r) ? 0 : 1);
                }
                else
                {
                    result =
                        direction * string.Compare(Convert.ToString(cdx.SortContent), Convert.ToString(cdy.SortContent));
                }

                if (result != 0)
                    break;
            }

            return result;
                
        }
    }
    
    
}
