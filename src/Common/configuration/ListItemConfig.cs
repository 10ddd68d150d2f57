/*
 * A list-item config that gives each instance a sequential id from a static counter and returns it
 * as a string.
 */
namespace Common.configuration { 
    public class ListItemConfig : NamedItemConfig {
        private static int index = 0;
        private int _id;
        public ListItemConfig() : base(null, null) { _id = index++; }

        public override string getId() { return _id.ToString(); }
    }
}
