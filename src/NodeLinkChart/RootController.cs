/*
 * Drives the chart from configuration updates and table data. Setting Configuration subscribes
 * configuration_ConfigUpdated, which handles the changed section names in a fixed order. The first
 * chart section builds the RootModel and the NodeLinkChartVisual, which share this controller's
 * DataSet, colour ramps and link strings. The TableData setter fills that DataSet, but only for
 * tables that the current "tables" section defines, so configuration has to arrive before data.
 * The root model's changes go to the visual, and the visual's clicks are raised again as this
 * controller's events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Xml;
using Common.configuration;
using Common.controllers;
using Common.data;
using Common.models;
using CommonWPF;
using NodeLinkChart.configuration;
using NodeLinkChart.Model;
using NodeLinkChart.Visual;

namespace NodeLinkChart
{
    /// <summary>
    /// Joins the chart's configuration and table data to its models and visual: it turns each
    /// configuration update into ramp, link-string, menu and root models, keeps the tables in one
    /// DataSet, shows the NodeLinkChartVisual in the host and passes the visual's clicks on as its
    /// own events.
    /// </summary>
    public class RootController
    {
        private readonly Chart _host;
        private readonly IRenderContextProvider _renderProvider;
        /// <summary>
        /// A single DataSet for the controller's whole life: tables are added, replaced and cleared
        /// inside it, so a RootModel built over it keeps seeing current data.
        /// </summary>
        private readonly DataSet _dataSet = new DataSet();
        private readonly ColorRampModels _colorRamps = new ColorRampModels();
        private readonly LinkStringsModel _linkStrings = new LinkStringsModel();
        private readonly ContextMenuModels _menus = new ContextMenuModels();
        private RootConfiguration _configuration;
        private RootModel _root;
        private NodeLinkChartVisual _visual;
        /// <summary>
        /// Null leaves each node click's own talkback version unchanged; a parsed configuration
        /// value overrides it.
        /// </summary>
        private Version _talkbackVersion;
        /// <summary>
        /// Kept so the same listener can later be removed from Trace.Listeners.
        /// </summary>
        private OutputListener _consoleListener;

        public event EventHandler<NodeClickedEventArgs> NodeClicked;
        public event EventHandler<LinkClickedEventArgs> LinkClicked;
        public event EventHandler<MoreDataEventArgs> MoreDataNeeded;

        public RootController(Chart host, IRenderContextProvider renderProvider)
        {
            _host = host;
            _renderProvider = renderProvider;
            // Built over _menus, so context menu configuration updates applied to _menus reach
            // this controller.
            ContextMenuController = new ContextMenuController(_menus);
        }

        public ContextMenuController ContextMenuController { get; private set; }

        public RootConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                // Unsubscribing the old configuration stops it from driving this controller once
                // it is replaced.
                if (_configuration != null)
                    _configuration.ConfigUpdated -= configuration_ConfigUpdated;
                _configuration = value;
                if (_configuration != null)
                    _configuration.ConfigUpdated += configuration_ConfigUpdated;
            }
        }

        /// <summary>
        /// The "tables" section of the configuration, or null while there is none.
        /// </summary>
        public TableConfig DataConfig
        {
            get { return getItem(RootProperties.Tables) as TableConfig; }
        }

        /// <summary>
        /// Takes &lt;data&gt;&lt;tables&gt;&lt;table&gt; XML. A table without a mode is loaded whole
        /// and replaces the old one; "add" appends rows to the existing table as one batch;
        /// "create" puts an empty table in place; "deletetable" removes it. A table that the
        /// "tables" configuration does not define is skipped.
        /// </summary>
        public string TableData
        {
            set
            {
                XmlDocument doc = new XmlDocument();
                // Without a resolver, no external DTDs or entities are fetched while parsing.
                doc.XmlResolver = null;
                doc.LoadXml(value);
                TableConfig tables = DataConfig;
                foreach (XmlElement table in doc.SelectNodes("/data/tables/table"))
                {
                    string name = childText(table, "tablename");
                    string mode = childText(table, "mode");
                    object definition = null;
                    // A table with no tablename, or one read while no "tables" section exists yet,
                    // is also skipped.
                    if (tables == null || name == null || !tables.getProperties().TryGetValue(name, out definition))
                    {
                        Trace.WriteLine("Skipping data for table '" + name + "': it has no definition in the tables configuration", "WARN");
                        continue;
                    }
                    TableDefinition td = (TableDefinition)definition;
                    DataTableEx existing = _dataSet.Tables[name] as DataTableEx;

                    if (mode == "deletetable")
                    {
                        if (existing != null)
                            _dataSet.Tables.Remove(existing);
                    }
                    else if (mode == "add" && existing != null)
                    {
                        existing.StartAddingRows();
                        addRows(table, existing, td);
                        existing.DoneAddingRows();
                    }
                    else
                    {
                        // The new table joins the DataSet only once it is filled.
                        DataTableEx dt = TableReader.CreateDataTable(td, name);
                        // Any mode other than "create", including an unknown one, loads the rows.
                        if (mode != "create")
                            addRows(table, dt, td);
                        // The old table is removed only after the new one is filled, so if reading
                        // the rows throws, the old table stays.
                        if (existing != null)
                            _dataSet.Tables.Remove(existing);
                        _dataSet.Tables.Add(dt);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the change to every visual; printing uses it to recolour.
        /// </summary>
        public void forceChangeToAllVisuals(RootChangedEventArgs e)
        {
            // Before the first chart configuration there is no visual and the change is dropped.
            if (_visual != null)
                _visual.update(e);
        }

        private IConfigurationItem getItem(string name)
        {
            IConfigurationItem item = null;
            if (_configuration != null)
                _configuration.getConfigurationItems().TryGetValue(name, out item);
            return item;
        }

        private static string childText(XmlElement element, string name)
        {
            XmlNode node = element.SelectSingleNode(name);
            // A missing child gives null. Trimming lets " add " match "add"; the mode comparison
            // is otherwise exact and case sensitive.
            return node == null ? null : node.InnerText.Trim();
        }

        private static void addRows(XmlElement table, DataTable dt, TableDefinition td)
        {
            // Each row element's text is one CSV line, read against the table definition's
            // columns.
            foreach (XmlNode row in table.SelectNodes("rows/row"))
                CsvReader.AddCsvDataRowToTable(row.InnerText, dt, td);
        }

        /// <summary>
        /// Works through the changed names in a fixed order: ramps, link strings and menus are in
        /// place before the chart's own configuration reads them.
        /// </summary>
        private void configuration_ConfigUpdated(object sender, ConfigUpdatedEventArgs e)
        {
            List<string> changed = e.ChangedItems;
            bool flag;
            string text;

            // Clear is handled first, so the sections in the same update rebuild into freshly
            // cleared models.
            if (changed.Contains(RootProperties.Clear) && _configuration.getConfigurationValue(RootProperties.Clear, out flag) && flag)
                clear();

            if (changed.Contains(RootProperties.NodeClickTalkbackVersion) && _configuration.getConfigurationValue(RootProperties.NodeClickTalkbackVersion, out text))
                Version.TryParse(text, out _talkbackVersion);

            if (changed.Contains(RootProperties.ShowConsole) && _configuration.getConfigurationValue(RootProperties.ShowConsole, out flag))
                showConsole(flag);

            if (changed.Contains(RootProperties.LinkStrings))
                _linkStrings.UpdateConfig(getItem(RootProperties.LinkStrings) as LinkStringsConfig);

            // Both kinds of ramp go into the same _colorRamps collection, keyed by id.
            if (changed.Contains(RootProperties.ColorRamps))
                updateColorRamps(getItem(RootProperties.ColorRamps));
            if (changed.Contains(RootProperties.CategoricalColorRamps))
                updateColorRamps(getItem(RootProperties.CategoricalColorRamps));

            if (changed.Contains(RootProperties.ContextMenus))
                _menus.UpdateConfig(getItem(RootProperties.ContextMenus) as ContextMenuConfig);

            // The chart section comes last because the root model reads the ramps and link strings
            // set up above.
            NodeLinkConfig chartConfig = getItem(RootProperties.NodeLinkChart) as NodeLinkConfig;
            if (changed.Contains(RootProperties.NodeLinkChart) && chartConfig != null)
                updateChart(chartConfig);
        }

        private void updateColorRamps(IConfigurationItem ramps)
        {
            // getUpdates lists only the ramp ids changed in this update. It is still filled here
            // because BaseConfiguration clears the update marks only after ConfigUpdated returns.
            // Ramps that are not updated stay in place.
            foreach (string id in ramps.getUpdates())
                _colorRamps.Add(id, ColorRampFactory.createColorRamp((IRampDefinition)ramps.getProperties()[id]));
            _colorRamps.DoneAdding();
        }

        private void showConsole(bool show)
        {
            // Repeated true or false values are ignored, so at most one console listener is ever
            // registered.
            if (show && _consoleListener == null)
            {
                _consoleListener = new OutputListener();
                Trace.Listeners.Add(_consoleListener);
            }
            else if (!show && _consoleListener != null)
            {
                Trace.Listeners.Remove(_consoleListener);
                _consoleListener = null;
            }
        }

        /// <summary>
        /// The first chart configuration creates the root model over the controller's DataSet and
        /// the visual that replaces the host's placeholder.
        /// </summary>
        private void updateChart(NodeLinkConfig config)
        {
            if (_root == null)
            {
                string name;
                // Without a Name setting, the model and visual are named "default".
                config.getConfigurationValue(NodeLinkChartProperties.Name, out name, "default");
                _root = new RootModel(name, _dataSet, config, _colorRamps, _linkStrings);
                _visual = new NodeLinkChartVisual(name, _root, _renderProvider);
                // Handlers are wired before updateConfig below, so changes raised by the first
                // configuration already reach the visual.
                _root.Changed += root_Changed;
                _visual.NodeClicked += visual_NodeClicked;
                _visual.LinkClicked += visual_LinkClicked;
                _visual.MoreDataNeeded += visual_MoreDataNeeded;
                _visual.ChangeContextMenu += visual_ChangeContextMenu;
                ContextMenuController.SetupContextMenu(_visual);
                _host.Content = _visual;
            }
            // Runs for the first chart configuration and for every later one.
            _root.updateConfig(config);
        }

        /// <summary>
        /// Resets models, tables and the visual; the next chart configuration starts afresh.
        /// </summary>
        private void clear()
        {
            if (_root != null)
            {
                _root.Changed -= root_Changed;
                _root.cleanUp();
                _root = null;
            }
            if (_visual != null)
            {
                _visual.NodeClicked -= visual_NodeClicked;
                _visual.LinkClicked -= visual_LinkClicked;
                _visual.MoreDataNeeded -= visual_MoreDataNeeded;
                _visual.ChangeContextMenu -= visual_ChangeContextMenu;
                _visual.cleanUp();
                // The host's content is cleared only if it still shows this visual.
                if (_host.Content == _visual)
                    _host.Content = null;
                _visual = null;
            }
            // The tables are emptied but the DataSet object is kept, so the next RootModel is
            // built over the same instance.
            _dataSet.Tables.Clear();
            _colorRamps.Clear();
            _linkStrings.Clear();
            _menus.Clear();
            _talkbackVersion = null;
        }

        private void root_Changed(object sender, RootChangedEventArgs e)
        {
            // _visual is always set here, because the root and the visual are created and torn
            // down together.
            _visual.update(e);
        }

        private void visual_NodeClicked(object sender, NodeClickedEventArgs e)
        {
            if (_talkbackVersion != null)
                e.TalkbackVersion = _talkbackVersion;
            if (NodeClicked != null)
                NodeClicked(this, e);
        }

        private void visual_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (LinkClicked != null)
                LinkClicked(this, e);
        }

        private void visual_MoreDataNeeded(object sender, MoreDataEventArgs e)
        {
            if (MoreDataNeeded != null)
                MoreDataNeeded(this, e);
        }

        private void visual_ChangeContextMenu(object sender, ContextMenuChangeEventArgs e)
        {
            // The menu is built from the event's menu id and node, using the event's text replacer
            // and talkback constructor.
            ContextMenuController.BuildRightClickMenu(e.ContextMenuId, e.NodeId, e.TextReplacer, e.TalkbackConstructor);
        }
    }
}
