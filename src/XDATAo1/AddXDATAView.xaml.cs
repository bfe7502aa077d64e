/*
 * Attaches one "key=value" string of extended entity data, under a chosen registered application
 * name, to every object in a set of ids handed in by the caller. The constructor fills the type
 * list and the application combo. Picking a combo entry, or naming a new application through
 * EditOneFieldView, puts the name into NewAppName, which the add handler reads. On add, the
 * handler locks the active document and opens each object for write in one transaction. It makes
 * sure the name is registered, then lets AddXD append the pair to that application's data or start
 * new data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Colors;
using Autodesk.Windows;


namespace TorviRo.XDATAo1
{
    public partial class AddXDATAView : Window
    {
       
        ObjectIdCollection _col;
        private HashSet<string> _colNames_All = new HashSet<string>();
        private HashSet<string> _colNames= new HashSet<string>();
        ObservableCollection<UserProp> GridProperties = new ObservableCollection<UserProp>();

        /// <summary>
        /// SetTypes and ListData fill controls, so they must run after InitializeComponent.
        /// ListData runs after _colNames_All is assigned, so the combo shows the caller's names
        /// rather than the empty initial set.
        /// </summary>
        public AddXDATAView(ObjectIdCollection col, HashSet<string> colNames_All)
        {
           
             InitializeComponent();
            _col = col;
            SetTypes();
            _colNames_All = colNames_All;
            ListData();

        }

        void ListData()
        {

            foreach (string s in _colNames_All)
            {
                ApplicationsCombo.Items.Add(s);
            }
            if (ApplicationsCombo.Items.Count > 0)
            {
                // Selecting the first entry raises ApplicationsCombo_SelectionChanged, which
                // copies the name into NewAppName, so a default application name is set before the
                // user acts.
                ApplicationsCombo.SelectedIndex = 0;
            }

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        private void AddButton_Click(object sender, RoutedEventArgs e)
        {

            EditOneFieldView dlg = new EditOneFieldView();

            dlg.ShowDialog();
            // OK is only set after a non-empty trimmed entry, so a cancelled dialog leaves the
            // current name untouched.
            if (dlg.OK)
            {
                string name = dlg.Value;

                NewAppName.Text = name;


            }



        }

        /// <summary>
        /// Starts its own transaction on the document's transaction manager. Called from
        /// AddXDATAButton_Click, it is nested in the outer transaction, so the new record survives
        /// only if that one commits too. AutoCAD rejects XData under a name that is not in the
        /// RegAppTable. Failures are swallowed here and only show up later, when the XData is set.
        /// </summary>
        private void AddRegAppTableRecord(string regAppName, Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            try
            {
                Database db = doc.Database;

                {
                    Transaction tr = doc.TransactionManager.StartTransaction();
                    using (tr)
                    {
                        RegAppTable rat =(RegAppTable) tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
                        // Has turns repeat calls for the same name into a no-op; the caller
                        // registers once per object.
                        if (!rat.Has(regAppName))
                        {
                            rat.UpgradeOpen();
                            RegAppTableRecord ratr = new RegAppTableRecord();
                            ratr.Name = regAppName;
                            rat.Add(ratr);
                            tr.AddNewlyCreatedDBObject(ratr, true);
                        }
                        tr.Commit();
                    }
                }
            }
            catch { }


        }

        void SetTypes()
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
            TypesList.SelectedIndex = 0;

        }

        private void AddXDATAButton_Click(object sender, RoutedEventArgs e)
        {

            string sValue = PropertyValueBox.Text.Trim();
            string sKey = PropertyNameBox.Text.Trim();

            if (sValue.Trim().Length == 0)
            {
                TorviRoGV.DisplayMessage("Value cannot be null");
                return;
            }
            // A missing key is not an error: a value of 5 with no key is stored as "_=5".
            if (sKey.Trim().Length == 0)
            {
                sKey = "_";
            }
            if (NewAppName.Text.Trim().Length == 0)
            {
              TorviRoGV.DisplayMessage("Application name cannot be null");
                return;
            }

            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                {
                    // Writing to the drawing from a window, outside a command, needs the document
                    // lock.
                    DocumentLock docLock = doc.LockDocument();
                    using (docLock)

                    {
                        // One transaction covers all objects. An exception on any of them skips
                        // Commit, so disposing the transaction rolls back every change and the
                        // catch shows the message.
                        Transaction tr = doc.TransactionManager.StartTransaction();
                        using (tr)
                        {

                            foreach (ObjectId id in _col)
                            {
                                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                                AddRegAppTableRecord(NewAppName.Text, doc);
                                AddXD(sKey, sValue, obj);


                            }
                            tr.Commit();

                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                TorviRoGV.DisplayMessage(ex.Message);

            }


        }

        /// <summary>
        /// Stores key and value as a single ASCII string entry (group 1000); TypesList is not read
        /// here.
        /// </summary>
        private void AddXD(string skey, string sval, DBObject obj)
        {

            if (obj.XData != null)
            {
                XDATAEnity xdataEntity = new XDATAEnity();
                List<UserProp> props = new List<UserProp>();
                HashSet<string> colNames = new HashSet<string>();
                TorviRoGV.GetUserXData(obj, ref xdataEntity, ref colNames, ref props);
                List<XDATAEnity> xdataApps = new List<XDATAEnity>();
                TorviRoGV.GetAllXDATAApps(colNames, xdataEntity, ref xdataApps);
                {

                    // Existing entries for this application are kept and the new string goes after
                    // them. For example, data holding "A=1" becomes "A=1", "B=2". Assigning XData
                    // replaces only the data of the application named at the buffer's head, so
                    // other applications' data stays.
                    ResultBuffer rb = obj.GetXDataForApplication(NewAppName.Text);
                    if (rb == null)
                    {
                        // The object has data for other applications but none for this one, so the
                        // buffer must start with the application name (group 1001).
                        rb = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, NewAppName.Text));
                    }
                    using (rb)
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, skey + "=" + sval));
                        obj.XData = rb;
                    }

                }



            }
            else
            {
             
                // No extended data at all: the buffer is built as the application name followed by
                // the one string.
                TypedValue[]xDataValues=new TypedValue[]{ new TypedValue((int)DxfCode.ExtendedDataRegAppName, NewAppName.Text), 
                              new TypedValue((int)DxfCode.ExtendedDataAsciiString, skey + "=" + sval)
                };
              
                using (ResultBuffer rb = new ResultBuffer(xDataValues))
                {
                    obj.XData = rb;
                }
               
            }
        }



        private void ApplicationsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ApplicationsCombo.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared, and Items[-1] would throw.
            if (index == -1)
            {
                return;
            }

            this.NewAppName.Text = ApplicationsCombo.Items[index].ToString();


           

        }

    }

}
