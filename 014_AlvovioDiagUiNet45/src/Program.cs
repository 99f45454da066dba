/*
 * Shows one Windows toast message from a desktop process. Main first makes sure a Start Menu
 * shortcut linked to the app id exists, waits one second, shows the toast through a notifier
 * created with that same id, and then deletes the shortcut. ToastNotify keeps the id and the
 * shortcut path that all three steps share.
 */
using System;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Alvovio.Diag.Ui.Net45
{
    class Program
    {
        static void Main(string[] args)
        {
            ToastNotify notify = new ToastNotify();
            // The returned presence flag is not checked, so the toast is shown either way.
            notify.CreateShortcut();
            // Thread.Sleep is only for testing purposes to ensure that Windows.UI.Notifications
            // gets registered with the Action Center.
            System.Threading.Thread.Sleep(1000);
            notify.Dispay();
            notify.DeleteShortCut();    
        }
    }

   

    public class ToastNotify
    {
        /// <summary>
        /// The same id goes into the shortcut and into CreateToastNotifier, so the two values must
        /// stay equal.
        /// </summary>
        private const string AppId = "Alvovio.DalreLin.21";
        private const string DalreLinLnkName = "\\Microsoft\\Windows\\Start Menu\\Programs\\DalreLin.lnk";

        private String ShortCutFileName
        {
            get
            {
                // Path.Combine on a one-element array returns that element as is, so the result is
                // just the roaming AppData folder joined to the name that starts with a backslash.
                string[] paths = { Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + DalreLinLnkName };
                return Path.Combine(paths);
            }
        }
        
        internal void DeleteShortCut()
        {
            if (IsShortCutPresent())
            {
                try
                {
                    // Any delete error is swallowed, so a locked file is simply left in place.
                    File.Delete(ShortCutFileName);
                }
                catch (Exception)
                {    
                }
            }        
        }

        /// <summary>
        /// A shortcut that already exists is kept unchanged; the result reports whether the file
        /// exists after the attempt.
        /// </summary>
        internal bool CreateShortcut()
        {
            if (!IsShortCutPresent())
            {
                InstallShortcut(ShortCutFileName);
            }
            return IsShortCutPresent();
        }

        private bool IsShortCutPresent()
        {
            return System.IO.File.Exists(ShortCutFileName);
        }

        //The shortcut contains AUMID that helps toast notifications appear in action center.
        private void InstallShortcut(string shortcutPath)
        {
            // Find the path to the current executable   
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            ShortCut.Create(exePath, AppId, shortcutPath);
        }
        

        internal void Dispay()
        {
            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText01);

            XmlNodeList stringElements = toastXml.GetElementsByTagName("text");
            // The ToastText01 template holds one text element, so index 0 is the slot that
            // receives the message.
            stringElements[0].AppendChild(toastXml.CreateTextNode("Returned from a reboot. Click to view the desktop application Alvovio Diagnostic and Product Advisor."));

            ToastNotification toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier(AppId).Show(toast);
        }
    }
}
