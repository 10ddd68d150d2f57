/*
 * Reads a bworld configuration document into named configuration items held by BaseConfiguration.
 * parseFrag scans for the bworld element and hands the reader to parseRoot, which first handles
 * its attributes and then walks the nodes that follow. Known section elements are parsed by their
 * own config objects, and the text of any other element is treated like a root attribute of the
 * same name. readAttributes remembers root values already read in the current parse so that a
 * clear request can wipe the configuration and then restore them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common.configuration;

namespace NodeLinkChart.configuration
{
    /// <summary>
    /// Element and attribute names that the switches below match case-sensitively.
    /// </summary>
    public sealed class RootProperties
    {
        public const string Tables = "tables";
        public const string LinkStrings = "linkstrings";
        public const string ColorRamps = "colorramps";
        public const string CategoricalColorRamps = "categoricalcolorramps";
        public const string NodeLinkChart = "nodelinkchart";
        public const string ContextMenus = "contexts";
        public const string Clear = "clear";
        public const string ShowConsole = "showconsole";
        public const string NodeClickTalkbackVersion = "nodeclicktalkbackversion";

    }

    public class RootConfiguration: BaseConfiguration
    {
        private const string root = "bworld";
        
        /// <summary>
        /// Values of showconsole and nodeclicktalkbackversion read so far in the current parse;
        /// parseFrag empties it at the start and the end.
        /// </summary>
        private Dictionary<string, Object> readAttributes = new Dictionary<string, object>();
        public override void parseFrag(System.Xml.XmlTextReader xmlDoc)
        {
            readAttributes.Clear();
            // Only an element named exactly bworld starts parsing; other elements, comments and
            // whitespace are passed over. parseRoot advances the same reader, so this loop resumes
            // wherever parseRoot stopped.
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:

                        if (xmlDoc.Name == root)
                        {
                            parseRoot(xmlDoc);
                            
                        }
                        break;
                    case System.Xml.XmlNodeType.Comment:
                        break;
                    case System.Xml.XmlNodeType.Whitespace:
                        break;
                }
                
            }
            readAttributes.Clear(); // don't keep around pointers to config items
        }


        /// <summary>
        /// Returns false for names it does not know, and callers report those on the console.
        /// </summary>
        private bool parseRootAttribute(string name, string val)
        {
            switch (name)
            {
                case RootProperties.Clear:
                    bool doClear = ConfigUtilities.parseBoolean(val,false);
                    // clear wipes every configuration item and then reapplies the root values
                    // already read in this parse, so order matters. With showconsole="true" placed
                    // before clear="true", the showconsole value is restored after the wipe; with
                    // the order reversed, it is simply set after the clear.
                    if (doClear)
                    {
                        clearConfiguration();
                        foreach (var writtenAttribue in readAttributes)
                        {
						  setConfigurationValue(writtenAttribue.Key, writtenAttribue.Value);
                        }
                    }
                    // The clear flag itself is stored but not kept in readAttributes, so a later
                    // clear does not reapply it.
                    setConfigurationValue(name, doClear);
                    return true;
                case RootProperties.ShowConsole:
                    bool showConsole = ConfigUtilities.parseBoolean(val, false);
                    setConfigurationValue(name, showConsole);
                    readAttributes[name] = showConsole;
                    return true;
                    
                case RootProperties.NodeClickTalkbackVersion:
                    // The version is stored as the raw attribute text and is not parsed.
                    string nodeClickTalkbackVersions = val;
                    setConfigurationValue(name, nodeClickTalkbackVersions);
                    readAttributes[name] = nodeClickTalkbackVersions;
                    return true;
                    
            }
            return false;
        }

        private void parseRoot(System.Xml.XmlTextReader xmlDoc)
        {
            if (xmlDoc.HasAttributes)
            {
                // Attributes are handled in document order, which is what makes clear
                // order-dependent. MoveToElement then returns the reader to the element before its
                // children are read.
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    if (!parseRootAttribute(xmlDoc.Name, xmlDoc.Value))
                    {
                        System.Console.Out.WriteLine("Unknown <bworld> attribute: " + xmlDoc.Name);
                    }

                } while (xmlDoc.MoveToNextAttribute());
                xmlDoc.MoveToElement();
            }


            // Name of the last element that is not a known section, so that its text child can be
            // handled as a root attribute; for example, <showconsole>true</showconsole> becomes
            // parseRootAttribute("showconsole", "true"). Text seen before any such element passes
            // null, matches no case and is reported as unknown.
            String lastElement = null;
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xmlDoc.Name)
                        {
                            case RootProperties.Tables:
                                // Each section reuses the item already stored under its name when
                                // that item has the expected type, so repeated sections, and later
                                // configurations without clear, parse into the same object.
                                // Otherwise a new item is created and stored before parsing.
                                TableConfig tc = null;
                                if (getConfigurationItems().ContainsKey(RootProperties.Tables))
                                {
                                    tc = getConfigurationItems()[RootProperties.Tables] as TableConfig;
                                }
                                if (tc == null)
                                {
                                    tc = new TableConfig();
                                    getConfigurationItems()[RootProperties.Tables] = tc;
                                }
                                tc.parseFrag(xmlDoc);

                                continue;
                            case RootProperties.LinkStrings:
                                Common.configuration.LinkStringsConfig lc = null;
                                if (getConfigurationItems().ContainsKey(RootProperties.LinkStrings))
                                {
                                    lc = getConfigurationItems()[RootProperties.LinkStrings] as LinkStringsConfig;
                                }
                                if (lc == null)
                                {
                                    lc = new LinkStringsConfig();
                                    getConfigurationItems()[RootProperties.LinkStrings] = lc;
                                }
                                lc.parseFrag(xmlDoc);

                                continue;
                            case RootProperties.ColorRamps:
                                ColorRampConfig crc = null;
                                if (getConfigurationItems().ContainsKey(RootProperties.ColorRamps))
                                {
                                    crc = getConfigurationItems()[RootProperties.ColorRamps] as ColorRampConfig;
                                }
                                if (crc == null)
                                {
                                    // The same ColorRampConfig type serves both ramp sections,
                                    // which are told apart by the name and the boolean flag passed
                                    // here.
                                    crc = new ColorRampConfig(RootProperties.ColorRamps, false);
                                    getConfigurationItems()[RootProperties.ColorRamps] = crc;
                                }
                                crc.parseFrag(xmlDoc);


                                continue;

                            case RootProperties.CategoricalColorRamps:
                                ColorRampConfig cclc = null;
                                if (getConfigurationItems().ContainsKey(RootProperties.CategoricalColorRamps))
                                {
                                    cclc = getConfigurationItems()[RootProperties.CategoricalColorRamps] as ColorRampConfig;
                                }
                                if (cclc == null)
                                {
                                    cclc = new ColorRampConfig(RootProperties.CategoricalColorRamps, true);
                                    getConfigurationItems()[RootProperties.CategoricalColorRamps] = cclc;
                                }
                                cclc.parseFrag(xmlDoc);


                                continue;

                            case RootProperties.NodeLinkChart:
                                NodeLinkConfig dc = null;
                                if (getConfigurationItems().ContainsKey(RootProperties.NodeLinkChart))
                                {
                                    dc = getConfigurationItems()[RootProperties.NodeLinkChart] as NodeLinkConfig;
                                }
                                if (dc == null)
                                {
                                    dc = new NodeLinkConfig();
                                    getConfigurationItems()[RootProperties.NodeLinkChart] = dc;
                                }
                                dc.parseFrag(xmlDoc);
                                continue;
                            case RootProperties.ContextMenus:
                                ContextMenuConfig cc = null;
                                if (getConfigurationItems().ContainsKey(RootProperties.ContextMenus))
                                {
                                    cc = getConfigurationItems()[RootProperties.ContextMenus] as Common.configuration.ContextMenuConfig;
                                }
                                if (cc == null)
                                {
                                    cc = new Common.configuration.ContextMenuConfig();
                                    getConfigurationItems()[RootProperties.ContextMenus] = cc;
                                }
                                cc.parseFrag(xmlDoc);
                                continue;

                            default:
                                lastElement = xmlDoc.Name;

                                continue;
                        }
                    case System.Xml.XmlNodeType.Text:
                        if ( !parseRootAttribute(lastElement,xmlDoc.Value))
                        {
                           System.Console.Out.WriteLine("Unknown <bworld> element: " + lastElement);
                        }
                        // continue restarts the outer read loop. That loop has no end-element
                        // case, so it runs until the reader reaches the end of the input.
                        continue;
                    case System.Xml.XmlNodeType.Attribute:
                        
                        continue;
                    case System.Xml.XmlNodeType.Comment:
                        continue;
                    case System.Xml.XmlNodeType.Whitespace:
                        continue;


                }




            }


        }


    }
}
