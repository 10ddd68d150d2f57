using System;

namespace NodeLinkChart.Visual.ClusterChart
{
	/// <summary>
	/// arguments associated with clicking on a leaf node
	/// </summary>
	public class LeafNodeClickedEventArgs:EventArgs
	{
		/// <summary>
		/// node visual of leaf node that was clicked
		/// </summary>
		public ISimpleNodeVisual NodeVisual { get; private set; }

		/// <summary>
		/// leaf node clicked
		/// </summary>
		/// <param name="nv">node visual of leaf node that was clicked</param>
		public LeafNodeClickedEventArgs(ISimpleNodeVisual nv)
		{
			// Stored as given; null is not checked.
			NodeVisual = nv;
		}

	}
}
