/*
 * Sends an HTTP GET with a user id or e-mail and the app id to an address the registry can
 * override, and reads the JSON answer as an EntitlementResponse. IsTerraineXAsync checks the id
 * given to the constructor. The OK button checks a typed e-mail and closes the window with
 * DialogResult true only on success. The last answer or error text is kept for RetX and
 * LicMessage, and Pingal posts usage figures to the same address.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;

namespace TorviRo.XDATAo1
{
    // The licence check: the Autodesk App Store entitlement service answers for the signed-in AutoCAD user,
    // else for the licence e-mail that this window asks for.
    public partial class TerrainView : Window
    {
        /// <summary>
        /// Static and shared by every window, so repeated checks reuse one client.
        /// </summary>
        private static readonly HttpClient _Client = new HttpClient();

        private string _AppId = "";
        private string _UserId = "";
        private string _Email = "";
        private string _Message = "";
        private bool _IsQuazi = false;

        public TerrainView(string appId, string userId, string productName)
        {
            InitializeComponent();
            this.Icon = TorviRoGV.GetEmbeddedImage("TorviRo.XDATAo1.XDATAo1.jpg");
            this.Title = productName + " License";
            _AppId = appId;
            // A null id leaves _UserId empty, so IsTerraineXAsync answers false without a request
            // and _IsQuazi stays false.
            if (userId != null)
            {
                _UserId = userId.Trim();
            }
        }

        public async Task<bool> IsTerraineXAsync()
        {
            if (_UserId.Length == 0)
            {
                return false;
            }
            _IsQuazi = true;
            return await IsEntitledAsync(_UserId);
        }

        public bool IsQuazi()
        {
            return _IsQuazi;
        }

        public string RetX()
        {
            return _Message;
        }

        public string Barried()
        {
            return _Email;
        }

        public string LicMessage()
        {
            return _Message;
        }

        public string GetCurrentVersion()
        {
            return TorviRoGV.CurrentVersion;
        }

        public static string CurrentVersion(string productName)
        {
            return productName + " " + TorviRoGV.CurrentVersion;
        }

        public void Pingal(int count, string email, string acadVer, string product)
        {
            try
            {
                Dictionary<string, string> figures = new Dictionary<string, string>();
                figures.Add("userid", _UserId);
                figures.Add("appid", _AppId);
                figures.Add("count", count.ToString());
                figures.Add("email", email);
                figures.Add("acadver", acadVer);
                figures.Add("product", product);
                // The answer is never read: Wait(10000) blocks the caller up to ten seconds and
                // returns either way, and the empty catch drops any failure.
                _Client.PostAsync(ServiceAddress(), new FormUrlEncodedContent(figures)).Wait(10000);
            }
            catch
            {
            }
        }

        private static string ServiceAddress()
        {
            string csValue = "";
            // When the registry value Entitlement/Address is found, it replaces the public
            // endpoint for both the check and Pingal.
            if (TorviRoGV.ReadFromRegistry("Entitlement", "Address", ref csValue))
            {
                return csValue;
            }
            return "https://apps.autodesk.com/webservices/checkentitlement";
        }

        private async Task<bool> IsEntitledAsync(string userId)
        {
            try
            {
                // EscapeDataString turns a value such as A+B & C into A%2BB%20%26%20C, so it
                // cannot split the query.
                string url = ServiceAddress() + "?userid=" + Uri.EscapeDataString(userId) + "&appid=" + Uri.EscapeDataString(_AppId);
                string json = await _Client.GetStringAsync(url);
                EntitlementResponse answer = JsonConvert.DeserializeObject<EntitlementResponse>(json);
                _Message = answer.Message ?? "";
                return answer.IsValid;
            }
            catch (Exception ex)
            {
                _Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// OK stays disabled during the await, so a second click cannot start another check.
        /// </summary>
        private async void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string email = EmailBox.Text.Trim();
            if (email.Length == 0)
            {
                TorviRoGV.DisplayMessage("E-mail cannot be null");
                return;
            }
            _Email = email;
            OKButton.IsEnabled = false;
            bool valid = await IsEntitledAsync(email);
            OKButton.IsEnabled = true;
            if (valid)
            {
                this.DialogResult = true;
                return;
            }
            // On failure the window stays open showing why, and another e-mail can be tried.
            MessageText.Text = _Message;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
