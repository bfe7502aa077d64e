/*
 * Bundles an application name with a set of property names and a list of checkable Topic rows.
 */
using System.Collections.Generic;

namespace TorviRo.XDATAo1
{
    public class ExportedData
    {
        public string ApplicationName { get; set; } = "";
        public HashSet<string> PropNames { get; set; } = new HashSet<string>();
        public List<Topic> PropTopics { get; set; } = new List<Topic>();
    }
}
