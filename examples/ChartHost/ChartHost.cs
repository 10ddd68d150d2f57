// The example start program: it does the host's part for the chart and no more. It shows the
// chart that Program.CreateRootElement makes, hands it the files named on the command line through
// the host's connector stand-in, and writes each talkback the chart sends to the console.
//
//   ChartHost [--log DIR] CONFIG.xml [DATA.xml ...]    configuration, then data, as XML messages
//   ChartHost [--log DIR] COMPOSITE-or-PLAYBACK-FILE     loaded through the chart's LoaderHelper
//
// --print SCHEME FILE.png does the host's part of printing once the files are loaded: it calls the
// chart's SetPrintInfo with SCHEME (a PrintColorScheme name) at 96 DPI, then GetBitmap with the
// chart's size, and saves the bitmap as PNG.
//
// Files dropped on the text box at the bottom are loaded through the LoaderHelper too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Bloomberg.SmartClient.ClientServices.ApplicationAggregateProperties;
using Bloomberg.SmartClient.WpfHost;
using BloombergLP.BDE;
using NodeLinkChart;

namespace ChartHost
{
    public static class ChartHostProgram
    {
        private static readonly Version ConfigVersion = new Version(2010, 12, 0, 0);
        private static readonly Version DataVersion = new Version(2010, 11, 0, 0);

        [STAThread]
        public static void Main(string[] args)
        {
            List<string> files = new List<string>(args);
            string logDirectory = null;
            int log = files.IndexOf("--log");
            if (log >= 0 && log + 1 < files.Count)
            {
                logDirectory = files[log + 1];
                files.RemoveRange(log, 2);
            }
            string[] print = null;
            int printAt = files.IndexOf("--print");
            if (printAt >= 0 && printAt + 2 < files.Count)
            {
                print = new string[] { files[printAt + 1], files[printAt + 2] };
                files.RemoveRange(printAt, 3);
            }

            UIElement root = NodeLinkChart.Program.CreateRootElement(args);
            Chart chart = (Chart)((ContentControl)root).Content;
            SCAggregateConnector.Sent += (schemaName, version, encoding, data) => writeTalkback(chart, schemaName, version, data);

            TextBox output = new TextBox { Height = 100, AcceptsReturn = true, AllowDrop = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            output.PreviewDragOver += (sender, e) => { e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None; e.Handled = true; };
            output.PreviewDrop += (sender, e) => { chart.LoaderHelper.HandleDrop(e, output); e.Handled = true; };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(output, Dock.Bottom);
            panel.Children.Add(output);
            panel.Children.Add(root);

            Window window = new Window { Title = "Node link chart", Width = 1000, Height = 750, Content = panel };
            window.Loaded += delegate
            {
                if (logDirectory != null && chart.setLoggingDirectory(logDirectory, true, true))
                    chart.startLogging();
                if (files.Count == 1 && isLoaderFile(files[0]))
                {
                    chart.LoaderHelper.loadFile(files[0], output);
                }
                else
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        SCAggregateConnector.Deliver(i == 0 ? "bworld" : "data", i == 0 ? ConfigVersion : DataVersion,
                                                     MessageEncoding.Xml, File.ReadAllBytes(files[i]));
                    }
                }
                if (print != null)
                {
                    chart.SetPrintInfo(96, 96, (PrintColorScheme)Enum.Parse(typeof(PrintColorScheme), print[0]));
                    chart.GetBitmap(new System.Drawing.Size((int)chart.ActualWidth, (int)chart.ActualHeight))
                         .Save(print[1], System.Drawing.Imaging.ImageFormat.Png);
                }
            };
            window.Closed += delegate
            {
                if (chart.LogXML)
                    chart.stopLogging();
            };
            new Application().Run(window);
        }

        private static bool isLoaderFile(string file)
        {
            string text = File.ReadAllText(file);
            return text.StartsWith("composite") || text.StartsWith("playback");
        }

        /// <summary>
        /// Talkback arrives as BER; it is shown as XML, read with the chart's own schema for it.
        /// </summary>
        private static void writeTalkback(Chart chart, string schemaName, Version version, byte[] data)
        {
            bcemAggregate talkback = new bcemAggregate(chart.getSchema(version, schemaName), schemaName);
            talkback.BerDecode(data);
            Console.WriteLine("Talkback {0} {1}: {2}", schemaName, version, talkback.XmlEncode());
        }
    }
}
