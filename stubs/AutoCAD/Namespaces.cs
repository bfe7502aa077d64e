// Stand-in for AutoCAD's API: namespaces that XDATAo1 imports and calls nothing from, one empty type each.
namespace Autodesk.AutoCAD.GraphicsInterface
{
    public class Drawable
    {
    }
}

namespace Autodesk.AutoCAD.LayerManager
{
    public class LayerFilter
    {
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
    }
}

namespace Autodesk.AutoCAD.Internal.PropertyInspector
{
    public interface IPropertySource
    {
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    public class PlotSettingsValidator
    {
    }
}
