/*
 * Reads one XML element into this item's property store through a caller-supplied parser. Each
 * attribute of the current element, and then the text of each child element, is passed as a name
 * and value together with the stored parent object. The parser returns false for names it does not
 * handle, and those names are only logged to the console. For a non-empty element, reading stops
 * on the end tag whose name equals root.
 */
using System;
using System.Xml;

namespace Common.configuration
{
    public class AttributeConfigItem : BaseConfigurationItem
    {
        public delegate bool ParseAttribute(string name, string value, AttributeConfigItem item, Object parent);

        private object parent;
        private string root;
        private ParseAttribute doParse;

        public AttributeConfigItem(object parent, string root, ParseAttribute parser)
        {
            this.parent = parent;
            this.root = root;
            doParse = parser;
        }

        #region IConfigurationItem Members

        public override void parseFrag(XmlTextReader xmlDoc)
        {
            if (xmlDoc.HasAttributes)
            {
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    if (!doParse(xmlDoc.Name, xmlDoc.Value, this, parent))
                    {
                        Console.Out.WriteLine("Unknown <" + root + "> attribute: " + xmlDoc.Name);
                    }

                } while (xmlDoc.MoveToNextAttribute());
                // Moves the reader from the last attribute back to the element itself, so the
                // IsEmptyElement check below tests the element and not an attribute.
                xmlDoc.MoveToElement();
            }

            if (xmlDoc.IsEmptyElement)
                return;

            string lName = null;

            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        lName = xmlDoc.Name;
                        break;

                    case XmlNodeType.Text:
                        if (!doParse(lName, xmlDoc.Value, this, parent))
                        {
                            Console.Out.WriteLine("Unknown <" + root + "> element: " + lName);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (xmlDoc.Name.Equals(root)) return;
                        break;
                }
            }
        }

        #endregion
    }
}
