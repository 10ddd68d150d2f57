/*
 * Reads a list of same-named XML elements into items keyed by id. parseFrag walks the list
 * element, and for each nodeName child it creates an item, fills it with parseAttributes and
 * stores it under getId(); an item whose id is already present is merged into the stored one.
 * parseAttributes sends attributes and the text of direct child elements to the attribute parser,
 * and deeper elements to the child parser. LinkStringsConfig applies this to linkstring elements,
 * and NamedItemConfig supplies the id lookup.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Windows;

namespace Common.configuration
{
    public class NamedItemListConfig<T> : BaseConfigurationItem where T : NamedItemConfig, new()
    {
        public delegate bool ParseAttribute(string name, string val, T obj, object parent);

        public delegate bool ParseChild(XmlTextReader xmlDoc, T obj, object parent);

        private string           root;
        private string           nodeName;
        private object           parent;
        private ParseAttribute   doParseAttribute;
        private ParseChild       doParseChild;
        private NamedItemFactory _factory;

        public delegate T NamedItemFactory();

        public NamedItemListConfig(object parent, string root, string nodeName, ParseAttribute attributeParser, NamedItemFactory factory)
            : this(parent, root, nodeName, attributeParser, null, factory)
        {
        }

        public NamedItemListConfig(object parent, string root, string nodeName, ParseAttribute attributeParser)
            : this(parent, root, nodeName, attributeParser, null, null)
        {
        }

        /// <summary>
        /// The shorter constructors chain here; with no factory, createT falls back to new T().
        /// </summary>
        public NamedItemListConfig(object parent, string root, string nodeName, ParseAttribute attributeParser, ParseChild childParser, NamedItemFactory factory = null)
        {
            this.parent = parent;
            this.root = root;
            this.nodeName = nodeName;
            this.doParseAttribute = attributeParser;
            this.doParseChild = childParser;
            this._factory = factory;
        }

        #region IConfigurationItem Members

        public override void parseFrag(XmlTextReader xmlDoc)
        {
            if (xmlDoc.IsEmptyElement)
                return;

            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlDoc.Name.Equals(nodeName))
                        {
                            T item = createT();
                            parseAttributes(xmlDoc, item);
                            // Items with the same id are combined. Two linkstring elements without
                            // a linkstringid both get the id "default", and the second one's
                            // values overwrite the first's on shared keys.
                            if (item != null && item.getId() != null)
                            {
                                T o;
                                if (!this.getConfigurationValue<T>(item.getId(), out o))
                                {
                                    this.setConfigurationValue<T>(item.getId(), item);
                                }
                                else
                                {
                                    o.merge(item);
                                    this.setConfigurationValue<T>(item.getId(), o);
                                }
                            }
                        }else
                        {
                            // Other elements are only logged. The children of a matched item never
                            // reach this loop, because parseAttributes reads up to that item's end
                            // tag.
                            Console.Out.WriteLine("Unknown <" + root + "> element: " + xmlDoc.Name +". Expected: "+nodeName);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if(xmlDoc.Name.Equals(root)) return;
                        break;
                }
            }
        }


        #endregion

        private T createT()
        {
            if (_factory != null) return _factory();
            else return new T();
        }

        protected virtual void parseChildFrag(XmlTextReader xmlDoc, T item)
        {

        }

        /// <summary>
        /// Called with the reader on an item element. Returns with the reader on that item's end
        /// tag, or still on the element when it is empty.
        /// </summary>
        private void parseAttributes(XmlTextReader xmlDoc, T item)
        {
            if (xmlDoc.HasAttributes)
            {
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    if (!doParseAttribute(xmlDoc.Name, xmlDoc.Value, item, parent))
                    {
                        Console.Out.WriteLine("Unknown <" + nodeName + "> attribute: " + xmlDoc.Name);
                    }

                } while (xmlDoc.MoveToNextAttribute());
                xmlDoc.MoveToElement();
            }

            if (xmlDoc.IsEmptyElement)
                return;

            // bValue is true while inside a direct child element. In
            // <linkstring><linktext>Hi</linktext></linkstring>, linktext sets it and its text goes
            // to doParseAttribute as ("linktext", "Hi"). An element nested inside linktext would
            // arrive while bValue is true and go to doParseChild instead. The end tag clears it.
            bool bValue = false;
            string lName = null;

            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        lName = xmlDoc.Name;
                        if (bValue && doParseChild != null)
                            if (!doParseChild(xmlDoc, item, parent))
                            {
                                Console.Out.WriteLine("Unknown <" + nodeName + "> child element: " + lName);
                            }

                        bValue = true;
                        break;

                    case XmlNodeType.Text:
                        // Text is keyed by the most recent element name; text before any child
                        // element is passed with a null name.
                        if (!doParseAttribute(lName, xmlDoc.Value, item, parent))
                        {
                            Console.Out.WriteLine("Unknown <" + nodeName + "> element: " + lName);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        bValue = false;
                        if (xmlDoc.Name.Equals(nodeName))return;
                        break;
                }
            }
        }
    }

    public class LinkStringsConfig : NamedItemListConfig<LinkStringsConfig.LinkStringConfig>
    {
        public const string root = "linkstrings";
        public const string linkString = "linkstring";

        /// <summary>
        /// Passes no parent and no factory, so items are built with new LinkStringConfig().
        /// </summary>
        public LinkStringsConfig() : base(null, root, linkString, parseLinkStringAttributes) { }

        /// <summary>
        /// Returns true for every known key and false otherwise, which makes the caller log the
        /// name. Id, text, callback and tooltip are stored as raw strings. Blink becomes a bool,
        /// with empty text giving false, and an unknown alignment name becomes Stretch.
        /// </summary>
        private static bool parseLinkStringAttributes(string name, string val, LinkStringConfig obj, object parent)
        {
            switch (name)
            {
                case LinkStringsConfigProperties.linkStringId:
                case LinkStringsConfigProperties.linkText:
                case LinkStringsConfigProperties.linkCallback:
                case LinkStringsConfigProperties.linkTooltip:
                    obj.setConfigurationValue(name, val);
                    return true;

                case LinkStringsConfigProperties.linkBlink:
                    obj.setConfigurationValue(name, ConfigUtilities.parseBoolean(val, false));
                    return true;

                case LinkStringsConfigProperties.linkBlinkDurationOn:
                case LinkStringsConfigProperties.linkBlinkDurationOff:
                    // Double.Parse uses the invariant number format and throws
                    // FormatException on text that is not a number.
                    obj.setConfigurationValue(name, Double.Parse(val, CultureInfo.InvariantCulture));
                    return true;

				case LinkStringsConfigProperties.linkHorizontalAlignment:
					obj.setConfigurationValue(name, ConfigUtilities.parseHorizontalAlignment(val, HorizontalAlignment.Stretch));
					return true;
            }

            return false;
        }

        #region Nested type: LinkStringConfig

        public class LinkStringConfig : NamedItemConfig
        {
            /// <summary>
            /// An item with no linkstringid property gets the id "default".
            /// </summary>
            public LinkStringConfig() : base("default", LinkStringsConfigProperties.linkStringId) { }
        }

        #endregion
    }

    public abstract class NamedItemConfig : BaseConfigurationItem
    {
        private string defaultId;
        private string listItemNameProperty;

        public NamedItemConfig(string defaultId, string listItemNameProperty)
        {
            this.defaultId = defaultId;
            this.listItemNameProperty = listItemNameProperty;
        }

        /// <summary>
        /// Reads the id from the property named by listItemNameProperty, cast to string, and falls
        /// back to defaultId when that property is not set.
        /// </summary>
        public virtual string getId()
        {
            string id;
            if (!getConfigurationValue(listItemNameProperty, out id)) return defaultId;
            return id;
        }

        #region IConfigurationItem Members

        /// <summary>
        /// Left empty: items are filled by the owning list's parseAttributes, not by reading their
        /// own fragment.
        /// </summary>
        public override void parseFrag(XmlTextReader xmlDoc)
        {
        }

        #endregion
    }
}
