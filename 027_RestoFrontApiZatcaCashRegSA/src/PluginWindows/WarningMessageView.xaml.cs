using System.Windows;

namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    /// <summary>Shows one warning (title and text) until the staff close it.</summary>
    public partial class WarningMessageView : Window
    {
        public WarningMessageView()
        {
            InitializeComponent();
        }

        /// <summary>Called by UIDispatcher.ShowWindow before the window is shown.</summary>
        public void AddExternalProperties(WarningMessageArgs args)
        {
            Title = args.Title;
            MessageText.Text = args.Message;
        }

        private void OnOk(object sender, RoutedEventArgs e) => Close();
    }
}
