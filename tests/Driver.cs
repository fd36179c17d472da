using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Common and the camera stand-in are static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASCOM.TalteVia.Tests
{
    /// <summary>
    /// Runs the driver as a client does, on cameras the test writes, and drives its dialogs.
    /// </summary>
    internal static class Driver
    {
        /// <summary>
        /// Writes the camera file that the camera stand-in reads, clears the profile of these
        /// cameras and puts the driver's state back to a fresh start.
        /// </summary>
        public static void Attach(params string[] cameras)
        {
            string path = Path.Combine(Path.GetTempPath(), "taltevia-test-cameras.txt");
            File.WriteAllLines(path, cameras);
            Environment.SetEnvironmentVariable("TALTEVIA_CAMERAS", path);
            foreach (string camera in cameras)
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\ASCOM\Camera Drivers\ASCOM.TalteVia.Camera\" + camera.Split(' ')[0], false);
            }
            Common.connectedState = false;
            Common.camhandle = IntPtr.Zero;
            Common.camid.Length = 0;
            Common.curbinmode = 1;
            Common.camIsCalibrateFrame = false;
            Common.presetKeywordList = new string[] { "Default", "-Undefined-", "-Undefined-", "-Undefined-", "-Undefined-", "-Undefined-" };
            libqhyccd.ParamWrites.Clear();
        }

        /// <summary>
        /// Calls act on the dialog of type T once it is shown. What act throws is kept and
        /// thrown again by Setup, after the dialog is closed.
        /// </summary>
        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                Application.Idle -= idle;
                try
                {
                    act(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    form.Close();
                }
            };
            Application.Idle += idle;
        }

        private static Exception failure;

        /// <summary>
        /// Opens the setup dialog through Camera.SetupDialog and runs act in it.
        /// </summary>
        public static void Setup(Camera camera, Action<SetupDialogForm> act)
        {
            failure = null;
            WhenShown(act);
            camera.SetupDialog();
            if (failure != null)
            {
                throw new Exception("In the dialog: " + failure.Message, failure);
            }
        }

        public static T Find<T>(this Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// A mouse click, for the handlers that listen to Click or MouseClick.
        /// </summary>
        public static void ClickWithMouse(this Control control)
        {
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            typeof(Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
        }
    }
}
