/*
 * Base store for configuration items: a dictionary of named values plus a list of the names
 * changed through setConfigurationValue, with typed reads, path reads through nested items, and
 * merging. SimpleConfigItem adds XML reading. It hands attributes and child-element text to an
 * attribute parser and whole child elements to a child parser, so a tree of items can be filled in
 * one pass of the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Common.configuration
{
    public abstract class BaseConfigurationItem : IConfigurationItem
    {
        private Dictionary<string, Object> properties = new Dictionary<string, Object>();
		/// <summary>
		/// Names set since the last clearUpdates, each kept once in first-set order;
		/// clearConfiguration does not empty this list.
		/// </summary>
		private List<string>               updates = new List<string>();


        public Dictionary<string, Object> getProperties() { return properties; }

        public List<string> getUpdates() { return updates; }
        public bool hasUpdates() { return updates.Count > 0; }
        public virtual void clearConfiguration()
        {
            properties.Clear();
        }

        public virtual void clearUpdates()
        {
            updates.Clear();
        }

        public bool getConfigurationValue<T>(string propertyName, out T obj)
        {
            obj = default(T);
            object lObj;
            if (!properties.TryGetValue(propertyName, out lObj)) return false;

            // The stored value is cast to T, so a value of another type throws
            // InvalidCastException instead of returning false.
            obj = (T)lObj; return true;
        }

        public bool getConfigurationValue<T>(string propertyName, out T obj, T def)
        {
            obj = def;
            object lObj;
            if (!properties.TryGetValue(propertyName, out lObj)) return false;

            obj = (T)lObj; return true;
        }

        /// <summary>
        /// Walks a path of names: every name but the last must hold a nested IConfigurationItem,
        /// and the last is read as T. For (out v, 0, "legend", "size") it reads legend from this
        /// item and then size from legend; if either is missing it returns false and v stays 0. At
        /// least one name is needed, because the last index is always read.
        /// </summary>
        public bool getConfigurationValue<T>(out T obj, T def, params string[] properties)
        {
            obj = def;

            IConfigurationItem prev = this;
            IConfigurationItem next;

            int i = 0;
            for (; i < properties.Length-1; i++)
            {
                if (prev.getConfigurationValue(properties[i], out next)) prev = next;
                else return false;
            }

            T val;
            if (!prev.getConfigurationValue(properties[i], out val)) return false;
            obj = val; return true;
        }

        public void setConfigurationValue<T>(string propertyName, T obj)
        {
            // Marks the name as updated even when the new value equals the stored one.
            if(!updates.Contains(propertyName)) updates.Add(propertyName);
            properties[propertyName] = obj;
        }

        /// <summary>
        /// Copies every property of item over this one, so on equal keys item's value wins, and
        /// adds those of its updated names that are not already listed.
        /// </summary>
        public void merge(IConfigurationItem item)
        {
            foreach (KeyValuePair<string, object> pair in item.getProperties())
                properties[pair.Key] = pair.Value;

            foreach (string pair in item.getUpdates())
                if (!updates.Contains(pair)) updates.Add(pair);
        }


        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(this.GetType().ToString()).AppendLine(" {");
            foreach (KeyValuePair<string, object> pair in properties)
            {
                // An asterisk flags keys that appear in the updates list.
                if (updates.Contains(pair.Key)) buf.Append("*");
                buf.Append(pair.Key).Append("\t:\t").AppendLine(pair.Value.ToString());
            }
            buf.Append("}");

            return buf.ToString();
        }

        public abstract void parseFrag(XmlTextReader xmlDoc);
    }

    public class SimpleConfigItem : BaseConfigurationItem
    {
        public delegate bool ParseAttribute(string name, string value, SimpleConfigItem obj);

        public delegate bool ParseChild(XmlTextReader xmlDoc, SimpleConfigItem obj);

        private string root;
        private ParseChild childParser;
        private ParseAttribute attributeParser;

        public SimpleConfigItem(string root, ParseChild childParser, ParseAttribute attributeParser)
        {
            this.root = root;
            this.childParser = childParser;
            this.attributeParser = attributeParser;
        }

        #region IConfigurationItem Members

        public override void parseFrag(XmlTextReader xmlDoc)
        {
            if (xmlDoc.HasAttributes)
            {
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    if (!attributeParser(xmlDoc.Name, xmlDoc.Value, this))
                    {
                        Console.Out.WriteLine("Unknown <" + root + "> attribute: " + xmlDoc.Name);
                    }

                } while (xmlDoc.MoveToNextAttribute());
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
                        // A child element is first offered to childParser. Only when it declines
                        // does its name become the key for the text that follows, which goes to
                        // attributeParser: in <x><name>a</name></x>, the text a reaches
                        // attributeParser as ("name", "a").
                        if (!childParser(xmlDoc, this))
                        {
                            lName = xmlDoc.Name;
                        }
                        break;

                    case XmlNodeType.Text:
                        if (!attributeParser(lName, xmlDoc.Value, this))
                        {
                            Console.Out.WriteLine("Unknown <" + root + "> element: " + lName + ".");
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if(xmlDoc.Name.Equals(root)) return;
                        break;
                }
            }
        }

        #endregion
    }
    
}
