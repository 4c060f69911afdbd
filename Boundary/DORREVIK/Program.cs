/*
 * Starts the program and picks which main form to show. It sets up WinForms rendering and hooks a
 * handler that logs UI-thread exceptions. It then copies the system number and customer from
 * resources into ClsGlobal and runs one of three main forms based on the system number. Exceptions
 * that escape Application.Run are logged with their message and inner exception.
 */
using DBAccess.EAI;
using System;
using System.Threading;
using System.Windows.Forms;
using BRATENO.Properties;

namespace Boundary.DORREVIK
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The handler must be attached before Application.Run, so that unhandled UI-thread
            // exceptions go to the log instead of the default WinForms error dialog.
            CustomExceptionHandler ch = new CustomExceptionHandler();
            Application.ThreadException += new ThreadExceptionEventHandler(ch.OnThreadException);

            // These must be set before the form choice below, because that choice compares
            // defaultSystemNo.
            ClsGlobal.defaultSystemNo = ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = ImgResources.rsSystemCustomer;
            try
            {
                // Any system number that matches neither the SAAS number nor the tool number falls
                // through to frmMainAB.
                if (ClsGlobal.defaultSystemNo.Equals(ClsGlobal.defaultSystemNoSAAS))
                {
                    Application.Run(new frmMainSAAS());
                }
                else if (ClsGlobal.defaultSystemNo.Equals(ClsGlobal.defaultSystemNoBRTTOOL))
                {
                    Application.Run(new frmMainTool());
                }
                else
                {
                    Application.Run(new frmMainAB());
                }
            }
            catch (Exception ex)
            {
                ClsGlobal.objErrorControl.WriteErrorLog("Run", "STAThread log", ex.Message, ClsGlobal.ConfigTypeName);
                if (ex.InnerException != null)
                    ClsGlobal.objErrorControl.WriteErrorLog("Run", "STAThread log", ex.InnerException.ToString(), ClsGlobal.ConfigTypeName);
            }
        }
        internal class CustomExceptionHandler
        {
            public void OnThreadException(object sender, ThreadExceptionEventArgs t)
            {
                // The message is logged first, then the full inner exception text when there is
                // one. Nothing is rethrown, so the application keeps running after the error.
                ClsGlobal.objErrorControl.WriteErrorLog("EU0002009", "OnThread log", t.Exception.Message, ClsGlobal.ConfigTypeName);
                if (t.Exception.InnerException != null)
                    ClsGlobal.objErrorControl.WriteErrorLog("EU0002009", "OnThread log", t.Exception.InnerException.ToString(), ClsGlobal.ConfigTypeName);
            }

        }
    }
}
