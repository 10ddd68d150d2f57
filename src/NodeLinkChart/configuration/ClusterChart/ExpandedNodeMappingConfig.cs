using System.Xml;
using JalvoRa;
using Common.configuration;

namespace NodeLinkChart.configuration.ClusterChart
{
	/// <summary>
	/// Same layout as ExpandedNodeConfig, but it reads "columnmapping" entries instead of display
	/// columns.
	/// </summary>
	public class ExpandedNodeMappingConfig : SimpleConfigItem
	{
		//constructor
		public ExpandedNodeMappingConfig(string root)
			: base(root, parseExpandedNodeMappingConfigChildren, parseExpandedNodeMappingConfigAttributes)
		{
		}

		//parse children xml nodes
		private static bool parseExpandedNodeMappingConfigChildren(XmlTextReader xmlDoc, SimpleConfigItem obj)
		{
			IConfigurationItem item;
			string configVal;
			//depending on what child element name is we need to create something different
			switch (xmlDoc.Name)
			{
				// Each "columnmapping" element is parsed by parseColumnMapping into a
				// BareNamedItemConfig.
				case "columnmappings":
					item = new NamedItemListConfig<BareNamedItemConfig>(obj, xmlDoc.Name, "columnmapping", parseColumnMapping, null,
																		delegate() { return new BareNamedItemConfig("Title", "columnid"); });
					configVal = "columnmappings";
					break;
				default: //we didn't find what we're looking for
					item = null;
					configVal = null;
					break;
			}

			//if we have an object, we're good - there are some configuration items that we didn't find, so allow so we have need the ability for it to be null
			if (item != null)
			{
				// The fragment is parsed before it is stored, so readers of "columnmappings"
				// always see a filled list.
				item.parseFrag(xmlDoc); //parse the rest of the node
				obj.setConfigurationValue(configVal, item); //add the item to our configuration
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike parseColumn, this accepts no "displayname" or "fullrow" field. Unknown names
		/// return false.
		/// </summary>
		private static bool parseColumnMapping(string name, string val, BareNamedItemConfig obj, object parent)
		{
			switch (name) //depending on the name of the field we have to do different things
			{
				case "columnid":
				case "content":
				case "sortcolumn":
					obj.setConfigurationValue(name, val);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Only "expandedtable" is recognised. Any other attribute returns false so the caller can
		/// handle it.
		/// </summary>
		private static bool parseExpandedNodeMappingConfigAttributes(string name, string value, SimpleConfigItem obj)
		{
			switch (name)
			{
				case "expandedtable":
					obj.setConfigurationValue(name, value);
					return true;
			}
			return false;
		}
	}
}
