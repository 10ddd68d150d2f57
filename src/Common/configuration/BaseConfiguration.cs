using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Common.configuration
{
    /// <summary>
    /// A whole configuration document: root settings of its own plus one configuration item per
    /// section. Each update parses into the sections already held, raises ConfigUpdated with the
    /// names that changed, then clears the update marks so the next update reports only its own.
    /// </summary>
    public abstract class BaseConfiguration : BaseConfigurationItem, IConfiguration
    {
        private Dictionary<string, IConfigurationItem> items = new Dictionary<string, IConfigurationItem>();

        public event EventHandler<ConfigUpdatedEventArgs> ConfigUpdated;

        public Dictionary<string, IConfigurationItem> getConfigurationItems() { return items; }

        public void loadConfiguration(string xml)
        {
            clearConfiguration();
            updateConfiguration(xml);
        }

        public void loadConfiguration(XmlTextReader xmlDoc)
        {
            clearConfiguration();
            updateConfiguration(xmlDoc);
        }

        public void updateConfiguration(string xml)
        {
            updateConfiguration(new XmlTextReader(new StringReader(xml)));
        }

        /// <summary>
        /// The names are the root's own updated settings followed by each section with updates.
        /// </summary>
        public void updateConfiguration(XmlTextReader xmlDoc)
        {
            parseFrag(xmlDoc);

            List<string> changed = new List<string>(getUpdates());
            foreach (KeyValuePair<string, IConfigurationItem> item in items)
            {
                if (item.Value.hasUpdates() && !changed.Contains(item.Key))
                    changed.Add(item.Key);
            }

            if (ConfigUpdated != null)
                ConfigUpdated(this, new ConfigUpdatedEventArgs(changed));

            clearUpdates();
        }

        /// <summary>
        /// Clears the root settings and every section, then forgets the sections, so the next
        /// update starts new ones.
        /// </summary>
        public override void clearConfiguration()
        {
            base.clearConfiguration();
            foreach (IConfigurationItem item in items.Values)
                item.clearConfiguration();
            items.Clear();
        }

        /// <summary>
        /// Clears the update marks of the root, of every section and of every item nested in them.
        /// </summary>
        public override void clearUpdates()
        {
            base.clearUpdates();
            foreach (IConfigurationItem item in items.Values)
                clearUpdates(item);
        }

        private static void clearUpdates(IConfigurationItem item)
        {
            item.clearUpdates();
            foreach (object value in item.getProperties().Values)
            {
                IConfigurationItem nested = value as IConfigurationItem;
                if (nested != null)
                    clearUpdates(nested);
            }
        }
    }
}
