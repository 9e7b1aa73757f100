/*
 * Starts the Windows Forms app on an STA thread, hooking UI-thread and app-domain exception events
 * before Form1 runs.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ASP
{
    static class Program
    {
        /// <summary>
        /// 默认的应用程序入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Registered before Application.Run so exceptions raised while Form1 runs reach this
            // handler.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            // Shows only the exception's message text, without type or stack trace.
            MessageBox.Show(ex.Message);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
        }
    }
}
