/*
 * Lets the user pick one XData application and the property keys to use as columns, then writes a
 * CSV file. When the window opens it loads the saved column choices from a per-user text file,
 * lists the application names, and restores the last file path and grouping mode from the
 * registry. Selecting an application fills the checkbox list, with each box set from the saved
 * choices. OK saves the choices back and writes the application name and a header row. It then
 * writes either one counted row per distinct entity name (grouped) or one row per entity
 * (itemized), with every cell passed through CsvField.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorviRo.XDATAo1
{
    /// <summary>
    /// Interaction logic for ExportExcelView.xaml
    /// </summary>
    public partial class ExportExcelView : Window
    {
        /// <summary>
        /// One entry per application, each with its property topics.
        /// </summary>
        private List<ExportedData> AllExportedData = new List<ExportedData>();
        /// <summary>
        /// Every entity that could be exported. Rows are picked by matching ApplicationName.
        /// </summary>
        private List<XDATAEnity> XDATAEnitities_Select_View;
        /// <summary>
        /// Topics for the selected application. HeaderListBox binds to this collection, and OK
        /// reads each IsChecked from it.
        /// </summary>
        private ObservableCollection<Topic> AllExportedData_Selected = new ObservableCollection<Topic>();

        private string _sPath = "";
        /// <summary>
        /// Raw "name=1" or "name=0" lines read once from the properties file when the window opens.
        /// </summary>
        private List<string> savedProps = new List<string>();

        /// <summary>
        /// GroupRadio is checked before ListApplications runs, so grouped mode is the default when
        /// the registry holds no choice.
        /// </summary>
        public ExportExcelView(List<ExportedData> _AllExportedData, List<XDATAEnity> XDATAEnitities)
        {
            InitializeComponent();
            this.Icon = TorviRoGV.GetEmbeddedImage("TorviRo.XDATAo1.XDATAo1.jpg");

            AllExportedData = _AllExportedData;
            XDATAEnitities_Select_View = XDATAEnitities;
            GroupRadio.IsChecked = true;

            ListApplications();
        }

        private void ListApplications()
        {
            // The relative path is appended by concatenation, so Path.Combine gets a single full
            // path and returns it unchanged.
            _sPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + TorviRoGV.PropFilePath);

            // savedProps is filled before any application is selected, because setting
            // SelectedIndex below raises SelectionChanged, which reads it through ItemChecked.
            if (System.IO.File.Exists(_sPath))
            {
                string[] _props = System.IO.File.ReadAllLines(_sPath);
                foreach (string item in _props)
                {
                    savedProps.Add(item);
                }
            }

            ApplicationList.Items.Clear();
            foreach (ExportedData ed in AllExportedData)
            {
                ApplicationList.Items.Add(ed.ApplicationName);
            }
            if (ApplicationList.Items.Count > 0)
            {
                // Selecting the first application fills the topic list straight away.
                ApplicationList.SelectedIndex = 0;
            }

            string csValue = "";

            if (TorviRoGV.ReadFromRegistry("FilePath", "Path", ref csValue))
            {
                DirName.Text = csValue;
            }

            csValue = "";
            // "1" selects grouped mode, any other stored value selects itemized, and no stored
            // value leaves the default.
            if (TorviRoGV.ReadFromRegistry("GroupRadio", "Checked", ref csValue))
            {
                if (csValue.Equals("1"))
                {
                    GroupRadio.IsChecked = true;
                }
                else
                {
                    ItemizedRadio.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// With no saved lines every topic starts checked. Otherwise the first line whose name
        /// matches decides, and names not in the file start unchecked. Example: lines "Size=1" and
        /// "Mat=0" give Size true, Mat false and Color false. A line that splits into more than two
        /// parts is ignored.
        /// </summary>
        private bool ItemChecked(string sprop)
        {
            if (savedProps.Count == 0)
            {
                return true;
            }

            foreach (string item in savedProps)
            {
                string[] s = item.Split('=');
                if (s.Length == 2)
                {
                    if (s[0].Equals(sprop))
                    {
                        if (s[1].Equals("1"))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the file name and the selected application, saves the column choices, builds
        /// every row in _rows, and writes them all at once.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string sfile = DirName.Text.Trim();

            if (sfile.Length == 0)
            {
                TorviRoGV.DisplayMessage("File name cannot be null!");
                return;
            }

            int iselected = ApplicationList.SelectedIndex;
            if (iselected == -1)
            {
                TorviRoGV.DisplayMessage("No Application name has been selected!");
                return;
            }

            string sAppName = ApplicationList.Items[iselected].ToString();
            if (sAppName.Trim().Length == 0)
            {
                TorviRoGV.DisplayMessage("Invalid Application name!");
                return;
            }

            string sDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyleNor");
            if (System.IO.Directory.Exists(sDir) == false)
            {
                System.IO.Directory.CreateDirectory(sDir);
            }

            sDir = System.IO.Path.Combine(sDir, "XDATAo1");
            if (System.IO.Directory.Exists(sDir) == false)
            {
                System.IO.Directory.CreateDirectory(sDir);
            }

            string sPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + TorviRoGV.PropFilePath);
            // Makes sure the properties file's folder exists before WriteAllLines, which would
            // fail without it.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sPath));

            // get the properties

            List<string> _params = new List<string>();
            // Saves every listed topic, checked or not. The file is overwritten with only the
            // current application's topics, so another application's topics will start unchecked
            // next time.
            foreach (Topic item in AllExportedData_Selected)
            {
                string s = "";
                if (item.IsChecked)
                {
                    s = item.Name + "=1";
                }
                else
                {
                    s = item.Name + "=0";
                }
                _params.Add(s);
            }            

            System.IO.File.WriteAllLines(sPath, _params);
         
            // prepare for export

            _rows.Clear();
            // _rows is shared across clicks, so it is cleared first. Row one is the bare
            // application name.
            _rows.Add(sAppName);  // first row is the app name

            // second row is header

            List<string> _sProps = new List<string>();

            foreach (Topic item in AllExportedData_Selected)
            {
                if (item.IsChecked == true)
                {
                    _sProps.Add(item.Name);
                }
            }

            // Example: checked Size and Mat give "Count,Name,Size,Mat". With nothing checked the
            // header ends "Count,Name," with a trailing comma.
            string _dat = "Count,Name,";

            int icount = 0;
            foreach (string _s in _sProps)
            {
                string seperater = ",";
                // Leaves out the separator after the last column only.
                if (icount == _sProps.Count - 1)
                {
                    seperater = "";
                }

                _dat = _dat + CsvField(_s) + seperater;
                ++icount;
            }
            _rows.Add(_dat);

            // Writes one row per distinct entity name. The count is how many entities of this
            // application share that name, and the cells come only from the first such entity
            // because of the break. Example: three "Line" entities and one "Circle" give
            // "3,Line,..." and "1,Circle,...".
            if (GroupRadio.IsChecked == true)
            {
                HashSet<string> _names = new HashSet<string>();
                TorviRoGV.WriteToRegistry("GroupRadio", "Checked", "1");

                foreach (XDATAEnity item in XDATAEnitities_Select_View)
                {
                    if (item.ApplicationName.Equals(sAppName))
                    {
                        _names.Add(item.Name);
                    }
                }

                foreach (string iname in _names)
                {
                    int icount1 = 0;

                    foreach (XDATAEnity item in XDATAEnitities_Select_View)
                    {
                        if (item.ApplicationName.Equals(sAppName))
                        {
                            if (item.Name.Equals(iname))
                            {
                                ++icount1;
                            }
                        }
                    }

                    _dat = icount1.ToString() + "," + CsvField(iname);

                    foreach (XDATAEnity item in XDATAEnitities_Select_View)
                    {
                        if (item.ApplicationName.Equals(sAppName))
                        {
                            if (item.Name.Equals(iname))
                            {
                                foreach (string _sprop in _sProps)
                                {
                                    // A comma is written for every column even when no key
                                    // matches, so cells stay aligned and a missing property leaves
                                    // an empty cell. The first property with a matching key wins.
                                    _dat = _dat + ",";
                                    foreach (UserProp prop in item.GridProperties)
                                    {
                                        if (prop.Key.Equals(_sprop))
                                        {
                                            _dat = _dat + CsvField(prop.Value);
                                            break;
                                        }
                                    }
                                }
                                _rows.Add(_dat);

                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Itemized mode writes one row per entity of the selected application, with the
                // count fixed at 1.
                TorviRoGV.WriteToRegistry("GroupRadio", "Checked", "0");

                foreach (XDATAEnity item in XDATAEnitities_Select_View)
                {
                    if (item.ApplicationName.Equals(sAppName))
                    {
                        _dat = "1" + "," + CsvField(item.Name);

                        foreach (string _sprop in _sProps)
                        {
                            _dat = _dat + ",";
                            foreach (UserProp prop in item.GridProperties)
                            {
                                if (prop.Key.Equals(_sprop))
                                {
                                    _dat = _dat + CsvField(prop.Value);
                                    break;
                                }
                            }
                        }
                        _rows.Add(_dat);
                    }
                }
            }
            // If the write fails, the message is shown and the window stays open. The properties
            // file and the registry mode have already been saved by this point.
            try
            {
                System.IO.File.WriteAllLines(sfile, _rows);
            }
            catch (Exception ex)
            {
                TorviRoGV.DisplayMessage(ex.Message);
                return;
            }
            this.Close();
        }

        // A CSV cell: quoted, with its quotes doubled, where it holds a comma, a quote or a line break.
        private static string CsvField(string s)
        {
            if (s.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) == -1)
            {
                return s;
            }
            // Example: the text 5" pipe becomes "5"" pipe" inside quotes.
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        List<ExportedRows> _Proprows = new List<ExportedRows>();
        /// <summary>
        /// Output lines for the CSV file, rebuilt on each OK click.
        /// </summary>
        List<string> _rows = new List<string>();

        /// <summary>
        /// Rebuilds the topic list for the selected application. The topics are the same objects
        /// held in AllExportedData, and each IsChecked is reset from the saved file, so unsaved
        /// ticks are lost when the user switches applications.
        /// </summary>
        private void ApplicationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ApplicationList.SelectedIndex < 0)
            {
                return;
            }

            string sAppName = ApplicationList.Items[ApplicationList.SelectedIndex].ToString();

            AllExportedData_Selected.Clear();
            HeaderListBox.ItemsSource = null;

            List<Topic> pTopics = new List<Topic>();
            foreach (ExportedData item in AllExportedData)
            {
                if (item.ApplicationName == sAppName)
                {
                    foreach (Topic topic in item.PropTopics)
                    {
                        topic.IsChecked = ItemChecked(topic.Name);
                        pTopics.Add(topic);
                    }
                }
            }

            // Sorts the topics by name, which also sets the list order and the column order
            // written by OK.
            pTopics = pTopics.OrderBy(x => x.Name).ToList();

            foreach (Topic item in pTopics)
            {
                AllExportedData_Selected.Add(item);
            }

            HeaderListBox.ItemsSource = AllExportedData_Selected;
        }

        /// <summary>
        /// Affects only the topics of the application selected at that moment.
        /// </summary>
        private void CheckAllRadio_Checked(object sender, RoutedEventArgs e)
        {
            foreach (Topic item in AllExportedData_Selected)
            {
                item.IsChecked = true;
            }
        }

        private void UncheckAllRadio_Checked(object sender, RoutedEventArgs e)
        {
            foreach (Topic item in AllExportedData_Selected)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// CheckFileExists is false so a new file name can be typed. The last path is offered
        /// first, and the chosen path is saved to the registry straight away, even if OK is never
        /// pressed.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
                string csValue = "";

                // Set filter options.
                openFileDlg.Filter = "Excel File (*.csv)|*.csv";
                openFileDlg.CheckFileExists = false;

                if (TorviRoGV.ReadFromRegistry("FilePath", "Path", ref csValue))
                {
                    openFileDlg.FileName = csValue;
                }

                Nullable<bool> result = openFileDlg.ShowDialog();
                if (result == true)
                {
                    TorviRoGV.WriteToRegistry("FilePath", "Path", openFileDlg.FileName);
                    this.DirName.Text = openFileDlg.FileName;
                }
            }
            catch (Exception ex)
            {
                TorviRoGV.DisplayMessage("Error 132: " + ex.Message);
            }
        }
    }
}
