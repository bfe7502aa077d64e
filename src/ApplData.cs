/*
 * Keeps the add-in's shared state in static fields and offers helpers that its windows and loader
 * use: per-user registry reads and writes under one fixed settings key, modal message and confirm
 * dialogs, loading an image from the assembly's manifest resources, and reading an object's
 * extended data. GetUserXData walks an object's XData in order. It remembers the last registered
 * application name it has seen and stamps that name onto each value that follows, so every value
 * belongs to the application group it sits under. AddString turns each value's text into a key and
 * a value. GetAllXDATAApps then regroups the collected properties into one entity per application
 * name.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using System.Windows;

using Dtp = Autodesk.AutoCAD.PlottingServices.PlotSettingsValidator;
using Plt = Autodesk.AutoCAD.PlottingServices;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using TorviRo.XDATAo1;

namespace TorviRo
{
    internal static class TorviRoGV 
    {
        /// <summary>
        /// Upper-cased names of drawings that already have a CommandWillStart handler attached. The
        /// loader clears this list on Initialize and removes a name when its drawing is destroyed,
        /// so the same drawing is never hooked twice.
        /// </summary>
        internal static List<string> DocumentsActivated = new List<string>();
        /// <summary>
        /// CreateSubKey opens the key or creates it if missing, so the first write of a section
        /// also creates it. The section is appended as the last path segment, so "FilePath" becomes
        /// ...\Settings\FilePath, and the value is always stored as a string.
        /// </summary>
        public static void WriteToRegistry(string csSection, string csKey, string csValue)
        {
            Microsoft.Win32.RegistryKey rkHkcuReg;
            rkHkcuReg = Microsoft.Win32.Registry.CurrentUser;
            rkHkcuReg.CreateSubKey("SOFTWARE\\VELRENIA Software Solutions LLC\\XDATAo1\\Settings\\" + csSection).SetValue(csKey, csValue, Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// Returns true only when a non-empty string is found. The "" default passed to GetValue
        /// means a missing value reads as empty, and both cases return false.
        /// </summary>
        public static bool ReadFromRegistry(string csSection, string csKey, ref string csValue)
        {
            string csSubkey;
            csSubkey = "HKEY_CURRENT_USER\\SOFTWARE\\VELRENIA Software Solutions LLC\\XDATAo1\\Settings\\" + csSection;
            csValue = (string)Microsoft.Win32.Registry.GetValue(csSubkey, csKey, "");

            // Registry.GetValue returns null when the key path itself is absent. csValue is reset
            // to "" so callers can still use the string.
            if (csValue == null)
            {
                csValue = "";
                return false;
            }
            // An empty result covers a missing value under an existing key (the "" default) as
            // well as a value stored empty.
            if (csValue.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Terminate in the loader calls TerrainView only when this count is above zero.
        /// </summary>
        internal static int iCommandIssued = 0;
        internal static bool isquazi = false;
        /// <summary>
        /// Set to true by LoadRibbon once the ribbon tab has been built.
        /// </summary>
        internal static bool RibbonIsLoaded = false;
        internal static bool bAdeskAppVersion = true;
        internal static string _UserId = "";
        internal static string _ProductName = "XDATAo1";
        internal static string Email = "";

        internal static string LicMessage = "";
        internal static string CurrentVersion = "2025-06-09";

        /// <summary>
        /// The name is a manifest resource name, such as "TorviRo.XDATAo1.XDATAo1.jpg" in
        /// ExportExcelView. Any exception while finding or decoding the stream is swallowed and
        /// null is returned, so callers must accept a null image.
        /// </summary>
        internal static System.Windows.Media.Imaging.BitmapSource GetEmbeddedImage(string name)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (name != null && assembly != null)
                {
                    return BitmapFrame.Create(
                        assembly.GetManifestResourceStream(name));
                }

            }
            catch
            {
            }
            return null;
        }

        internal static Autodesk.Windows.RibbonLabel textbox = new Autodesk.Windows.RibbonLabel();

        internal static bool m_bExactPoint = false;
        /// <summary>
        /// Blocks until the user closes the dialog.
        /// </summary>
        internal static void DisplayMessage(string s)
        {
            MessageView mess = new MessageView(s);
            mess.ShowDialog();
        }

        /// <summary>
        /// Returns true only if the dialog's OK is true after it closes. Closing it any other way
        /// gives false.
        /// </summary>
        internal static bool AskMessage(string s)
        {
            MessageConfirmView mconf = new MessageConfirmView(s);
            mconf.ShowDialog();
            if (mconf.OK == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts with a backslash because callers append it to the roaming AppData folder by
        /// string concatenation. The file holds one "name=1" or "name=0" line per export column.
        /// </summary>
        internal static string PropFilePath = @"\MDCSoftSol\XDATAo1\Properties.txt";

        internal static string LicType = "HACKED";

        /// <summary>
        /// Builds one entity per application name, each with the source ID and only the properties
        /// whose ApplicationName matches exactly. Results are appended to the caller's list.
        /// Example: names {A, B} and properties A:x, B:y, A:z give two entities, A with x and z,
        /// and B with y. The source Name is not copied.
        /// </summary>
        internal static void GetAllXDATAApps(HashSet<string> appnames, XDATAEnity xde,
            ref List<XDATAEnity> allXdataApps)
        {
            foreach (string item in appnames)
            {
                XDATAEnity xde_temp = new XDATAEnity();

                xde_temp.ApplicationName = item;
                xde_temp.ID = xde.ID;
                foreach (UserProp prop in xde.GridProperties)
                {
                    if (prop.ApplicationName.Equals(item))
                    {
                        xde_temp.GridProperties.Add(prop);
                    }
                }

                allXdataApps.Add(xde_temp);
            }
        }

        /// <summary>
        /// s2 is the value text split at its first '='. Two parts form key and value, e.g.
        /// "Size=10" gives key "Size" and value "10". One part is stored under the key "-".
        /// </summary>
        private static void AddString(string[] s2, DBObject obj,
            ref XDATAEnity xde, ref UserProp prop)
        {
            if (s2.Length == 2)
            {
                prop.Key = s2[0];
                // Fills in a blank Name with the object's class name without "AcDb", e.g.
                // "AcDbLine" becomes "Line". xde.Name must not be null here.
                if (xde.Name.Trim().Length == 0)
                {
                    xde.Name = obj.ObjectId.ObjectClass.Name.Replace("AcDb", "");
                }

                // A PnPClassName key, matched in any case, replaces the entity name with its
                // value.
                if (prop.Key.Equals("PnPClassName", StringComparison.OrdinalIgnoreCase))
                {
                    xde.Name = s2[1];
                }
                prop.Value = s2[1];
            }
            else if (s2.Length == 1)
            {
                // A value with no '=' always resets Name to the class name, even over one set
                // earlier from PnPClassName.
                xde.Name = obj.ObjectId.ObjectClass.Name.Replace("AcDb", "");
                prop.Key = "-";
                prop.Value = s2[0];
            }
        }

        /// <summary>
        /// Returns true with nothing added when the object has no XData. It returns false only when
        /// something outside the per-value loop throws, and by then some properties may already
        /// have been added. Each property goes both into the shared GridProperties list and into
        /// the entity's own list.
        /// </summary>
        internal static bool GetUserXData(DBObject obj, ref XDATAEnity xde,
            ref HashSet<string> appnames, ref List<UserProp> GridProperties)
        {
            try
            {
                var xd = obj.XData;
                if (xd == null) return true;
                // Carries the most recent application name forward, so values read before any 1001
                // code get an empty name.
                string applicationname = "";

                foreach (TypedValue tv in xd)
                {
                    try
                    {
                        // Splits at most once, so "A=B=C" gives "A" and "B=C". Any value that
                        // fails here or below is skipped by the inner catch and the loop goes on.
                        var sList = tv.Value.ToString().Split(new string[] { "=" }, 2, StringSplitOptions.None);

                        UserProp prop = new UserProp();
                        xde.ID = prop.ID = obj.ObjectId;
                        // A registered-name row (1001) starts a new application group and adds no
                        // property. Control strings (1002) are passed over without a property.
                        if (tv.TypeCode.Equals((short)DxfCode.ExtendedDataRegAppName))
                        {
                            applicationname = (string)(tv.Value);

                            xde.ApplicationName = applicationname;
                            prop.ApplicationName = applicationname;
                            appnames.Add(applicationname);
                        }
                        else if (tv.TypeCode.Equals(1002))
                        {
                        }
                        // String type (a DXF group code of 1000)
                        else if (tv.TypeCode.Equals((short)DxfCode.ExtendedDataAsciiString))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.STr;
                            // The text is split into key and value here. Only string-like codes
                            // (1000, 1003, 1005) carry "key=value" text in practice.
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // Layer name (a DXF group code of 1003)
                        else if (tv.TypeCode.Equals(1003))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.LAyer;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // Handle (a DXF group code of 1005)
                        else if (tv.TypeCode.Equals(1005))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.Handle;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // 3D point
                        else if (tv.TypeCode.Equals(1010))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.Point3d;
                            // The point is kept in PT. Its text form has no '=', so AddString
                            // takes the single-part path, giving the key "-" and resetting Name.
                            prop.PT = (Point3d)tv.Value;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // WCS position
                        else if (tv.TypeCode.Equals(1011))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.Pos;
                            prop.PT = (Point3d)tv.Value;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // Displacement value (an offset; oriented relative to the UCS; WCS
                        // if no UCS is present)
                        else if (tv.TypeCode.Equals(1012))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.DISP;
                            prop.PT = (Point3d)tv.Value;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // Direction value (like a displacement, but not scaled by the
                        // viewport-to-model-space ratio)
                        else if (tv.TypeCode.Equals(1013))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.DIR;
                            prop.PT = (Point3d)tv.Value;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // 64-bit IEEE 754 floating point (a DXF group code of 1040)
                        else if (tv.TypeCode.Equals(1040))
                        {
                            prop.ApplicationName = applicationname;
                            // Numbers are kept only as their text. Their text has no '=', so like
                            // points they are stored under the key "-".
                            prop._Type = DataTypes.Real;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // 16-bit integer (a DXF group code of 1070)
                        else if (tv.TypeCode.Equals(1070))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.Int;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // Distance value (a distance scaled by the viewport-to-model-space ratio)
                        else if (tv.TypeCode.Equals(1041))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.DIST;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // Scale factor
                        else if (tv.TypeCode.Equals(1042))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.SCale;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                        // 32-bit integer (a DXF group code of 1071)
                        else if (tv.TypeCode.Equals(1071))
                        {
                            prop.ApplicationName = applicationname;
                            prop._Type = DataTypes.LOng;
                            AddString(sList, obj, ref xde, ref prop);
                            GridProperties.Add(prop);
                            xde.GridProperties.Add(prop);
                        }
                    }
                    catch
                    {

                    }
                }
                // Releases the ResultBuffer that XData returned once every value has been read.
                xd.Dispose();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One export row held entirely as text: a count, a name and one string per property column.
    /// </summary>
    internal class ExportedRows
    {
        public string Count { get; set; } = "";
        public string Name { get; set; } = "";
        public List<string> PropColumns { get; set; } = new List<string>();
    }
}
