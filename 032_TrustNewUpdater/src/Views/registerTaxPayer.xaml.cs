using AutoMapper;
using System.Windows;
using System.Windows.Media;
using TrustNewUpdater.ViewModel;

namespace TrustNewUpdater.Views
{
    /// <summary>
    /// Interaction logic for registerTaxPayer.xaml
    /// </summary>
    public partial class registerTaxPayer : Window
    {
        private static readonly Mapper Mapper;

        /// <summary>
        /// The window owns its view model; every field in the XAML binds to it, and the Register
        /// button runs its RegisterCommand.
        /// </summary>
        public registerTaxPayer()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve once this is set, so any field default in the
            // view model shows on first display.
            DataContext = new OrgInfoVM();
        }

        /// <summary>
        /// WindowStyle is None, so there is no system title bar; this button and the minimize
        /// button stand in for its controls.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            registerBtn.IsEnabled = true;
            var converter = new SolidColorBrush(Color.FromRgb(227, 22, 111));
            registerBtn.Background = converter;
        }

        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            registerBtn.IsEnabled = false;
            registerBtn.Background = Brushes.Gray;
        }

        private void registerBtn_Click()
        {
        }
    }
}
