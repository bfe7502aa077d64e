/*
 * AutoCAD calls this class when the assembly loads. Initialize subscribes to ribbon palette
 * creation, so the ribbon tab is built on each workspace load or palette activation. It also
 * attaches a CommandWillStart handler to the active drawing and to each drawing activated later,
 * and uses TorviRoGV.DocumentsActivated so each drawing name is hooked only once. A CLOSE command
 * or a destroyed drawing hides the viewer palette when only one drawing is open. LoadViewPalette
 * creates the palette set on its first call and only toggles its visibility afterwards.
 */
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;
using System.Windows;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;

using AcColor = Autodesk.AutoCAD.Colors.Color;
using IndexedColor = Autodesk.AutoCAD.Colors.ColorMethod;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using acApplication = Autodesk.AutoCAD.ApplicationServices.Application;

using ceApp = Autodesk.AutoCAD.ApplicationServices.Application;
using acad_app = Autodesk.AutoCAD.ApplicationServices.Application;
using ceDocument = Autodesk.AutoCAD.ApplicationServices.Document;
using DocumentCollection = Autodesk.AutoCAD.ApplicationServices.DocumentCollection;
using Autodesk.Windows;

namespace TorviRo.XDATAo1
{
    public class lrcsAutoAppLoader : IExtensionApplication
    {
        #region Private Fields

        /// <summary>
        /// The single shared viewer palette set. It stays null until the first LoadViewPalette
        /// call.
        /// </summary>
        public static PaletteSet _psXDATAViewer;

        //*********************************************
        // windows

        private static XdataView _XDATAView;

        #endregion Private Fields

        public lrcsAutoAppLoader()
        {
        }

        /// <summary>
        /// Every exception is swallowed so that loading the add-in does not fail.
        /// </summary>
        void IExtensionApplication.Initialize()
        {
            try
            {
                TorviRoGV.DocumentsActivated.Clear();
                DocumentCollection acDocMgr = Application.DocumentManager;

                RibbonServices.RibbonPaletteSetCreated += RibbonServices_RibbonPaletteSetCreated;

                acDocMgr.DocumentToBeDestroyed += new DocumentCollectionEventHandler(callback_DocumentTobeDestroyed);
                // The drawing already active at load time is hooked directly, since the
                // DocumentActivated subscription below covers only later activations.
                AddEvents(acDocMgr.MdiActiveDocument);
                acDocMgr.DocumentActivated += (sender, e) => AddEvents(e.Document);
            }
            catch (System.Exception ex) { }
        }

        private void RibbonServices_RibbonPaletteSetCreated(object sender, EventArgs e)
        {
            (sender as RibbonPaletteSet).WorkspaceLoaded += RibbonPaletteSet_WorkspaceLoaded;
            (sender as RibbonPaletteSet).PaletteActivated += Ribbon_PaletteActivated;
        }

        /// <summary>
        /// LoadRibbon runs again on every palette activation and every workspace load.
        /// </summary>
        private void Ribbon_PaletteActivated(object sender, PaletteActivatedEventArgs e)
        {
            LoadRibbon();
        }

        private void RibbonPaletteSet_WorkspaceLoaded(object sender, EventArgs e)
        {
            LoadRibbon();
        }

        public void callback_DocumentTobeDestroyed(Object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                // a drawing opened again under this name gets its events again
                TorviRoGV.DocumentsActivated.Remove(e.Document.Name.ToUpper());
                // The count still includes the drawing being destroyed, so 1 means it is the last
                // one open.
                if (Application.DocumentManager.Count == 1)
                {
                    if (_psXDATAViewer != null)
                        _psXDATAViewer.Visible = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs only if the command count is above zero. Any exception from reading system
        /// variables or from TerrainView is ignored.
        /// </summary>
        public void Terminate()
        {
            if (TorviRoGV.iCommandIssued > 0)
            {
                try
                {
                    string sAcdaVer = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ACADVER");
                    string _sOnlineUser = "YOUR_ONLINE_USER_ID";
                    string _profileId = Application.GetSystemVariable("ONLINEUSERID") as string;
                    TerrainView tv = new TerrainView(_sOnlineUser, _profileId, "XDATAo1");
                    tv.Pingal(TorviRoGV.iCommandIssued, TorviRoGV.Email, sAcdaVer, "XDATAo1");
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Empty persistence handlers, so the palette saves and restores nothing of its own.
        /// </summary>
        private static void ps_Load(object sender, PalettePersistEventArgs e)
        { }

        private static void ps_Save(object sender, PalettePersistEventArgs e)
        { }

        //*********************************************
        // Hide palettes when the last drawing is closed

        private void HidePalettes()
        {
            // Called when CLOSE starts, so a count of 1 means the last drawing is closing.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Count == 1)
            {
                if (_psXDATAViewer != null)
                    _psXDATAViewer.Visible = false;
            }
        }

        /// <summary>
        /// Builds the palette on the first call, and on later calls only flips its visibility. The
        /// view is refreshed only when the palette is created, not on later toggles.
        /// </summary>
        public static void LoadViewPalette()
        {
            try
            {
                if (_psXDATAViewer != null)
                {
                    _psXDATAViewer.Visible = !_psXDATAViewer.Visible;
                    return;
                }

                // The fixed Guid identifies the palette set so AutoCAD can keep its layout between
                // sessions.
                _psXDATAViewer = new PaletteSet("[Evlelix]XDATAView",

                    new Guid("{990ED69D-04BF-4B12-9ED4-07FCF259714B}"));

                _psXDATAViewer.Size = new System.Drawing.Size(400, 600);

                // The palette can dock only to the left or right edge.
                _psXDATAViewer.DockEnabled = DockSides.Left | DockSides.Right;

                _psXDATAViewer.Load += new PalettePersistEventHandler(ps_Load);

                _psXDATAViewer.Save += new PalettePersistEventHandler(ps_Save);

                _XDATAView = new XdataView();

                _psXDATAViewer.AddVisual("PipingView", _XDATAView);

                _XDATAView.RefreshPallete();

                _psXDATAViewer.Visible = true;
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 4: " + ex.Message);
            }
        }

        /// <summary>
        /// Matches the global command name in any case.
        /// </summary>
        private void callback_CommandWillStart(Object o, CommandEventArgs e)
        {
            try
            {
                if (e.GlobalCommandName.Equals("CLOSE",

                    StringComparison.CurrentCultureIgnoreCase))
                {
                    HidePalettes();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null means no drawing is active and is ignored. Names are compared upper-cased, so
        /// "a.dwg" and "A.DWG" count as the same drawing.
        /// </summary>
        private void AddEvents(ceDocument doc)
        {
            if (doc == null)
                return;

            if (TorviRoGV.DocumentsActivated.Count > 0)
            {
                // check for existence in the list

                string sdocName = doc.Name.ToUpper();

                foreach (string item in TorviRoGV.DocumentsActivated)
                {
                    if (item.Equals(sdocName))
                    {
                        return;
                    }
                }
            }

            // The handler is attached before the name is recorded.
            doc.CommandWillStart += new CommandEventHandler(callback_CommandWillStart);

            // Added the document name to the list

            TorviRoGV.DocumentsActivated.Add(doc.Name.ToUpper());
        }

        /// <summary>
        /// Does nothing until both the ribbon palette set and its control exist. RibbonIsLoaded is
        /// set only after the tab has been built.
        /// </summary>
        public static void LoadRibbon()
        {
            if (Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet != null)
            {
                RibbonControl ribC = Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl;
                if (ribC != null)
                {
                    Ribbon ribbon = new Ribbon();
                    ribbon.CreateDCXDATAo1RibbonTab(ribC);
                    TorviRoGV.RibbonIsLoaded = true;
                }
            }
        }
    }
}
