using System;
using System.Linq;
using System.Data;
using NodeLinkChart.configuration;
using Common.utilities;

namespace NodeLinkChart.Model {
    /// <summary>
    /// LinkModel is the data representation of a link between two nodes, built from a data row.
    /// </summary>
    class LinkModel : ILinkModel, INodeLinkElement, IDataItemProvider, IComparable<ILinkModel> {
        /// <summary>
        /// the row containing all the link data
        /// </summary>
        private DataRow row;

        private int rowIndex;

        /// <summary>
        /// current unique id of the link
        /// </summary>
        string id;

        string label;

        string lookupId;

        string type;

        /// <summary>
        /// current unique id of the starting node for the link
        /// </summary>
        string startNodeId;

        /// <summary>
        /// current unique id of the end node for the link
        /// </summary>
        string endNodeId;

        int order;

        DataRowProviderHelper _rowHelper;

        /// <summary>
        /// Any column passed as null leaves its field at the default (null or 0), except the id,
        /// which then gets a generated unique value so links without an id column stay distinct.
        /// </summary>
        public LinkModel(int rowIndexIn, DataRow rowIn, DataColumn idColumn,
            DataColumn nodeStartIdColumn, DataColumn nodeEndIdColumn, DataColumn orderColumn,
            DataColumn labelColumn, DataColumn typeColumn, DataColumn lookupIdColumn) {
            this.row = rowIn;
            this.rowIndex = rowIndexIn;

            if (idColumn != null) {
                this.id = row[idColumn].ToString();
            }
            else {
                this.id = UniqueIdGenerator.GetId().ToString();
            }
            
            if (nodeStartIdColumn != null) {
                this.startNodeId = row[nodeStartIdColumn].ToString();
            }

            if (nodeEndIdColumn != null) {
                this.endNodeId = row[nodeEndIdColumn].ToString();
            }

            // Order is read only from Int32 columns; any other column type leaves order at 0.
            if (orderColumn != null && orderColumn.DataType == typeof(Int32) && !row.IsNull(orderColumn)) {
                this.order = Convert.ToInt32(row[orderColumn]);
            }

            if (labelColumn != null) {
                this.label = row[labelColumn].ToString();
            }

            if (typeColumn != null) {
                this.type = row[typeColumn].ToString();
            }

            if (lookupIdColumn != null) {
                this.lookupId = row[lookupIdColumn].ToString();
            }

            _rowHelper = new DataRowProviderHelper(this.row);
        }

        public System.Data.DataRow Row { get { return row; } }
        public int RowIndex { get { return rowIndex; } }
        public string Id { get { return id; } }
        public string StartNodeId { get { return startNodeId; } }
        public string EndNodeId { get { return endNodeId; } }
        public int Order { get { return order; } }
        public string Label { get { return label; } }
        public string LookupId { get { return lookupId; } }
        public string Type { get { return type; } }

        /// <summary>
        /// pointer to the actual NodeModel object representing the start and end nodes.
        /// </summary>
        NodeModel targetNode;
        /// <summary>
        /// Resolved node references, assigned after construction; null until set.
        /// </summary>
        public NodeModel TargetNode { get { return targetNode; } set { targetNode = value; } }

        NodeModel sourceNode;
        public NodeModel SourceNode { get { return sourceNode; } set { sourceNode = value; } }

        #region INodeLinkElement

        public string getKey() {
            return this.Id;
        }

        public int getIndex() {
            return this.RowIndex;
        }

        public bool isNode() {
            return false;
        }

        #endregion


        #region ILinkModel Members

        public INodeModel getTargetNode() {
            return this.targetNode;
        }

        public INodeModel getSourceNode() {
            return this.sourceNode;
        }

        #endregion

        #region IComparable<ILinkModel> Members

        /// <summary>
        /// Links sort by Order. Comparing with anything that is not a LinkModel reports equal
        /// rather than throwing.
        /// </summary>
        public int CompareTo(ILinkModel obj) {
            LinkModel other = obj as LinkModel;
            if (other == null)
                return 0;

            return this.Order.CompareTo(other.Order);
        }

        #endregion

        #region IDataItemProvider Members
        /// <summary>
        /// Checks if the column exists in the model
        /// </summary>
        public bool ColumnExists(string columnName) {
            return _rowHelper.ColumnExists(columnName);
        }

        /// <summary>
        /// Gets the data type of the column
        /// </summary>
        public Type ColumnDataType(string columnName) {
            return _rowHelper.ColumnDataType(columnName);
        }

        /// <summary>
        /// Gets the value in the column
        /// </summary>
        public Object GetDataValue(string columnName) {
            return _rowHelper.GetDataValue(columnName);
        }
        #endregion
    }
}
