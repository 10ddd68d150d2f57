/*
 * Checks DefaultGridViewComparer with two sort columns: the last one added, Item1 ascending,
 * decides first, and Item2 descending breaks ties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JalvoRa.DataGridView;
using Xunit;

public class GridSortTests
{
    [Fact]
    public void RowsSortByTheLatestColumnThenByTheEarlierOnes()
    {
        DefaultGridViewComparer sorter = new DefaultGridViewComparer();
        sorter.AddSort("Item2", ListSortDirection.Descending);
        sorter.AddSort("Item1", ListSortDirection.Ascending);
        List<Tuple<string, string>> rows = new List<Tuple<string, string>> { Tuple.Create("Lee", "Ann"), Tuple.Create("Kim", "Bo"), Tuple.Create("Lee", "Cy") };

        rows.Sort(sorter.Compare);

        // Kim sorts before Lee, and of the two Lee rows Cy comes before Ann because Item2 is
        // descending.
        Assert.Equal(new[] { "Kim Bo", "Lee Cy", "Lee Ann" }, rows.ConvertAll(row => row.Item1 + " " + row.Item2));
    }
}
