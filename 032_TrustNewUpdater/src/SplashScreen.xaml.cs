using Squirrel;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace TrustNewUpdater
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public static Action RestartAppEvent;
        DispatcherTimer dT = new DispatcherTimer();
        bool needUpdate = false;
        public SplashScreen()
        {
            Loaded += SplashScreen_Loaded;
            InitializeComponent();
            AddVersionNumber();
            dT.Tick += dT_Tick;
            // The splash stays visible for three seconds before the first tick starts the update
            // check.
            dT.Interval = new TimeSpan(0, 0, 3);
            dT.Start();



        }
        void AddVersionNumber()
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // The title shows the versionNumber app setting rather than the executable's file
            // version.
            Title += "     v." + ConfigurationManager.AppSettings["versionNumber"];

        }

        void SplashScreen_Loaded(object sender, RoutedEventArgs e)
        {

            // WorkArea excludes the taskbar, so the window is centred in the usable screen space.
            double screenHeight = SystemParameters.WorkArea.Height;
            double screenWidth = SystemParameters.WorkArea.Width;
            this.Top = (screenHeight - this.Height) / 2;
            this.Left = (screenWidth - this.Width) / 2;


        }

        private async void dT_Tick(object sender, EventArgs e)
        {
            // When an update is applied, checkForUpdate restarts into the new version before the
            // main window below is created.
            await updater.checkForUpdate();
            if (updater.needUpdate)
            {
                needUpdate = true;
            }
            var w = new Views.mainWindow();
            if (needUpdate)
            {
                w.AppNeedUpdate = true;
                // With an update pending, the main window's install control is disabled.
                w.install.IsEnabled = false;
            }
            // Stopping the timer ensures no later tick opens another main window.
            dT.Stop();
            w.Show();
            this.Close();


        }




    }
}
