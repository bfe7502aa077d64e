/*
 * One object's XDATA rows, with its application name, its name and its ObjectId.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace TorviRo.XDATAo1
{
    public class XDATAEnity
    {
        public string ApplicationName { get; set; } = "";
        public string Name { get; set; } = "";
        public ObjectId ID { get; set; }
        public List<UserProp> GridProperties { get; set; } = new List<UserProp>();
    }
}
