/*
 * Modal one-line input dialog: the caller shows it with ShowDialog, then reads OK and Value, which
 * hold a confirmed trimmed entry or stay false and empty.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Autodesk.AutoCAD.DatabaseServices;
using Colors = System.Windows.Media.Colors;


namespace TorviRo.XDATAo1
{
    public partial class EditOneFieldView : Window
    {
        /// <summary>
        /// Stays false unless OK is pressed with text, so closing the window by its frame also
        /// counts as cancel.
        /// </summary>
        public bool OK;
        public string Value = "";
        public EditOneFieldView()
        {
            InitializeComponent();
            this.Icon = TorviRoGV.GetEmbeddedImage("TorviRo.XDATAo1.export.png");
        }

        private void EditValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string name = EditValue.Text.Trim();
            // A blank entry shows a message and keeps the dialog open for another try.
            if (name.Length == 0)
            {
                TorviRoGV.DisplayMessage("Name cannot be null");
                return;
            }
            this.Value = name;

            OK = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            OK = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
