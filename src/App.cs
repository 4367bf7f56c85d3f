/*
 * Chooses the first window at startup: the auth window by default, or the main window once
 * settings.xml exists in the user's application-data folder.
 */
namespace solrevia
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Threading;

    public class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "solrevia");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "settings.xml");
            // OnStartup runs inside Run, after InitializeComponent has set auth.xaml, so this
            // assignment replaces it; main's constructor loads this file and would throw without
            // it.
            if (System.IO.File.Exists(path))
            {
                base.StartupUri = new Uri("main.xaml", UriKind.Relative);
            }
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
  
            base.StartupUri = new Uri("auth.xaml", UriKind.Relative);

        }

        [STAThread, DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            // This must run before Run, so the default StartupUri is already set when OnStartup
            // decides whether to replace it.
            app.InitializeComponent();
            app.Run();
        }
    }
}
