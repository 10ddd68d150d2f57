/*
 * Event arguments and data-access helpers for the node-link model. RootChangedEventArgs carries
 * two sets of changed aspects, one for the chart and one for the legend.
 * ContextMenuChangeEventArgs bundles a menu id, a node id, a text replacer and a talkback
 * constructor. RootTextReplacer and NLElementDataProvider pick an element's data source the same
 * way: they look up the element's LookupId by primary key in a table named on the RootModel, and
 * fall back to the element itself when there is no table, no key or no matching row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.controllers;
using System.Data;
using Common.utilities;
using System.Diagnostics;

namespace NodeLinkChart.Model
{
    /// <summary>
    /// Consumers test membership with Contains on either set and check the legend set's Count, so
    /// both sets are expected to be non-null.
    /// </summary>
    public class RootChangedEventArgs : EventArgs
    {
        private HashSet<ModelChangeTypes> changedChartAspects;
        private HashSet<ModelChangeTypes> changedLegendAspects;

        /// <summary>
        /// The single-aspect form puts the same aspect into both sets, so a listener that checks
        /// only the legend set still sees it.
        /// </summary>
        public RootChangedEventArgs(ModelChangeTypes changedAspect)
        {
            changedChartAspects = new HashSet<ModelChangeTypes>();
            changedChartAspects.Add(changedAspect);

            //only used in nlvisual.update in case legend also changes
            changedLegendAspects = new HashSet<ModelChangeTypes>();
            changedLegendAspects.Add(changedAspect);
        }

        /// <summary>
        /// A null argument leaves its set empty rather than null. For example, (Appearance, null)
        /// changes only the chart, and NodeLinkChartVisual.update then skips the legend because its
        /// set has Count 0.
        /// </summary>
        public RootChangedEventArgs(ModelChangeTypes? changedChartAspect, ModelChangeTypes? changedLegendAspect)
        {
            changedChartAspects = new HashSet<ModelChangeTypes>();
            if (changedChartAspect.HasValue)
            { 
                changedChartAspects.Add(changedChartAspect.GetValueOrDefault()); 
            }

            changedLegendAspects = new HashSet<ModelChangeTypes>();
            if (changedLegendAspect.HasValue) 
            { 
                changedLegendAspects.Add(changedLegendAspect.GetValueOrDefault()); 
            }
        }

        /// <summary>
        /// Keeps the caller's set instances by reference, so later edits by the caller show through
        /// these properties.
        /// </summary>
        public RootChangedEventArgs(HashSet<ModelChangeTypes> changedChartAspectsIn, HashSet<ModelChangeTypes> changedLegendAspectsIn)
        {
            changedChartAspects = changedChartAspectsIn;
            changedLegendAspects = changedLegendAspectsIn;
        }

        public HashSet<ModelChangeTypes> ChangedChartAspects { get { return changedChartAspects; } }
        public HashSet<ModelChangeTypes> ChangedLegendAspects { get { return changedLegendAspects; } }
    }

    public class ContextMenuChangeEventArgs : EventArgs
    {
        public string ContextMenuId { get; private set; }
        public string NodeId { get; private set; }
        public ITextReplacer TextReplacer { get; private set; }
        public ITalkbackConstructor TalkbackConstructor { get; private set; }

        public ContextMenuChangeEventArgs(string contextMenuId, string nodeId, ITextReplacer textReplacer, ITalkbackConstructor talkbackConstructor)
        {
            ContextMenuId = contextMenuId;
            NodeId = nodeId;
            TextReplacer = textReplacer;
            TalkbackConstructor = talkbackConstructor;
        }
    }

    public class RootTextReplacer : ITextReplacer
    {
        INodeModel _node;
        IDataItemProvider _row;
        RootModel _model;
        /// <summary>
        /// The table path needs a table name, a table the model returns, and at least one
        /// primary-key column, because Rows.Find throws on a table without a primary key. If any
        /// step fails, the node itself becomes the data source.
        /// </summary>
        public RootTextReplacer(INodeModel node, string looktupTable, RootModel model)
        {
            _node = node;
            _model = model;

            _row = null;
            if (looktupTable != null)
            {
                DataTable tbl = _model.GetTable(looktupTable);
                if (tbl != null && tbl.PrimaryKey.Length > 0)
                {
                    DataRow row = tbl.Rows.Find(node.LookupId);
                    if (row != null)
                    {
                        _row = new DataRowProviderHelper(row);
                    }
                }
            }
            if (_row == null)
            {
                _row = node;
            }
        }

        public string ReplaceText(string text)
        {
            // _row is null here only if the constructor was given a null node.
            if (_row == null)
            {
                return text;
            }

            // Passes the text, the chosen row or node, and the model's link strings to
            // StringUtils.ReplaceColumnText, and returns its result.
            text = StringUtils.ReplaceColumnText(text, _row, null,_model.LinkStrings.LinkStrings);

            return text;
        }
    }

    /// <summary>
    /// Unlike RootTextReplacer, this resolves the lookup table once, in the constructor, and then
    /// finds a row per element on each call.
    /// </summary>
    public class NLElementDataProvider
    {
        RootModel _model;
        DataTable _lookupTable;
        public NLElementDataProvider(string lookupTableName, RootModel model)
        {
            _model = model;
            if (lookupTableName != null)
            {
                _lookupTable = _model.GetTable(lookupTableName);
            }
        }

        /// <summary>
        /// Uses the same fallback order as RootTextReplacer: the table row if one is found by
        /// primary key, otherwise the element.
        /// </summary>
        public IDataItemProvider createDataItemProvider(INodeLinkElement element)
        {
            if (_lookupTable != null && _lookupTable.PrimaryKey.Length > 0)
            {
                DataRow row = _lookupTable.Rows.Find(element.LookupId);
                if (row != null)
                {
                    return new DataRowProviderHelper(row);
                }
            }
            return element;
        }

        /// <summary>
        /// When a lookup table exists, only its columns are consulted and the element is ignored.
        /// With no table, a null element yields false.
        /// </summary>
        public bool ColumnExists(INodeLinkElement element, string columnName)
        {
            if (_lookupTable != null)
            {
                return _lookupTable.Columns.Contains(columnName);
            }
            return element != null ? element.ColumnExists(columnName) : false;
        }

        /// <summary>
        /// The table's column type wins only when the table has that column. Otherwise the element
        /// is asked, and a null element yields null.
        /// </summary>
        public Type ColumnDataType(INodeLinkElement element, string columnName)
        {
            if (_lookupTable != null  && _lookupTable.Columns.Contains(columnName))
            {
                return _lookupTable.Columns[columnName].DataType;
            }
            return element != null ? element.ColumnDataType(columnName) : null;
        }

        /// <summary>
        /// The result is written through value, and the return says whether it succeeded. A
        /// non-null incoming value also acts as a type check: its runtime type must be assignable
        /// to the column's type, or the method returns false and leaves value unchanged.
        /// </summary>
        public bool GetDataValue<T>(INodeLinkElement element, string columnName, ref T value)
        {
            // Stays true when there is no lookup table. It is also true when the model reports the
            // lookup table as its own node or link table, and in all those cases the data comes
            // from the element rather than from a looked-up row.
            bool checkNodeLink = true;
            if (_lookupTable != null)
            {
                if (element.isNode())
                {
                    checkNodeLink = _model.IsNodeTable(_lookupTable.TableName);
                }
                else
                {
                    checkNodeLink = _model.IsLinkTable(_lookupTable.TableName);
                }
            }
            Object valueobj = null;
            if (!checkNodeLink && _lookupTable != null && _lookupTable.PrimaryKey.Length > 0)
            {
                DataColumn col = _lookupTable.Columns[columnName];
                if (col == null)
                {
                    return false;
                }
                if (value != null && !col.DataType.IsAssignableFrom(value.GetType()))
                {
                    return false;
                }
                DataRow row = _lookupTable.Rows.Find(element.LookupId);
                if (row == null)
                {
                    return false;
                }
                valueobj = row[col];
                // On DBNull, a null incoming value returns true untouched. A boxed primitive such
                // as an int of 5 fails with a trace, because it cannot hold null. Any other value
                // is reset to default(T).
                if (DBNull.Value.Equals(valueobj))
                {
                    if (value == null)
                    {
                        return true;
                    }
                    if (value.GetType().IsPrimitive)
                    {
                        Trace.WriteLine("Cannot set primitive type to null (Table: " + _lookupTable.TableName + " id: " + element.LookupId + ")");
                        return false;
                    }
                    value = default(T);
                }
                else
                {
                    // This is a direct cast, so a cell whose stored type differs from T, such as a
                    // long read into an int, throws InvalidCastException.
                    value = (T)valueobj;
                }
                return true;

            }

            // The element path is used when there is no lookup table, when the table is the node
            // or link table, or when the table lacks a primary key.
            if (!element.ColumnExists(columnName))
            {
                return false;
            }
            if (value != null && !element.ColumnDataType(columnName).IsAssignableFrom(value.GetType()))
            {
                return false;
            }
            valueobj = element.GetDataValue(columnName);
            if (DBNull.Value.Equals(valueobj))
            {
                if (value != null && value.GetType().IsPrimitive)
                {
                    Trace.WriteLine("Cannot set primitive type to null (Table: " + (_lookupTable != null ? _lookupTable.TableName : null) + " id: " + element.LookupId + ")");
                    return false;
                }
                value = default(T);
            }
            else
            {
                value = (T)valueobj;
            }
            return true;
        }
    }

    public class NLTalkbackConstructor : ITalkbackConstructor
    {
        RootModel _model;

        public NLTalkbackConstructor(RootModel model)
        {
            _model = model;
        }

        /// <summary>
        /// The talkback text and the model are not used; only "id" is added. Dictionary.Add throws
        /// if valuePairs already contains "id".
        /// </summary>
        public void BuildTalkback(string talkback, object item, Dictionary<string, string> valuePairs)
        {
            if (item != null)
            {
                valuePairs.Add("id", item.ToString());
            }
        }

    }
}
