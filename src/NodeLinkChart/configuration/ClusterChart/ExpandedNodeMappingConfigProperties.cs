namespace NodeLinkChart.configuration.ClusterChart
{

	/// <summary>
	/// All the expanded node mapping tags
	/// </summary>
	public sealed class ExpandedNodeMappingConfigProperties
	{
		public const string ExpandedMappings = "expandednodemapping";
		public const string ColumnMappings = "columnmappings";
		public const string ColumnMapping = "columnmapping";

	}
}
