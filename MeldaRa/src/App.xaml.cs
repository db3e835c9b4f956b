using System.Windows;

namespace MeldaRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The command line, kept for MainWindow: Args[0] is a config file path and Args[1] the
        /// mode. Set in Startup, which runs before the StartupUri window is built.
        /// </summary>
        public static StartupEventArgs args;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            args = e;
        }
    }
}
