using Common.utilities;
using Common.models;
using System;
using System.Collections.Generic;
using System.Text;
using NodeLinkChart.configuration;
using NodeLinkChart.Layout;
using System.Xml.Serialization;
using System.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common.data;
using System.Diagnostics;

namespace NodeLinkChart.Model
{
    public class RootModel
    {
		public String Name { get; private set; }
		
        public INodeLinkModel NLModel
        {
			get
			{
				return _nodeLinkModel;
			}
        }
		
		public NodeLinkChart.Layout.LayoutTypes LayoutType { get; private set; }
		
		public IVisualModel VisualModel { get; private set; }

		public ColorRampLegendModel LegendModel
		{
			get
			{
				return _colorRampLegendModel;
			}
		}
		
		public ColorRampModels ColorRamps
		{ 
			get
			{
				return _colorRamps;
			}
		}
		
		public LinkStringsModel LinkStrings
		{ 
			get
			{
				return _linkStringsModel;
			}
		}

        public NLTalkbackConstructor TalkbackConstructor { get; private set; }

        //we're doing the events this way because we have one root model per root element.
        //Using notify property changed doesn't make sense unless we end up working through multiple layers of sub-models,
        //which is a lot of work for probably not much gain. If we end up working on more than one root element, though,
        //it'll be better to use a binary event handler registry --the client being a secondary model for that root element.

        #region Changed Events

        //call this event when the root changes in a meaningful way
        //use the hashsets in the RootChangedEventArgs to describe those changes in specifity;
        //the views will register for this event only if they want to recieve updates to all-or-some of those changes.

        private EventHandler<RootChangedEventArgs> changedHandler;

        public event EventHandler<RootChangedEventArgs> Changed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { changedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { changedHandler -= value; }
        }

        #endregion


        #region private member objects

        private DataSet dataSet;
        private NodeLinkConfig config;
        private NodeLinkModel _nodeLinkModel;
        private ColorRampModels _colorRamps;
        private ColorRampLegendModel _colorRampLegendModel;
        private LinkStringsModel _linkStringsModel;
        private String _nodeTableName;
        private String _linkTableName;

        #endregion

        public RootModel(String name, DataSet dataSetIn, NodeLinkConfig configIn, ColorRampModels colorRampsIn, LinkStringsModel linkStrings)
        {
            Name = name;
            dataSet = dataSetIn;
            config = configIn;
            _colorRamps = colorRampsIn;
            _linkStringsModel = linkStrings;
            TalkbackConstructor = new NLTalkbackConstructor(this);

            //Register for changed events for all the models that make up this one.
            if (dataSet != null)
            {
                dataSet.Tables.CollectionChanged += TablesChanged;
            }
            if (_colorRamps != null)
            {
				_colorRamps.Changed += ColorRampsChanged;
            }
            if (_linkStringsModel != null)
            {
                _linkStringsModel.Changed += onLinkStringsChanged;
            }
        }

        //cleans up Root object 
        public void cleanUp()
        {
            if (dataSet != null)
            {
                dataSet.Tables.CollectionChanged -= TablesChanged;
                // Detached from the link table that the last build listens to.
                DataTableEx linkTableEx = dataSet.Tables.Contains(_linkTableName) ? dataSet.Tables[_linkTableName] as DataTableEx : null;
                if (linkTableEx != null)
                {
                    linkTableEx.RowsAdded -= this.linkTableEx_RowsAdded;
                }
            }
            if (_colorRamps != null)
            {
                _colorRamps.Changed -= ColorRampsChanged;
            }
            if (_linkStringsModel != null)
            {
                _linkStringsModel.Changed -= onLinkStringsChanged;
            }
        }

        ~RootModel()
        {
            cleanUp();
        }

        #region sub-model event handlers
        private void TablesChanged(Object o, CollectionChangeEventArgs args)
        {
            if(args.Action == CollectionChangeAction.Refresh)
            {
                _nodeLinkModel = null;
                if (changedHandler != null)
				    changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.Structure, null));
                return;
            }
            else if(args.Action == CollectionChangeAction.Remove)
            {
                // With no graph built there is nothing that could depend on the removed table, so
                // nothing is dropped or fired.
                if (_nodeLinkModel == null)
                {
                    return;
                }
                
                String nodeTableName;
                String linkTableName;
                Boolean b;
                b = config.getConfigurationValue<String>(out nodeTableName, null, "graphdata", "nodetable", "tablename");
                // Matches the removed table against the configured node table name; a missing
                // config value leaves b false and falls through to the link table check.
                b = b && (((DataTable)args.Element).TableName.Equals(nodeTableName));

                if (!b)
                {
                    b = config.getConfigurationValue<String>(out linkTableName, null, "graphdata", "linktable", "tablename");
                    b = b && (((DataTable)args.Element).TableName.Equals(linkTableName));

                    // remove the link handler from the linktable
                    DataTableEx dtEx = args.Element as DataTableEx;
                    if (dtEx != null)
                    {
                        dtEx.RowsAdded -= this.linkTableEx_RowsAdded;
                    }
                }

                if(!b)
                {
                    // Also compares against the names captured at the last build, which catches a
                    // removed table after the configuration has since pointed elsewhere.
                    b = ((DataTable)args.Element).TableName.Equals(_nodeTableName) || ((DataTable)args.Element).TableName.Equals(_linkTableName);
                }

                if(b)
                {
                    _nodeLinkModel = null;
                    if(changedHandler != null)
                        changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.Structure, null));
                    return;
                }
            }
            
            //try to rebuild the nodeLinkModel in case it hasn't been built yet
            if (_nodeLinkModel != null)
            {
                return;
            }


            // attempt to build
            bool b2 = buildNodeLinkModel();
            if (b2 && changedHandler != null)
            {
                changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.Structure, null));
            }
			
        }

		/// <summary>
		/// Called when something internal to the ColorRamps model changes. (but not when a new ColorRamp is added, removed, etc.)
		/// </summary>
		/// <param name="o"></param>
		/// <param name="args"></param>
		private void ColorRampsChanged(Object o, ColorRampModelsChangedEventArgs args)
		{
            // this should only matter for colorRamps that are in use;
            // we don't (at least not yet) have a way of saving the model of the style so that when an element later requests "red"
            // we use the new "red" definition, so .. this is basically CYA.
            if (changedHandler != null)
            {
                changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.Appearance));
            }
			return;
        }

        private void onLinkStringsChanged(object sender, LinkStringsModelChangedEventArgs args)
        {

            if (changedHandler != null)
            {
                changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.Data));
            }
        }

        // attempts to build the node link model. Returns true if successful
        private Boolean buildNodeLinkModel()
        {
            GraphDataConfig graphData = null;
            // Any missing configuration level returns false without touching the current graph, so
            // callers fire no Structure event.
            config.getConfigurationValue<GraphDataConfig>("graphdata", out graphData);
            if (graphData == null)
            {
                return false;
            }

            NodeTableDefinition nodeTableConfig = null;
            LinkTableDefinition linkTableConfig = null;
            graphData.getConfigurationValue<NodeTableDefinition>("nodetable", out nodeTableConfig);
            graphData.getConfigurationValue<LinkTableDefinition>("linktable", out linkTableConfig);
            if (nodeTableConfig != null && linkTableConfig != null)
            {
                // The table names are stored before the tables are looked up, so IsNodeTable,
                // IsLinkTable and the Remove handling see these names even when the build fails
                // below.
                nodeTableConfig.getConfigurationValue<String>("tablename", out _nodeTableName);
                linkTableConfig.getConfigurationValue<String>("tablename", out _linkTableName);


                DataTable nodeTable = null;
                if (dataSet.Tables.Contains(_nodeTableName))
                {
                    nodeTable = dataSet.Tables[_nodeTableName];
                }

                DataTable linkTable = null;
                if (dataSet.Tables.Contains(_linkTableName))
                {
                    linkTable = dataSet.Tables[_linkTableName];
                }

                // Building waits until both tables are in the dataset; a later table Add retries
                // through TablesChanged.
                if (nodeTable == null || linkTable == null)
                {
                    if (nodeTable == null)			// we're using inconsistent state (in terms of the dataset) to communicate between components :( 
                    {
                        Trace.WriteLine("Can't build new nodeLinkModel yet: missing NodeTable", "INFO");
                    }
                    else if (linkTable == null)
                    {
                        Trace.WriteLine("Can't build new nodeLinkModel yet: missing LinkTable", "INFO");
                    }
                    return false;
                }

                // listen for rows streamed into the link table
                DataTableEx dtEx = linkTable as DataTableEx;
                if (dtEx != null)
                {
                    // Detached first, so repeated builds on the same link table hold it once.
                    dtEx.RowsAdded -= this.linkTableEx_RowsAdded;
                    dtEx.RowsAdded += this.linkTableEx_RowsAdded;
                }


                // The previous graph is replaced only here, after both configs and both tables are
                // found.
                _nodeLinkModel = new NodeLinkModel(nodeTableConfig, nodeTable, linkTableConfig, linkTable);
                Trace.WriteLine("Built new nodeLinkModel", "INFO");
                return true;
            }

            if (nodeTableConfig == null)
            {
                Trace.WriteLine("Can't build new nodeLinkModel yet: missing NodeTable configuration", "INFO");
            }
            else if (linkTableConfig == null)
            {
                Trace.WriteLine("Can't build new nodeLinkModel yet: missing LinkTable configuration", "INFO");
            }

            return false;
        }

        // new rows in the link table either extend the existing links or require a rebuild of the structure
        private void linkTableEx_RowsAdded(object sender, RowsAddedEventArgs e)
        {
            if (addingMoreData(e))
            {
                if (changedHandler != null)
                    changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.NewLinks));
            }
            else if (buildNodeLinkModel())
            {
                if (changedHandler != null)
                    changedHandler(this, new RootChangedEventArgs(ModelChangeTypes.Structure));
            }
        }

        /// <summary>
        /// Tests to see if new data that has been added is only within a link, as opposed to a change in structure in either the nodetable or the linktable
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private Boolean addingMoreData(RowsAddedEventArgs e)
        {
            // No graph, an empty batch, or rows starting at index 0 (a fresh fill of the table)
            // can never count as appended data and always force the rebuild path.
            if (_nodeLinkModel == null || e.Count == 0 || e.StartIndex == 0)
            {
                return false;
            }
            return _nodeLinkModel.addingMoreData(e.StartIndex, e.Count);
        }

        #endregion

            #region update model


        /// <summary>
        /// updates the model. Triggers change events for all applicable sub-models.
        /// </summary>
        /// <param name="config">The new configuration.</param>
        public void updateConfig(NodeLinkConfig config)
        {
            // Structure and layout changes are gathered in one set and appearance changes in the
            // other, so views receive a single combined event per update.
            HashSet<ModelChangeTypes> structure = new HashSet<ModelChangeTypes>();
            HashSet<ModelChangeTypes> appearance = new HashSet<ModelChangeTypes>();

            // Graph Data Config
            if (config.getUpdates().Contains("graphdata"))
            {
                if (buildNodeLinkModel())
                {
                    structure.Add(ModelChangeTypes.Structure);
                }
            }

            // Graph Layout Config
            if (config.getUpdates().Contains("graphlayout"))
            {
                GraphLayoutConfig layoutConfig;
                config.getConfigurationValue<GraphLayoutConfig>("graphlayout", out layoutConfig);
                updateLayout(layoutConfig, structure);
            }

			//Legend Config
			if (config.getUpdates().Contains("legend"))
			{	
				LegendConfig legendConfig = null;
				if (config.getConfigurationValue<LegendConfig>("legend", out legendConfig) && legendConfig != null)
				{
					updateLegend(legendConfig, appearance);
				}
			}
			

            //fire events
            if (changedHandler != null)
            {
                // This event fires even when both sets are empty, as when no listed section
                // changed anything.
                changedHandler(this, new RootChangedEventArgs(structure, appearance));
            }

            
        }

		private void updateLegend(LegendConfig legendConfig, HashSet<ModelChangeTypes> args)
		{
			// Appearance is flagged before any checks, so the event reports it even when the
			// legend model ends up cleared or unchanged.
			args.Add(ModelChangeTypes.Appearance);
			
			String crId = "";
			if(!legendConfig.getConfigurationValue<String>("colorrampid", out crId))
			{
				_colorRampLegendModel = null;
				return;
			}
			
			if(_colorRamps == null)
			{
				_colorRampLegendModel = null;
				return;
			}
			
			IColorRampModel cr = null;
			_colorRamps.ColorRamps.TryGetValue(crId, out cr);

            // An unknown ramp id keeps the previous legend model, unlike a missing id or missing
            // ramps, which clear it.
            if (cr == null)
            {
                return;
            }
			
			String legnedTitle = "";
			legendConfig.getConfigurationValue<String>("legendtitle", out legnedTitle);
			
			bool showLegend;
			legendConfig.getConfigurationValue<bool>("showlegend", out showLegend, true);

            // color ramp must be a ColoRampModel<double>
            ITypedColorRampModel<double> colorRampModelD = cr as ITypedColorRampModel<double>;
            if (colorRampModelD == null)
            {
                return;
            }
			
			_colorRampLegendModel = new ColorRampLegendModel(legnedTitle, showLegend, colorRampModelD);
		}
       
        private void updateLayout(GraphLayoutConfig layoutConfig, HashSet<ModelChangeTypes> args)
        {
            String layoutName = null;
            BaseChartLayoutConfig chartLayoutConfig = null;
            // Pearl chart wins when both layouts are listed as updated; with neither listed,
            // layoutName stays null and nothing changes.
            if(layoutConfig.getUpdates().Contains("pearlchartlayout")){
                LayoutType = LayoutTypes.PearlChartLayout;
                layoutConfig.getConfigurationValue<BaseChartLayoutConfig>("pearlchartlayout", out chartLayoutConfig);
                // A layout without a layoutname attribute is named "default".
                chartLayoutConfig.getConfigurationValue<String>("layoutname", out layoutName, "default");
            }
			else if(layoutConfig.getUpdates().Contains("clusterchartlayout")){
                LayoutType = LayoutTypes.ClusterChart;
                layoutConfig.getConfigurationValue<BaseChartLayoutConfig>("clusterchartlayout", out chartLayoutConfig);
                chartLayoutConfig.getConfigurationValue<String>("layoutname", out layoutName, "default");
            }
            
            if (layoutName != null) 
            {
                // A new visual model is created only when the layout name changes; a failed
                // creation keeps the old model and skips its config update.
                if (VisualModel == null || VisualModel.Name != layoutName) //new visual model
                {
                    IVisualModel visualModel = VisualModelFactory.createVisualModel(LayoutType, layoutName, this);
                    if (visualModel == null)
                    {
                        return;
                    }
                    else
                    {
                        VisualModel = visualModel;
						args.Add(ModelChangeTypes.Layout);
                    }
                }

                // The existing or new visual model then applies the layout settings and adds its
                // own change types to the same set.
                VisualModel.updateConfig(chartLayoutConfig, args);
            }
        }

        #endregion


        public Boolean isReady()
        {
            // Views should draw only once both the graph and a layout exist.
            return (NLModel != null && VisualModel != null);
        }


        #region convenience methods



        public DataView GetDefaultSortedTable(String tablename, Boolean testColumnsExist, params String[] columns)
        {
            // Returns null for a null or unknown table name rather than throwing.
            if (tablename != null && dataSet.Tables.Contains(tablename))
            {
                DataTable table = dataSet.Tables[tablename];
                // The sort is set on the table's shared DefaultView, so it changes that view for
                // every other user of it.
                DataView defView = table.DefaultView;

                // build sort string
                StringBuilder sort = new StringBuilder();
                int count = 0;
                String ending;
                foreach (String column in columns)
                {
                    ending = column;
                    // A trailing " ASC" or " DESC" is removed only for the existence check; the
                    // column text is appended to the sort as given. E.g. "Weight DESC" is checked
                    // as "Weight".
                    if(column.ToUpperInvariant().EndsWith(" ASC") || column.ToUpperInvariant().EndsWith(" DESC"))
                    {
                        ending = column.Substring(0, column.LastIndexOf(' '));
                    }
                    if (!testColumnsExist || table.Columns.Contains(ending))
                    {
                        sort.Append(column).Append(", ");
                        count++;
                    }
                }
                // With no accepted columns the existing sort is left as it was; otherwise the
                // final ", " is trimmed, so "A, B DESC, " becomes "A, B DESC".
                if (count > 0)
                {
                    sort.Remove(sort.Length - 2, 2);
                    defView.Sort = sort.ToString();
                }
                return defView;
            }
            else
            {
                return null;
            }
        }

        public DataTable GetTable(string tablename)
        {
            if (tablename != null && dataSet.Tables.Contains(tablename))
            {
                return dataSet.Tables[tablename];
            }
            else
            {
                return null;
            }
        }

        public bool IsNodeTable(String tablename)
        {
            if (tablename == _nodeTableName)
            {
                return true;
            }
            return false;
        }

        public bool IsLinkTable(String tablename)
        {
            if (tablename == _linkTableName)
            {
                return true;
            }
            return false;
        }

        #endregion

        public String ReplaceText(String text, INodeLinkElement element, String lookupTable, Boolean replaceNewLines = true, List<TextFormat> formatting = null)
		{ 
			// Null or empty templates give an empty string, so BuildItemList can always split the
			// result.
			if (text == null || text.Length == 0)
			{
				return "";
			}
			IDataItemProvider itemProvider = null;
			if (lookupTable != null)
			{
				DataTable dt = GetTable(lookupTable);
				// Rows.Find needs a primary key, so tables without one fall back to the element's
				// own values.
				if (dt != null && dt.PrimaryKey.Length > 0)
				{
					DataRow row = dt.Rows.Find(element.LookupId);
					if (row != null)
					{ 
						itemProvider = new DataRowProviderHelper(row);
					}
				}
			}

			if (itemProvider == null)
			{
				itemProvider = element;
			}
			
			if (replaceNewLines)
			{
				// Turns the two-character sequence backslash n from configuration text into a real
				// newline.
				text = text.Replace("\\n", "\n");
			}
			if (itemProvider != null)
			{
				text = StringUtils.ReplaceColumnText(text, itemProvider, formatting, LinkStrings.LinkStrings);
			}
			return text;
		}
		
		public void BuildItemList(String itemListString, INodeLinkElement element, String lookupTable, List<KeyValuePair<String, String>> itemList)
		{
			String list = ReplaceText(itemListString, element, lookupTable, false, null);
			
			String[] strArray = list.Split(new char[1]{','});
				
			// Each comma-separated piece splits at its first colon, so values may hold further
			// colons; pieces with no colon or a leading colon are skipped. E.g. "a:1,b:2:3,:x"
			// gives a=1 and b=2:3.
			foreach (String pair in strArray)
			{
					int colonIndex = pair.IndexOf(':');
					if (colonIndex > 0)
					{
						String key = pair.Substring(0, colonIndex);
						String val = pair.Substring(colonIndex + 1);
						KeyValuePair<String, String> item = new KeyValuePair<String, String>(key, val);
						itemList.Add(item);
					}
			}
		}
		
    }
}
