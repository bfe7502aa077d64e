/*
 * Two attributes pass their resource id straight through as the display name and the category,
 * because GetMessageFromResource returns its argument unchanged, so the text given is exactly the
 * text that is shown.
 */
using Autodesk.AutoCAD.Internal.PropertyInspector;

namespace TorviRo.XDATAo1
{
    public class LocalizedDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string resourceId)
            : base(GetMessageFromResource(resourceId)) { }

        private static string GetMessageFromResource(string resourceId)
        {
            return resourceId;
        }
    }

    public class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        public LocalizedCategoryAttribute(string resourceId)
            : base(GetMessageFromResource(resourceId)) { }

        private static string GetMessageFromResource(string resourceId)
        {
            return resourceId;
        }
    }
}
