/*
 * NodeModel wraps one DataRow as a graph node. The constructor pulls the id, label, type, lookup
 * id and more-data count from whichever of the given columns are non-null. As the graph is
 * assembled, links are attached to the node's in- and out-lists, and the highest out-link order is
 * tracked along the way. Column access for the row goes through a DataRowProviderHelper, and
 * MoreDataCount writes back into the row when the count column held a valid value.
 */
using Common.utilities;


using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows;

namespace NodeLinkChart.Model
{
    /// <summary>
    /// Model class which represents a node in a node-link diagram.
    /// </summary>
    class NodeModel : INodeModel, INodeLinkElement, IDataItemProvider
    {
        private DataRow row;
        private int rowIndex;
        private string id;
        private string label;
        private string lookupId;
        private string type;
        /// <summary>
        /// _moreDataColumn is set only when the count column converts to a non-negative integer,
        /// and it decides whether MoreDataCount writes back to the row.
        /// </summary>
        private int _moreDataCount = 0;
        private bool _moreDataRequested = false;
        private DataColumn _moreDataColumn = null;
        private DataRowProviderHelper _rowHelper;

        private List<ILinkModel> outLinks = new List<ILinkModel>();
        private List<ILinkModel> inLinks = new List<ILinkModel>();
        /// <summary>
        /// One above int.MinValue. Any link with a higher Order replaces it, and with no out-links
        /// HighestOutlinkOrder stays at this value.
        /// </summary>
        private int _highestOutlinkOrder = -2147483647;

        public NodeModel(int rowIndexIn, DataRow rowIn, DataColumn idColumn, DataColumn labelColumn, DataColumn typeColumn, DataColumn lookupIdColumn, DataColumn moreDataCountColumn)
        {
            row = rowIn;
            rowIndex = rowIndexIn;
            // A null column leaves its field null. A DBNull cell gives an empty string, since
            // DBNull.ToString returns String.Empty.
            if(idColumn != null)
            {
                id = row[idColumn].ToString();
            }
            if (labelColumn != null)
            {
                label = row[labelColumn].ToString();
            }
            if (typeColumn != null)
            {
                type = row[typeColumn].ToString();
            }
            if (lookupIdColumn != null)
            {
                lookupId = row[lookupIdColumn].ToString();
            }
            if (moreDataCountColumn != null)
            {
                // A value that cannot be converted, such as DBNull or text like "abc", throws. The
                // count then becomes 0, and the column stays detached so later changes are not
                // written back.
                try
                {
                    _moreDataCount = Convert.ToInt32(row[moreDataCountColumn]);
                    _moreDataColumn = moreDataCountColumn;
                }
                catch(Exception ex)
                {
                    _moreDataCount = 0;
                    Trace.WriteLine("Invalid moreDataCount value: " + row[moreDataCountColumn].ToString() + " -- " + ex.ToString(), "ERROR");
                }
                // A negative count, for example -3, becomes 0 and also detaches the column.
                if(_moreDataCount < 0)
                {
                    _moreDataColumn = null;
                    _moreDataCount = 0;
                }
            }
            _rowHelper = new DataRowProviderHelper(row);
        }


        public DataRow Row
        {
            get { return row; }
        }

        public int RowIndex
        {
            get { return rowIndex; }
        }

        public string Id
        {
            get{ return id; }
        }

        public string Label
        {
            get { return label; }
        }

        public string LookupId
        {
            get { return lookupId; }
        }

        public String Type
        {
            get { return type; }
        }

        public int MoreDataCount
        {
            get { return _moreDataCount; }
            // Writes to the row only when the value actually changes and the column was valid at
            // construction.
            set
            {
                if (_moreDataCount != value)
                {
                    _moreDataCount = value;
                    if(_moreDataColumn != null)
                    {
                        row[_moreDataColumn] = _moreDataCount;
                    }
                }
            }
        }

        public bool MoreDataRequested
        {
            get {
                return _moreDataRequested;
            }
            set
            {
                // Only stored here; nothing in this class reads or resets it.
                _moreDataRequested = value;
            }
        }

        public int HighestOutlinkOrder
        {
            get { return _highestOutlinkOrder; }
        }

        #region INewtorkElement
        public string getKey()
        {
            return Id;
        }

        public int getIndex()
        {
            return RowIndex;
        }

        public bool isNode()
        {
            return true;
        }


        /// <summary>
        /// Both lists are reordered with the links' default comparison.
        /// </summary>
        public void sortLinks()
        {
            outLinks.Sort();
            inLinks.Sort();
        }

        /// <summary>
        /// The maximum is tracked as links arrive. Adding links with orders 3, 7 and 5 leaves
        /// HighestOutlinkOrder at 7.
        /// </summary>
        public void addOutLink(LinkModel link)
        {
            if(link.Order >  _highestOutlinkOrder)
            {
                _highestOutlinkOrder = link.Order;
            }
            outLinks.Add(link);
        }

        public void addInLink(LinkModel link)
        {
            inLinks.Add(link);
        }

        /// <summary>
        /// Returns the live list, so a caller's changes alter the node's own links.
        /// </summary>
        public List<ILinkModel> getOutLinks()
        {
            return outLinks;
        }

        public List<ILinkModel> getInLinks()
        {
            return inLinks;
        }
        #endregion



        #region IDataItemProvider

        /// <summary>
        /// The helper wraps the same row, so these lookups see the node's current row values.
        /// </summary>
        public bool ColumnExists(string columnName)
        {
            return _rowHelper.ColumnExists(columnName);
        }

        public Type ColumnDataType(string columnName)
        {
            return _rowHelper.ColumnDataType(columnName);
        }

        public object GetDataValue(string columnName)
        {
            return _rowHelper.GetDataValue(columnName);
        }
        #endregion

    }
}
