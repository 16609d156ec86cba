using LANTorrent.Classes;
using LANTorrent.Helpers;
using LANTorrent.Properties;
using LANTorrent.Service;
using log4net;
using log4net.Config;
using System;
using System.Windows;
using System.Windows.Threading;

namespace LANTorrent
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static ILog Log;

        public static SplashScreen SplashScreen;
        public static Window MainWnd;

        /// <summary>
        /// WPF needs the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            // Reads the log4net configuration from the application config file; this must happen
            // before any logger is taken.
            XmlConfigurator.Configure();
            Log = LogManager.GetLogger(typeof(App));
            //Splash Screen
            // Closing the splash, the only window then, must not end the application; the main
            // window, which sets MainWnd, ends it when it closes.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            ShowSplashScreen();
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run();
        }
        private static void ShowSplashScreen()
        {
            SplashScreen = new SplashScreen();
            // ShowDialog blocks Main until the splash closes, so app.Run starts only after that.
            SplashScreen.ShowDialog();
        }
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log.Fatal("Fatal Exception", e.Exception);
            // Leaving Handled false logs the exception but still lets it end the process.
            e.Handled = false;
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log.Fatal("Fatal Exception", e.Exception);
            e.Handled = false;
        }
    }
}
