using System.Windows;
using System.Xml;
using Common.configuration;

namespace NodeLinkChart.configuration.ClusterChart
{
	/// <summary>
	/// Configuration for the extra columns shown when a node is expanded. Child elements go through
	/// parseExpandedNodeConfigChildren and attributes go through parseExpandedNodeConfigAttributes.
	/// </summary>
	public class ExpandedNodeConfig : SimpleConfigItem
	{
		//constructor
		public ExpandedNodeConfig(string root)
			: base(root, parseExpandedNodeConfigChildren, parseExpandedNodeConfigAttributes)
		{
		}

		//parse children xml nodes
		private static bool parseExpandedNodeConfigChildren(XmlTextReader xmlDoc, SimpleConfigItem obj)
		{
			// Returning false tells the base parser that this element was not handled here.
			IConfigurationItem item;
			string configVal;
			//depending on what child element name is we need to create something different
			switch (xmlDoc.Name)
			{
				case "expandedcolumns":
					// Each "column" element becomes a BareNamedItemConfig, and its fields are read
					// by parseColumn.
					item = new NamedItemListConfig<BareNamedItemConfig>(obj, xmlDoc.Name, "column", parseColumn, null,
																		delegate() { return new BareNamedItemConfig("Title", "columnid"); });
					configVal = "expandedcolumns";
					break;
				default: //we didn't find what we're looking for
					item = null;
					configVal = null;
					break;
			}

			//if we have an object, we're good - there are some configuration items that we didn't find, so allow so we have need the ability for it to be null
			if (item != null)
			{
				// The list must parse its own fragment before it is stored, so that it is stored
				// fully populated.
				item.parseFrag(xmlDoc); //parse the rest of the node
				obj.setConfigurationValue(configVal, item); //add the item to our configuration
				return true;
			}
			return false;
		}

		/// <summary>
		/// Text fields are stored as given. "fullrow" is stored as a bool and falls back to false
		/// when it can't be parsed. Unknown fields return false.
		/// </summary>
		private static bool parseColumn(string name, string val, BareNamedItemConfig obj, object parent)
		{
			switch (name) //depending on the name of the field we have to do different things
			{
				case "columnid":
				case "displayname":
				case "content":
				case "sortcolumn":
					obj.setConfigurationValue(name, val);
					return true;
				case "fullrow":
					obj.setConfigurationValue(name, ConfigUtilities.parseBoolean(val, false));
					return true;
			}
			return false;
		}

		/// <summary>
		/// Only "expandedtable" is accepted as an attribute. Any other attribute name returns
		/// false.
		/// </summary>
		private static bool parseExpandedNodeConfigAttributes(string name, string value, SimpleConfigItem obj)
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
