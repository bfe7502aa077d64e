/*
 * A window that shows one message with the embedded icon and closes on OK, giving no result back.
 */
using System.Windows;

namespace TorviRo.XDATAo1
{
    public partial class MessageView : Window
    {
        public MessageView(string message)
        {
            InitializeComponent();
            this.Icon = TorviRoGV.GetEmbeddedImage("TorviRo.XDATAo1.XDATAo1.jpg");
            MessageText.Text = message;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
