/*
 * Collects lowercase string constants naming the tags of expanded node configuration, such as the
 * expanded table, its columns and each column's id, display name, content and sort settings.
 */
namespace NodeLinkChart.configuration.ClusterChart
{
	/// <summary>
	/// All the Expanded node value tags
	/// </summary>
	public sealed class ExpandedNodeConfigProperties
	{
		public const string ExpandedTable = "expandedtable";
		public const string ExpandedColumns = "expandedcolumns";
		public const string Column = "column";
		public const string ColumnId = "columnid";
		public const string DisplayName = "displayname";
		public const string Content = "content";
		public const string SortColumn = "sortcolumn";
		public const string FullRow = "fullrow";
	}
}
