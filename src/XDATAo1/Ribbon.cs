/*
 * Builds a custom AutoCAD ribbon tab whose panel holds two large command buttons and a shared
 * version text box, and turns button clicks into command-line input. CreateDCXDATAo1RibbonTab
 * first looks for a tab with the same automation name and, if it finds one, shows it instead of
 * adding a second tab. Otherwise it puts the buttons into a panel source, attaches the panel to a
 * new tab and sets the shared loaded flag. Each button stores its command string in
 * CommandParameter, and ButtonCmdHandler cancels any running commands before sending that string
 * to the active document.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;

namespace TorviRo.XDATAo1
{
    internal class Ribbon
    {
        private RibbonPanel _ViewPanel;
        private RibbonTab _ViewTab;
        private RibbonControl _ribbonControl;
        private RibbonPanelSource _srcPanelConnect;

        /// <summary>
        /// Loads a PNG from the assembly's manifest resources by its full resource name; any
        /// failure, including a missing resource, returns null, so the button is built without an
        /// image.
        /// </summary>
        private BitmapSource GetEmbeddedImage(String name)
        {
            try
            {
                return BitmapFrame.Create(Assembly.GetExecutingAssembly().
                                          GetManifestResourceStream(name));
            }
            catch
            {
                return null;
            }
        }

        internal void CreateDCXDATAo1RibbonTab(RibbonControl ribbonControl)
        {
            try
            {
                _ribbonControl = ribbonControl;

                _ViewTab = new RibbonTab();
                _ViewTab.Title = "XDATAo1";
                _ViewTab.Name = "XDATAo1Tab";
                _ViewTab.Id = "XDATAo1Tab";

                // The match is on AutomationName, ignoring case, so a repeated call only makes the
                // loaded tab visible and returns without adding a duplicate; the tab object built
                // above is then left unused.
                bool oExist = false;
                foreach (Autodesk.Windows.RibbonTab ribbonTab in _ribbonControl.Tabs)
                {
                    if (ribbonTab.AutomationName.Equals("XDATAo1", StringComparison.CurrentCultureIgnoreCase))
                    {
                        oExist = true;
                        ribbonTab.IsVisible = true;
                        break;
                    }
                }
                if (oExist)
                    return;

                _ViewPanel = new Autodesk.Windows.RibbonPanel();
                _srcPanelConnect = new RibbonPanelSource();

                //Add XDATAo1 command button
                RibbonButton cmdButton = new RibbonButton();
                cmdButton.Orientation = System.Windows.Controls.Orientation.Vertical;
                cmdButton.Text = "XDATAo1";
                cmdButton.ToolTip = "Add, Modify and View XDATA";
                cmdButton.Size = RibbonItemSize.Large;
                cmdButton.LargeImage = GetEmbeddedImage("TorviRo.Image.view.png");
                cmdButton.ShowText = true;
                // The trailing space ends the command as Enter would once the string reaches the
                // command line.
                cmdButton.CommandParameter = "._TorviRo ";
                cmdButton.CommandHandler = new ButtonCmdHandler();
                _srcPanelConnect.Items.Add(cmdButton);


                //Add Help command button
                RibbonButton cmdButton3 = new RibbonButton();
                cmdButton3.Orientation = System.Windows.Controls.Orientation.Vertical;
                cmdButton3.Text = "Help";
                cmdButton3.ToolTip = "";
                cmdButton3.Size = RibbonItemSize.Large;
                cmdButton3.LargeImage = GetEmbeddedImage("TorviRo.XDATAo1.Help.png");
                cmdButton3.ShowText = true;
                cmdButton3.CommandParameter = "._TorviRoHelp ";
                cmdButton3.CommandHandler = new ButtonCmdHandler();
                _srcPanelConnect.Items.Add(cmdButton3);

                // The "-A" suffix is added only when isquazi is set; the text box is the shared
                // instance held in TorviRoGV, so every caller sees the same label.
                TorviRoGV.textbox.Text = TerrainView.CurrentVersion("XDATAo1") + (TorviRoGV.isquazi ?"-A":"");
                _srcPanelConnect.Items.Add(TorviRoGV.textbox);

                _ViewPanel.Source = _srcPanelConnect;
                _ribbonControl.Tabs.Add(_ViewTab);
                _ViewTab.Panels.Add(_ViewPanel);

                // The flag is set only after the tab and panel are added; exceptions are
                // swallowed, so a failure leaves the flag unchanged and no error reaches the
                // caller.
                TorviRoGV.RibbonIsLoaded = true;
            }
            catch (System.Exception)
            {
            }
        }
    }

    public class ButtonCmdHandler : System.Windows.Input.ICommand
    {
        public bool CanExecute(Object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
        public void Execute(Object parameter)
        {
            if (parameter is RibbonButton)
            {
                string tmpCmdNames = "";
                // CMDNAMES lists the active commands, with transparent ones joined by apostrophes;
                // one Ctrl+C (\x0003) is queued per entry, so "LINE'ZOOM" gives two cancels and an
                // empty value gives none.
                String tmpCmdEcho =(string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDNAMES");
                if (tmpCmdEcho.Length > 0)
                {
                    String[] tmpCmdList = tmpCmdEcho.Split(new Char[1] { '\'' });
                    for (int i = 0; i < tmpCmdList.Length; i++)
                    {
                        tmpCmdNames += "\x0003";
                    }
                }
                var btn = parameter as RibbonButton;
                // Nothing is sent when no document is active; the cancels and the command go out
                // as one string that activates the document without echoing.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.SendStringToExecute(tmpCmdNames + btn.CommandParameter?.ToString(), true, false, false);
            }
        }
    }
}
