/*
 * Registers three AutoCAD commands. The main command runs a license check through a TerrainView
 * instance and loads the palette only when the check passes, storing the results in shared
 * TorviRoGV state. The ribbon command loads the ribbon without that check, and the help command
 * opens a web page.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using System.Windows.Controls;
using Autodesk.AutoCAD.EditorInput;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

using TorviRo;
using System.Diagnostics;
using Autodesk.AutoCAD.Windows;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Microsoft.Win32;
using Autodesk.AutoCAD.LayerManager;
using System.Windows.Media.TextFormatting;
using Color = Autodesk.AutoCAD.Colors.Color;



namespace TorviRo.XDATAo1
{
    public class lrcsCommands
    {
        #region CLASS VARIABLES

        private static string _ArcId = "YOUR_APP_ID";
        private static bool bMessgeDisplayed = false;

        /// <summary>
        /// Static fields are initialized before any instance, so UserId, though declared below,
        /// already holds the ONLINEUSERID value when this initializer runs.
        /// </summary>
        private TerrainView dlg = new TerrainView(_ArcId, UserId, TorviRoGV._ProductName);

        private static string UserId = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ONLINEUSERID") as string;

        #endregion CLASS VARIABLES

        /// <summary>
        /// Copies the check's results from dlg into TorviRoGV, reports on the command line which
        /// license message applies, and writes version text into the shared textbox; it is reached
        /// only after a passed check.
        /// </summary>
        private void SetData()
        {
            TorviRoGV.Email = dlg.Barried();
            TorviRoGV.isquazi = false;
            TorviRoGV.LicMessage = dlg.LicMessage();
            TorviRoGV.CurrentVersion = dlg.GetCurrentVersion();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            TorviRoGV.isquazi = dlg.IsQuazi();
            if (TorviRoGV.isquazi == true)
            {
                ed.WriteMessage("\n" + TorviRoGV._ProductName + " license verified: Valid Autodesk App Store License");

            }
            else
            {
                ed.WriteMessage("\n" + TorviRoGV._ProductName + " license verified: Valid VELRENIA License " + TorviRoGV.Email + " " + TorviRoGV.LicMessage);
            }

            TorviRoGV.textbox.Text = TerrainView.CurrentVersion(TorviRoGV._ProductName) + "[" + dlg.RetX() + "]";

            
        }
        /// <summary>
        /// Three outcomes. The async check passes: SetData runs and the result is true. It fails
        /// but IsQuazi is true: the RetX text is shown and false returned with no dialog. Otherwise
        /// a fresh TerrainView is shown modally, and only a true dialog result counts. Any
        /// exception gives false with no message.
        /// </summary>
        async Task<bool> IsTerainAsync()
        {
            try
            {
                if (await dlg.IsTerraineXAsync())
                {

                    SetData();
                    return true;
                }
                else if (dlg.IsQuazi())
                {

                    TorviRoGV.DisplayMessage(dlg.RetX());
                    return false;
                }
                else
                {
                    // Replaces the instance used above, so the dialog starts fresh and later calls
                    // use this one.
                    dlg = new TerrainView(_ArcId, UserId, TorviRoGV._ProductName);
                    if (dlg.ShowDialog() == true)
                    {
                        SetData();
                        return true;
                    }
                    return false;
                }




            }
            catch
            {
                return false;
            }
        }


        [Autodesk.AutoCAD.Runtime.CommandMethod("TorviRo")]
        public async void VelreniaXdataView()
        {
            try
            {
                // Because the command method is async void, this try is the only handler for
                // errors raised after the await.
                if (await IsTerainAsync() == true)
                {  
                    // The counter rises only when the check passes.
                    TorviRoGV.iCommandIssued++;
                    lrcsAutoAppLoader.LoadViewPalette();

                }



            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 1: " + ex.Message);

            }



        }



        [Autodesk.AutoCAD.Runtime.CommandMethod("TorviRoRibbon")]
        public async void TorviRoRibbon()
        {
            try
            {


                // No license check here; the counter rises on every call.
                TorviRoGV.iCommandIssued++;
                lrcsAutoAppLoader.LoadRibbon();


            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 2: " + ex.Message);

            }



        }


        [Autodesk.AutoCAD.Runtime.CommandMethod("TorviRoHelp")]
        public async void TorviRoHelp()
        {
            try
            {

                try
                {


                    // UseShellExecute lets the operating system open the address in the default
                    // browser. Without it, Process.Start treats the address as a program to run.
                    var processStartInfo = new ProcessStartInfo
                    {
                        FileName = "https://www.vendor-help.example/xdatao1help",
                        UseShellExecute = true
                    };

                    Process.Start(processStartInfo);
                }
                catch (System.Exception ex)
                {
                    TorviRoGV.DisplayMessage("Error : 161" + ex.Message);

                }


            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 2: " + ex.Message);

            }



        }

    }

}
