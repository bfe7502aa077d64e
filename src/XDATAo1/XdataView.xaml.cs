/*
 * Reads the extended entity data (xdata) of the active drawing and edits it from a WPF page.
 * ListAllXData scans every entity into per-application groups, which feed the application combos,
 * the entity list and the export data. SelectObject_Click collects target objects into col, and
 * AddXDATAButton_Click builds typed pending rows in GridProperties_Add; ApplyButton_Click writes
 * those rows through AddXdataToSelectedObjects and then rescans the drawing. SelectObject loads
 * one picked entity into GridProperties_Modify and allXdataApps for the update and delete
 * handlers. The entity list's selection, read by SetSelectedItems, drives the transparency, color,
 * visibility and zoom menu, and pending rows can be saved to and loaded from XML as SavedXDATA
 * lists.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace TorviRo.XDATAo1
{
    /// <summary>
    /// Interaction logic for XdataView.xaml
    /// </summary>
    public partial class XdataView : Page
    {
        /// <summary>
        /// Every xdata row that ListAllXData finds across the drawing. This list is also the page's
        /// DataContext, so it is cleared and refilled in place rather than replaced.
        /// </summary>
        List<UserProp> GridProperties = new List<UserProp>();
        /// <summary>
        /// Objects picked on the Add tab. Their order matches the entries of SelectedObjectType,
        /// and TypesList_SelectionChanged indexes this collection with that combo's position.
        /// </summary>
        ObjectIdCollection col = new ObjectIdCollection();

        /// <summary>
        /// Rows waiting to be written to the objects in col by Apply, or to be saved to or loaded
        /// from XML.
        /// </summary>
        List<UserProp> GridProperties_Add = new List<UserProp>();
        /// <summary>
        /// Rows read from the single entity chosen by SelectObject, across all of its applications.
        /// </summary>
        List<UserProp> GridProperties_Modify = new List<UserProp>();
        /// <summary>
        /// The rows of GridProperties_Modify that belong to the application chosen in
        /// ApplicatioComboEdit. XDataListModify shows this list, and a row delete writes it back to
        /// the entity.
        /// </summary>
        List<UserProp> GridProperties_Modify_Filtered = new List<UserProp>();

        /// <summary>
        /// One group per application name found in the drawing, each holding that application's
        /// rows that have a non-blank key.
        /// </summary>
        List<XDATAEnity> XDATAEnitities = new List<XDATAEnity>();
        /// <summary>
        /// Receives the re-read entity after an update or delete on the Modify tab.
        /// </summary>
        List<XDATAEnity> XDATAEnitities_Select = new List<XDATAEnity>();
        /// <summary>
        /// One entry per entity (per distinct handle) that carries the application chosen in
        /// ApplicatioCombo, sorted by display name. The name filter always works from this full
        /// set.
        /// </summary>
        List<XDATAEnity> XDATAEnitities_Listed = new List<XDATAEnity>();
        /// <summary>
        /// The filtered and sorted subset of XDATAEnitities_Listed bound to EntityNamesBox. The row
        /// view, the menu actions and the export dialog read it.
        /// </summary>
        List<XDATAEnity> XDATAEnitities_Select_View = new List<XDATAEnity>();
        /// <summary>
        /// Application names collected drawing-wide by ListAllXData.
        /// </summary>
        private HashSet<string> _colNames_All = new HashSet<string>();
        /// <summary>
        /// Application names found on the entity picked by SelectObject.
        /// </summary>
        HashSet<string> appnames = new HashSet<string>();

        /// <summary>
        /// Per-application entries for the picked entity. The delete handlers index it with the
        /// position chosen in ApplicatioComboEdit.
        /// </summary>
        List<XDATAEnity> allXdataApps = new List<XDATAEnity>();
        /// <summary>
        /// The row last chosen in XDataListModify. UpdateButton_Click rewrites the stored xdata
        /// item that matches it.
        /// </summary>
        UserProp _Selectedprop = null;
        /// <summary>
        /// Entity ids taken from EntityNamesBox's selection. SetSelectedItems refills it before
        /// every menu action.
        /// </summary>
        ObjectIdCollection selectedIds = new ObjectIdCollection();

        /// <summary>
        /// Percentage chosen in the transparency menu, from 0 to 95.
        /// </summary>
        int Transparency = 0;
        /// <summary>
        /// Mode read by ViewEntity: 1 hides and 0 or 2 shows. Show All sets 3 but does not go
        /// through ViewEntity.
        /// </summary>
        int VisibilityMode = 0;

        /// <summary>
        /// The last list of saved rows read from or written to an XML file.
        /// </summary>
        List<SavedXDATA> _SavedXDATAs = null;
        /// <summary>
        /// Per-application key lists built by ListAllXData for the export dialog.
        /// </summary>
        List<ExportedData> _AllExportedData = new List<ExportedData>();
        /// <summary>
        /// Path used by Save. Only SaveAs sets it, so it stays empty until a Save As dialog is
        /// confirmed.
        /// </summary>
        string sfilename = "";

        /// <summary>
        /// Fills TypesList before the first scan so a type is already selected, then reads all
        /// xdata of the active document into the lists and combos.
        /// </summary>
        public XdataView()
        {
            InitializeComponent();
            this.DataContext = GridProperties;
            SelectCheck.Visibility = Visibility.Hidden;

            SetTypes();
            ListAllXData();
        }

        /// <summary>
        /// Rebuilds every drawing-wide list and combo from the current contents of the active
        /// drawing.
        /// </summary>
        public void RefreshPallete()
        {
            ListAllXData();
        }

        /// <summary>
        /// Starts the Modify-tab pick of a single entity.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            SelectObject();
        }

        #region XDATA view

        private void XDataListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void XDataListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void ListViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Add XDATA
        /// <summary>
        /// Asks for a new application name. A name already in ApplicationsCombo is refused ignoring
        /// case, so "myapp" is rejected when "MYAPP" is listed. An accepted name only goes into
        /// NewAppName; it is registered in the drawing later, when rows are applied.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRoGV.iCommandIssued++;

            EditOneFieldView dlg = new EditOneFieldView();
            dlg.ShowDialog();

            if (dlg.OK)
            {
                string ss = dlg.Value;
                bool b = false;
                for (int i = 0; i < ApplicationsCombo.Items.Count; i++)
                {
                    if (ApplicationsCombo.Items[i].ToString().ToUpper().Equals(ss.ToUpper()))
                    {
                        b = true;
                        break;
                    }
                }

                if (b)
                {
                    TorviRoGV.DisplayMessage("Application Name Already Exists");
                    return;
                }
                NewAppName.Text = ss;
            }
        }

        /// <summary>
        /// Shows the xdata rows of the entity selected in EntityNamesBox in XDataListView.
        /// </summary>
        private void EntityNamesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = EntityNamesBox.SelectedIndex;
            if (index == -1)
                return;

            if (XDATAEnitities_Listed.Count <= index)
                return;

            // Setting ItemsSource to null before reassigning it forces the control to rebind even
            // when the same list instance is assigned again. Every list refresh on this page
            // follows this pattern.
            XDataListView.ItemsSource = null;
            XDataListView.ItemsSource = XDATAEnitities_Select_View[index].GridProperties;
        }

        /// <summary>
        /// Rescans the whole drawing and resets all drawing-wide lists.
        /// </summary>
        private void RefreshAppButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRoGV.iCommandIssued++;
            ListAllXData();

        }

        /// <summary>
        /// Rebuilds the entity list for the current application. The handler does not read its
        /// event arguments, so null is passed.
        /// </summary>
        private void ListAppButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRo.TorviRoGV.iCommandIssued++;
            ApplicatioCombo_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Starts the Add tab. It clears the pending rows and the previous picks, then lets the
        /// user select any number of objects.
        /// </summary>
        private void SelectObject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedObjectType.Items.Clear();
                PropertyNameBox.Text = "";
                PropertyValueBox.Text = "";
                XDataListAdd.ItemsSource = null;
                GridProperties_Add.Clear();
                // col is emptied together with SelectedObjectType so that their positions stay
                // paired.
                col.Clear();

                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                PromptSelectionResult selResult = doc.Editor.GetSelection();

                if (selResult.Status == PromptStatus.OK)
                {
                    SelectionSet selSet = selResult.Value;
                    using (doc.Database.TransactionManager.StartTransaction())
                    {
                        foreach (SelectedObject obj in selSet)
                        {
                            try
                            {
                                if (obj != null)
                                {
                                    // Erased ids are skipped so that only live objects become
                                    // targets.
                                    if (obj.ObjectId.IsErased || obj.ObjectId.IsEffectivelyErased) continue;

                                    col.Add(obj.ObjectId);
                                    // The class name loses its "AcDb" prefix for display, so
                                    // "AcDbCircle" is listed as "Circle". The entry is added at
                                    // the same position as the id in col.
                                    SelectedObjectType.Items.Add(obj.ObjectId.ObjectClass.Name.Replace("AcDb", ""));
                                }
                            }
                            catch { }
                        }


                    }

                    // When at least one object was kept, the first one is selected and
                    // TypesList_SelectionChanged runs directly, so Handle and Layer values are
                    // prefilled for it before Add is enabled.
                    if (col.Count > 0)
                    {

                        SelectedObjectType.SelectedIndex = 0;
                        TypesList_SelectionChanged(null, null);
                        AddXDATAButton.IsEnabled = true;
                        TypesList.Visibility = Visibility.Visible;
                    }
                }

            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Adds regAppName to the RegAppTable when it is missing, in its own transaction. An
        /// application must be registered before xdata naming it can be attached. Any failure is
        /// swallowed, so the caller gets no signal.
        /// </summary>
        private void AddRegAppTableRecord(String regAppName, Document doc)
        {
            try
            {

                Database db = doc.Database;
                Transaction tr = doc.TransactionManager.StartTransaction();

                using (tr)
                {
                    try
                    {
                        RegAppTable rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                        // The table is opened for read and upgraded to write only when a record
                        // actually has to be added.
                        if (!rat.Has(regAppName))
                        {
                            rat.UpgradeOpen();
                            RegAppTableRecord ratr =
                              new RegAppTableRecord();
                            ratr.Name = regAppName;
                            rat.Add(ratr);
                            tr.AddNewlyCreatedDBObject(ratr, true);
                        }
                    }
                    catch { }
                    tr.Commit();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prompts for a point with the message s and writes it to pt1 only when the status is OK.
        /// Enter (allowed by AllowNone), Escape or typed text return false and leave pt1 unchanged.
        /// </summary>
        private bool GetPoint(ref Point3d pt1, string s)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            PromptPointOptions p_opts = new PromptPointOptions(s);
            // Arbitrary input lets the user type text at the prompt. That text does not come back
            // with OK status, so it also ends with false.
            p_opts.AllowArbitraryInput = true;
            p_opts.AllowNone = true;
            PromptPointResult p_res = doc.Editor.GetPoint(p_opts);

            if (p_res.Status != PromptStatus.OK)
                return false;
            else
            {
                pt1 = p_res.Value;
                return true;
            }
        }

        /// <summary>
        /// Parses "x,y,z" with double.TryParse under the current culture. "1.5,2,0" gives
        /// (1.5,2,0), while "(1,2,0)", "1,2" or any part that is not a number returns false and
        /// leaves pt unchanged.
        /// </summary>
        private bool GetPointFromString(string ss, ref Point3d pt)
        {
            string[] arr = ss.Split(',');
            double x, y, z;

            if (arr.Length == 3)
            {
                // All three parts must parse before pt is assigned, so a partly valid string never
                // changes it.
                if (double.TryParse(arr[0], out x) && double.TryParse(arr[1], out y) && double.TryParse(arr[2], out z))
                {
                    pt = new Point3d(x, y, z);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Validates the typed name and value for the chosen type, fills picked values into
        /// PropertyValueBox, and appends one pending row to GridProperties_Add. Nothing is written
        /// to the drawing here; ApplyButton_Click does that later.
        /// </summary>
        private void AddXDATAButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TorviRo.TorviRoGV.iCommandIssued++;

                string cValue = PropertyValueBox.Text.Trim();
                string cName = PropertyNameBox.Text.Trim();

                // When the value box is empty, the row key becomes "_". This matters for picked
                // types, whose value is filled in below from a prompt.
                if (cValue.Trim().Length == 0)
                {
                    cName = "_";
                }

                if (NewAppName.Text.Trim().Length == 0)
                {
                    TorviRo.TorviRoGV.DisplayMessage("Application name cannot be null");
                    return;
                }

                // Refuses a row whose application, key and value all match an existing pending
                // row, ignoring case. The value compared is the typed text, taken before any point
                // or distance is picked.
                foreach (UserProp prop in GridProperties_Add)
                {
                    if (prop.ApplicationName.ToUpper().Equals(NewAppName.Text.Trim().ToUpper())
                        && prop.Key.ToUpper().Equals(cName.Trim().ToUpper()) &&
                        prop.Value.ToUpper().Equals(cValue.Trim().ToUpper()))
                    {
                        TorviRo.TorviRoGV.DisplayMessage("XDATA values already exists");
                        return;
                    }
                }
                Point3d pt = Point3d.Origin;


                // The TypesList position is cast directly to DataTypes, so the entries added in
                // SetTypes must stay in enum order.
                DataTypes type = (DataTypes)TypesList.SelectedIndex;
                // Int and LOng values must both parse as a 32-bit int, so "12" passes and "1.5" is
                // refused. Point3d is handled inside this branch.
                if (type == DataTypes.Int || type == DataTypes.LOng || type == DataTypes.Point3d)
                {
                    if (type == DataTypes.Point3d)
                    {
                        if (SelectCheck.IsChecked == true)
                        {
                            if (!GetPoint(ref pt, "\nSpecify 3 real numbers as a point: "))
                                return;
                            PropertyValueBox.Text = pt.ToString();
                        }
                        else
                        {
                            // Without the pick check box, the typed text itself must be three
                            // comma-separated numbers, such as "1,2,3".
                            if (!GetPointFromString(cValue, ref pt))
                            {
                                TorviRo.TorviRoGV.DisplayMessage("3Real option requires 3 real numbers separated by commas");
                                return;
                            }
                        }
                    }
                    else
                    {
                        int i;
                        // The parsed number is not kept here; AddXdataToSelectedObjects parses the
                        // value text again when it writes the row.
                        if (!int.TryParse(cValue, out i))
                        {
                            TorviRo.TorviRoGV.DisplayMessage("Invalid Int or LOng");
                            return;
                        }
                    }
                }
                else if (type == DataTypes.Real || type == DataTypes.SCale)
                {
                    double db;
                    if (!double.TryParse(cValue, out db))
                    {
                        TorviRo.TorviRoGV.DisplayMessage("Invalid SCale");
                        return;
                    }
                }
                else if (type == DataTypes.Handle)
                {

                }
                else if (type == DataTypes.DIR || type == DataTypes.DISP || type == DataTypes.Pos)
                {
                    // DIR, DISP and Pos always prompt for a point, whatever the check box says.
                    // The picked point goes into pt, and its text form, such as "(1,2,0)",
                    // replaces the typed value.
                    string ss = "";
                    if (type == DataTypes.DIR)
                    {
                        ss = "\nSpecify 3D World space direction: ";
                        if (!GetPoint(ref pt, ss)) return;
                    }
                    else
                    {
                        if (type == DataTypes.DISP)
                            ss = "\nSpecify 3D World space displacement: ";
                        else
                        {

                            if (type == DataTypes.Pos)
                                ss = "\nSpecify 3D World space position:";
                        }

                        if (!GetPoint(ref pt, ss))
                            return;
                    }
                    PropertyValueBox.Text = pt.ToString();
                }
                else if (type == DataTypes.DIST)
                {
                    // DIST asks for a distance only when the check box is set. Otherwise the typed
                    // text is not parsed here, and AddXdataToSelectedObjects skips it later if it
                    // is not a number.
                    if (SelectCheck.IsChecked == true)
                    {
                        PromptDoubleResult rr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetDistance("Specify distance: ");
                        if (rr.Status != PromptStatus.OK)
                            return;

                        PropertyValueBox.Text = rr.Value.ToString();
                    }
                }

                // The value is read again because the prompts above may have replaced it. An empty
                // value is still refused at this point.
                cValue = PropertyValueBox.Text.Trim();

                if (cValue.Trim().Length == 0)
                {
                    TorviRo.TorviRoGV.DisplayMessage("Value cannot be null");
                    return;
                }

                UserProp propnew = new UserProp();
                propnew.ApplicationName = NewAppName.Text.Trim();
                propnew.Key = cName;
                propnew.Value = cValue;
                propnew._Type = type;
                // pt stays at the origin for types that take no point. Only Point3d, DIR, DISP and
                // Pos rows use it when they are written.
                propnew.PT = pt;

                GridProperties_Add.Add(propnew);

                XDataListAdd.ItemsSource = null;
                XDataListAdd.ItemsSource = GridProperties_Add;

                ApplyButton.IsEnabled = true;
                SaveButton.IsEnabled = true;
                SaveAsButton.IsEnabled = true;

            }
            catch (System.Exception ex)
            {
                TorviRo.TorviRoGV.DisplayMessage(ex.Message);
            }
        }

        /// <summary>
        /// Copies the chosen existing application into NewAppName so that new rows go under it.
        /// </summary>
        private void ApplicationsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ApplicationsCombo.SelectedIndex == -1)
                return;

            NewAppName.Text = ApplicationsCombo.SelectedItem.ToString();
        }
        #endregion

        #region Modify XDATA
        /// <summary>
        /// Remembers the chosen Modify row for UpdateButton_Click and puts its current value in
        /// ValueBox for editing.
        /// </summary>
        private void XDataListModify_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cv = XDataListModify.SelectedItem;
            if (cv == null)
                return;

            _Selectedprop = cv as UserProp;
            if (_Selectedprop == null)
                return;

            ValueBox.Text = _Selectedprop.Value;
        }
        /// <summary>
        /// Fills TypesList with one entry per type in a fixed order and selects STr. Each entry's
        /// position is its DataTypes value.
        /// </summary>
        private void SetTypes()
        {
            TypesList.Items.Add("3Real");
            TypesList.Items.Add("DIR");
            TypesList.Items.Add("DISP");
            TypesList.Items.Add("DIST");
            TypesList.Items.Add("Hand");
            TypesList.Items.Add("Int");
            TypesList.Items.Add("LAyer");
            TypesList.Items.Add("LOng");
            TypesList.Items.Add("Pos");
            TypesList.Items.Add("Real");
            TypesList.Items.Add("SCale");
            TypesList.Items.Add("STr");

            TypesList.SelectedIndex = (int)DataTypes.STr;
        }

        /// <summary>
        /// Writes ValueBox into the xdata items of the chosen row's entity that match the row, then
        /// re-reads that entity. Position, direction, displacement, handle and layer rows are
        /// refused. A 3Real row passes this check, but no branch below rewrites a point code, so it
        /// stays as it was.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRo.TorviRoGV.iCommandIssued++;
            if (_Selectedprop == null)
                return;

            string ss = ValueBox.Text.Trim();
            if (ss.Length == 0)
            {
                TorviRo.TorviRoGV.DisplayMessage("Value cannot be null");
                return;
            }

            // An unchanged value is refused before the drawing is touched.
            if (ss.Equals(_Selectedprop.Value))
            {
                TorviRo.TorviRoGV.DisplayMessage("New value is the same the old value");
                return;
            }

            if (_Selectedprop._Type == DataTypes.Pos || _Selectedprop._Type == DataTypes.DIR || _Selectedprop._Type == DataTypes.DISP || _Selectedprop._Type == DataTypes.Handle || _Selectedprop._Type == DataTypes.LAyer || _Selectedprop._Type == DataTypes.Handle)
            {
                TorviRo.TorviRoGV.DisplayMessage("Cannot modify this property type.");
                return;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // The document is locked before writing.
            using (DocumentLock dl = doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity ent = tr.GetObject(_Selectedprop.ID, OpenMode.ForWrite) as Entity;
                        // Only this application's items are read and rewritten. The first item of
                        // the returned buffer is the application name, which the loop skips.
                        ResultBuffer rb = ent.GetXDataForApplication(_Selectedprop.ApplicationName);

                        TypedValue[] a = rb.AsArray();
                        for (int i = 0; i < a.Length; i++)
                        {
                            TypedValue tv = a[i];
                            if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                                continue;

                            if (tv.TypeCode == (short)DxfCode.ExtendedDataAsciiString && _Selectedprop._Type == DataTypes.STr)
                            {
                                // String rows are stored as "key=value" and split at the first '='
                                // only, so "Spec=A=B" gives the key "Spec" and the value "A=B".
                                // Text without '=' is compared using the key "-".
                                string[] arr = tv.Value.ToString().Split(new char[] { '=' }, 2);
                                string key = "-";
                                string cVal = "";
                                if (arr.Length == 2)
                                {
                                    key = arr[0];
                                    cVal = arr[1];
                                }
                                else
                                    cVal = arr[0];

                                // Every item that matches the row's key and old value is replaced,
                                // so duplicate items change together.
                                if (key.Equals(_Selectedprop.Key) && cVal.Equals(_Selectedprop.Value))
                                {
                                    // Text that had no '=' is written back as "-=" followed by the
                                    // new value.
                                    if (arr.Length == 2)
                                        ss = key + "=" + ValueBox.Text.Trim();
                                    else
                                        ss = "-=" + ValueBox.Text.Trim();

                                    a[i] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, ss);
                                }
                            }
                            else if (tv.TypeCode == 1070 || tv.TypeCode == 1071)
                            {
                                // Code 1070 matches Int rows and code 1071 matches LOng rows. The
                                // old value is compared as text, so a stored 5 matches the row
                                // value "5". A new value that does not parse leaves the item
                                // unchanged.
                                int iValue;
                                if (tv.Value.ToString().Equals(_Selectedprop.Value) && _Selectedprop._Type == (tv.TypeCode == 1070 ? DataTypes.Int : DataTypes.LOng) && int.TryParse(ValueBox.Text.Trim(), out iValue))
                                    a[i] = new TypedValue(tv.TypeCode, iValue);
                            }
                            else if (tv.TypeCode == 1040 || tv.TypeCode == 1041 || tv.TypeCode == 1042)
                            {
                                // Code 1040 maps to Real, 1041 to DIST and 1042 to SCale. Values
                                // are compared by their default text form, so the row value must
                                // read exactly as the stored double prints.
                                double d;
                                if (tv.Value.ToString().Equals(_Selectedprop.Value) && _Selectedprop._Type == (tv.TypeCode == 1040 ? DataTypes.Real : tv.TypeCode == 1041 ? DataTypes.DIST : DataTypes.SCale) && double.TryParse(ValueBox.Text.Trim(), out d))
                                    a[i] = new TypedValue(tv.TypeCode, d);
                            }
                        }

                        // The whole array, including the application name, is written back. A
                        // failure above shows "Error 12" and leaves the transaction uncommitted.
                        rb = new ResultBuffer(a);
                        ent.XData = rb;

                       
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        TorviRo.TorviRoGV.DisplayMessage("Error 12 " + ex.Message);
                        return;
                    }
                }
            }

            // Reads the entity again in a separate read-only transaction so that
            // GridProperties_Modify reflects what was actually stored.
            using (Transaction tr2 = db.TransactionManager.StartTransaction())
            {
                try
                {
                    XDATAEnitities_Select.Clear();
                    GridProperties_Modify.Clear();

                    DBObject oEntity = tr2.GetObject(_Selectedprop.ID, OpenMode.ForRead);

                    HashSet<string> entityAppnames = new HashSet<string>();
                    XDATAEnity xdataEntity = new XDATAEnity();
                    TorviRoGV.GetUserXData(oEntity, ref xdataEntity, ref entityAppnames, ref GridProperties_Modify);
                    List<XDATAEnity> xdataApps = new List<XDATAEnity>();

                    TorviRoGV.GetAllXDATAApps(entityAppnames, xdataEntity, ref xdataApps);

                    XDATAEnitities_Select.Add(xdataEntity);
                    XDataListModify.ItemsSource = null;
                }
                catch (System.Exception ex)
                {
                    TorviRo.TorviRoGV.DisplayMessage("Error 11 " + ex.Message);
                    return;
                }
            }

            // Rebuilds the filtered row list for the current application, which also clears
            // ValueBox.
            if (GridProperties_Modify.Count > 0)
                SetCurrentXDATA_Modifies();
        }

        /// <summary>
        /// Selecting a pending row enables Delete and Apply.
        /// </summary>
        private void XDataListAdd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (XDataListAdd.SelectedIndex == -1)
                return;

            DeleteXDATAButton.IsEnabled = true;
            ApplyButton.IsEnabled = true;
        }

        /// <summary>
        /// Filters the entity list by a case-insensitive substring of the display name. An empty
        /// filter shows every entity.
        /// </summary>
        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string sfilter = FilterBox.Text.ToUpper().Trim();
                ApplyFilterLineNumber(sfilter);
            }
            catch { }
        }
        #endregion

        #region Context menu
        /// <summary>
        /// Each fixed-percentage menu item stores its value in Transparency and applies it to the
        /// selected entities.
        /// </summary>
        private void TranspItemmnu0_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 0;
            SetTransparancy();
        }

        private void TranspItemmnu10_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 10;
            SetTransparancy();
        }

        private void TranspItemmnu20_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 20;
            SetTransparancy();
        }

        private void TranspItemmnu30_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 30;
            SetTransparancy();
        }

        /// <summary>
        /// Builds the Transparency submenu with fixed steps from 0% to 95%, each wired to its own
        /// handler.
        /// </summary>
        private void AddTransparencyMenuItem(ref ContextMenu menu)
        {
            MenuItem transpItem = new MenuItem();
            transpItem.Header = "Transparency";
            menu.Items.Add(transpItem);

            MenuItem item0 = new MenuItem();
            item0.Header = "0%";
            item0.Click += TranspItemmnu0_Click;
            transpItem.Items.Add(item0);

            MenuItem item10 = new MenuItem();
            item10.Header = "10%";
            item10.Click += TranspItemmnu10_Click;
            transpItem.Items.Add(item10);

            MenuItem item20 = new MenuItem();
            item20.Header = "20%";
            item20.Click += TranspItemmnu20_Click;
            transpItem.Items.Add(item20);

            MenuItem item30 = new MenuItem();
            item30.Header = "30%";
            item30.Click += TranspItemmnu30_Click;
            transpItem.Items.Add(item30);

            MenuItem item40 = new MenuItem();
            item40.Header = "40%";
            item40.Click += TranspItemmnu40_Click;
            transpItem.Items.Add(item40);

            MenuItem item50 = new MenuItem();
            item50.Header = "50%";
            item50.Click += TranspItemmnu50_Click;
            transpItem.Items.Add(item50);

            MenuItem item60 = new MenuItem();
            item60.Header = "60%";
            item60.Click += TranspItemmnu60_Click;
            transpItem.Items.Add(item60);

            MenuItem item70 = new MenuItem();
            item70.Header = "70%";
            item70.Click += TranspItemmnu70_Click;
            transpItem.Items.Add(item70);

            MenuItem item80 = new MenuItem();
            item80.Header = "80%";
            item80.Click += TranspItemmnu80_Click;
            transpItem.Items.Add(item80);

            MenuItem item90 = new MenuItem();
            item90.Header = "90%";
            item90.Click += TranspItemmnu90_Click;
            transpItem.Items.Add(item90);

            MenuItem item95 = new MenuItem();
            item95.Header = "95%";
            item95.Click += TranspItemmnu95_Click;
            transpItem.Items.Add(item95);
        }

        /// <summary>
        /// Applies Transparency to every entity selected in EntityNamesBox. Proxy entities and
        /// entities that reject the change are skipped.
        /// </summary>
        private void SetTransparancy()
        {
            try
            {
                if (!SetSelectedItems())
                    return;

                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId id in selectedIds)
                        {
                            Entity ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            if (ent != null && !(ent is ProxyEntity))
                            {
                                try
                                {
                                    // Converts the percentage to an alpha value with integer math.
                                    // 0% gives 255 (opaque), 30% gives 255*70/100 = 178, and 95%
                                    // gives 12.
                                    byte alpha = (byte)(255 * (100 - Transparency) / 100);
                                    Autodesk.AutoCAD.Colors.Transparency trans = new Autodesk.AutoCAD.Colors.Transparency(alpha);
                                    ent.Transparency = trans;

                                    // Marks the graphics as modified so that the display picks up
                                    // the change.
                                    ent.RecordGraphicsModified(true);
                                }
                                catch { }
                            }
                        }
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void TranspItemmnu40_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 40;
            SetTransparancy();
        }

        private void TranspItemmnu50_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 50;
            SetTransparancy();
        }

        private void TranspItemmnu60_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 60;
            SetTransparancy();
        }

        private void TranspItemmnu70_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 70;
            SetTransparancy();
        }

        private void TranspItemmnu80_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 80;
            SetTransparancy();
        }

        private void TranspItemmnu95_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 95;
            SetTransparancy();
        }

        private void TranspItemmnu90_Click(object sender, RoutedEventArgs e)
        {
            Transparency = 90;
            SetTransparancy();
        }

        /// <summary>
        /// Appends a separator to the menu.
        /// </summary>
        private void AddSeperator(ref ContextMenu menu)
        {
            Separator separator = new Separator();
            menu.Items.Add(separator);
        }

        /// <summary>
        /// Adds Isolate, Hide, Show, Zoom and Show All, followed by a separator.
        /// </summary>
        private void AddViewMenuItems(ref ContextMenu menu)
        {
            MenuItem isolateItem = new MenuItem();
            isolateItem.Header = "Isolate";
            isolateItem.Click += FilterIsolate_Click;
            menu.Items.Add(isolateItem);

            MenuItem viewItem = new MenuItem();
            viewItem.Header = "Hide";
            viewItem.Click += FilterHide_Click;
            menu.Items.Add(viewItem);

            viewItem = new MenuItem();
            viewItem.Header = "Show";
            viewItem.Click += FilterShow_Click;
            menu.Items.Add(viewItem);

            MenuItem zoomItem = new MenuItem();
            zoomItem.Header = "Zoom";
            zoomItem.Click += Zoommmnu_Click;
            menu.Items.Add(zoomItem);

            MenuItem showAllItem = new MenuItem();
            showAllItem.Header = "Show All";
            showAllItem.Click += FilterShowAll_Click;
            menu.Items.Add(showAllItem);

            AddSeperator(ref menu);
        }

        /// <summary>
        /// Isolate hides every entity in the drawing, then makes the selected ones visible again
        /// through mode 0.
        /// </summary>
        private void FilterIsolate_Click(object sender, RoutedEventArgs e)
        {
            VisibilityMode = 0;
            ShowHideEntity(false);
            ViewEntity();
        }

        /// <summary>
        /// Sets mode 1 so that ViewEntity hides the selected entities.
        /// </summary>
        private void FilterHide()
        {
            try
            {
                VisibilityMode = 1;
                ViewEntity();
            }
            catch (System.Exception)
            {
            }
        }

        private void FilterHide_Click(object sender, RoutedEventArgs e)
        {
            FilterHide();
        }

        /// <summary>
        /// Sets Visible on each selected entity according to VisibilityMode; with mode 3 nothing
        /// changes. A failure on one entity is skipped so the others still change.
        /// </summary>
        private void ViewEntity()
        {
            TorviRoGV.iCommandIssued++;
            if (!SetSelectedItems())
                return;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in selectedIds)
                    {
                        try
                        {
                            Entity ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            if (ent != null)
                            {
                                if (VisibilityMode == 1)
                                    ent.Visible = false;
                                else if (VisibilityMode == 2 || VisibilityMode == 0)
                                    ent.Visible = true;
                            }
                        }
                        catch { }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Mode 2 makes the selected entities visible.
        /// </summary>
        private void FilterShow_Click(object sender, RoutedEventArgs e)
        {
            VisibilityMode = 2;
            ViewEntity();
        }

        /// <summary>
        /// The comparison is strict: equal distances return false, so ties keep the earlier point
        /// in SortPoints.
        /// </summary>
        public static bool PointIsClosest(Point3d startPt, Point3d tempPt1, Point3d tempPt2)
        {
            return startPt.DistanceTo(tempPt1) < startPt.DistanceTo(tempPt2);
        }

        /// <summary>
        /// Selection sort, in place, by ascending distance from ptOr. Each pass swaps the nearest
        /// remaining point into position i. For ptOr (0,0,0) and the points (5,0,0),(1,0,0), the
        /// result is (1,0,0),(5,0,0). Lists with fewer than two points are left as they are.
        /// </summary>
        public static void SortPoints(ref List<Point3d> ptArray, Point3d ptOr)
        {
            if (ptArray.Count < 2)
                return;

            int count = ptArray.Count;
            for (int i = 0; i < count - 1; i++)
            {
                int closest = i;
                for (int j = i + 1; j < count; j++)
                {
                    if (PointIsClosest(ptOr, ptArray[j], ptArray[closest]))
                        closest = j;
                }

                Point3d temp = ptArray[closest];
                ptArray[closest] = ptArray[i];
                ptArray[i] = temp;
            }
        }

        /// <summary>
        /// Highlights or unhighlights the selected entities, then zooms to a window around them.
        /// Their extents are taken into the current UCS, the window corners are chosen by distance
        /// from a far corner, and a ZOOM Window command string is queued.
        /// </summary>
        private void HighLightElements(bool bhighlight)
        {
            if (!SetSelectedItems())
                return;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    List<Point3d> minPoints = new List<Point3d>();
                    List<Point3d> maxPoints = new List<Point3d>();
                    try
                    {
                        foreach (ObjectId id in selectedIds)
                        {
                            Entity ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                            if (ent != null)
                            {
                                Extents3d ext = ent.GeometricExtents;
                                // Extents come in world coordinates; the inverse UCS matrix
                                // expresses them in the UCS that typed ZOOM input uses.
                                ext.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());
                                minPoints.Add(ext.MinPoint);
                                maxPoints.Add(ext.MaxPoint);

                                if (bhighlight)
                                    ent.Highlight();
                                else
                                    ent.Unhighlight();
                            }
                        }
                    }
                    catch { }

                    // The try block surrounds the whole loop, so a failure on one entity stops the
                    // loop. Only the points gathered before it are used.
                    if (minPoints.Count > 0 && maxPoints.Count > 0)
                    {
                        // Both lists are ordered by distance from (-1e6,-1e6,-1e6). The nearest
                        // min corner and the farthest max corner form the window. For min corners
                        // (0,0,0),(5,5,0) and max corners (2,2,0),(10,10,0), the window runs from
                        // 0,0,0 to 10,10,0.
                        SortPoints(ref minPoints, new Point3d(-1e+06, -1e+06, -1e+06));
                        SortPoints(ref maxPoints, new Point3d(-1e+06, -1e+06, -1e+06));

                        Point3d pMin = minPoints[0];
                        Point3d pMax = maxPoints[maxPoints.Count - 1];

                        // Drops the brackets from the Point3d text, so "(0,0,0)" becomes "0,0,0"
                        // as typed coordinate input.
                        string sMin = pMin.ToString().Substring(1, pMin.ToString().Length - 2);
                        string sMax = pMax.ToString().Substring(1, pMax.ToString().Length - 2);
                        string cmd = "_.ZOOM _W " + sMin + " " + sMax + " ";
                        // The command string is queued and runs after this handler returns. The
                        // trailing space completes the second corner.
                        ed.Document.SendStringToExecute(cmd, true, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Highlights and zooms to the selected entities, reporting any failure as "Error 13".
        /// </summary>
        private void Zoom()
        {
            try
            {
                TorviRoGV.iCommandIssued++;
                HighLightElements(true);
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 13: " + ex.Message);
            }
        }

        /// <summary>
        /// Refills selectedIds from the entities selected in EntityNamesBox and returns whether any
        /// were found. Every menu action calls this first and stops on false.
        /// </summary>
        private bool SetSelectedItems()
        {
            selectedIds.Clear();
            IList items = EntityNamesBox.SelectedItems;
            if (items == null)
                return false;

            if (items.Count == 0)
                return false;

            foreach (object item in items)
            {
                XDATAEnity xdataEntity = item as XDATAEnity;
                if (xdataEntity != null)
                    selectedIds.Add(xdataEntity.ID);
            }

            return selectedIds.Count > 0;
        }

        private void Zoommmnu_Click(object sender, RoutedEventArgs e)
        {
            Zoom();
        }

        /// <summary>
        /// Sets Visible to bshow on every non-proxy entity in the drawing and removes highlighting.
        /// Ids that are invalid or not loaded are skipped.
        /// </summary>
        private void ShowHideEntity(bool bshow)
        {
            TorviRoGV.iCommandIssued++;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // SelectAll covers the whole drawing, not only the listed entities.
                    PromptSelectionResult selResult = doc.Editor.SelectAll();
                    if (selResult.Status == PromptStatus.OK)
                    {
                        SelectionSet selSet = selResult.Value;
                        foreach (SelectedObject obj in selSet)
                        {
                            if (!obj.ObjectId.IsValid || !obj.ObjectId.IsResident)
                                continue;

                            try
                            {
                                Entity ent = tr.GetObject(obj.ObjectId, OpenMode.ForWrite) as Entity;
                                if (ent == null)
                                    continue;

                                if (!(ent is ProxyEntity))
                                {
                                    ent.Visible = bshow;
                                    ent.Unhighlight();
                                }
                            }
                            catch { }
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Show All makes every non-proxy entity in the drawing visible, not only the listed ones.
        /// </summary>
        private void FilterShowAll_Click(object sender, RoutedEventArgs e)
        {
            VisibilityMode = 3;
            ShowHideEntity(true);
        }

        /// <summary>
        /// Builds a new menu: Transparency, Color, a separator, then the view items.
        /// </summary>
        private void ShowContextMenu(ref ContextMenu menu)
        {
            try
            {
                menu = new ContextMenu();
                AddTransparencyMenuItem(ref menu);

                MenuItem colorItem = new MenuItem();
                colorItem.Header = "Color";
                colorItem.Click += Colorcmnu1_Click;
                menu.Items.Add(colorItem);

                AddSeperator(ref menu);
                AddViewMenuItems(ref menu);
            }
            catch (System.Exception)
            {
            }
        }

        private void Colorcmnu1_Click(object sender, RoutedEventArgs e)
        {
            ColorCMD();
        }

        /// <summary>
        /// Lets the user pick a color and sets it on the selected non-proxy entities.
        /// </summary>
        private void ColorCMD()
        {
            try
            {
                if (!SetSelectedItems())
                    return;

                TorviRoGV.iCommandIssued++;

                Autodesk.AutoCAD.Windows.ColorDialog dlg = new Autodesk.AutoCAD.Windows.ColorDialog();
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Autodesk.AutoCAD.Colors.Color color = dlg.Color;
                    // Only index (ACI) colors are applied; choosing a true color or a color book
                    // entry changes nothing.
                    if (color.IsByAci)
                    {
                        short colorIndex = color.ColorIndex;

                        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                        Database db = doc.Database;

                        using (doc.LockDocument())
                        {
                            using (Transaction tr = db.TransactionManager.StartTransaction())
                            {
                                try
                                {
                                    foreach (ObjectId id in selectedIds)
                                    {
                                        Entity ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                                        if (ent != null && !(ent is ProxyEntity))
                                            ent.ColorIndex = colorIndex;
                                    }
                                }
                                catch { }
                                tr.Commit();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 102: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the context menu again on each right-click so that it acts on the current
        /// selection. Nothing is attached when no entity is selected.
        /// </summary>
        private void EntityNamesBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int index = EntityNamesBox.SelectedIndex;
                if (index < 0)
                    return;

                if (XDATAEnitities_Listed.Count <= index)
                    return;

                if (!SetSelectedItems())
                    return;

                // ShowContextMenu replaces this null through ref with a newly built menu.
                ContextMenu cm = null;
                ShowContextMenu(ref cm);
                (sender as ListBox).ContextMenu = cm;
            }
            catch { }
        }

        /// <summary>
        /// A double-click zooms to the selected entities.
        /// </summary>
        private void EntityNamesBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Zoom();
        }
        #endregion

        #region Modify XDATA helpers
        /// <summary>
        /// Rebuilds XDATAEnitities_Select_View from XDATAEnitities_Listed with the entries whose
        /// name contains s ignoring case, sorts it by name, and selects the first entry.
        /// </summary>
        private void ApplyFilterLineNumber(string s)
        {
            try
            {
                XDATAEnitities_Select_View.Clear();
                EntityNamesBox.ItemsSource = null;

                // Sorting Listed here keeps it in the same order as the view built from it.
                XDATAEnitities_Listed = XDATAEnitities_Listed.OrderBy(x => x.Name).ToList();
                foreach (XDATAEnity xdataEntity in XDATAEnitities_Listed)
                {
                    // A blank filter copies every entry.
                    if (s.Trim().Length == 0)
                    {
                        XDATAEnitities_Select_View.Add(xdataEntity);
                        continue;
                    }

                    if (xdataEntity.Name.ToUpper().Contains(s.ToUpper()))
                    {
                        XDATAEnitities_Select_View.Add(xdataEntity);
                        continue;
                    }
                }
                XDATAEnitities_Select_View = XDATAEnitities_Select_View.OrderBy(x => x.Name).ToList();
                EntityNamesBox.ItemsSource = XDATAEnitities_Select_View;
                if (EntityNamesBox.Items.Count > 0)
                    EntityNamesBox.SelectedIndex = 0;
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Shows the Modify rows of the application selected in ApplicatioComboEdit. Rows are
        /// copied only when allXdataApps has an entry with exactly that name (case-sensitive);
        /// otherwise the list is emptied. Delete is enabled once rows are found.
        /// </summary>
        private void SetCurrentXDATA_Modifies()
        {
            var index = ApplicatioComboEdit.SelectedIndex;
            if (index == -1)
                return;

            ValueBox.Text = "";
            GridProperties_Modify_Filtered.Clear();

            string appname = ApplicatioComboEdit.Items[index].ToString();
            // Only the first matching entry is used, and the rows themselves come from
            // GridProperties_Modify filtered by the same name.
            foreach (XDATAEnity xdataApp in allXdataApps)
            {
                if (xdataApp.ApplicationName.Equals(appname))
                {
                    foreach (UserProp InnerItem in GridProperties_Modify)
                    {
                        if (InnerItem.ApplicationName.Equals(appname))
                        {
                            GridProperties_Modify_Filtered.Add(InnerItem);
                        }
                    }
                    break;
                }
            }

            if (GridProperties_Modify_Filtered.Count > 0)
            {
                DeleteButton.IsEnabled = true;

                XDataListModify.ItemsSource = null;
                XDataListModify.ItemsSource = GridProperties_Modify_Filtered;
            }
            else
                XDataListModify.ItemsSource = null;
        }

        /// <summary>
        /// Rewrites one entity's data for sapp after a row delete. It clears the application, then
        /// writes the remaining filtered rows back without a confirmation message.
        /// </summary>
        private void UpdateDeletedXDATA(ObjectId ID, string sapp)
        {
            DeleteEntityXdata(ID, sapp);
            ObjectIdCollection ids = new ObjectIdCollection();
            ids.Add(ID);
            // AddXdataToSelectedObjects also rescans the whole drawing afterwards.
            AddXdataToSelectedObjects(GridProperties_Modify_Filtered, ids, false);
        }

        /// <summary>
        /// Refreshes the row list when another application is chosen, or empties it when the entity
        /// has no rows.
        /// </summary>
        private void ApplicatioComboEdit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GridProperties_Modify.Count > 0)
                SetCurrentXDATA_Modifies();
            else
                XDataListModify.ItemsSource = null;
        }
        #endregion

        /// <summary>
        /// Modify tab: resets its state, lets the user pick one entity, and reads that entity's
        /// xdata into GridProperties_Modify, appnames and allXdataApps.
        /// </summary>
        private void SelectObject()
        {
            appnames.Clear();
            allXdataApps.Clear();
            ValueBox.Text = "";

            TorviRo.TorviRoGV.iCommandIssued++;
            ApplicatioComboEdit.Items.Clear();
            XDATAEnitities_Select.Clear();
            GridProperties_Modify.Clear();
            XDataListModify.ItemsSource = null;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; //Get the document object
            PromptSelectionOptions pso = new PromptSelectionOptions();
            // SingleOnly together with SinglePickInSpace ends the selection after one pick.
            pso.SingleOnly = true;
            pso.SinglePickInSpace = true;
            PromptSelectionResult selRes = doc.Editor.GetSelection(pso);
            if (selRes.Status == PromptStatus.OK) //Check the status of the operation
            {
                SelectionSet selSet = selRes.Value; //Get the selection set from the result
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    foreach (SelectedObject obj in selSet)
                    {
                        try
                        {
                            if (obj != null)
                            {
                                if (obj.ObjectId.IsErased || obj.ObjectId.IsEffectivelyErased) continue;

                                DBObject oEntity = tr.GetObject(obj.ObjectId, OpenMode.ForRead);

                                XDATAEnity xdataEntity = new XDATAEnity();
                                // GetUserXData adds the entity's rows to GridProperties_Modify and
                                // its application names to appnames.
                                TorviRoGV.GetUserXData(oEntity, ref xdataEntity, ref appnames, ref GridProperties_Modify);

                                // The combo is filled only when the entity has xdata. Selecting
                                // index 0 fills the row list through
                                // ApplicatioComboEdit_SelectionChanged.
                                if (appnames.Count > 0)
                                {
                                    ApplicatioComboEdit.Items.Clear();
                                    foreach (string ss in appnames)
                                        ApplicatioComboEdit.Items.Add(ss);

                                    TorviRoGV.GetAllXDATAApps(appnames, xdataEntity, ref allXdataApps);

                                    ApplicatioComboEdit.SelectedIndex = 0;
                                }

                            }
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Rescans the drawing. SelectAll gathers every entity, and GetUserXData adds each entity's
        /// rows to GridProperties and its application names to _colNames_All. Each name then gets
        /// an XDATAEnity group and an ExportedData entry and is added to both application combos.
        /// When SelectAll does not return OK, as with an empty drawing, every list stays empty.
        /// </summary>
        private void ListAllXData()
        {
            GridProperties.Clear();
            ApplicatioCombo.Items.Clear();
            _colNames_All.Clear();
            XDATAEnitities.Clear();
            ApplicationsCombo.Items.Clear();
            _AllExportedData.Clear();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // SelectAll takes every entity without prompting the user.
            PromptSelectionResult selResult = doc.Editor.SelectAll();
            if (selResult.Status == PromptStatus.OK)
            {
                SelectionSet selSet = selResult.Value;
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    foreach (SelectedObject obj in selSet)
                    {
                        try
                        {
                            if (obj != null)
                            {
                                if (obj.ObjectId.IsErased || obj.ObjectId.IsEffectivelyErased) continue;

                                DBObject oEntity = tr.GetObject(obj.ObjectId, OpenMode.ForRead);
                                XDATAEnity xdataEntity = new XDATAEnity();
                                // A failure on a single entity is swallowed so that the rest of
                                // the drawing is still read.
                                TorviRoGV.GetUserXData(oEntity, ref xdataEntity, ref _colNames_All, ref GridProperties);
                            }
                        }
                        catch { }
                    }
                }
            }

            ApplicationsCombo.Items.Clear();
            ApplicatioCombo.Items.Clear();
            XDATAEnitities.Clear();

            // Each name is matched against every collected row.
            foreach (string appName in _colNames_All)
            {
                XDATAEnity xdataApp = new XDATAEnity();
                xdataApp.ApplicationName = appName;

                ExportedData exported = new ExportedData();
                exported.ApplicationName = appName;

                foreach (UserProp prop in GridProperties)
                {
                    // Rows with a blank key are left out of both the group and the export list.
                    if (prop.ApplicationName.Equals(appName) && prop.Key.Trim().Length > 0)
                    {
                        xdataApp.GridProperties.Add(prop);
                        // Only the first row for each key adds a topic, because Add reports
                        // whether the key was new. That first row's value becomes the topic value,
                        // and the topic starts checked.
                        if (exported.PropNames.Add(prop.Key))
                        {
                            Topic topic = new Topic();
                            topic.Name = prop.Key;
                            topic.Value = prop.Value;
                            topic.IsChecked = true;
                            exported.PropTopics.Add(topic);
                        }
                    }
                }

                _AllExportedData.Add(exported);
                XDATAEnitities.Add(xdataApp);
                ApplicationsCombo.Items.Add(appName);
                ApplicatioCombo.Items.Add(appName);
            }

            // Selecting index 0 raises each combo's SelectionChanged, which fills NewAppName and
            // rebuilds the entity list.
            if (ApplicationsCombo.Items.Count > 0)
            {
                ApplicationsCombo.SelectedIndex = 0;
                ApplicatioCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds one list entry per entity that carries the chosen application. Entities are
        /// identified by handle, named by class name plus selected key values, and sorted by name.
        /// </summary>
        private void ApplicatioCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            XDATAEnitities_Listed.Clear();
            XDATAEnitities_Select_View.Clear();
            EntityNamesBox.ItemsSource = null;

            if (ApplicatioCombo.SelectedIndex == -1)
                return;

            string appName = ApplicatioCombo.SelectedItem.ToString();
            HashSet<string> handles = new HashSet<string>();

            foreach (XDATAEnity xdataApp in XDATAEnitities)
            {
                // Application names are matched ignoring case here.
                if (!appName.Equals(xdataApp.ApplicationName, StringComparison.OrdinalIgnoreCase))
                    continue;

                try
                {
                    foreach (UserProp prop in xdataApp.GridProperties)
                    {
                        // Also updates the group's own Name; the last row read decides its value.
                        xdataApp.Name = prop.ID.ObjectClass.Name.Replace("AcDb", "");
                        if (appName.Equals("EXPORTPLANTO3XDATA"))
                            xdataApp.Name = "";

                        string handle = prop.ID.Handle.ToString();
                        // The handle set keeps the first row of each entity and ignores the rest,
                        // so each entity is listed once.
                        if (handles.Add(handle))
                        {
                            XDATAEnity entityItem = new XDATAEnity();
                            entityItem.Name = prop.ID.ObjectClass.Name.Replace("AcDb", "");
                            if (appName.Equals("EXPORTPLANTO3XDATA"))
                                entityItem.Name = "";

                            entityItem.ID = prop.ID;
                            entityItem.ApplicationName = prop.ApplicationName;

                            List<UserProp> entityProps = new List<UserProp>();
                            // Collects every row of this entity and appends the values of
                            // PnPClassName, ShortDescription, Spec and Schedule in row order. An
                            // AcDbLine with Spec "A1" is named "Line A1"; for EXPORTPLANTO3XDATA
                            // the class part is blank, which gives " A1".
                            foreach (UserProp innerProp in xdataApp.GridProperties)
                            {
                                if (innerProp.ID == entityItem.ID)
                                {
                                    entityProps.Add(innerProp);

                                    if (innerProp.Key.Equals("PnPClassName"))
                                        entityItem.Name = entityItem.Name + " " + innerProp.Value;
                                    if (innerProp.Key.Equals("ShortDescription"))
                                        entityItem.Name = entityItem.Name + " " + innerProp.Value;
                                    if (innerProp.Key.Equals("Spec"))
                                        entityItem.Name = entityItem.Name + " " + innerProp.Value;
                                    if (innerProp.Key.Equals("Schedule"))
                                        entityItem.Name = entityItem.Name + " " + innerProp.Value;
                                }
                            }

                            entityItem.GridProperties = entityProps;
                            XDATAEnitities_Listed.Add(entityItem);
                            XDATAEnitities_Select_View.Add(entityItem);
                        }
                    }
                }
                catch { }
            }

            // Both lists are sorted the same way, so they start in the same order.
            XDATAEnitities_Listed = XDATAEnitities_Listed.OrderBy(x => x.Name).ToList();
            XDATAEnitities_Select_View = XDATAEnitities_Select_View.OrderBy(x => x.Name).ToList();
            EntityNamesBox.ItemsSource = XDATAEnitities_Select_View;
            if (EntityNamesBox.Items.Count > 0)
                EntityNamesBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Removes the rows selected in XDataListAdd after confirmation.
        /// </summary>
        private void DeleteXDATAButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRoGV.iCommandIssued++;
            IList selItems = XDataListAdd.SelectedItems;
            if (selItems == null)
                return;

            if (!TorviRoGV.AskMessage("Are you sure you want to delete selected row(s)?"))
                return;

            // Rows are removed by reference from the pending list.
            foreach (object item in selItems)
            {
                UserProp prop = item as UserProp;
                if (prop != null)
                    GridProperties_Add.Remove(prop);
            }

            XDataListAdd.ItemsSource = null;
            XDataListAdd.ItemsSource = GridProperties_Add;

            // When no rows remain, Delete, Apply and both Save buttons are disabled.
            if (GridProperties_Add.Count == 0)
            {
                DeleteXDATAButton.IsEnabled = false;
                ApplyButton.IsEnabled = false;
                SaveButton.IsEnabled = false;
                SaveAsButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Deletes the chosen Modify row from the entity. If rows of this application remain, the
        /// entity's data for the application is rewritten from them; otherwise that data is
        /// cleared.
        /// </summary>
        private void DeleteRowButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRoGV.iCommandIssued++;
            object selItem = XDataListModify.SelectedItem;
            if (selItem == null)
                return;

            if (!TorviRoGV.AskMessage("Are you sure you want to delete selected row?"))
                return;

            UserProp prop = selItem as UserProp;
            if (prop == null || GridProperties_Modify_Filtered.Count == 0)
                return;

            // allXdataApps is indexed with the combo position, so both must list the applications
            // in the same order.
            int index = ApplicatioComboEdit.SelectedIndex;
            if (index == -1)
                return;

            if (allXdataApps.Count <= index)
                return;

            // The row is removed from both the filtered list and the full list so that a later
            // refresh does not show it.
            GridProperties_Modify_Filtered.Remove(prop);
            GridProperties_Modify.Remove(prop);
            string sapp = ApplicatioComboEdit.Items[index].ToString();
            XDATAEnity xdataApp = allXdataApps[index];

            // Rows remain: the application is cleared and rewritten from the remaining rows.
            if (GridProperties_Modify_Filtered.Count > 0)
            {
                UpdateDeletedXDATA(xdataApp.ID, sapp);
                XDataListModify.ItemsSource = null;
                XDataListModify.ItemsSource = GridProperties_Modify_Filtered;
                return;
            }

            // That was the last row, so only the application's data is cleared.
            DeleteEntityXdata(xdataApp.ID, sapp);
            XDataListModify.ItemsSource = null;
        }

        /// <summary>
        /// After confirmation, clears all data of the chosen application from the entity, then
        /// reads the entity again to rebuild the list of remaining applications and their rows.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRoGV.iCommandIssued++;
            int index = ApplicatioComboEdit.SelectedIndex;
            if (index == -1)
                return;

            if (allXdataApps.Count <= index)
                return;

            string sapp = ApplicatioComboEdit.Items[index].ToString();
            if (!TorviRoGV.AskMessage("Are you sure you want to delete this entity's XDATA?"))
                return;

            XDATAEnity xdataApp = allXdataApps[index];
            // The entity id comes from allXdataApps at the combo position.
            DeleteEntityXdata(xdataApp.ID, sapp);

            using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                try
                {
                    XDATAEnitities_Select.Clear();
                    GridProperties_Modify.Clear();

                    DBObject oEntity = tr.GetObject(xdataApp.ID, OpenMode.ForRead);
                    if (oEntity != null)
                    {
                        HashSet<string> appnamesLeft = new HashSet<string>();
                        // xdataApp is passed by ref and refilled from the entity's current data.
                        TorviRoGV.GetUserXData(oEntity, ref xdataApp, ref appnamesLeft, ref GridProperties_Modify);

                        allXdataApps.Clear();
                        TorviRoGV.GetAllXDATAApps(appnamesLeft, xdataApp, ref allXdataApps);

                        ApplicatioComboEdit.Items.Clear();
                        if (appnamesLeft.Count > 0)
                        {
                            foreach (string ss in appnamesLeft)
                                ApplicatioComboEdit.Items.Add(ss);

                            ApplicatioComboEdit.SelectedIndex = 0;
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the entity's data for sapp with a buffer holding only the application name,
        /// which removes that application's items and leaves other applications' data in place.
        /// Errors are shown, and the transaction is then not committed.
        /// </summary>
        private void DeleteEntityXdata(ObjectId ID, string sapp)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity ent = tr.GetObject(ID, OpenMode.ForWrite) as Entity;
                        // Entities without any xdata are not written.
                        if (ent.XData != null)
                            ent.XData = new ResultBuffer(new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, sapp) });

                        tr.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        TorviRoGV.DisplayMessage(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Needs both pending rows and picked objects, then writes the rows to every picked object
        /// with a confirmation message.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            TorviRoGV.iCommandIssued++;
            if (GridProperties_Add == null || GridProperties_Add.Count == 0 || col.Count == 0)
            {
                TorviRoGV.DisplayMessage("No XDATA listed or entities have been specified");
                return;
            }

            AddXdataToSelectedObjects(GridProperties_Add, col, true);
        }

        /// <summary>
        /// Writes props to each object in ids within one locked transaction, then rescans the
        /// drawing. bmessaege controls the confirmation message; errors are shown as their message.
        /// </summary>
        private void AddXdataToSelectedObjects(List<UserProp> props, ObjectIdCollection ids, bool bmessaege)
        {
            if (props.Count == 0 || ids.Count == 0)
                return;

            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (doc.LockDocument())
                {
                    Transaction tr = doc.TransactionManager.StartTransaction();
                    using (tr)
                    {
                        // Each distinct application is registered first, through transactions
                        // nested inside tr.
                        foreach (string sapp in props.Select(x => x.ApplicationName).Distinct())
                            AddRegAppTableRecord(sapp, doc);

                        foreach (ObjectId id in ids)
                        {
                            // Every object gets the same buffer contents, except Handle rows,
                            // which use that object's own handle.
                            DBObject obj = tr.GetObject(id, OpenMode.ForWrite);

                            using (ResultBuffer rb = new ResultBuffer())
                            {
                                string sapp = null;
                                // OrderBy is stable, so rows keep their order within each
                                // application and each application name is written once. Rows A:x,
                                // B:y, A:z become A, x, z, B, y.
                                foreach (UserProp prop in props.OrderBy(x => x.ApplicationName))
                                {
                                    // each row under its own application
                                    if (prop.ApplicationName != sapp)
                                    {
                                        sapp = prop.ApplicationName;
                                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, sapp));
                                    }

                                    // Each row type maps to one group code: STr 1000 as
                                    // "key=value", LAyer 1003, Handle 1005, Point3d 1010, Pos
                                    // 1011, DISP 1012, DIR 1013, Real 1040, DIST 1041, SCale 1042,
                                    // Int 1070, LOng 1071.
                                    if (prop._Type == DataTypes.STr)
                                    {
                                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, prop.Key + "=" + prop.Value));
                                    }
                                    else if (prop._Type == DataTypes.LAyer)
                                    {
                                        rb.Add(new TypedValue(1003, prop.Value));
                                    }
                                    else if (prop._Type == DataTypes.Real)
                                    {
                                        double d;
                                        // A numeric row whose text does not parse is dropped
                                        // without a message.
                                        if (double.TryParse(prop.Value, out d))
                                            rb.Add(new TypedValue(1040, d));
                                    }
                                    else if (prop._Type == DataTypes.Point3d)
                                    {
                                        rb.Add(new TypedValue(1010, prop.PT));
                                    }
                                    else if (prop._Type == DataTypes.DIST)
                                    {
                                        double d;
                                        if (double.TryParse(prop.Value, out d))
                                            rb.Add(new TypedValue(1041, d));
                                    }
                                    else if (prop._Type == DataTypes.DISP)
                                    {
                                        rb.Add(new TypedValue(1012, prop.PT));
                                    }
                                    else if (prop._Type == DataTypes.SCale)
                                    {
                                        double d;
                                        if (double.TryParse(prop.Value, out d))
                                            rb.Add(new TypedValue(1042, d));
                                    }
                                    else if (prop._Type == DataTypes.Pos)
                                    {
                                        rb.Add(new TypedValue(1011, prop.PT));
                                    }
                                    else if (prop._Type == DataTypes.DIR)
                                    {
                                        rb.Add(new TypedValue(1013, prop.PT));
                                    }
                                    else if (prop._Type == DataTypes.Int)
                                    {
                                        int i;
                                        if (int.TryParse(prop.Value, out i))
                                            rb.Add(new TypedValue(1070, i));
                                    }
                                    else if (prop._Type == DataTypes.Handle)
                                    {
                                        // The handle written is the target object's own handle,
                                        // not the row's value.
                                        rb.Add(new TypedValue(1005, id.Handle));
                                    }
                                    else if (prop._Type == DataTypes.LOng)
                                    {
                                        int i;
                                        if (int.TryParse(prop.Value, out i))
                                            rb.Add(new TypedValue(1071, i));
                                    }
                                }

                                // Assigning XData sets the data for the applications named in this
                                // buffer.
                                obj.XData = rb;
                            }
                        }
                        tr.Commit();
                    }

                    // Rescans so that the lists show the new data.
                    ListAllXData();

                    if (bmessaege)
                        TorviRoGV.DisplayMessage("XDATA has been added.");
                }
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage(ex.Message);
            }
        }

        /// <summary>
        /// Loads pending rows from an XML list of SavedXDATA, replacing the current pending rows. A
        /// file that cannot be read or parsed shows the error message.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            string sfile = "";
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XDATA File (*.xml)|*.xml";
            if (dlg.ShowDialog() == true)
                sfile = dlg.FileName;
            else
                return;

            if (!File.Exists(sfile))
                return;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<SavedXDATA>));
                using (StreamReader reader = new StreamReader(sfile))
                {
                    // The loaded list is also kept in _SavedXDATAs.
                    _SavedXDATAs = (List<SavedXDATA>)serializer.Deserialize(reader);
                }

                GridProperties_Add.Clear();
                XDataListAdd.ItemsSource = null;

                foreach (SavedXDATA saved in _SavedXDATAs)
                {
                    UserProp prop = new UserProp();
                    prop.ApplicationName = saved.ApplicationName;
                    prop.Key = saved.Name;
                    prop.Value = saved.Value;
                    prop._Type = (DataTypes)saved.Type;
                    Point3d pt = Point3d.Origin;
                    // Saved point values carry brackets, such as "(1,2,0)", so they are trimmed
                    // before parsing. A value that is not a point leaves PT at the origin.
                    GetPointFromString(saved.Value.Trim('(', ')'), ref pt);
                    prop.PT = pt;
                    GridProperties_Add.Add(prop);
                }

                if (GridProperties_Add.Count > 0)
                {
                    XDataListAdd.ItemsSource = GridProperties_Add;
                    ApplyButton.IsEnabled = true;
                    SaveButton.IsEnabled = true;
                    SaveAsButton.IsEnabled = true;
                }
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage(ex.Message);
            }
        }

        /// <summary>
        /// Serializes the pending rows to sfilename as a list of SavedXDATA, with each type stored
        /// as its number.
        /// </summary>
        private void SavedXDATAtoFile()
        {
            try
            {
                TorviRoGV.iCommandIssued++;
                if (GridProperties_Add == null || GridProperties_Add.Count == 0)
                {
                    TorviRoGV.DisplayMessage("No XDATA listed have been specified");
                    return;
                }

                _SavedXDATAs = new List<SavedXDATA>();
                foreach (UserProp prop in GridProperties_Add)
                {
                    SavedXDATA saved = new SavedXDATA();
                    saved.ApplicationName = prop.ApplicationName;
                    saved.Value = prop.Value;
                    saved.Name = prop.Key;
                    saved.Type = (int)prop._Type;
                    _SavedXDATAs.Add(saved);
                }

                XmlSerializer serializer = new XmlSerializer(typeof(List<SavedXDATA>));
                // PT is not stored; OpenButton_Click rebuilds it from the value text.
                using (StreamWriter writer = new StreamWriter(sfilename))
                {
                    serializer.Serialize(writer, _SavedXDATAs);
                }
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage(ex.Message);
            }
        }

        /// <summary>
        /// Save writes straight to sfilename when that file exists, and otherwise asks for a path.
        /// Opening a file does not set sfilename.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(sfilename))
                SavedXDATAtoFile();
            else
                SaveAs();
        }

        /// <summary>
        /// The save path changes only when the dialog is confirmed.
        /// </summary>
        private void SaveAs()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "XDATA File (*.xml)|*.xml";
            if (dlg.ShowDialog() == true)
            {
                sfilename = dlg.FileName;
                SavedXDATAtoFile();
            }
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            SaveAs();
        }

        /// <summary>
        /// Shows or hides the pick check box and the name box for the chosen type, and prefills
        /// Handle and Layer values from the object chosen in SelectedObjectType.
        /// </summary>
        private void TypesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int typeIndex = TypesList.SelectedIndex;
            if (typeIndex == -1)
                return;

            int objIndex = SelectedObjectType.SelectedIndex;
            if (objIndex == -1)
                return;

            // Returns early until some object has been picked, so choosing a type before that
            // leaves the boxes as they are.
            if (col.Count <= objIndex)
                return;

            PropertyValueBox.Text = "";
            PropertyNameBox.Text = "";
            SelectCheck.Visibility = Visibility.Hidden;
            PropertyNameBox.Visibility = Visibility.Hidden;

            DataTypes type = (DataTypes)typeIndex;
            // The check box appears only for types whose value can be picked in the drawing.
            if (type == DataTypes.DIR || type == DataTypes.DISP || type == DataTypes.DIST || type == DataTypes.Point3d || type == DataTypes.Pos)
                SelectCheck.Visibility = Visibility.Visible;

            if (type == DataTypes.STr)
                PropertyNameBox.Visibility = Visibility.Visible;

            // A Handle row gets the key "Handle" and the chosen object's handle as its value.
            if (type == DataTypes.Handle)
            {
                PropertyNameBox.Text = "Handle";
                PropertyValueBox.Text = col[objIndex].Handle.ToString();
            }

            // A Layer row gets the key "Layer" and the chosen object's layer name.
            if (type == DataTypes.LAyer)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The transaction only reads the layer and ends without a commit.
                Transaction tr = doc.TransactionManager.StartTransaction();
                using (tr)
                {
                    Entity ent = tr.GetObject(col[objIndex], OpenMode.ForRead) as Entity;
                    PropertyNameBox.Text = "Layer";
                    PropertyValueBox.Text = ent.Layer;
                }
            }
        }

        /// <summary>
        /// Opens the export dialog with the drawing-wide key lists and the current entity view.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            new ExportExcelView(_AllExportedData, XDATAEnitities_Select_View).ShowDialog();
        }

        /// <summary>
        /// Export is enabled only on the tab at index 2, and only when both lists have data.
        /// Leaving that tab disables it.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MainTab.SelectedIndex == 2)
            {
                if (XDATAEnitities_Select_View.Count > 0 && _AllExportedData.Count > 0)
                    ExportButton.IsEnabled = true;
            }
            else
                ExportButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// XML form of one pending row. XmlSerializer uses the implicit public constructor and the
    /// settable properties.
    /// </summary>
    public class SavedXDATA
    {
        public string ApplicationName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Holds the numeric DataTypes value of the row.
        /// </summary>
        public int Type { get; set; }
    }
}
