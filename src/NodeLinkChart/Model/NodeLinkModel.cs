using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using NodeLinkChart.configuration;

namespace NodeLinkChart.Model
{
    /// <summary>
    /// Holds node and link models keyed by id, built from a node table and a link table described
    /// by their definitions. Links are wired to nodes by their start and end node ids, and later
    /// rows can be appended through addingMoreData.
    /// </summary>
    class NodeLinkModel : INodeLinkModel
    {
        private NodeTableDefinition _nodeDef;
        private DataTable _nodeTable;
        private LinkTableDefinition _linkDef;
        private DataTable _linkTable;

        private Dictionary<string, NodeModel> _nodeModels;
        private Dictionary<string, LinkModel> _linkModels;

        // Row of the last link seen on the initial build 
        // When adding more links we check from the _lastLInkRow
        // Since Reference data, link rows will be added in sorted order
        private int _lastLinkRow = -1;
        /// <summary>
        /// Index of the last node row already turned into a model, or -1 before any build;
        /// addingMoreData reads only the rows after it.
        /// </summary>
        private int _lastNodeRow = -1;

        public NodeLinkModel(NodeTableDefinition nodeDefIn, DataTable nodeTableIn, LinkTableDefinition linkDefIn, DataTable linkTableIn)
        {
            _nodeDef = nodeDefIn;
            _nodeTable = nodeTableIn;

            _linkDef = linkDefIn;
            _linkTable = linkTableIn;

            // Nodes must be built before links are wired, because buildGraph resolves each link's
            // endpoints through _nodeModels.
            rebuild();
        }

        private void rebuild()
        {
            buildNodeModels();
            buildLinkModels();
            // False because this is the initial build, so MoreDataCount on the source nodes stays
            // as read from the table.
            if (_nodeModels != null && _linkModels != null)
            {
                buildGraph(_linkModels, false);
            }
        }

        private void buildNodeModels()
        {
            // With no table or definition, _nodeModels stays null; addingMoreData then returns
            // false, rebuild skips buildGraph, and getElement would fail if it were reached.
            if (_nodeTable == null || _nodeDef == null)
            {
                return;
            }

            _nodeModels = new Dictionary<string, NodeModel>();
            // Passing the full row count covers every row; the loop also stops at the table end.
            buildNodes(_nodeModels, 0, _nodeTable.Rows.Count);

            // Keep track of the last row seen during the initial build so we only add new nodes during a building more data event
            _lastNodeRow = _nodeTable.Rows.Count - 1;
        }

        private void buildNodes(Dictionary<string, NodeModel> nodeModels, int startIndex, int count)
        {

            // A start index past the last row means there is nothing new to read, for example a
            // more-data call where no node rows were added.
            if (startIndex >= _nodeTable.Rows.Count)
            {
                return;
            }

            // Need an id
            string nodeIdColumnId = null;
            _nodeDef.getConfigurationValue("nodeid", out nodeIdColumnId);
            // Without a configured id column no node can be keyed, so no rows are read.
            if (nodeIdColumnId == null)
            {
                return;
            }

            string nodeNameColumnId = null;
            _nodeDef.getConfigurationValue("nodename", out nodeNameColumnId);
            string nodeTypeColumnId = null;
            _nodeDef.getConfigurationValue("nodetype", out nodeTypeColumnId);
            string lookupColumnId = null;
            _nodeDef.getConfigurationValue("lookupid", out lookupColumnId);
            string moreDataCountColId = null;
            _nodeDef.getConfigurationValue("moredatacount", out moreDataCountColId);

            // Need an id
            DataColumn nodeIdColumn = null;
            if (_nodeTable.Columns.Contains(nodeIdColumnId))
            {
                nodeIdColumn = _nodeTable.Columns[nodeIdColumnId];
            }
            else
            {
                return;
            }

            DataColumn nodeNameColumn = null;
            // Sometimes the node name column does not exist
            // In that case we use a node name = node id
            if (nodeNameColumnId != null && _nodeTable.Columns.Contains(nodeNameColumnId))
            {
                nodeNameColumn = _nodeTable.Columns[nodeNameColumnId];
            }

            DataColumn nodeTypeColumn = null;
            if (nodeTypeColumnId != null && _nodeTable.Columns.Contains(nodeTypeColumnId))
            {
                nodeTypeColumn = _nodeTable.Columns[nodeTypeColumnId];
            }

            DataColumn lookupColumn = null;
            if (lookupColumnId != null && _nodeTable.Columns.Contains(lookupColumnId))
            {
                lookupColumn = _nodeTable.Columns[lookupColumnId];
            }

            DataColumn moreDataCountColumn = null;
            if(moreDataCountColId != null && _nodeTable.Columns.Contains(moreDataCountColId))
            {
                moreDataCountColumn = _nodeTable.Columns[moreDataCountColId];
            }
            

            // The loop stops at whichever comes first, startIndex + count or the real row count,
            // so an oversized count cannot index past the table.
            for (int ii = startIndex; ii < startIndex + count && ii < _nodeTable.Rows.Count; ++ii)
            {
                DataRow row = _nodeTable.Rows[ii];
                int rowIndex = _nodeTable.Rows.IndexOf(row);
                // Create the model objects and add to map
                NodeModel node = new NodeModel(rowIndex, row, nodeIdColumn, nodeNameColumn, nodeTypeColumn, lookupColumn, moreDataCountColumn);

                // Rows with an empty id are skipped and never reach the dictionary.
                if (node.Id.Length <= 0)
                {
                    continue;
                }

                // Add throws on a duplicate id; the first row with that id is kept and later ones
                // are only traced.
                try
                {
                    nodeModels.Add(node.Id, node);
                }
                catch (Exception ee)
                {
                    Trace.WriteLine(string.Format("Error adding node {0}: {1}", node.Id, ee.ToString()), "WARN");
                }
            }

           
        }

        private void buildLinkModels()
        {
            if (_linkTable == null || _linkDef == null)
            {
                return;
            }

            _linkModels = new Dictionary<string, LinkModel>();
            // Assumes the node dictionary already exists; links are wired to nodes afterwards in
            // buildGraph.
            buildLinks(_linkModels, 0, _linkTable.Rows.Count);

            // Keep track of the last row seen during the initial build so we only add new links during a building more data event
            // Type of graphs do not change during a more data event, a graph is either growing or shrinking
            _lastLinkRow = _linkTable.Rows.Count - 1;

        }

        private void buildLinks(Dictionary<string, LinkModel> linkModels, int startIndex, int count)
        {
            // Same rule as for nodes: a start index past the last row yields no links.
            if (startIndex >= _linkTable.Rows.Count)
            {
                return;
            }

            // The link id column is optional here and is passed to LinkModel even when it is null.
            string linkIdColumnId = null;
            _linkDef.getConfigurationValue("linkid", out linkIdColumnId);
            DataColumn linkIdColumn = null;
            if(linkIdColumnId != null && _linkTable.Columns.Contains(linkIdColumnId))
            {
                linkIdColumn = _linkTable.Columns[linkIdColumnId];
            }

            string leftColumnId = null;
            _linkDef.getConfigurationValue("startnodeid", out leftColumnId);
            // Start and end node columns are both required; if either is missing from the
            // configuration or the table, no links are built.
            if (leftColumnId == null)
            {
                return;
            }
            DataColumn leftColumn = null;
            if (_linkTable.Columns.Contains(leftColumnId))
            {
                leftColumn = _linkTable.Columns[leftColumnId];
            }
            else
            {
                return;
            }

            string rightColumnId = null;
            _linkDef.getConfigurationValue("endnodeid", out rightColumnId);
            if (rightColumnId == null)
            {
                return;
            }
            DataColumn rightColumn = null;
            if (_linkTable.Columns.Contains(rightColumnId))
            {
                rightColumn = _linkTable.Columns[rightColumnId];
            }
            else
            {
                return;
            }

            string nameColumnId = null;
            _linkDef.getConfigurationValue("linkname", out nameColumnId);
            DataColumn nameColumn = null;
            if (nameColumnId != null && _linkTable.Columns.Contains(nameColumnId))
            {
                nameColumn = _linkTable.Columns[nameColumnId];
            }

            string orderColumnId = null;
            _linkDef.getConfigurationValue("linkorder", out orderColumnId);
            DataColumn orderColumn = null;
            if (orderColumnId != null && _linkTable.Columns.Contains(orderColumnId))
            {
                orderColumn = _linkTable.Columns[orderColumnId];
            }

            string linkTypeColumnId = null;
            _linkDef.getConfigurationValue("linktype", out linkTypeColumnId);
            DataColumn linkTypeColumn = null;
            if (linkTypeColumnId != null && _linkTable.Columns.Contains(linkTypeColumnId))
            {
                linkTypeColumn = _linkTable.Columns[linkTypeColumnId];
            }

            string linkLookupColumnId = null;
            _linkDef.getConfigurationValue("lookupid", out linkLookupColumnId);
            DataColumn linkLookupColumn = null;
            if (linkLookupColumnId != null && _linkTable.Columns.Contains(linkLookupColumnId))
            {
                linkLookupColumn = _linkTable.Columns[linkLookupColumnId];
            }



            for (int ii = startIndex; ii < startIndex + count && ii < _linkTable.Rows.Count; ++ii)
            {
                DataRow row = _linkTable.Rows[ii];

                int rowIndex = _linkTable.Rows.IndexOf(row);

                // Create the model objects and add to map
                LinkModel link = new LinkModel(rowIndex, row, linkIdColumn, leftColumn, rightColumn, orderColumn, nameColumn,
                    linkTypeColumn, linkLookupColumn);

                // Id is required
                if (link.Id.Length <= 0)
                {
                    continue;
                }

                try
                {
                    linkModels.Add(link.Id, link);
                }
                catch (Exception ee)
                {
                    Trace.WriteLine(string.Format("Error adding link {0}: {1}", link.Id, ee.ToString()), "WARN");
                }

            }
        }

        /// <summary>
        /// Wires each link to its source and target nodes, then re-sorts every node's links. Links
        /// whose endpoints are not both known are left unattached. When updateMoreCount is true,
        /// each attached link uses up one of the source node's pending more-data slots.
        /// </summary>
        private void buildGraph(Dictionary<string, LinkModel> linkModels, bool updateMoreCount)
        {
            foreach (LinkModel link in linkModels.Values)
            {
                NodeModel sourceNode = null;
                _nodeModels.TryGetValue(link.StartNodeId, out sourceNode);
                NodeModel targetNode = null;
                _nodeModels.TryGetValue(link.EndNodeId, out targetNode);

                if (sourceNode != null && targetNode != null)
                {
                    link.SourceNode = sourceNode;
                    /// Validate that all the more count links are greater than the order of all links on the node
                    if (updateMoreCount && link.Order <= sourceNode.HighestOutlinkOrder)
                    {
                        Trace.WriteLine(String.Format("Adding a link from more data with sort value less than the current: {0}",link.Id), "WARN");
                    }
                    sourceNode.addOutLink(link);
                    if (updateMoreCount)
                    {
                        // One pending more-data slot is used per arriving link, for example 3
                        // becomes 2, and the request flag is cleared so the node can ask again.
                        sourceNode.MoreDataCount -= 1;
                        sourceNode.MoreDataRequested = false;
                    }

                    link.TargetNode = targetNode;
                    targetNode.addInLink(link);
                }
            }

            // Every node is re-sorted, not only the ones touched by these links, which keeps the
            // whole graph in order after a merge.
            foreach (NodeModel node in _nodeModels.Values)
            {
                node.sortLinks();
            }
        }

        /// <summary>
        /// Returns null when the key is not found in the chosen dictionary.
        /// </summary>
        public INodeLinkElement getElement(string key, bool isNode)
        {

            INodeLinkElement value = null;
            if (isNode)
            {
                NodeModel node = null;
                _nodeModels.TryGetValue(key, out node);
                value = node;
            }
            else
            {
                LinkModel link = null;
                _linkModels.TryGetValue(key, out link);
                value = link;
            }

            return value;
        }

        /// <summary>
        /// Extends the graph with link rows from startIndex, plus any node rows appended since the
        /// last build. Returns false and leaves the graph untouched when nothing applies. Returns
        /// true once the new links have been wired and merged.
        /// </summary>
        public bool addingMoreData(int startIndex, int count)
        {

            // A start index of 0 would mean a full rebuild rather than an append, so that case is
            // rejected here.
            if (count == 0 || startIndex == 0)
            {
                return false;
            }

            if (_linkTable == null || _linkDef == null || _linkModels == null)
            {
                return false;
            }

            if (_nodeTable == null || _nodeDef == null || _nodeModels == null)
            {
                return false;
            }

            // New links are first built into a separate dictionary so they can be checked before
            // anything is merged.
            Dictionary<string, LinkModel> linkModels = new Dictionary<string, LinkModel>();

            // Build new links from new rows
            buildLinks(linkModels, startIndex, count);
            // No links added, none are relevant nothing to do
            if (linkModels.Count == 0)
            {
                return false;
            }

            // Test that the moreCount is greater than 0 for all new links
            foreach (LinkModel node in linkModels.Values)
            {
                // Check each link source node's more count
                NodeModel source = null;
                _nodeModels.TryGetValue(node.StartNodeId, out source);
                if (source == null)
                {
                    return false;
                }
                if (source.MoreDataCount <= 0)
                {
                    return false;
                }
            }


            #region MoreDatanodes
            Dictionary<string, NodeModel> nodeModels = new Dictionary<string, NodeModel>();

            // Build new nodes from new rows
            buildNodes(nodeModels, _lastNodeRow + 1, _nodeTable.Rows.Count - (_lastNodeRow + 1));

            // Keep track of the last row seen during the initial build so we only add new nodes during a building more data event
            _lastNodeRow = _nodeTable.Rows.Count - 1;

            // Add newly seen nodes to the current list
            try
            {
                // New nodes whose id is already present are skipped, so the existing node with that
                // id is kept and the other new nodes are still added.
                _nodeModels = _nodeModels.Concat(nodeModels.Where(e => !_nodeModels.ContainsKey(e.Key))).ToDictionary(e => e.Key, e => e.Value);
            }
            catch (Exception ee)
            {
                Trace.WriteLine(string.Format("Error adding more nodes: {0}", ee.ToString()), "WARN");
            }
            #endregion
            // Need to build the graph with the full set of nodes, not just the subset being added
            // Can be better cached but for now just rebuild everytime we add more links
            // Don't build graph in new dictionary, since an edge could be completed by a new edge rather than a new node
            buildGraph(linkModels, true);

            // Add newly seen links to the current list
            try
            {
                // As with nodes, a duplicate key leaves _linkModels unchanged, even though the new
                // links were already attached to their nodes above.
                _linkModels = _linkModels.Concat(linkModels).ToDictionary(e => e.Key, e => e.Value);
            }
            catch (Exception ee)
            {
                Trace.WriteLine(string.Format("Error adding more links: {0}", ee.ToString()), "WARN");
            }

            return true;
        }

    }
}
