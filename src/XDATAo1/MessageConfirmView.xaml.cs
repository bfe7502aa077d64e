/*
 * A WPF dialog showing a message with OK and Cancel. After it closes, the caller reads OK, which
 * is true only if OK was clicked; closing the window any other way leaves it false.
 */
using System.Windows;

namespace TorviRo.XDATAo1
{
    public partial class MessageConfirmView : Window
    {
        public bool OK;

        public MessageConfirmView(string message)
        {
            InitializeComponent();
            this.Icon = TorviRoGV.GetEmbeddedImage("TorviRo.XDATAo1.XDATAo1.jpg");
            MessageText.Text = message;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            OK = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            OK = false;
            this.Close();
        }
    }
}
