using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Common.configuration;
using Common.data;
using NodeLinkChart.configuration;
using NodeLinkChart.Model;

/// <summary>
/// The example pearl chart's graph: its graphdata configuration and its node and link tables,
/// filled from examples/ and joined by a RootModel as the controller joins them.
/// </summary>
class PearlExample
{
    public static readonly TableDefinition Nodes = Definition("nodes", "id", "id:string", "name:string", "ntype:string", "lookup:string", "more:integer", "chg:number", "side:string");
    public static readonly TableDefinition Links = Definition("links", null, "lid:string", "src:string", "dst:string", "ord:integer", "ltype:string");

    public readonly RootConfiguration Configuration = new RootConfiguration();
    public readonly DataSet DataSet = new DataSet();
    public readonly RootModel Root;

    /// <summary>
    /// The example's graphdata section inside a configuration of its own.
    /// </summary>
    public static readonly string GraphConfiguration = "<bworld><nodelinkchart name=\"main\">"
        + ExampleXml("example_pearl_config.xml").SelectSingleNode("//graphdata").OuterXml
        + "</nodelinkchart></bworld>";

    public PearlExample(bool linksInReverse = false)
    {
        Configuration.updateConfiguration(GraphConfiguration);
        Root = new RootModel("main", DataSet, (NodeLinkConfig)Configuration.getConfigurationItems()["nodelinkchart"], null, null);
        XmlDocument data = ExampleXml("example_pearl_data.xml");
        DataSet.Tables.Add(Table(Nodes, Rows(data, "nodes")));
        IEnumerable<string> links = Rows(data, "links");
        DataSet.Tables.Add(Table(Links, linksInReverse ? links.Reverse() : links));
    }

    public INodeModel Node(string id)
    {
        return (INodeModel)Root.NLModel.getElement(id, true);
    }

    public static string[] Targets(INodeModel node)
    {
        return node.getOutLinks().Select(link => link.getTargetNode().getKey()).ToArray();
    }

    /// <summary>
    /// Appends rows to a table of the DataSet as one batch, as a data reply in "add" mode does.
    /// </summary>
    public void Add(TableDefinition definition, params string[] rows)
    {
        DataTableEx table = (DataTableEx)DataSet.Tables[definition.name];
        table.StartAddingRows();
        foreach (string row in rows)
            CsvReader.AddCsvDataRowToTable(row, table, definition);
        table.DoneAddingRows();
    }

    public static XmlDocument ExampleXml(string file)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(System.IO.Path.Combine("examples", file));
        return doc;
    }

    public static IEnumerable<string> Rows(XmlDocument data, string table)
    {
        return data.SelectNodes("/data/tables/table[tablename='" + table + "']/rows/row").Cast<XmlNode>().Select(row => row.InnerText);
    }

    public static DataTableEx Table(TableDefinition definition, IEnumerable<string> rows)
    {
        DataTableEx table = TableReader.CreateDataTable(definition, definition.name);
        foreach (string row in rows)
            CsvReader.AddCsvDataRowToTable(row, table, definition);
        return table;
    }

    /// <summary>
    /// A table definition as the tables configuration gives it; columns are "name:type".
    /// </summary>
    private static TableDefinition Definition(string name, string key, params string[] columns)
    {
        TableDefinition definition = new TableDefinition { name = name, primaryKeyColumn = key };
        foreach (string column in columns)
        {
            ColumnDefinition col = new ColumnDefinition { name = column.Split(':')[0] };
            col.SetType(column.Split(':')[1]);
            definition.columns.Add(col);
        }
        return definition;
    }
}
