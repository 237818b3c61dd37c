/*
 * Pairs an id with a display name, which ToString returns.
 */
using Newtonsoft.Json;

namespace LORVINOR.VsxDriver
{
    public class ItemTuple
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }

        public ItemTuple()
        {

        }
        /// <summary>
        /// Json.NET fills the internal setters through this constructor, matching parameter names
        /// to JSON properties.
        /// </summary>
        [JsonConstructor]
        public ItemTuple(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
