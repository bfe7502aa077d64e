// Stand-in for AutoCAD's API: Autodesk.Windows (AdWindows), the ribbon's members that XDATAo1 calls. The ribbon
// is kept as data: nothing draws it.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; } = "";

        public string Name { get; set; } = "";

        public string Id { get; set; } = "";

        public string AutomationName
        {
            get { return Title; }
        }

        public bool IsVisible { get; set; } = true;

        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public List<object> Items { get; } = new List<object>();
    }

    public class RibbonButton
    {
        public Orientation Orientation { get; set; }

        public string Text { get; set; } = "";

        public object ToolTip { get; set; }

        public RibbonItemSize Size { get; set; }

        public ImageSource LargeImage { get; set; }

        public bool ShowText { get; set; }

        public object CommandParameter { get; set; }

        public ICommand CommandHandler { get; set; }
    }

    // Free of WPF types: XDATAo1 makes one in a static field.
    public class RibbonLabel
    {
        public string Text { get; set; } = "";
    }
}
