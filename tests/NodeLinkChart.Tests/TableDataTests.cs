/*
 * Checks how CsvReader fills a DataTableEx built from the PearlExample node columns, covering
 * quoting, trimming, empty and unparsable numbers, and duplicate keys.
 */
using Common.data;
using Xunit;

public class TableDataTests
{
    [Fact]
    public void CsvRowsFillTheTypedTableAndAFailingRowIsDropped()
    {
        DataTableEx table = TableReader.CreateDataTable(PearlExample.Nodes, "nodes");

        // Doubled quotes inside a quoted field become one quote, and the inner comma stays in the
        // name.
        CsvReader.AddCsvDataRowToTable("B,\"Beta, \"\"B\"\" Inc\",company,B,0,4,", table, PearlExample.Nodes);
        CsvReader.AddCsvDataRowToTable("C,Center Co  ,center,C,,,", table, PearlExample.Nodes);
        // Bad numbers keep the row: chg becomes NaN and more becomes 0.
        CsvReader.AddCsvDataRowToTable("X,Bad,company,X,x,abc,", table, PearlExample.Nodes);
        // A second row with key B yields null and is not added, so the first B keeps chg 4.
        Assert.Null(CsvReader.AddCsvDataRowToTable("B,Again,company,B,0,1,", table, PearlExample.Nodes));
        // A field opened by a quote that never closes runs to the next comma, and the fields after it keep their columns.
        CsvReader.AddCsvDataRowToTable("Q,\"Open,company,Q,1,2,", table, PearlExample.Nodes);

        Assert.Equal(4, table.Rows.Count);
        Assert.Equal(new object[] { "\"Open", "company", 2.0 }, new[] { table.Rows.Find("Q")["name"], table.Rows.Find("Q")["ntype"], table.Rows.Find("Q")["chg"] });
        Assert.Equal("Beta, \"B\" Inc", table.Rows.Find("B")["name"]);
        Assert.Equal(4.0, table.Rows.Find("B")["chg"]);
        Assert.Equal("Center Co", table.Rows.Find("C")["name"]);
        Assert.Equal(0.0, table.Rows.Find("C")["chg"]);
        Assert.Equal(0, table.Rows.Find("C")["more"]);
        Assert.Equal(0, table.Rows.Find("X")["more"]);
        Assert.True(double.IsNaN((double)table.Rows.Find("X")["chg"]));
    }
}
