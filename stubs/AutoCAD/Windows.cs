// Stand-in for AutoCAD's API: Autodesk.AutoCAD.Windows and Autodesk.AutoCAD.Ribbon, the members that XDATAo1
// calls, and RibbonServices.CreateRibbonPaletteSet for the host's side. A palette set shows its visual in a
// plain WPF window.
using System;
using System.Windows;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides
    {
        None = 0,
        Left = 4096,
        Right = 8192,
        Top = 16384,
        Bottom = 32768
    }

    public class PalettePersistEventArgs : EventArgs
    {
    }

    public delegate void PalettePersistEventHandler(object sender, PalettePersistEventArgs e);

    public class PaletteActivatedEventArgs : EventArgs
    {
    }

    public delegate void PaletteActivatedEventHandler(object sender, PaletteActivatedEventArgs e);

    public class PaletteSet
    {
        private readonly Window _window = new Window();

        /// <summary>
        /// The tool id is ignored here.
        /// </summary>
        public PaletteSet(string name, Guid toolId)
        {
            _window.Title = name;
            // Closing the window hides the palette set, as AutoCAD's close button does.
            _window.Closing += (sender, e) =>
            {
                e.Cancel = true;
                _window.Hide();
            };
        }

        /// <summary>
        /// Load and Save are never raised here, so no palette settings are kept between sessions.
        /// </summary>
        public event PalettePersistEventHandler Load;

        public event PalettePersistEventHandler Save;

        public System.Drawing.Size Size
        {
            get { return new System.Drawing.Size((int)_window.Width, (int)_window.Height); }
            set
            {
                _window.Width = value.Width;
                _window.Height = value.Height;
            }
        }

        /// <summary>
        /// The value is only stored: the window never docks.
        /// </summary>
        public DockSides DockEnabled { get; set; }

        public bool Visible
        {
            get { return _window.IsVisible; }
            set
            {
                if (value)
                {
                    _window.Show();
                }
                else
                {
                    _window.Hide();
                }
            }
        }

        /// <summary>
        /// AutoCAD adds a named tab for each visual; here the name is ignored and each call
        /// replaces the window's content.
        /// </summary>
        public void AddVisual(string name, System.Windows.Media.Visual control)
        {
            _window.Content = control;
        }
    }

    // A plain dialog that asks for a colour index from 1 to 255.
    public class ColorDialog
    {
        public Color Color { get; private set; }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                System.Windows.Forms.NumericUpDown index = new System.Windows.Forms.NumericUpDown();
                index.Minimum = 1;
                index.Maximum = 255;
                index.Value = 1;
                index.Dock = System.Windows.Forms.DockStyle.Top;
                System.Windows.Forms.Button ok = new System.Windows.Forms.Button();
                ok.Text = "OK";
                ok.DialogResult = System.Windows.Forms.DialogResult.OK;
                ok.Dock = System.Windows.Forms.DockStyle.Bottom;
                form.Text = "Select Color (index 1 to 255)";
                form.Controls.Add(index);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                System.Windows.Forms.DialogResult result = form.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    Color = new Color(ColorMethod.ByAci, (short)index.Value);
                }
                return result;
            }
        }
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public class RibbonPaletteSet
    {
        internal RibbonPaletteSet()
        {
        }

        public RibbonControl RibbonControl { get; } = new RibbonControl();

        public event EventHandler WorkspaceLoaded;

        /// <summary>
        /// This event is never raised here.
        /// </summary>
        public event PaletteActivatedEventHandler PaletteActivated;

        internal void LoadWorkspace()
        {
            if (WorkspaceLoaded != null)
            {
                WorkspaceLoaded(this, EventArgs.Empty);
            }
        }
    }

    public static class RibbonServices
    {
        public static event EventHandler RibbonPaletteSetCreated;

        public static RibbonPaletteSet RibbonPaletteSet { get; private set; }

        // For the host's side: makes the ribbon, then loads its workspace.
        public static void CreateRibbonPaletteSet()
        {
            RibbonPaletteSet = new RibbonPaletteSet();
            if (RibbonPaletteSetCreated != null)
            {
                RibbonPaletteSetCreated(RibbonPaletteSet, EventArgs.Empty);
            }
            RibbonPaletteSet.LoadWorkspace();
        }
    }
}
