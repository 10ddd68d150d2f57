// Stand-in for the outside message library, which can't be had here: a schema read from XSD text
// and a record of that schema that converts between XML and BER. Only the members the chart
// calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace BloombergLP.BDE
{
    /// <summary>
    /// The records of an XSD: each top-level element with its fields and their types. A record
    /// whose content holds xs:any is open: it takes any XML tree.
    /// </summary>
    public class bdemSchema
    {
        private const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";
        private readonly Dictionary<string, Dictionary<string, string>> _records = new Dictionary<string, Dictionary<string, string>>();

        public bdemSchema(string xsd)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xsd);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("xs", XsdNamespace);
            foreach (XmlElement record in doc.SelectNodes("/xs:schema/xs:element[@name]", ns))
            {
                Dictionary<string, string> fields = null;
                if (record.SelectSingleNode(".//xs:any", ns) == null)
                {
                    fields = new Dictionary<string, string>();
                    foreach (XmlElement field in record.SelectNodes("xs:complexType/xs:sequence/xs:element[@name]", ns))
                    {
                        string type = field.GetAttribute("type");
                        fields[field.GetAttribute("name")] = type.Substring(type.IndexOf(':') + 1);
                    }
                }
                _records[record.GetAttribute("name")] = fields;
            }
        }

        /// <summary>
        /// Throws for a record the schema lacks. The result maps each field to its type, or is
        /// null for an open record.
        /// </summary>
        internal Dictionary<string, string> GetFields(string recordName)
        {
            Dictionary<string, string> fields;
            if (!_records.TryGetValue(recordName, out fields))
                throw new ArgumentException("The schema has no record '" + recordName + "'");
            return fields;
        }
    }

    /// <summary>
    /// One record of a schema, held as an XML element named after the record. Every way in checks
    /// the content against the record: a field it does not declare, or a value its type rejects,
    /// throws.
    /// </summary>
    public class bcemAggregate
    {
        private const byte ElementTag = 0x60;    // [APPLICATION 0], constructed
        private const byte AttributeTag = 0xA0;  // [0], constructed
        private const byte TextTag = 0x0C;       // UTF8String

        private readonly string _recordName;
        private readonly Dictionary<string, string> _fields;
        private XmlDocument _doc = new XmlDocument();

        public bcemAggregate(bdemSchema schema, string recordName)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");
            _fields = schema.GetFields(recordName);
            _recordName = recordName;
            _doc.AppendChild(_doc.CreateElement(recordName));
        }

        public void XmlDecode(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            load(doc);
        }

        public string XmlEncode()
        {
            return _doc.DocumentElement.OuterXml;
        }

        public void setField(string name, string value)
        {
            XmlDocument doc = (XmlDocument)_doc.CloneNode(true);
            XmlElement field = doc.DocumentElement[name];
            if (field == null)
                field = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(name));
            field.InnerText = value ?? "";
            load(doc);
        }

        /// <summary>
        /// X.690 tag-length-value: an element is [APPLICATION 0] holding its name, its attributes as
        /// [0] pairs, then its child elements and texts in order; names, values and texts are
        /// UTF8Strings.
        /// </summary>
        public byte[] BerEncode()
        {
            MemoryStream output = new MemoryStream();
            writeElement(output, _doc.DocumentElement);
            return output.ToArray();
        }

        public void BerDecode(byte[] data)
        {
            int position = 0;
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(readElement(doc, data, ref position));
            if (position != data.Length)
                throw new FormatException("Bytes left over after the record");
            load(doc);
        }

        private void load(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (root.Name != _recordName)
                throw new ArgumentException("Expected record '" + _recordName + "', found '" + root.Name + "'");
            if (_fields != null)
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element)
                        continue;
                    string type;
                    if (!_fields.TryGetValue(node.Name, out type))
                        throw new ArgumentException("Record '" + _recordName + "' has no field '" + node.Name + "'");
                    check(node.Name, type, node.InnerText);
                }
            }
            _doc = doc;
        }

        private static void check(string name, string type, string value)
        {
            long number;
            bool integer = type == "int" || type == "integer" || type == "long" || type == "short";
            if (integer && !long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw new FormatException("Field '" + name + "' takes an integer, not '" + value + "'");
        }

        private static void writeElement(Stream output, XmlElement element)
        {
            MemoryStream content = new MemoryStream();
            writeText(content, element.Name);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                MemoryStream pair = new MemoryStream();
                writeText(pair, attribute.Name);
                writeText(pair, attribute.Value);
                writeTlv(content, AttributeTag, pair.ToArray());
            }
            // An empty text keeps <a></a> apart from <a/>; the configuration parsers read them differently.
            if (!element.HasChildNodes && !element.IsEmpty)
                writeText(content, "");
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                    writeElement(content, (XmlElement)child);
                else if (child is XmlCharacterData && !(child is XmlComment))
                    writeText(content, child.Value);
            }
            writeTlv(output, ElementTag, content.ToArray());
        }

        private static void writeText(Stream output, string text)
        {
            writeTlv(output, TextTag, Encoding.UTF8.GetBytes(text));
        }

        private static void writeTlv(Stream output, byte tag, byte[] value)
        {
            output.WriteByte(tag);
            if (value.Length < 0x80)
            {
                output.WriteByte((byte)value.Length);
            }
            else
            {
                int count = 0;
                for (int length = value.Length; length > 0; length >>= 8)
                    count++;
                output.WriteByte((byte)(0x80 | count));
                for (int i = count - 1; i >= 0; i--)
                    output.WriteByte((byte)(value.Length >> (8 * i)));
            }
            output.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Reads one tag and length at position, checks the tag and returns where the value ends.
        /// </summary>
        private static int readHeader(byte[] data, ref int position, byte tag)
        {
            if (position + 2 > data.Length || data[position] != tag)
                throw new FormatException("Expected BER tag 0x" + tag.ToString("X2") + " at byte " + position);
            position++;
            int length = data[position++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                if (count == 0 || count > 4 || position + count > data.Length)
                    throw new FormatException("Unsupported BER length at byte " + position);
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | data[position++];
            }
            if (length < 0 || position + length > data.Length)
                throw new FormatException("BER length runs past the end at byte " + position);
            return position + length;
        }

        private static string readText(byte[] data, ref int position)
        {
            int end = readHeader(data, ref position, TextTag);
            string text = Encoding.UTF8.GetString(data, position, end - position);
            position = end;
            return text;
        }

        private static XmlElement readElement(XmlDocument doc, byte[] data, ref int position)
        {
            int end = readHeader(data, ref position, ElementTag);
            XmlElement element = doc.CreateElement(readText(data, ref position));
            while (position < end)
            {
                if (data[position] == AttributeTag)
                {
                    int pairEnd = readHeader(data, ref position, AttributeTag);
                    element.SetAttribute(readText(data, ref position), readText(data, ref position));
                    if (position != pairEnd)
                        throw new FormatException("Malformed BER attribute at byte " + position);
                }
                else if (data[position] == ElementTag)
                {
                    element.AppendChild(readElement(doc, data, ref position));
                }
                else
                {
                    element.AppendChild(doc.CreateTextNode(readText(data, ref position)));
                }
            }
            if (position != end)
                throw new FormatException("Malformed BER element at byte " + position);
            return element;
        }
    }
}
