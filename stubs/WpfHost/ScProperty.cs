// Stand-in for the host program's named application property, which can't be had here: it keeps
// the name and the value that the hosted control publishes.
namespace Bloomberg.SmartClient.ClientServices.ApplicationProperties
{
    public class ScProperty
    {
        public ScProperty(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Value { get; set; }
    }
}
