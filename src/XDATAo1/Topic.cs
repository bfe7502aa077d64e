/*
 * A named text value with a check state. Only IsChecked raises PropertyChanged, on every set even
 * when unchanged, so a bound check box follows changes made in code; Name and Value changes are
 * not announced.
 */
using System.ComponentModel;

namespace TorviRo.XDATAo1
{
    public class Topic : INotifyPropertyChanged
    {
        private bool _IsChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; } = "";
        public string Value { get; set; } = "";

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }
    }
}
