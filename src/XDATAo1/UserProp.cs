/*
 * One XDATA row: its application, key, value text and DataTypes kind, the owning object's ObjectId
 * and, for point rows, the point itself.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace TorviRo.XDATAo1
{
    public class UserProp
    {
        public string ApplicationName { get; set; } = "";
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";
        public DataTypes _Type { get; set; }
        public ObjectId ID { get; set; }
        public Point3d PT { get; set; }
    }
}
