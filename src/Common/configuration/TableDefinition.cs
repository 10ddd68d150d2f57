/*
 * Parses a tables XML fragment into TableDefinition objects, each with its list of
 * ColumnDefinition entries, and passes each named table to setConfigurationValue. parseFrag hands
 * each table element to parseTable, which hands a columns block to parseColumns, which hands each
 * column to parseColumn. Settings can come either as attributes or as child elements whose text
 * goes through the same name switch. Tables and columns that end up without a name are dropped,
 * and unknown names are reported on the console and skipped.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using System.Text;

namespace Common.configuration
{
	public class ColumnDefinition
	{
		/// <summary>
		/// The first member is 0, so StringType is the type of any new ColumnDefinition whose type
		/// is never set.
		/// </summary>
		public enum ColumnType
		{
			StringType = 0,
			IntegerType = 1,
			FloatType = 2,
			BoolType = 3,
			DateType = 4
		}

		public string name { get; set; }
		public string typeName { get; set; }
		public ColumnType type { get; set; }

		public ColumnDefinition()
		{
			name = null;
			typeName = null;
		}

		public override string ToString()
		{
			// A null name or typeName is written as empty text.
			StringBuilder sb = new StringBuilder();
			sb.Append(name).Append(" (").Append(typeName).Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Matches the name exactly and case-sensitively, and "number" maps to FloatType. Any other
		/// name, such as "String" or "text", keeps the raw name but leaves type unchanged, which is
		/// StringType for a fresh column.
		/// </summary>
		public void	SetType(string inTypeName)
		{
			typeName = inTypeName;

			if (typeName == "string")
				type = ColumnType.StringType;
			else if (typeName == "number")
				type = ColumnType.FloatType;
			else if (typeName == "integer")
				type = ColumnType.IntegerType;
			else if (typeName == "boolean")
				type = ColumnType.BoolType;
			else if (typeName == "date")
				type = ColumnType.DateType;
		}
	};

	public class TableDefinition
	{
		public string name { get; set; }
		public string primaryKeyColumn { get; set; }
		public bool isDynamic { get; set; }

		public List<ColumnDefinition> columns = new List<ColumnDefinition>();

		public TableDefinition()
		{
			name = null;
			primaryKeyColumn = null;
			isDynamic = false;
		}

		/// <summary>
		/// For a table "Prices" with key "id" and one column "px" of type "number", this yields
		/// "Table: Prices PK:id" followed by a tab-indented "px (number)" line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Table: ").Append(name);
			if (primaryKeyColumn != null)
				sb.Append(" PK:").Append(primaryKeyColumn);
			sb.AppendLine();
			foreach (ColumnDefinition column in columns)
				sb.Append("\t").AppendLine(column.ToString());
			return sb.ToString();
		}
	};

	public class TableConfig : BaseConfigurationItem
	{
		/// <summary>
		/// These are the element and attribute names the parser matches. tableName and columnName
		/// share "name" but are checked in separate switches.
		/// </summary>
		private sealed class Tables
		{
			public const string root = "tables";
			public const string table = "table";
			public const string column = "column";
			public const string columns = "columns";
			public const string tableName = "name";
			public const string primaryKeyColumn = "primarykeycolumn";
			public const string isDynamic = "isdynamic";
			public const string columnName = "name";
			public const string columnType = "type";
		}

		/// <summary>
		/// Reads forward from the reader's position and returns at the first end tag it meets.
		/// parseTable consumes everything through &lt;/table&gt;, so that end tag is normally the
		/// enclosing one. Text nodes are ignored here.
		/// </summary>
		public override void parseFrag(XmlTextReader xmlDoc)
		{
			TableDefinition tableInfo = null;

			while (xmlDoc.Read())
			{
				switch (xmlDoc.NodeType)
				{
					case XmlNodeType.Element:
						switch (xmlDoc.Name)
						{
							case Tables.table:
								tableInfo = new TableDefinition();
								parseTable(xmlDoc, tableInfo);

								// A table without a name is still read to its end but is not
								// stored.
								if (tableInfo.name != null)
									setConfigurationValue<TableDefinition>(tableInfo.name, tableInfo);
							break;
						default:
							Console.Out.WriteLine("Unknown <tables> element: " + xmlDoc.Name);
							break;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		private void parseTable(XmlTextReader xmlDoc, TableDefinition tab)
		{
			if (xmlDoc.HasAttributes)
			{
				xmlDoc.MoveToFirstAttribute();
				do
				{
					if (!parseTableAttribute(xmlDoc.Name, xmlDoc.Value, tab))
						Console.Out.WriteLine("Unknown <table> attribute: " + xmlDoc.Name);
				}
				while (xmlDoc.MoveToNextAttribute());

				// Moves the reader back from the last attribute to the element, so the next Read
				// enters the table's content.
				xmlDoc.MoveToElement();
			}

			string currentElement = null;

			while (xmlDoc.Read())
			{
				switch (xmlDoc.NodeType)
				{
					case XmlNodeType.Element:
						if (xmlDoc.Name == Tables.columns)
						{
							// parseColumns returns when it reads the closing columns tag.
							parseColumns(xmlDoc, tab);
						}
						else
						{
							// Remembers the element so the text that follows is mapped like an
							// attribute: <name>Prices</name> sets tab.name just as name="Prices"
							// does.
							currentElement = xmlDoc.Name;
						}
						break;
					case XmlNodeType.EndElement:
						if (xmlDoc.Name.Equals(Tables.table))
							return;
						break;
					case XmlNodeType.Text:
						if (!parseTableAttribute(currentElement, xmlDoc.Value, tab))
							Console.Out.WriteLine("Unknown <table> element: " + currentElement);
						break;
					case XmlNodeType.Comment:
					case XmlNodeType.Whitespace:
						break;
					default:
						Console.Out.WriteLine("Unknown <table> element: " + xmlDoc.Name);
						break;
				}
			}
		}

		private bool parseTableAttribute(string name, string val, TableDefinition tab)
		{
			switch (name)
			{
				case Tables.tableName:
					tab.name = val;
				break;
				case Tables.isDynamic:
					tab.isDynamic = ConfigUtilities.parseBoolean(val, false);
				break;
				case Tables.primaryKeyColumn:
					tab.primaryKeyColumn = val;
				break;
				default:
					// Returning false lets each caller print its own attribute or element warning.
					return false;
			}
			return true;
		}

		private void parseColumns(XmlTextReader xmlDoc, TableDefinition tab)
		{
			while (xmlDoc.Read())
			{
				switch (xmlDoc.NodeType)
				{
					case XmlNodeType.Element:
						switch (xmlDoc.Name)
						{
							case Tables.column:
								ColumnDefinition col = new ColumnDefinition();
								parseColumn(xmlDoc, col);

								if (col.name != null)
									tab.columns.Add(col);
							break;
							default:
								Console.Out.WriteLine("Unknown <columns> element: " + xmlDoc.Name);
							break;
						}
					break;
					case XmlNodeType.EndElement:
						if (xmlDoc.Name.Equals(Tables.columns))
							return;
					break;
				}
			}
		}

		private void parseColumn(XmlTextReader xmlDoc, ColumnDefinition col)
		{
			// If the column has attributes, they alone define it and the reader is left on the
			// element. Only a column without attributes has its child elements read here, up to
			// </column>.
			if (xmlDoc.HasAttributes)
			{
				xmlDoc.MoveToFirstAttribute();
				do
				{
					if (!parseColumnAttributes(xmlDoc.Name, xmlDoc.Value, col))
						Console.Out.WriteLine("Unknown <column> attribute: " + xmlDoc.Name);
				}
				while (xmlDoc.MoveToNextAttribute());

				xmlDoc.MoveToElement();
			}
			else
			{
				string currentElement = null;

				while (xmlDoc.Read())
				{
					switch (xmlDoc.NodeType)
					{
						case XmlNodeType.Element:
							currentElement = xmlDoc.Name;
						break;
						case XmlNodeType.EndElement:
							if (xmlDoc.Name.Equals(Tables.column))
								return;
						break;
						case XmlNodeType.Text:
							if (!parseColumnAttributes(currentElement, xmlDoc.Value, col))
								Console.Out.WriteLine("Unknown <column> element: " + currentElement);
						break;
						case XmlNodeType.Comment:
						case XmlNodeType.Whitespace:
						break;
						default:
							Console.Out.WriteLine("Unknown <column> element: " + xmlDoc.Name);
						break;
					}
				}
			}
		}

		private bool parseColumnAttributes(string name, string val, ColumnDefinition col)
		{
			switch (name)
			{
				case Tables.columnName:
					col.name = val;
				break;
				case Tables.columnType:
					col.SetType(val);
				break;
				default:
					return false;
			}
			return true;
		}
	}
}
