/*
 * Sets MainPage as the root visual at startup and, when no debugger is attached, marks unhandled
 * exceptions as handled and re-raises them as JavaScript errors in the hosting browser page. The
 * constructor attaches all three handlers before InitializeComponent, and the error report runs
 * later on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace Upload_FileUploadStarting_exception
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                // Queued on the dispatcher so the report runs after this handler returns. With a
                // debugger attached, the exception is left unhandled.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            // Any failure while building or evaluating the script is swallowed, so reporting never
            // raises a second error.
            try
            {
                string err = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become apostrophes and CRLF becomes the two characters \n, so the
                // text stays inside the double-quoted JavaScript string built below.
                err = err.Replace('"', '\'').Replace("\r\n", @"\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + err + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
