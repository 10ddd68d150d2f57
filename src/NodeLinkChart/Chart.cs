/*
 * Hosts the node-link chart control. Incoming payloads arrive through SetData and become either
 * the Configuration string, which is parsed into a RootConfiguration, or the TableData handed to a
 * RootController. Clicks, context-menu picks and more-data requests raised by the controller are
 * turned into BDE aggregates, checked against an XSD schema embedded in the assembly, BER-encoded
 * and passed to whatever is subscribed to the Talkback event. getSchema caches the configuration
 * and data schemas for the first version requested. Optional logging, begun by startLogging,
 * writes each payload to its own file in a log directory and records it as a line in
 * log_composite.txt.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Common.configuration;
using Common.controllers;
using NodeLinkChart.Visual;
using BDE = BloombergLP.BDE;
using System.Windows.Controls.Primitives;
using NodeLinkChart.configuration;
using Common.data;
using NodeLinkChart.Model;
using System.IO;
using System.Windows.Interop;
using System.Xml;
using CommonWPF;


namespace NodeLinkChart
{
    public partial class Chart: BaseOculusControl, INodeLinkChartControl
    {
        private RootConfiguration config;
        private RootController controller;
        public bool LogXML { get; private set;}
        /// <summary>
        /// getSchemaFromAssembly falls back to these versions when no embedded XSD matches the
        /// requested configuration or data version.
        /// </summary>
        public static System.Version _latestConfigVers = new System.Version(1, 8, 0, 0);
        public static System.Version _latestDataVers = new System.Version(2011, 1, 0, 0);
        /// <summary>
        /// Fixed versions used to build the talkback aggregates; only node clicks can use another
        /// version, which they take from the event.
        /// </summary>
        public static System.Version _contextTalkbackSchemaVers = new System.Version(2010, 10, 0, 0);
        public static System.Version _clickTalkbackSchemaVers = new System.Version(2010, 10, 0, 0);
        /// <summary>
        /// NodeClicked compares the requested version against this one to decide whether parentid
        /// and userdata may be written.
        /// </summary>
        public static System.Version _clickTalkbackSchemaVers20111 = new System.Version(2011, 1, 0, 0); // added userdata and parentid
        public static System.Version _linkTalkbackSchemaVers = new System.Version(2010, 10, 0, 0);
        public static System.Version _moreDataTalkbackSchemaVers = new System.Version(2011, 1, 0, 0);
        /// <summary>
        /// Each schema name is both the root element of the talkback XML and the folder part of the
        /// embedded XSD resource name.
        /// </summary>
        public static string _configSchemaName = "bworld";
        public static string _dataSchemaName = "data";
        public static string _contextTalkbackSchemaName = "contextmenutalkback";
        public static string _clickTalkbackSchemaName = "nodeclicktalkback";
        public static string _linkTalkbackSchemaName = "linktalkback";
        public static string _moreDataTalkbackSchemaName = "moredatatalkback";

        private static readonly object _lockObject = new object();
        
        /// <summary>
        /// Cached schemas and the versions they were first loaded for, filled lazily by getSchema.
        /// </summary>
        BDE.bdemSchema _configcchema;
        BDE.bdemSchema _dataSchema;
        protected Version _configSchemaVers;
        protected Version _dataSchemaVers;

        protected ChartLoaderHelper _loaderHelper;


        /// <summary>
        /// Set by setLoggingDirectory; logFileWithEntry writes one file per entry into
        /// _logDirectory and appends a summary line to _compositeFile.
        /// </summary>
        DirectoryInfo _logDirectory;
        StreamWriter _compositeFile;

        public Chart()
        {
            // The lock object is static, so InitializeComponent runs for only one Chart instance
            // at a time across the process.
            lock (_lockObject)
            {
                InitializeComponent();
            }

            Background = new SolidColorBrush(Colors.Black);

            config = new NodeLinkChart.configuration.RootConfiguration();
            controller = new RootController(this,this);
            controller.Configuration = config;

            // These four subscriptions are the only sources of talkback, and each handler does
            // nothing unless something is subscribed to Talkback.
            controller.ContextMenuController.Talkback += ContextMenuController_Talkback;
            controller.NodeClicked += NodeClicked;
            controller.LinkClicked += LinkClicked;
            controller.MoreDataNeeded += controller_MoreDataNeeded;

            Loaded += PearlChart_Loaded;

            _loaderHelper = new ChartLoaderHelper(this);

            // 3600000 milliseconds keeps a tooltip visible for one hour.
            ToolTipService.SetShowDuration(this, 3600000);

            // Logging stays off until startLogging succeeds.
            LogXML = false;
        }


        /// <summary>
        /// Flushes and closes the composite log if stopLogging was never called; errors are
        /// swallowed because an exception escaping a finalizer would end the process.
        /// </summary>
        ~Chart()
        {
            if (_compositeFile != null)
            {
                try
                {
                    _compositeFile.Flush();
                    _compositeFile.Close();
                }
                catch (Exception e)
                {
                    
                   
                }
            }
 
        }

        private void PearlChart_Loaded(object sender, RoutedEventArgs e)
        {

            // FromVisual needs the control to be connected to a window, which is why the switch to
            // software-only rendering runs on Loaded rather than in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            HwndTarget target = source.CompositionTarget;
            target.RenderMode = RenderMode.SoftwareOnly;
        }

        /// <summary>
        /// Builds a moredatatalkback message from the event's parent id and paging counts; for
        /// example, SkipCount 50 and RequestCount 25 become &lt;skipcount&gt;50&lt;/skipcount&gt;
        /// and &lt;requestcount&gt;25&lt;/requestcount&gt;.
        /// </summary>
        void controller_MoreDataNeeded(object sender, MoreDataEventArgs e)
        {

            if (_talkbackHandler != null)
            {
                BDE.bdemSchema schema;
                Version vers = _moreDataTalkbackSchemaVers;
                schema = getSchema(vers, _moreDataTalkbackSchemaName);
                if (schema == null)
                {
                    return; // can't load event schema
                }

                BDE.bcemAggregate clickAggregate = new BDE.bcemAggregate(schema, _moreDataTalkbackSchemaName);

                StringWriter sw = new StringWriter();
                XmlTextWriter xw = new XmlTextWriter(sw);
                xw.WriteStartElement(_moreDataTalkbackSchemaName);
                
                xw.WriteStartElement("parentid");
                xw.WriteString(e.ParentId);
                xw.WriteEndElement();
                
                xw.WriteStartElement("skipcount");
                xw.WriteString(e.SkipCount.ToString());
                xw.WriteEndElement();

                xw.WriteStartElement("requestcount");
                xw.WriteString(e.RequestCount.ToString());
                xw.WriteEndElement();
                xw.WriteEndElement();
                string xml = sw.ToString();

                // XmlDecode loads the hand-built XML into the aggregate. A failure means the XML
                // does not fit the schema, so the event is traced and dropped rather than sent
                // half-filled.
                try
                {
                    clickAggregate.XmlDecode(xml);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error converting NodeClicked event xml to aggregate: " + xml + "error: " + ex.ToString(), "ERROR");
                    return;
                }

                if (LogXML)
                {
                    this.logFileWithEntry("talkback " + _moreDataTalkbackSchemaName, vers.ToString(), xml);
                }

                // Subscribers receive the schema name, version and BER bytes; the XML form is only
                // echoed to the console.
                _talkbackHandler(_moreDataTalkbackSchemaName, vers, Encoding.Ber, clickAggregate.BerEncode());
                
                Console.Out.WriteLine("Talkback: " + clickAggregate.XmlEncode());
            }
        }

        void NodeClicked(object sender, NodeClickedEventArgs e)
        {
            if (_talkbackHandler != null)
            {
                // The event may carry its own talkback version; without one the 2010.10 schema is
                // used, which writes only the id.
                Version vers =e.TalkbackVersion;
                if (vers == null) vers = _clickTalkbackSchemaVers;
                BDE.bdemSchema schema;
                schema = getSchema(vers, _clickTalkbackSchemaName);
                if (schema == null)
                {
                    return; // can't load event schema
                }

                BDE.bcemAggregate clickAggregate = new BDE.bcemAggregate(schema, _clickTalkbackSchemaName);
                
                StringWriter sw = new StringWriter();
                XmlTextWriter xw = new XmlTextWriter(sw);
                xw.WriteStartElement(_clickTalkbackSchemaName);
                xw.WriteStartElement("id");
                xw.WriteString(e.NodeId);
                xw.WriteEndElement();

                // parentid and userdata exist only from the 2011.1 schema onward, and each is left
                // out when null; for example, version 2010.10.0.0 sends just the id even if
                // ParentId is set.
                if (vers >= _clickTalkbackSchemaVers20111)
                {
                    if (e.ParentId != null)
                    {
                        xw.WriteStartElement("parentid");
                        xw.WriteString(e.ParentId);
                        xw.WriteEndElement();
                    }

                    if (e.UserData != null)
                    {
                        xw.WriteStartElement("userdata");
                        xw.WriteString(e.UserData);
                        xw.WriteEndElement();
                    }                    
                }

                xw.WriteEndElement();
                string xml = sw.ToString();

                try
                {
                    clickAggregate.XmlDecode(xml);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error converting NodeClicked event xml to aggregate: " + xml + "error: " + ex.ToString(), "ERROR");
                    return;
                }

                if (LogXML)
                {
                    this.logFileWithEntry("talkback " + _clickTalkbackSchemaName, vers.ToString(), xml);
                }

                _talkbackHandler(_clickTalkbackSchemaName, vers, Encoding.Ber, clickAggregate.BerEncode());
                Console.Out.WriteLine("Talkback: " + clickAggregate.XmlEncode());
            }
        }


        void  LinkClicked(object sender, LinkClickedEventArgs e)
        {

            if (_talkbackHandler != null)
            {
                BDE.bdemSchema schema;
                Version vers = _linkTalkbackSchemaVers;
                schema = getSchema(vers, _linkTalkbackSchemaName);
                if (schema == null)
                {
                    return; // can't load event schema
                }

                BDE.bcemAggregate clickAggregate = new BDE.bcemAggregate(schema, _linkTalkbackSchemaName);


                // Fields are set directly on the aggregate instead of being decoded from
                // hand-built XML as the node-click and more-data handlers do.
                clickAggregate.setField("clickString", e.ClickString);
                clickAggregate.setField("id", e.NodeId);


                if (LogXML)
                {
                    string s = null;
                    // XmlEncode here serves only the log; if it fails, the error is traced and the
                    // talkback is still sent.
                    try
                    {
                        s = clickAggregate.XmlEncode();
                        this.logFileWithEntry("talkback " + _linkTalkbackSchemaName, _linkTalkbackSchemaVers.ToString(), s);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Error encoding LinkClicked event xml to aggregate. error: " + ex.ToString(), "ERROR");
                    }
                }

                _talkbackHandler(_linkTalkbackSchemaName, _linkTalkbackSchemaVers, Encoding.Ber, clickAggregate.BerEncode());
                Console.Out.WriteLine("Talkback: " + clickAggregate.XmlEncode());
            }
        }


        void ContextMenuController_Talkback(object sender, ContextMenuControllerTalkbackEventArgs e)
        {
            if (_talkbackHandler != null)
            {
                BDE.bdemSchema schema;
                Version vers = _contextTalkbackSchemaVers;
                schema = getSchema(vers, _contextTalkbackSchemaName);
                if (schema == null)
                {
                    return; // can't load event schema
                }

                BDE.bcemAggregate clickAggregate = new BDE.bcemAggregate(schema, _contextTalkbackSchemaName);


                // clickString is always set, while id is set only when the context menu's value
                // pairs contain an "id" entry.
                clickAggregate.setField("clickString", e.Talkback.TalkbackString);
                String id = null;
                if (e.Talkback.ValuePairs.TryGetValue("id", out id))
                {
                    clickAggregate.setField("id",id);
                }

                if (LogXML)
                {
                    string s = null;
                    try
                    {
                        s = clickAggregate.XmlEncode();
                        this.logFileWithEntry("talkback " + _contextTalkbackSchemaName, _contextTalkbackSchemaVers.ToString(), s);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Error encoding LinkClicked event xml to aggregate. error: " + ex.ToString(), "ERROR");
                    }
                }
                _talkbackHandler(_contextTalkbackSchemaName, _contextTalkbackSchemaVers, Encoding.Ber, clickAggregate.BerEncode());
                Console.Out.WriteLine("Talkback: " + clickAggregate.XmlEncode());
            }
        }

        public override void onConfigurationChanged()
        {
           // Passes the current Configuration string to config so it is parsed again.
           config.updateConfiguration(Configuration);
        }


        public override void onTableDataChanged()
        {
            // Hands the current TableData string to the controller.
            controller.TableData = TableData;
        }


        /// <summary>
        /// Forces every visual to refresh its appearance before printing and sets the background
        /// through ColorManager.
        /// </summary>
        protected override void prePrint()
        {
            RootChangedEventArgs rcevent = new RootChangedEventArgs(ModelChangeTypes.Appearance,ModelChangeTypes.Appearance);
            controller.forceChangeToAllVisuals(rcevent);
            // black out the background
            Background = new SolidColorBrush(ColorManager.GetBackgroundColor(Colors.Black));
        }


        /// <summary>
        /// Repeats the same appearance refresh and background reset once printing is done.
        /// </summary>
        protected override void postPrint()
        {
            // return to normal
            RootChangedEventArgs rcevent = new RootChangedEventArgs(ModelChangeTypes.Appearance, ModelChangeTypes.Appearance);
            controller.forceChangeToAllVisuals(rcevent);
            Background = new SolidColorBrush(ColorManager.GetBackgroundColor(Colors.Black));
        }


        /// <summary>
        /// Dispatches an incoming payload by schema name and returns true only when it was applied.
        /// "binary" payloads and unknown names return false, and any exception is traced and also
        /// yields false.
        /// </summary>
        public bool SetData(string schemaName, Version schemaVersion, Encoding encoding, byte[] data)
        {
            try
            {
                if (schemaName == "xml")
                {
                    // A raw XML configuration is read as UTF-8 text and assigned as is, with no
                    // schema lookup.
                    Configuration = System.Text.Encoding.UTF8.GetString(data);
                    if (LogXML)
                    {
                        this.logFileWithEntry("xml", schemaVersion.ToString(4),Configuration);
                    }
                    return true;
                }
                else if (schemaName == "binary")
                {
                    return false;
                }
                else if (schemaName == _configSchemaName)
                {
                    BDE.bdemSchema schema = getSchema(schemaVersion,schemaName);
                    CommonWPF.Encoding cencoding;
                    // Only BER is told apart; any other encoding value is treated as XML.
                    if (encoding == Encoding.Ber)
                    {
                        cencoding = CommonWPF.Encoding.Ber;
                    }
                    else
                    {
                        cencoding = CommonWPF.Encoding.Xml;
                    }
                    setConfigurationFromData(schema,_configSchemaName,cencoding,data);
                    if (LogXML)
                    {
                        // For the log, BER payloads are decoded again and re-encoded so that the
                        // log file is always XML text.
                        string xml;
                        BDE.bcemAggregate agg = new BDE.bcemAggregate(schema, _configSchemaName);
                        if (encoding == Encoding.Ber)
                        {
                            agg.BerDecode(data);
                            xml = agg.XmlEncode();
                        }
                        else
                        {
                            xml = System.Text.Encoding.UTF8.GetString(data);
                        }

                        this.logFileWithEntry("xml", schemaVersion.ToString(4), xml);
                    }
                    return true;
                }
                else if (schemaName == _dataSchemaName)
                {
                    // Data payloads end up as an XML string in TableData either way: BER is
                    // decoded through the schema, and anything else is read as UTF-8 text.
                    BDE.bdemSchema schema = getSchema(schemaVersion, schemaName);
        
                    BDE.bcemAggregate agg = new BDE.bcemAggregate(schema, _dataSchemaName);
                    string xml;
                    if (encoding == Encoding.Ber)
                    {
                        agg.BerDecode(data);
                        xml = agg.XmlEncode();
                    }
                    else
                    {
                        xml = System.Text.Encoding.UTF8.GetString(data);
                    }
                    TableData = xml;
                    if (LogXML)
                    {
                        this.logFileWithEntry("xmldata", schemaVersion.ToString(4), xml);
                    }
                    return true;
                }
                
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error loading bde data. schemaName: " + schemaName + " version: " + schemaVersion.ToString() + " error: " + e.ToString(),"ERROR");
            }
            return false;

        }



        /// <summary>
        /// Backing delegate for Talkback; the handlers above read it directly and skip all work
        /// while it is null.
        /// </summary>
        private TalkbackHandler _talkbackHandler;
        #region Talkback

        public event TalkbackHandler Talkback
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._talkbackHandler = (TalkbackHandler)Delegate.Combine(this._talkbackHandler, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._talkbackHandler = (TalkbackHandler)Delegate.Remove(this._talkbackHandler, value);
            }
        }

        #endregion

        #region data schemas
        /// <summary>
        /// The configuration and data schemas are cached under the first version requested. A
        /// request for another version of either, and every talkback schema request, loads from the
        /// assembly on each call with no fallback version. For example, if data was first requested
        /// as 2011.1.0.0, every later 2010.10.0.0 request bypasses the cache. If the first load
        /// returned null, the version is still recorded and the next request for it tries again.
        /// </summary>
        public BDE.bdemSchema getSchema(Version version, string name)
        {
            BDE.bdemSchema s = null;
            if (name == _configSchemaName && (_configSchemaVers == null || version == _configSchemaVers))
            {
                if (_configcchema == null)
                {
                    _configSchemaVers = version;
                    _configcchema = getSchemaFromAssembly(version, name, _latestConfigVers);
                }
                s = _configcchema;
            }
            else if (name == _dataSchemaName && ( _dataSchemaVers == null || version == _dataSchemaVers))
            {
                if (_dataSchema == null)
                {
                    _dataSchemaVers = version;
                    _dataSchema = getSchemaFromAssembly(version, name, _latestDataVers);
                }
                s = _dataSchema;
            }
            else
            {
                 s = getSchemaFromAssembly(version, name, null);
            }
            return s;
        }

        private BDE.bdemSchema getSchemaFromAssembly(Version version, string name, Version latestVers)
        {
            try
            {
                // Resource names join all four version parts with underscores; for example, data
                // 2011.1.0.0 looks for NodeLinkChart.xsds.data.2011_1_0_0.xsd. A Version built
                // from two parts has Build and Revision of -1, which gives 2011_1_-1_-1.
                string resourceName = String.Format("NodeLinkChart.xsds.{0}.{1}_{2}_{3}_{4}.xsd", name, version.Major, version.Minor, version.Build, version.Revision);
                Assembly Asm = Assembly.GetExecutingAssembly();
                Stream st = Asm.GetManifestResourceStream(resourceName);
                if (st == null && latestVers != null)
                {
                    // fall back to last deployed version
                    System.Diagnostics.Trace.WriteLine(String.Format("{0} Version not found: {1}. Falling back to {2}",name, version.ToString(), latestVers.ToString()), "WARN");
                    resourceName = String.Format("NodeLinkChart.xsds.{0}.{1}_{2}_{3}_{4}.xsd", name, latestVers.Major, latestVers.Minor, latestVers.Build, latestVers.Revision);
                    st = Asm.GetManifestResourceStream(resourceName);
                }
                // Null is returned both when no resource exists and, through the catch below, when
                // reading or parsing the XSD fails.
                if (st == null)
                {
                    System.Diagnostics.Trace.WriteLine("Unable to load xsd from assembly: " + name + " " + version.ToString(), "ERROR");
                    return null;
                }

                // The whole resource is read into one buffer sized from the stream length and
                // parsed as UTF-8 XSD text.
                byte[] buffer = new byte[st.Length];
                st.Read(buffer,0,(int)(st.Length));
                string xsd = System.Text.Encoding.UTF8.GetString(buffer);
                return new BDE.bdemSchema(xsd);
                
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("Unable to get schema: " + name + " " + version.ToString(),"ERROR");
                return null;
            }
        }


        #endregion

        public Common.configuration.TableConfig DataConfig {
            get { return this.controller.DataConfig; }
        }


        public ChartLoaderHelper LoaderHelper
        {
            get { return this._loaderHelper; }
        }



        // Logging

        public bool setLoggingDirectory(string logDirectoryName,bool createDirectory, bool timestamp)
        {
            // A single timestamp in yyyy-MM-ddTHHmmss form names the optional subdirectory and
            // goes into the composite file's header line.
            string t = string.Format("{0:yyyy-MM-ddTHHmmss}", DateTime.Now);

            // Both fields are reset first, so a failed call leaves logging with neither a
            // directory nor a composite file.
            _compositeFile = null;
            _logDirectory = null;
            try
            {
                // An empty name selects the current working directory and an existing directory is
                // used as is. A missing directory is created only when createDirectory is true;
                // otherwise the call returns false.
                if (string.IsNullOrEmpty(logDirectoryName))
                {
                    if (_logDirectory == null)
                    {
                        _logDirectory = new DirectoryInfo(System.IO.Directory.GetCurrentDirectory());
                    }
                }
                else if (System.IO.Directory.Exists(logDirectoryName))
                {
                    _logDirectory = new DirectoryInfo(logDirectoryName);
                }
                else if (createDirectory)
                {
                    _logDirectory = System.IO.Directory.CreateDirectory(logDirectoryName);
                }
                else
                {
                    return false;
                }
                
                // A timestamped subdirectory gets a numeric suffix when its name is taken, e.g.
                // <t>, then <t>_1, then <t>_2. If creating it fails, the error is traced and
                // logging goes to the parent directory.
                if (timestamp)
                {
                    try
                    {
                        string tss = t;
                        int cnt = 0;
                        while (Directory.Exists(Path.Combine(_logDirectory.FullName, tss)))
                        {
                            ++cnt;
                            tss = t + "_" + cnt;

                        }
                        DirectoryInfo d = _logDirectory.CreateSubdirectory(tss);
                        _logDirectory = d;
                    }
                    catch (System.IO.IOException e)
                    {
                        System.Diagnostics.Trace.WriteLine("Error creating timestamp log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
                    }
                    catch (System.Security.SecurityException e)
                    {
                        System.Diagnostics.Trace.WriteLine("Error creating timestamp log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
                    }
                    catch (System.NotSupportedException e)
                    {
                        System.Diagnostics.Trace.WriteLine("Error creating timestamp log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
                    }

                }


                    // The composite file is opened for appending, so repeated calls on the same
                    // directory add a new playback header instead of truncating earlier entries.
                    _compositeFile = new StreamWriter(Path.Combine(_logDirectory.FullName, "log_composite.txt"), true);
                    _compositeFile.WriteLine("playback " + t);
                   
            }
        
            catch (System.IO.IOException e)
            {
                System.Diagnostics.Trace.WriteLine("Error creating log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
            }
            catch (System.Security.SecurityException e)
            {
                System.Diagnostics.Trace.WriteLine("Error creating timestamp log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
            }
            catch (System.UnauthorizedAccessException e)
            {
                System.Diagnostics.Trace.WriteLine("Error creating log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
            }
            catch (System.NotSupportedException e)
            {
                System.Diagnostics.Trace.WriteLine("Error creating log directory, '" + e.Message + "' error: " + e.ToString(), "ERROR");
            }


            // Success requires both a directory and an open composite file.
            if (_logDirectory == null)
                return false;
            if (_compositeFile == null)
                return false;
            return true;
        }

        /// <summary>
        /// Returns true at once if already logging. Without a directory, it picks a timestamped
        /// subdirectory of the current directory; with one, logging is switched on. If stopLogging
        /// has closed the composite file, the file is reopened in the same directory with no new
        /// subdirectory. Any pause is cleared.
        /// </summary>
        public bool startLogging()
        {
            // pick a log director

            if (LogXML)
                return true;

            if (_logDirectory == null)
            {
                this.LogXML = setLoggingDirectory(null,false,true);
             }
            else
            {
                this.LogXML = true;
            }
            if (_compositeFile == null)
            {
                // This path runs after stopLogging: the directory is kept but the composite file
                // was set to null.
                LogXML = setLoggingDirectory(_logDirectory != null ? _logDirectory.FullName : null,false,false);
            }
            if (LogXML)
            {
                System.Diagnostics.Trace.WriteLine("Logging to '" + _logDirectory.FullName + "'", "INFO");
            }
            isPaused = false;
           return this.LogXML;
        }

        /// <summary>
        /// Requires an open composite file. The file is flushed, closed and dropped, while
        /// _logDirectory is kept for the next startLogging.
        /// </summary>
        public void stopLogging()
        {
            _compositeFile.Flush();
            _compositeFile.Close();
            _compositeFile = null;
            this.LogXML = false;
        }

        /// <summary>
        /// Records that logging was switched off by pauseLogging, so resumeLogging re-enables only
        /// a paused log and not a stopped one.
        /// </summary>
        private bool isPaused = false;

        /// <summary>
        /// Writes xml to a new file named from the type and the current second; for example, type
        /// xmldata gives xmldata_&lt;t&gt;.xml, or xmldata_&lt;t&gt;_1.xml if that exists. Then
        /// appends a line of type, file name, version and timestamp to the composite file. Returns
        /// false when logging is off or either write fails.
        /// </summary>
        public bool logFileWithEntry(string filetype, string version, string xml)
        {
            if (!LogXML) return false;

            string t = string.Format("{0:yyyy-MM-ddTHHmmss}",DateTime.Now);

            // first create the log file
            string filename = string.Format("{0}_{1}",filetype,t);
            string realfilename = filename + ".xml";
            int dupcount = 0;
            
            

            string fullLogName = Path.Combine(_logDirectory.FullName,realfilename);
            while (File.Exists(fullLogName))
            {
                ++dupcount;
                realfilename = filename + "_" + dupcount + ".xml";
                fullLogName = Path.Combine(_logDirectory.FullName, realfilename);
            }

            // If the data file cannot be written, no composite line is added.
            if (!logFile(fullLogName, xml))
            {
                return false;
            }
            // then add to composite
            try
            {
                _compositeFile.WriteLine(string.Format("{0} {1} {2} {3}", filetype, realfilename, version, t));
                // Flushing after every line keeps the composite file current even if the process
                // ends without stopLogging.
                _compositeFile.Flush();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error writing to composite log file, '" + e.Message + "' error: " + e.ToString(), "ERROR");
                return false;
            }
            return true;

        }

        public bool logFile(string fileName, string xml)
        {
            try
            {
                // fileName is already a full path from logFileWithEntry, and Path.Combine returns
                // a rooted second argument unchanged. The file is overwritten, not appended.
                StreamWriter w = new StreamWriter(Path.Combine(_logDirectory.FullName,fileName), false);
                w.Write(xml);
                w.Flush();
                w.Close();
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error creating log data file '" + fileName + "': '" + e.Message + "' error: " + e.ToString(), "ERROR");
    
            }
            return false;
        }

        /// <summary>
        /// Switches LogXML off but leaves the composite file open, so resumeLogging continues in
        /// the same files.
        /// </summary>
        public void pauseLogging()
        {
            if (!LogXML)
                return;
            isPaused = true;
            this.LogXML = false;
        }

        public void resumeLogging()
        {
            // Resuming without an earlier pause changes nothing except clearing the flag.
            if (isPaused)
            {
                this.LogXML = true;
            }
            isPaused = false;
        }

    }
}
