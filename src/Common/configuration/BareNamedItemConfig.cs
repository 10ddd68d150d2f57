/*
 * A named-item config whose parameterless form hands "default" and "id" to the base, while the
 * other constructor forwards caller values.
 */
namespace Common.configuration { 
    public class BareNamedItemConfig : NamedItemConfig {
        public BareNamedItemConfig() : base("default", "id") { }
        public BareNamedItemConfig(string defaultId, string listItemNameProperty) 
            : base(defaultId, listItemNameProperty) { }
    }
}
