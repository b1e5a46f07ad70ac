using System;
using System.Windows;
using System.Diagnostics;

namespace Farm2TaskBarNotifierDomain
{
    public class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool exitCalled = false;
            if(e.Args.Length > 0)
            {
                // look for exit flag
                if(Array.IndexOf(e.Args,"-exit") >= 0)
                {
                    exitCalled = true;
                }
            }

            if(exitCalled)
            {
                int currentProcessId = Process.GetCurrentProcess().Id;
               Process[] processList = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

                if(processList.Length > 0)
                    {
                        
                        for (int i = 0 ; i < processList.Length ; i++)
                        {
                            if(processList[i].Id != currentProcessId)
                            {                                 
                                processList[i].Kill();
                            }
                        }
                   }
                   Environment.Exit(0);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            
            this.StartupUri = new System.Uri("Farm2TrayManager.xaml", System.UriKind.Relative);
        }

        
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
