/*
 * Defines color ramps read from XML and parses them. A ramp is a list of splits, each placing a
 * color at a location on the ramp. Continuous ramps use double locations with optional colors
 * above and below the split, while categorical ramps use string values with an optional priority.
 * ColorRampConfig.parseFrag walks an XmlTextReader over the container element and creates one
 * RampDefinition per <ramp>, typed by IsCategorical. It then hands the reader to parseRamp, which
 * reads rampid and passes each <split> or <category> child to parseSplit or parseCategory. Ramps
 * that end up with an id are sorted by location and stored under that id, and unknown names are
 * logged to the console and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Common.configuration;
using System.Xml;
using Common.models;
using System.Windows.Media;
using Common.utilities;
using System.Globalization;

namespace Common.configuration
{
    /// <summary>
    /// Color ramp definition made of ordered split locations
    /// </summary>
    public class RampDefinition<T> : IRampDefinition where T: IComparable
    {
        /// <summary>
        /// Fixed at construction; parseFrag passes true only for ramps typed on string and false
        /// only for ramps typed on double.
        /// </summary>
        public bool IsCategorical { get; private set; }

        /// <summary>
        /// Stays null until parseRamp finds a rampid attribute or child element; parseFrag drops
        /// any ramp whose id is still null and otherwise stores the ramp under this key.
        /// </summary>
        public string rampId { get; set; } // map key

        /// <summary>
        /// List of all the color threshold locations for the color ramp
        /// </summary>
        public List<ISplitDefinition<T>> splits = new List<ISplitDefinition<T>>();

        /// <summary>
        /// The flag is only recorded; nothing here ties it to T, so parseFrag is what pairs true
        /// with string locations and false with double locations.
        /// </summary>
        public RampDefinition(bool cat)
        {
            rampId = null;
            IsCategorical = cat;
        }
     
        public void sortSplits()
        {
            // Sorts in place, ascending by location through IComparable.CompareTo; for example
            // split locations 5, 0, 2.5 become 0, 2.5, 5. List.Sort is not stable, so splits
            // sharing a location may end up in either order.
            splits.Sort(delegate(ISplitDefinition<T> p1, ISplitDefinition<T> p2) { return p1.location.CompareTo(p2.location); });
        }

     

            /// <summary>
            /// Generate a string representation for this color ramp definition.
            /// </summary>
            /// <returns>String representation of this definition</returns>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                // A null rampId appends nothing, so the first line is just "Ramp " and its line
                // break; each split then follows on its own line through its own ToString.
                sb.Append("Ramp ").AppendLine(rampId);
                foreach (ISplitDefinition<T> split in splits)
                {
                    sb.AppendLine(split.ToString());
                }

                return sb.ToString();
            }
        
    }

    /// <summary>
    /// Holds the fields common to both split kinds: an optional name, the location of type T on the
    /// ramp and the color shown there.
    /// </summary>
    public class BaseSplitDefinition<T>: ISplitDefinition<T> where T: IComparable
    {
        /// <summary>
        /// name for the color ramp
        /// </summary>
        [XmlAttribute("name")]
        public string name { get; set; } // map key

        /// <summary>
        /// Location on the ramp where this color should appear
        /// </summary>
        public T location { get; set; }

        /// <summary>
        /// Color, with alhpa, that defines the interpolated color at this value on the ramp
        /// </summary>
        public Color colorOn { get; set; }

        /// <summary>
        /// Create an empty color ramp definition
        /// </summary>
        public BaseSplitDefinition()
        {
            // Defaults are no name, location default(T) (0 for double, null for string) and opaque
            // white as the color.
            name = null;
            location = default(T);
            colorOn = Colors.White;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (name != null)
            {
                sb.Append(name).Append(" at ");
            }
            // Yields e.g. "low at 0.5 (#FFFFFFFF)" for name low, location 0.5 and white; without a
            // name the "low at " prefix is left out. The location is formatted by its own
            // ToString, so a double follows the current culture.
            sb.Append(location).Append(" (").Append(colorOn.ToString()).Append(")");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Defines a split location where there are threshold locations where discrete color regions should switch from on to below to on to above
    /// </summary>
    /// 
    public class SplitDefinition : BaseSplitDefinition<double>
    {
        /// <summary>
        /// Color to apply on the value strictly above the defined location
        /// If undefined, no strictly above setting will be defined
        /// </summary>
        public Color? colorAbove { get; set; }

        /// <summary>
        /// Color to apply on the value strictly below the defined location
        /// If undefined, no strictly below setting will be defined
        /// </summary>
        public Color? colorBelow { get; set; }

        /// <summary>
        /// Create an empty color ramp definition
        /// </summary>
        public SplitDefinition()
        {
            location = 0.0;
            // Null above and below colors mean only colorOn applies to this split, and ToString
            // then prints only that color.
            colorAbove = null;
            colorBelow = null;
        }

        /// <summary>
        /// Generate a string representation for this color ramp definition.
        /// </summary>
        /// <returns>String representation of this definition</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (name != null)
            {
                sb.Append(name).Append(" at ");
            }
            sb.Append(location).Append(" (").Append(colorOn.ToString());
            // Above and below colors are appended unlabeled, above before below, so location 2
            // with white on and red above gives "2 (#FFFFFFFF, #FFFF0000)".
            if (colorAbove != null)
            {
                sb.Append(", ").Append(colorAbove.ToString());
            }
            if (colorBelow != null)
            {
                sb.Append(", ").Append(colorBelow.ToString());
            }
            sb.Append(")");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Defines a split location where there are threshold locations where discrete color regions should switch from on to below to on to above
    /// </summary>
    /// 
    public class CatDefinition : BaseSplitDefinition<String>
    {

        /// <summary>
        /// Add to support ordering (priority) of categories in the CatRamp
        /// </summary>
        public int? priority { get; set; }

        /// <summary>
        /// Create an empty color ramp definition
        /// </summary>
        public CatDefinition()
        {
            // A category's location is its category value string; it stays null until a value
            // attribute or child element is parsed.
            location = null;
            // Null means no priority was given or it was blank; see parseCategory.
            priority = null;
        }

        /// <summary>
        /// Generate a string representation for this color ramp definition.
        /// </summary>
        /// <returns>String representation of this definition</returns>
        /// 
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (name != null)
            {
                sb.Append(name).Append(" at ");
            }

            // The priority goes between the name and the value: name A, priority 2 and value x
            // give "A at 2: x (#FFFFFFFF)".
            if (priority!=null)
            {
                sb.Append(priority).Append(": ");
            }
            sb.Append(location).Append(" (").Append(colorOn.ToString()).Append(")");
            return sb.ToString();
        }
    }


    /// <summary>
    /// Collection of color ramp configurations
    /// </summary>
    [Serializable]
    [RuntimeConfigurationComment("Linear Color Ramp configuration, used to define color ramps for continuous properties")]
    [CollectionItemType(typeof(RampDefinition<double>))]
    public class ColorRampConfig : BaseConfigurationItem
    {

        /// <summary>
        /// XML element and attribute names the parser matches; C# string switches compare
        /// ordinally, so case must match exactly and "rampId" is not taken as rampid.
        /// </summary>
        private sealed class ColorRamps
        {
            public const string root = "colorramps";
            public const string ramp = "ramp";
            public const string split = "split";
            public const string category = "category";

            public const string catRoot = "categoricalColorRamps";

            public const string rampId = "rampid";
            public const string location = "location";
            public const string colorOn = "coloron";
            public const string colorAbove = "colorabove";
            public const string colorBelow = "colorbelow";
            public const string locationName = "name";

            public const string categoryValue = "value";

            public const string priority = "priority";


        }

        private string _root;
        /// <summary>
        /// Chooses the ramp type for every &lt;ramp&gt; this config parses: string category ramps
        /// when true, double split ramps when false.
        /// </summary>
        public bool IsCategorical { get; private set; }

        /// <summary>
        /// Construct a new ColorRamps configuration from xml
        /// </summary>
        public ColorRampConfig(string root, bool isCategorical)
        {
            IsCategorical = isCategorical;
            _root = root;
        }

        /// <summary>
        /// Parse the color ramp configuration from Xml
        /// </summary>
        /// <param name="xmlDoc"></param>
        public override void parseFrag(System.Xml.XmlTextReader xmlDoc)
        {
            // Expects the reader on the container element; a self-closing container has no
            // children, and reading on would step into whatever follows it.
            if (xmlDoc.IsEmptyElement)
            {
                return;
            }

            // Each Read advances one node; text, comments and other node kinds at this level fall
            // through the switch unhandled.
            while (xmlDoc.Read())
            {

                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (xmlDoc.Name)
                        {

                            // A new ramp object is made for each <ramp>; parseRamp consumes
                            // everything up to and including </ramp>, so this loop resumes after
                            // it.
                            case (ColorRamps.ramp):
                                IRampDefinition ramp = null;
                                if (this.IsCategorical)
                                {
                                    ramp = new RampDefinition<string>(true);
                                }
                                else
                                {
                                    ramp = new RampDefinition<double>(false);
                                }

                                parseRamp(xmlDoc, ramp);

                                // A ramp with no id is parsed but not stored, so its splits are
                                // dropped without a message.
                                if (ramp.rampId != null)
                                {
                                    // Sorting happens once, after all splits are added, so stored
                                    // ramps hold their splits in ascending location order.
                                    ramp.sortSplits();

                                    setConfigurationValue(ramp.rampId, ramp);
                                }
                                break;
                            default:
                                Console.Out.WriteLine("Unknown <colorramps> element: " + xmlDoc.Name);
                                break;
                        }
                        break;

                    // Child ramps consume their own end tags, so the first end tag seen here is
                    // normally the container's closing tag, which ends parsing.
                    case XmlNodeType.EndElement:
                        return;

              
                }
            }
        }

        /// <summary>
        /// Reads one &lt;ramp&gt;: the rampid attribute first, then child nodes until its end tag.
        /// &lt;split&gt; and &lt;category&gt; children become split objects added to the ramp's
        /// list; any other child element names a field whose text node supplies the value, and only
        /// rampid is known.
        /// </summary>
        private void parseRamp(System.Xml.XmlTextReader xmlDoc, IRampDefinition ramp)
        {

                if (xmlDoc.HasAttributes)
                {
                    xmlDoc.MoveToFirstAttribute();
                    do
                    {
                        switch (xmlDoc.Name)
                        {

                            case ColorRamps.rampId:
                                ramp.rampId = xmlDoc.Value;
                                break;
                            default:
                                Console.Out.WriteLine("Unknown <ramp> attribute: " + xmlDoc.Name);
                                break;
                        }
                    } while (xmlDoc.MoveToNextAttribute());
                    // Returns the reader to the element node so the next Read moves into its
                    // content rather than continuing from an attribute.
                    xmlDoc.MoveToElement();
                }

            // Remembers the most recent plain child element, so a text node is read by the element
            // enclosing it; for example <rampid>r1</rampid> sets rampId to r1.
            String elemName = null;
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlDoc.Name =="split")
                        {
                            SplitDefinition split = new SplitDefinition();

                            parseSplit(xmlDoc, split);

                            ((RampDefinition<double>)ramp).splits.Add(split);
                        }
                        else
                        if (xmlDoc.Name =="category")
                        {
                            // parseCategory fills the category from attributes and children before
                            // it is added.
                            CatDefinition split = new CatDefinition();
                            parseCategory(xmlDoc, split);
                            ((RampDefinition<string>)ramp).splits.Add(split);
                        }
                        else
                        {
                            elemName = xmlDoc.Name;
                        }

                        break;
                    // A rampid child element set here overrides a rampid attribute read earlier,
                    // since it is assigned later.
                    case XmlNodeType.Text:
                        switch (elemName)
                        {
                            case ColorRamps.rampId:
                                ramp.rampId = xmlDoc.Value;
                                break;
                            default:
                                Console.Out.WriteLine("Unknown <ramp> element: " + elemName);
                                break;
                        }
                        break;

                    // Only </ramp> ends the method; end tags of plain child elements such as
                    // </rampid> are passed over.
                    case XmlNodeType.EndElement:
                        if (xmlDoc.Name.Equals("ramp"))
                        {
                            return;
                        }
                        break;

                    // Comments and whitespace between children are skipped without a message.
                    case XmlNodeType.Comment:
                    case XmlNodeType.Whitespace:
                        break;

                    default:
                        Console.Out.WriteLine("Unknown <ramp> element: " + xmlDoc.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a SplitDefinition from attributes, then from child elements; a value given both
        /// ways ends up as the child element's, since that is read later. Color strings go through
        /// ConfigUtilities.parseColor.
        /// </summary>
        private void parseSplit(System.Xml.XmlTextReader xmlDoc, SplitDefinition split)
        {

                if (xmlDoc.HasAttributes)
                {
                    xmlDoc.MoveToFirstAttribute();
                    do
                    {
                        switch (xmlDoc.Name)
                        {
                            case ColorRamps.location:
                                // Double.Parse uses the invariant culture, so a decimal is read
                                // with a period separator whatever the locale. A
                                // malformed number throws and stops the whole parse.
                                split.location = Double.Parse(xmlDoc.Value, CultureInfo.InvariantCulture);
                                break;
                            case ColorRamps.colorOn:
                                split.colorOn = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;
                            case ColorRamps.colorAbove:
                                split.colorAbove = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;
                            case ColorRamps.colorBelow:
                                split.colorBelow = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;
                            default:
                                Console.Out.WriteLine("Unknown <split> attribute: " + xmlDoc.Name);
                                break;
                        }
                    } while (xmlDoc.MoveToNextAttribute());
                    xmlDoc.MoveToElement();
                }

            // Checked after MoveToElement because IsEmptyElement is read from the element node; a
            // self-closing <split/> has no end tag, so the loop below would read past it into the
            // rest of the ramp.
            if (xmlDoc.IsEmptyElement)
            {
                return;
            }

            // Text is matched against the last opened child element, so text inside <coloron> sets
            // colorOn.
            String elemName = null;
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        elemName = xmlDoc.Name;
                        break;
                    case XmlNodeType.Text:
                        switch (elemName)
                        {
                            case ColorRamps.location:
                                // Uses the same invariant-culture parsing as the attribute form,
                                // so "0.5" reads as one half in any locale.
                                split.location = Double.Parse(xmlDoc.Value, CultureInfo.InvariantCulture);
                                break;
                            case ColorRamps.colorOn:
                                split.colorOn = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;
                            case ColorRamps.colorAbove:
                                split.colorAbove = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;
                            case ColorRamps.colorBelow:
                                split.colorBelow = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;
                            case ColorRamps.locationName:
                                split.name = xmlDoc.Value;
                                break;
                            default:
                                Console.Out.WriteLine("Unknown <split> element: " + elemName);
                                break;
                        }
                        break;
                    // Returns right after </split>, leaving the reader for parseRamp to continue
                    // with the next sibling.
                    case XmlNodeType.EndElement:
                        if (xmlDoc.Name.Equals("split"))
                        {
                            return;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a CatDefinition the same way parseSplit fills a split, from attributes and then
        /// child elements. It uses value as the category string and also accepts name and priority;
        /// there are no above or below colors here.
        /// </summary>
        private void parseCategory(System.Xml.XmlTextReader xmlDoc, CatDefinition split)
        {

            if (xmlDoc.HasAttributes)
            {
                xmlDoc.MoveToFirstAttribute();
                do
                {
                    switch (xmlDoc.Name)
                    {
                        case ColorRamps.categoryValue:
                            split.location = xmlDoc.Value;
                            break;
                        case ColorRamps.colorOn:
                            split.colorOn = ConfigUtilities.parseColor(xmlDoc.Value);
                            break;
                        case ColorRamps.locationName:
                            split.name = xmlDoc.Value;
                            break;
                        case ColorRamps.priority:
                            // A blank or whitespace-only priority gives null; otherwise
                            // Int32.Parse must read an integer, so " 3 " gives 3 while "high"
                            // throws and stops the parse.
                            split.priority=xmlDoc.Value.Trim().Length>0?((int?)Int32.Parse(xmlDoc.Value)):null;
                            break;

                        default:
                            Console.Out.WriteLine("Unknown <category> attribute: " + xmlDoc.Name);
                            break;
                    }
                } while (xmlDoc.MoveToNextAttribute());
                xmlDoc.MoveToElement();
            }

            // As in parseSplit, a self-closing <category/> is complete once its attributes are
            // read.
            if (xmlDoc.IsEmptyElement)
            {
                return;
            }

            String elemName = null;
            while (xmlDoc.Read())
            {
                switch (xmlDoc.NodeType)
                {
                    case XmlNodeType.Element:
                        elemName = xmlDoc.Name;
                        break;
                    case XmlNodeType.Text:
                        switch (elemName)
                        {
                            case ColorRamps.categoryValue:
                                split.location = xmlDoc.Value;
                                break;
                            case ColorRamps.colorOn:
                                split.colorOn = ConfigUtilities.parseColor(xmlDoc.Value);
                                break;

                            case ColorRamps.locationName:
                                split.name = xmlDoc.Value;
                                break;

                            case ColorRamps.priority:
                                split.priority = xmlDoc.Value.Trim().Length > 0 ? ((int?)Int32.Parse(xmlDoc.Value)) : null;
                                break;



                            default:
                                Console.Out.WriteLine("Unknown <category> element: " + elemName);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Returns after </category> so parseRamp resumes with the next sibling.
                        if (xmlDoc.Name.Equals("category"))
                        {
                            return;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

   
        }
    }
