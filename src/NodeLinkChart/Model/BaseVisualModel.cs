/*
 * Keyed property bag for one visual element type. Only names in the supported or complex lists may
 * be stored, values load from a configuration item, and a lookup that misses falls back along the
 * DefaultValues chain. Simple properties are read straight from configuration, while complex ones
 * are built by the optional loader delegate.
 */
using System.Collections.Generic;
using Common.configuration;

namespace NodeLinkChart.Model
{
    public class BaseVisualModel
    {
        /// <summary>
        /// Builds one complex property from configuration. Returning null means nothing is stored
        /// for that name.
        /// </summary>
        public delegate object ComplexPropertyLoader(string property, IConfigurationItem itemConfig);

        private ComplexPropertyLoader _loader;

        public BaseVisualModel(string type, BaseChartVisualModel model, BaseVisualModel defaultValues, List<string> propertySet)
        {
            Type = type;
            Model = model;
            DefaultValues = defaultValues;
            SupportedProperties = propertySet;
            ComplexProperties = new List<string>();
            _loader = null;
        }
        /// <summary>
        /// Runs the basic constructor first so that ComplexProperties exists before the complex
        /// names are appended.
        /// </summary>
        public BaseVisualModel(string type, BaseChartVisualModel model, BaseVisualModel defaultValues, List<string> propertySet,
                               List<string> complexPropertySet, ComplexPropertyLoader loader)
            : this(type, model, defaultValues, propertySet)
        {
            ComplexProperties.AddRange(complexPropertySet);
            _loader = loader;
        }
        public string Type
        {
            get;
            private set;
        }
        public BaseChartVisualModel Model
        {
            get;
            private set;
        }
        public BaseVisualModel DefaultValues
        {
            get;
            private set;
        }
        public List<string> SupportedProperties
        {
            get;
            private set;
        }
        public List<string> ComplexProperties
        {
            get;
            private set;
        }

        private Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// A miss in this instance recurses into DefaultValues, so the first level of the chain
        /// that holds the name wins. The cast throws InvalidCastException when the stored value is
        /// not a T.
        /// </summary>
        public bool getPropertyValue<T>(string propertyName, out T obj)
        {
            obj = default(T);
            object ret;
            if (!properties.TryGetValue(propertyName, out ret))
            {
                if (DefaultValues != null)
                {
                    return DefaultValues.getPropertyValue(propertyName, out obj);
                }
                return false;
            }
            obj = (T)ret;
            return true;
        }
        public virtual void loadProperties(IConfigurationItem itemConfig)
        {
            // Only names present in the configuration are written, so absent names keep any
            // earlier value or still fall back to the defaults.
            foreach (var entry in SupportedProperties)
            {
                object val;
                if (itemConfig.getConfigurationValue<object>(entry, out val))
                {
                    properties[entry] = val;
                }
            }
            // Without a loader, complex names are never loaded here, though setPropertyValue still
            // accepts them.
            if (_loader != null)
            {
                foreach (var entry in ComplexProperties)
                {
                    var obj = _loader(entry, itemConfig);
                    // A null result leaves any earlier value for that name in place.
                    if (obj != null)
                    {
                        properties[entry] = obj;
                    }
                }
            }
        }

        public void setPropertyValue(string propertyName, object obj)
        {
            // A name outside both lists is only reported on the console, and its value is dropped.
            if (SupportedProperties.Contains(propertyName) || ComplexProperties.Contains(propertyName))
            {
                properties[propertyName] = obj;
            }
            else
            {
                System.Console.Out.WriteLine("Attempting to set a prohibited visual model attribute: '"+propertyName+"'");
            }
        }

    }
}
