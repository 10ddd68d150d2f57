/*
 * Reads context-menu definitions out of an XML configuration fragment with a forward-only
 * XmlTextReader. parseFrag walks the children of the surrounding element and hands each <context>
 * element to parseContext, which in turn hands each <item> element to parseItem. Each parser
 * consumes the reader up to its own closing tag, so its caller resumes after it. Finished
 * ContextMenuDefinition objects are stored through setConfigurationValue, keyed by menu id, each
 * holding its ContextMenuItemDefinition entries in order. Values may be given either as attributes
 * or as child elements with text, and unknown names are only reported on the console.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Common.configuration;

namespace Common.configuration
{
    /// <summary>
    /// Parsed form of one &lt;context&gt; element: an id plus its items in document order.
    /// </summary>
    public class ContextMenuDefinition
    {
        public string MenuId {
            get;
            set;
        }
        /// <summary>
        /// parseContext appends items in the order their &lt;item&gt; elements appear; the list is
        /// a public field, so anyone holding the definition can change it directly.
        /// </summary>
        public List<ContextMenuItemDefinition> items = new List<ContextMenuItemDefinition>();

        public ContextMenuDefinition()
        {
            // Null marks a context that never received a menu id; parseFrag skips storing such a
            // context.
            this.MenuId = null;
        }

        /// <summary>
        /// Produces "Context " and the id on the first line, then one line per item in the form
        /// "talkback (label)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Context ").AppendLine(this.MenuId);
            foreach (ContextMenuItemDefinition item in items)
            {
                result.AppendLine(item.ToString());
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// One menu entry holding a talkback value and a label, filled from the attributes or child
    /// elements of an &lt;item&gt;.
    /// </summary>
    public class ContextMenuItemDefinition
    {
        public string ClickTalkBack
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        public ContextMenuItemDefinition()
        {
            // Both start as empty strings, so an item missing either value still prints, e.g. as "
            // ()".
            this.ClickTalkBack = "";
            this.Label = "";
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(this.ClickTalkBack).Append(" (").Append(Label.ToString()).Append(")");
            return result.ToString();
        }


    }

    public class ContextMenuConfig : BaseConfigurationItem
    {
        /// <summary>
        /// Element and attribute names the parsers recognise; menuid, talkback and label are
        /// accepted both as attribute names and as child element names.
        /// </summary>
        private sealed class ContextMenus{
            public const string root = "contexts";
            public const string context = "context";
            public const string item = "item";
            public const string menuid = "menuid";
            public const string talkback = "talkback";
            public const string label = "label";
        }

        /// <summary>
        /// Expects the reader positioned on the opening element of the fragment; a self-closing
        /// element has no children, so it returns at once without reading further.
        /// </summary>
        public override void parseFrag(XmlTextReader xmlDoc)
        {

            if (xmlDoc.IsEmptyElement)
            {
                return;
            }


            // parseContext reads through its own </context>, so the first EndElement seen here is
            // the fragment's own closing tag, which ends the loop.
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlDoc.Name)
                        {
                            case ContextMenus.context:
                                ContextMenuDefinition context = new ContextMenuDefinition();
                                parseContext(xmlDoc, context);
                                // A context with no menu id from either an attribute or a <menuid>
                                // child is dropped; two contexts with the same id are both passed
                                // to setConfigurationValue under one key.
                                if (context.MenuId != null)
                                {
                                    setConfigurationValue(context.MenuId, context);
                                }
                                break;
                            default:
                                // Unknown elements are only logged here.
                                Console.Out.WriteLine("Unknown <"+ContextMenus.root+"> element: "+xmlDoc.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills context from a reader positioned on a &lt;context&gt; element and leaves the
        /// reader on its matching &lt;/context&gt;, or on the element itself when it is
        /// self-closing.
        /// </summary>
        private void parseContext(XmlTextReader xmlDoc, ContextMenuDefinition context)
        {
            if (xmlDoc.HasAttributes)
            {
                // Visits the attributes one by one; menuid is the only one kept, and any other is
                // logged.
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    switch (xmlDoc.Name)
                    {
                        case ContextMenus.menuid:
                            context.MenuId = xmlDoc.Value;
                            break;
                        default:
                            Console.Out.WriteLine("Unknown <"+ContextMenus.context+"> attribute: " + xmlDoc.Name);
                            break;
                    }
                }
                while (xmlDoc.MoveToNextAttribute());
                // Returns the reader from the last attribute to the element node, so the
                // IsEmptyElement check below applies to the element.
                xmlDoc.MoveToElement();
            }

            if (xmlDoc.IsEmptyElement)
            {
                return;
            }

            // Name of the most recent non-item child element, used to decide what the next text
            // node means.
            string currentElement = null;
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    default:
                        Console.Out.WriteLine("Unknown <" + ContextMenus.context + "> element: " + xmlDoc.Name);
                        break;
                    case XmlNodeType.Comment:
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.Element:
                        if (xmlDoc.Name == ContextMenus.item)
                        {
                            ContextMenuItemDefinition item = new ContextMenuItemDefinition();
                            parseItem(xmlDoc, item);
                            context.items.Add(item);
                        }
                        else
                        {
                            // Only a <menuid> child is meaningful here; the Text case below takes
                            // its text.
                            currentElement = xmlDoc.Name;
                        }
                        break;
                    case XmlNodeType.Text:
                        if (currentElement.Equals(ContextMenus.menuid))
                        {
                            // A <menuid> child is read after the attributes, so it overrides a
                            // menuid attribute on the same element.
                            context.MenuId = xmlDoc.Value;
                        }
                        else
                        {
                            Console.Out.WriteLine("Unknown <"+ContextMenus.context+"> element: " + currentElement);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End tags of simple children such as </menuid> are passed over; only
                        // </context> ends the method.
                        if (xmlDoc.Name.Equals(ContextMenus.context))
                        {
                            return;
                        }
                        break;
                    
                }
            }
        }

        /// <summary>
        /// Same scheme as parseContext for one &lt;item&gt;: attributes first, then talkback and
        /// label child elements whose text sets the matching property, ending on &lt;/item&gt;.
        /// </summary>
        private void parseItem(XmlTextReader xmlDoc, ContextMenuItemDefinition item)
        {
            if (xmlDoc.HasAttributes)
            {
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    switch (xmlDoc.Name)
                    {
                        case ContextMenus.talkback:
                            item.ClickTalkBack = xmlDoc.Value;
                            break;
                        case ContextMenus.label:
                            item.Label = xmlDoc.Value;
                            break;
                        default:
                            Console.Out.WriteLine("Unknown <"+ContextMenus.item+"> attribute: " + xmlDoc.Name);
                            break;
                    }
                }
                while (xmlDoc.MoveToNextAttribute());
                // Moves back to the element node before checking whether it is self-closing; a
                // self-closing <item/> keeps only its attribute values.
                xmlDoc.MoveToElement();
            }

            if (xmlDoc.IsEmptyElement)
            {
                return;
            }

            string currentElement = null;
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    default:
                        Console.Out.WriteLine("Unknown <" + ContextMenus.item + "> element: " + xmlDoc.Name);
                        break;
                    case XmlNodeType.Comment:
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.Element:
                        currentElement = xmlDoc.Name;                        
                        break;
                    case XmlNodeType.Text:
                        // The enclosing element's name decides where the text goes, e.g.
                        // <label>Open</label> sets Label to "Open".
                        switch (currentElement)
                        {
                            case ContextMenus.talkback:                                
                                item.ClickTalkBack = xmlDoc.Value;
                                break;
                            case ContextMenus.label:
                                item.Label = xmlDoc.Value;
                                break;
                            default:
                                Console.Out.WriteLine("Unknown <" + ContextMenus.item + "> element: " + currentElement);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Stops on </item>, so parseContext resumes with the next sibling; the
                        // closing tags of talkback and label are ignored.
                        if (xmlDoc.Name.Equals(ContextMenus.item))
                        {
                            return;
                        }
                        break;
                    
                }
            }
        }

        
    }


}
