/*
 * Hosts the chart and relays aggregate messages between it and an external connector. Incoming
 * aggregates arrive as XML, base64 text or binary BER. OnAggregateReceived converts each one to
 * BER, using the chart's schema for XML, and hands it to the chart on the chart's dispatcher. If
 * the chart throws, the error is packed into an exception aggregate built from an embedded schema
 * and sent back through the connector. Talkback raised by the chart goes the other way through
 * OnTalkBack.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Resources;
using Bloomberg.SmartClient.ClientServices.ApplicationProperties;
using Bloomberg.SmartClient.ClientServices.ApplicationAggregateProperties;
using Bloomberg.SmartClient.WpfHost;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Reflection;

namespace NodeLinkChart {
    public partial class ChartHostingControl : HostingControl {
        private Bloomberg.SmartClient.ClientServices.ApplicationAggregateProperties.SCAggregateConnector _connector;
        /// <summary>
        /// The record name and field names of the exception aggregate sent when the chart rejects
        /// data.
        /// </summary>
        const string EXCEPTION = "exception";
        const string TYPE = "type";
        const string MESSAGE = "message";
        const string STACKTRACE = "stacktrace";
        private BloombergLP.BDE.bdemSchema _exceptionSchema = null;
        /// <summary>
        /// The version stamped on those exception aggregates.
        /// </summary>
        private static readonly Version schemaVersion = new Version(2010, 12, 0, 0);
        /// <summary>
        /// Static, so only one instance at a time runs InitializeComponent.
        /// </summary>
        private static readonly object _lockObject = new object();

        public ChartHostingControl() {
            lock (_lockObject) {
                InitializeComponent();
            }
            _chart.Talkback += OnTalkBack;

            // The handler is subscribed before external property changes are accepted. The
            // exception schema is loaded afterwards and stays null if the resource is missing.
            _connector = new SCAggregateConnector();
            _connector.Subscribe(new Bloomberg.SmartClient.ClientServices.ApplicationAggregateProperties.AggregateHandler(OnAggregateReceived));
            _connector.AcceptExternalPropertyChanges();
            LoadExceptionSchema();
            ScProperty initialized = new ScProperty("Initialized");
            initialized.Value = "true";
        }

        /// <summary>
        /// Reads the whole embedded resource as UTF-8 text and parses it as a schema. A missing
        /// resource only logs an error.
        /// </summary>
        private void LoadExceptionSchema() {
            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("NodeLinkChart.xsds.exception.2010_12_0_0.xsd")) {
                if (stream != null) {
                    Byte[] schemaBytes = new Byte[stream.Length];
                    stream.Read(schemaBytes, 0, (int)stream.Length);
                    string strSchema = System.Text.Encoding.UTF8.GetString(schemaBytes);
                    _exceptionSchema = new BloombergLP.BDE.bdemSchema(strSchema);
                } else {
                    Trace.WriteLine("Could not load exception xsd resource", "ERROR");
                }
            }
        }

        /// <summary>
        /// Parses the bytes as UTF-8 XML with no resolver, so external references are not fetched.
        /// Returns the outer XML of the first element named recordName at any depth, or null if
        /// there is none. Example: recordName "chart" with &lt;msg&gt;&lt;chart
        /// a="1"/&gt;&lt;/msg&gt; gives &lt;chart a="1"/&gt;.
        /// </summary>
        private string ConvertMessage(string recordName, byte[] dataXml) {
            string result =null; 
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(new string(System.Text.Encoding.UTF8.GetChars(dataXml)));
            XmlNode node = doc.SelectSingleNode(string.Format("//{0}",recordName));
            if (node != null)
                result = node.OuterXml;
            return result;
        }
        
        /// <summary>
        /// Turns XML into a BER payload through the chart's schema for the given version and passes
        /// it to the chart.
        /// </summary>
        public void SetData(string schemaName, string xml, Version version) {
            BloombergLP.BDE.bdemSchema schema = _chart.getSchema(version, schemaName);
            BloombergLP.BDE.bcemAggregate update = new BloombergLP.BDE.bcemAggregate(schema, schemaName);
            update.XmlDecode(xml);
            update.BerEncode();
            _chart.SetData(schemaName, version, Encoding.Ber, update.BerEncode());
        }

        /// <summary>
        /// Any other encoding, XML with no matching element, or a schema the chart does not know
        /// leaves berData null, so the message is dropped after the trace line.
        /// </summary>
        private void OnAggregateReceived(string schemaName, Version version, MessageEncoding encoding, byte[] data) {
            Trace.WriteLine(string.Format("NodeLinkChart aggregate received, schemaName:{0}, version:{1}, encoding:{2}, rawSize:{3}", schemaName, version, encoding, data.Length), "INFO");
            Byte[] berData = null;
            if (encoding == MessageEncoding.Xml) {
                String xmldata = ConvertMessage(schemaName, data);
                if (xmldata != null) {
                BloombergLP.BDE.bdemSchema schema = _chart.getSchema(version, schemaName);
                if (schema != null) {
                BloombergLP.BDE.bcemAggregate update = new BloombergLP.BDE.bcemAggregate(schema, schemaName);
                    update.XmlDecode(xmldata);
                berData = update.BerEncode();
                }
                }
            } else if (encoding == MessageEncoding.Ber64) {
                berData = System.Convert.FromBase64String(new string(System.Text.Encoding.UTF8.GetChars(data)));
            } else if (encoding == MessageEncoding.Ber) {
                berData = data;
            }
            if(berData != null)
            _chart.Dispatcher.Invoke(new Action(() => {
                try {
                    _chart.SetData(schemaName, version, Encoding.Ber, berData);
                }
                catch (Exception ex) {
                    //embed actual exception in RS
                    Trace.WriteLine(ex.ToString(), "ERROR");
                    BloombergLP.BDE.bcemAggregate update = new BloombergLP.BDE.bcemAggregate(_exceptionSchema, EXCEPTION);
                    update.setField(TYPE, ex.GetType().Name);
                    update.setField(MESSAGE, ex.Message);
                    update.setField(STACKTRACE, ex.StackTrace);
                    _connector.Send(EXCEPTION, schemaVersion, MessageEncoding.Ber, update.BerEncode());
                }
            }));
        }

        /// <summary>
        /// XML talkback is re-encoded with the chart's schema, and every other encoding is
        /// forwarded unchanged but labelled BER. A missing schema leaves nothing to send, so an
        /// error is logged.
        /// </summary>
        private void OnTalkBack(string schemaName, Version schemaVersion, Encoding encoding, byte[] data) {
            byte[] berData = null;
            if (encoding == Encoding.Xml) {
                BloombergLP.BDE.bdemSchema schema = _chart.getSchema(schemaVersion, schemaName);
                if (schema != null) {
                BloombergLP.BDE.bcemAggregate update = new BloombergLP.BDE.bcemAggregate(schema, schemaName);
                update.XmlDecode(System.Text.Encoding.UTF8.GetString(data));
                berData = update.BerEncode();
                }
            } else {
                berData = data;
            }
            if (berData != null) {
                    _connector.Send(schemaName, schemaVersion, MessageEncoding.Ber, berData);
                } else {
                        Trace.WriteLine(string.Format("Unable to send talkback"), "ERROR");
            }
        }
    }
}
