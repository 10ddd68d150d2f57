/*
 * Loads a named or dropped file and sends its content into a Chart. The first word of the text
 * picks the route: a "composite" manifest is collected in full and then sent in a fixed order, a
 * "playback" manifest is sent line by line as it is read, and any other text is sent as one config
 * XML. Each payload is decoded through a bcemAggregate built from the chart's schema and handed to
 * Chart.SetData: config goes under "bworld" as BER, and data goes under "data" as XML. The output
 * TextBox is kept only for the length of one loadFile call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using BloombergLP.BDE;
using System.Data;

namespace NodeLinkChart
{
    public class ChartLoaderHelper
    {
        /// <summary>
        /// Receives every SetData call and supplies the schemas and the DataConfig table
        /// definitions.
        /// </summary>
        private Chart _chart;
        /// <summary>
        /// This is non-null only while loadFile runs, so every helper checks it before appending
        /// text.
        /// </summary>
        private TextBox _outputLabel;

        /// <summary>
        /// WriteCsv compares DataColumn.DataType with this type to decide which columns get CSV
        /// quoting.
        /// </summary>
        private Type _stringtype = Type.GetType("System.String");

        /// <summary>
        /// This is the config version used when a manifest gives none or gives one that cannot be
        /// parsed.
        /// </summary>
        private readonly Version _configSchemaVers = new Version(2010, 12, 0, 0);
        /// <summary>
        /// This is the default decode version for data XML, and it is also the version tag on every
        /// "data" SetData call.
        /// </summary>
        private readonly Version _dataSchemaVers = new Version(2010, 11, 0, 0);
        private readonly Version _contextTalkbackSchemaVers = new Version(2010, 10, 0, 0);
        private readonly Version _clickTalkbackSchemaVers = new Version(2010, 10, 0, 0);

        public ChartLoaderHelper(Chart chart)
        {
            this._chart = chart;
        }

        //will load playback file OR xml config file
        public void loadFile(String filename, TextBox outputLabel)
        {
            // Stored so the parse helpers can append to it, and cleared at the end whether or not
            // parsing threw.
            _outputLabel = outputLabel;
            try
            {
                // A missing file is reported only on the console and leaves the TextBox untouched.
                if (!File.Exists(filename))
                {
                    Console.Out.WriteLine("Cannot open file (does not exist): '" + filename + "'");
                    FileInfo myFile = new FileInfo(filename);
                    Console.Out.WriteLine("Tried: " + myFile.FullName);
                    return;
                }
                String txt;
                txt = File.ReadAllText(filename, System.Text.Encoding.UTF8);
                String path = System.IO.Path.GetDirectoryName(filename);
                // The keyword match is case-sensitive and must be at the very start of the text.
                // Any other text, including text with leading whitespace, is sent as config XML
                // using the default config version.
                if (txt.StartsWith("composite"))
                {
                    ParseCompositeConfig(ref txt, path);
                }
                else if(txt.StartsWith("playback"))
                {
                    ParsePlaybackConfig(ref txt, path);
                }
                else
                {
                    SendXml(txt, null);
                }

            }
            catch (Exception e)
            {
                // This also catches failures from the helpers, such as an unreadable referenced
                // file or an XML decode error, so a bad manifest stops at the failing line.
                Console.WriteLine("ERROR: " + e.Message);
                if (_outputLabel != null)
                    _outputLabel.Text += "ERROR: " + e.Message;
                // A composite or playback file that fails partway has paused logging.
                _chart.resumeLogging();
            }
            // This line runs after the catch as well, because the exception is not rethrown.
            _outputLabel = null;
        }

        public void HandleDrop(DragEventArgs e, TextBox outputLabel)
        {
            // Only the first file of a multi-file drop is loaded.
            String[] files = e.Data.GetData("FileDrop") as String[];
            loadFile(files[0], outputLabel);
        }

        /// <summary>
        /// Parsing happens in two phases. First all lines are collected into lists, then they are
        /// sent as config, table deletes, empty-table creates, data XML, CSV replacements and CSV
        /// appends, whatever their order in the file.
        /// </summary>
        private void ParseCompositeConfig(ref String txt, String path)
        {
            // Logging is resumed on both exits below, and the existing comment in loadFile covers
            // the case where an exception is thrown.
            _chart.pauseLogging();
            Console.WriteLine(txt + "\n\n");
            if (_outputLabel != null)
                _outputLabel.Text += "Loaded composite file\n" + txt + "\n";
            // An empty string means no xml line was found. A later xml line overwrites an earlier
            // one, so only the last config is sent.
            String xmlconfig = "";
            Version configXmlVersion = null;
            // datasChilds and datasVersions are index-aligned, as are csvfiles with tables and
            // csvaddfiles with tablesadd.
            List<String> datasChilds = new List<String>();
            List<Version> datasVersions = new List<Version>();
            List<String> csvfiles = new List<String>();
            List<String> tables = new List<String>();
            List<String> csvaddfiles = new List<String>();
            List<String> tablesadd = new List<String>();
            List<String> tablesToDelete = new List<String>();
            List<String> tablesToCreate = new List<String>();
            // Lines are split on '\n' only, so a trailing '\r' can stay on the last word. File
            // names, versions and table names are trimmed for that reason.
            String[] lines = txt.Split('\n');
            int cnt = 0;
            foreach (String line in lines)
            {
                // The first line holds the "composite" keyword and is skipped.
                if (cnt == 0)
                {
                    cnt++;
                    continue;
                }
                // Comment lines need four slashes here, while playback files take two.
                if (line.StartsWith("////"))
                {
                    cnt++;
                    continue;
                }
                // The line is split on single spaces, so a double space creates an empty piece and
                // shifts later fields. For example, "csv prices.csv Prices" gives the pieces csv,
                // prices.csv and Prices.
                String[] pieces = line.Split(' ');
                // Single-word and blank lines are ignored without a warning.
                if (pieces.Length > 1)
                {
                    if (pieces[0] == "xml" && pieces.Length >= 2)
                    {
                        // The referenced file is read at once, relative to the manifest's folder
                        // and joined with a backslash. A missing file throws out of the whole
                        // load.
                        xmlconfig = File.ReadAllText(path + "\\" + pieces[1].Trim(), System.Text.Encoding.UTF8);
                        if (pieces.Length >= 3)
                        {
                            String cfgxmlvers = pieces[2].Trim();
                            try
                            {
                                // An unparsable version leaves configXmlVersion null, and SendXml
                                // then falls back to the default config version.
                                configXmlVersion = new Version(cfgxmlvers);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Invalid xml version ERROR: " + e.Message);
                                if (_outputLabel != null)
                                    _outputLabel.Text += "Invalid xml version ERROR: " + e.Message;
                            }
                        }
                    }
                    else if (pieces[0] == "xmldata" && pieces.Length >= 2)
                    {
                        String dataxml = File.ReadAllText(path + "\\" + pieces[1].Trim(), System.Text.Encoding.UTF8);
                        Version dataVer = this._dataSchemaVers;
                        if (pieces.Length >= 3)
                        {
                            String cfgxmlvers = pieces[2].Trim();
                            try
                            {
                                dataVer = new Version(cfgxmlvers);
                            }
                            catch (Exception ie)
                            {
                                Console.WriteLine("Invalid xml version ERROR: " + ie.Message);
                                if (_outputLabel != null)
                                    _outputLabel.Text += "Invalid xml version ERROR: " + ie.Message;
                                dataVer = this._dataSchemaVers;
                            }
                        }
                        datasChilds.Add(dataxml);
                        datasVersions.Add(dataVer);
                    }
                    else if (pieces[0] == "csv" && pieces.Length >= 3)
                    {
                        // The file name is kept untrimmed here; SendDataToChart trims it when it
                        // opens the file.
                        csvfiles.Add(pieces[1]);
                        tables.Add(pieces[2].Trim());
                    }
                    else if (pieces[0] == "csvadd" && pieces.Length >= 3)
                    {
                        csvaddfiles.Add(pieces[1]);
                        tablesadd.Add(pieces[2].Trim());
                    }
                    else if (pieces[0] == "deletetable" && pieces.Length >= 2)
                    {
                        tablesToDelete.Add(pieces[1].Trim());
                    }
                    else if (pieces[0] == "createemptytable" && pieces.Length >= 2)
                    {
                        tablesToCreate.Add(pieces[1].Trim());
                    }
                }
                cnt++;
            }
            if (xmlconfig.Length > 0)
            {
                SendXml(xmlconfig, configXmlVersion);
            }
            foreach (String table in tablesToDelete)
            {
                SendModeOnlyTableToChart(table, "deletetable");
            }
            foreach (String table in tablesToCreate)
            {
                SendModeOnlyTableToChart(table, "create");
            }
            for (int i = 0; i < datasChilds.Count; i++)
            {
                String data = datasChilds[i];
                Version dataVers = datasVersions[i];
                SendDataXml(data, dataVers);
            }
            // DataConfig is read only after the config and the data XML have been sent.
            Common.configuration.TableConfig tblxml = _chart.DataConfig;
            // Without a table config, every csv and csvadd line is dropped without notice, but
            // logging is still resumed.
            if (tblxml == null)
            {
                _chart.resumeLogging();
                return;
            }
            cnt = 0;
            // cnt indexes the parallel csvfiles list, so each table is loaded from the file named
            // on its own line.
            foreach (String table in tables)
            {
                String csvfile = csvfiles[cnt];
                SendDataToChart(tblxml, table, path, csvfile, false);
                cnt++;
            }
            cnt = 0;
            foreach (String table in tablesadd)
            {
                String csvfile = csvaddfiles[cnt];
                SendDataToChart(tblxml, table, path, csvfile, true);
                cnt++;
            }
            _chart.resumeLogging();
        }

        /// <summary>
        /// Unlike a composite file, each recognised line is sent at once in file order, so a later
        /// config line replaces an earlier one between data loads.
        /// </summary>
        private void ParsePlaybackConfig(ref String txt, String path)
        {
            _chart.pauseLogging();
            Console.WriteLine(txt + "\n\n");
            if (_outputLabel != null)
            {
                _outputLabel.Text += "Loaded playback file\n" + txt + "\n";
            }
            String scratch;
            Version scratchVers;
            String[] lines = txt.Split('\n');
            int cnt = 0;
            // This keeps the current time when the header has no second word or that word fails to
            // parse.
            DateTime playbackDate = DateTime.Now;
            foreach (String line in lines)
            {
                //line zero is the date of the file
                if (cnt == 0)
                {
                    String[] pieces = line.Split(' ');
                    if (pieces.Length >= 2)
                    {
                        try
                        {
                            // The format is a four-digit year, month and day, a literal T, then
                            // hours, minutes and seconds with no separators.
                            playbackDate = DateTime.ParseExact(pieces[1].Trim(),
                                                "yyyy-MM-dd\\THHmmss", DateTimeFormatInfo.CurrentInfo);

                        }
                        catch (FormatException fe)
                        {
                            Trace.WriteLine("Failed to parse time format on playback '"
                                + pieces[1] + "' error: " + fe.Message, "ERROR");
                        }
                    }
                    cnt++;
                    continue;
                }
                //if line starts with '//' then skip it and copy it to the output box
                if (line.StartsWith("//"))
                {
                    if (this._outputLabel != null)
                        this._outputLabel.Text += line + "\n";
                    cnt++;
                    continue;
                }
                String[] pieces2 = line.Split(' ');
                if (pieces2.Length > 1)
                {
                    if(pieces2[0] == "xml" && pieces2.Length >= 2)
                    {
                        scratch = File.ReadAllText(path + "\\" + pieces2[1].Trim(), System.Text.Encoding.UTF8);
                        // The default is reset for each line, so one bad version does not carry
                        // over to the next xml line.
                        scratchVers = this._configSchemaVers;
                        if (pieces2.Length >= 3)
                        {
                            String cfgxmlvers = pieces2[2].Trim();
                            try
                            {
                                scratchVers = new Version(cfgxmlvers);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Invalid xml version ERROR: " + e.Message);
                                if (_outputLabel != null)
                                    _outputLabel.Text += "Invalid xml version ERROR: " + e.Message;
                                scratchVers = this._configSchemaVers;
                            }
                        }
                        SendXml(scratch, scratchVers);
                    }
                    else if (pieces2[0] == "xmldata" && pieces2.Length >= 2)
                    {
                        scratch = File.ReadAllText(path + "\\" + pieces2[1].Trim(), System.Text.Encoding.UTF8);
                        scratchVers = this._dataSchemaVers;
                        if (pieces2.Length >= 3)
                        {
                            String cfgxmlvers = pieces2[2].Trim();
                            try
                            {
                                scratchVers = new Version(cfgxmlvers);
                            }
                            catch (Exception ie)
                            {
                                Console.WriteLine("Invalid xml version ERROR: " + ie.Message);
                                if (_outputLabel != null)
                                    _outputLabel.Text += "Invalid xml version ERROR: " + ie.Message;
                                scratchVers = this._dataSchemaVers;
                            }
                        }
                        SendDataXml(scratch, scratchVers);
                    }
                    else if (pieces2[0] != "talkback")
                    {
                        Trace.WriteLine("Ignoring unrecognized playback line '" + line + "'", "WARN");
                    }
                }
                else
                {
                    // This branch also catches the empty piece left after a trailing newline, so
                    // such a file ends with one warning.
                    Trace.WriteLine("Ignoring unrecognized playback line '" + line + "'", "WARN");
                }
                cnt++;
            }
            _chart.resumeLogging();
        }

        /// <summary>
        /// The aggregate decodes with the caller's version, but the re-encoded XML is always tagged
        /// with the default data version in SetData.
        /// </summary>
        private void SendDataXml(String dataxml, Version dataVer)
        {
            bcemAggregate ag = new bcemAggregate(_chart.getSchema(dataVer, "data"), "data");
            ag.XmlDecode(dataxml);
            byte[] bertmp = System.Text.Encoding.UTF8.GetBytes(ag.XmlEncode());
            // Encoding.Xml is not System.Text.Encoding, which has no Xml member. Where the text
            // encoding is meant, the code writes System.Text.Encoding in full.
            _chart.SetData("data", this._dataSchemaVers, Encoding.Xml, bertmp);
        }

        /// <summary>
        /// Builds data/tables/table with only a tablename and a mode. The callers pass
        /// "deletetable" or "create" as the mode.
        /// </summary>
        private void SendModeOnlyTableToChart(String tableName, String mode)
        {
            StringWriter ss = new StringWriter();
            XmlTextWriter ttttps = new XmlTextWriter((TextWriter)ss);
            ttttps.WriteStartElement("data");
            ttttps.WriteStartElement("tables");
            ttttps.WriteStartElement("table");
            ttttps.WriteStartElement("tablename");
            ttttps.WriteString(tableName);
            ttttps.WriteEndElement();
            ttttps.WriteStartElement("mode");
            ttttps.WriteString(mode);
            ttttps.WriteEndElement();
            ttttps.WriteEndElement();
            ttttps.WriteEndElement();
            ttttps.WriteEndElement();
            String tmptmp = ss.ToString();
            // Passing the hand-built XML through the aggregate checks it against the default data
            // schema before it is re-encoded.
            bcemAggregate ag = new bcemAggregate(_chart.getSchema(this._dataSchemaVers, "data"), "data");
            ag.XmlDecode(tmptmp);
            byte[] bertmp = System.Text.Encoding.UTF8.GetBytes(ag.XmlEncode());
            _chart.SetData("data", this._dataSchemaVers, Encoding.Xml, bertmp);
        }

        private void SendDataToChart(Common.configuration.TableConfig tables, String tableName, String path, String csvfilename, bool addMode)
        {
            // A table that has no definition is skipped without notice when the lookup returns
            // null.
            Common.configuration.TableDefinition td = (Common.configuration.TableDefinition)tables.getProperties()[tableName];
            if (td == null)
            {
                return;
            }
            FileStream fs = File.OpenRead(path + "\\" + csvfilename.Trim());
            // The CSV is parsed using the table definition, so the DataTable's column types come
            // from the config rather than from the file.
            DataTable dt = Common.data.CsvReader.PopulateDataTableFromCsvStream(fs, td, tableName);
            fs.Close();
            
            List<String> rows = WriteCsv(dt);
            StringWriter ss = new StringWriter();
            XmlTextWriter ttttps = new XmlTextWriter((TextWriter)ss);
            ttttps.WriteStartElement("data");
            ttttps.WriteStartElement("tables");
            ttttps.WriteStartElement("table");
            ttttps.WriteStartElement("tablename");
            // The table name comes from the DataTable produced by CsvReader, not from the
            // tableName argument.
            ttttps.WriteString(dt.TableName);
            ttttps.WriteEndElement();
            // The mode element is written only in add mode, and a csv line sends the table without
            // one.
            if (addMode)
            {
                ttttps.WriteStartElement("mode");
                ttttps.WriteString("add");
                ttttps.WriteEndElement();
            }
            // Each DataTable row becomes one row element that holds a single CSV-formatted line.
            ttttps.WriteStartElement("rows");
            foreach (String row in rows)
            {
                ttttps.WriteStartElement("row");
                ttttps.WriteString(row);
                ttttps.WriteEndElement();
            }
            ttttps.WriteEndElement();
            ttttps.WriteEndElement();
            ttttps.WriteEndElement();
            ttttps.WriteEndElement();
            String tmptmp = ss.ToString();
            bcemAggregate ag = new bcemAggregate(_chart.getSchema(this._dataSchemaVers, "data"), "data");
            ag.XmlDecode(tmptmp);
            byte[] bertmp = System.Text.Encoding.UTF8.GetBytes(ag.XmlEncode());
            _chart.SetData("data", this._dataSchemaVers, Encoding.Xml, bertmp);
        }

        /// <summary>
        /// Turns each DataRow into one CSV line. String values have their quotes doubled and are
        /// wrapped in quotes when they contain a comma or a quote, so the value a "b", c becomes "a
        /// ""b"", c". Values in other columns use ToString, which follows the current culture.
        /// </summary>
        private List<String> WriteCsv(DataTable dt)
        {
            List<String> outputList = new List<String>();
            foreach (DataRow dr in dt.Rows)
            {
                String row = "";
                foreach (DataColumn dc in dt.Columns)
                {
                    if (row.Length > 0)
                    {
                        row += ",";
                    }
                    if (dc.DataType == _stringtype)
                    {
                        //data needs to be escaped
                        String stringVal = dr[dc].ToString();
                        stringVal = stringVal.Replace("\"", "\"\"");
                        if (stringVal.Contains(",") || stringVal.Contains("\""))
                        {
                            row += "\"";
                            row += stringVal;
                            row += "\"";
                        }
                        else
                        {
                            row += stringVal;
                        }
                    }
                    else
                    {
                        row += dr[dc].ToString();
                    }
                }
                outputList.Add(row);
            }
            return outputList;
        }

        /// <summary>
        /// Unlike data, config is sent as BER and is tagged with the same version that was used to
        /// decode it.
        /// </summary>
        private void SendXml(String xml, Version xmlVersion)
        {
            if (xmlVersion == null)
            {
                xmlVersion = this._configSchemaVers;
            }
            bcemAggregate ag = new bcemAggregate(_chart.getSchema(xmlVersion, "bworld"), "bworld");
            ag.XmlDecode(xml);
            byte[] bertmp = null;
            bertmp = ag.BerEncode();
            _chart.SetData("bworld", xmlVersion, Encoding.Ber, bertmp);
        }
    }
}
