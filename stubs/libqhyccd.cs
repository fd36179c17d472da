// Stand-in for the camera SDK binding (libqhyccd) and its control IDs, which need the vendor's
// native SDK and a camera. It simulates the attached cameras, read from cameras.txt beside the
// driver's assembly, or from the file that the TALTEVIA_CAMERAS environment variable names.
// Only the members the driver calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ASCOM.TalteVia
{
    public static class StructModel
    {
        public enum CONTROL_ID
        {
            CONTROL_GAIN,
            CONTROL_OFFSET,
            CONTROL_EXPOSURE,
            CONTROL_SPEED,
            CONTROL_USBTRAFFIC,
            CONTROL_TRANSFERBIT,
            CONTROL_ST4PORT,
            CONTROL_COOLER,
            CONTROL_CFWPORT,
            CONTROL_ROWNOISERE,
            CAM_BIN1X1MODE,
            CAM_BIN2X2MODE,
            CAM_BIN3X3MODE,
            CAM_BIN4X4MODE,
            CAM_MECHANICALSHUTTER,
            CAM_16BITS,
            CAM_QHY5II_GUIDE_MODE,
            CAM_CALIBRATEFPN_INTERFACE,
            DDR_BUFFER_CAPACITY
        }
    }

    public static class libqhyccd
    {
        public const UInt32 QHYCCDSDK_RETVAL_SUCCESS = 0;
        private const UInt32 QHYCCDSDK_RETVAL_ERROR = 0xFFFFFFFF;

        private class Control
        {
            public bool hasRange;
            public double min, max, step, value;
        }

        private class CameraEntry
        {
            public string id;
            public byte[] firmware;
            public Dictionary<StructModel.CONTROL_ID, Control> controls = new Dictionary<StructModel.CONTROL_ID, Control>();
        }

        private static readonly object sdkLock = new object();
        private static List<CameraEntry> cameras = new List<CameraEntry>();
        private static readonly Dictionary<IntPtr, CameraEntry> openCameras = new Dictionary<IntPtr, CameraEntry>();
        private static int lastHandle = 0;

        /// <summary>
        /// Every value that SetQHYCCDParam stored, in order, so that a run can see what was sent.
        /// </summary>
        public static readonly List<KeyValuePair<StructModel.CONTROL_ID, double>> ParamWrites = new List<KeyValuePair<StructModel.CONTROL_ID, double>>();

        /// <summary>
        /// Reads the camera file. A line holds a camera's ID, then "fw=XX,YY" for its two
        /// firmware bytes in hex where it has them, then its controls: NAME, NAME=value,
        /// NAME=min:max:step or NAME=min:max:step:value. Lines starting with # are comments.
        /// </summary>
        public static UInt32 ScanQHYCCD()
        {
            // The vendor SDK scans USB for attached cameras; this stub reads a text file instead,
            // and a missing file throws from File.ReadAllLines rather than giving a count of zero.
            string path = Environment.GetEnvironmentVariable("TALTEVIA_CAMERAS");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(libqhyccd).Assembly.Location), "cameras.txt");
            }
            List<CameraEntry> found = new List<CameraEntry>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                CameraEntry cam = new CameraEntry();
                cam.id = words[0];
                for (int i = 1; i < words.Length; i++)
                {
                    string[] nameValue = words[i].Split('=');
                    if (nameValue[0] == "fw")
                    {
                        string[] bytes = nameValue[1].Split(',');
                        cam.firmware = new byte[] { Convert.ToByte(bytes[0], 16), Convert.ToByte(bytes[1], 16) };
                        continue;
                    }
                    Control control = new Control();
                    if (nameValue.Length > 1)
                    {
                        double[] numbers = Array.ConvertAll(nameValue[1].Split(':'), s => double.Parse(s, CultureInfo.InvariantCulture));
                        control.hasRange = numbers.Length >= 3;
                        if (control.hasRange)
                        {
                            control.min = numbers[0];
                            control.max = numbers[1];
                            control.step = numbers[2];
                        }
                        // A range alone starts the value at its minimum.
                        control.value = numbers.Length == 3 ? numbers[0] : numbers[numbers.Length - 1];
                    }
                    cam.controls[(StructModel.CONTROL_ID)Enum.Parse(typeof(StructModel.CONTROL_ID), nameValue[0])] = control;
                }
                found.Add(cam);
            }
            lock (sdkLock)
            {
                cameras = found;
            }
            return (UInt32)found.Count;
        }

        public static UInt32 GetQHYCCDId(int index, StringBuilder id)
        {
            lock (sdkLock)
            {
                if (index < 0 || index >= cameras.Count)
                {
                    return QHYCCDSDK_RETVAL_ERROR;
                }
                id.Length = 0;
                id.Append(cameras[index].id);
                return QHYCCDSDK_RETVAL_SUCCESS;
            }
        }

        /// <summary>
        /// Returns a new nonzero handle for an attached camera, IntPtr.Zero otherwise.
        /// </summary>
        public static IntPtr OpenQHYCCD(StringBuilder id)
        {
            lock (sdkLock)
            {
                CameraEntry cam = cameras.Find(c => c.id == id.ToString());
                if (cam == null)
                {
                    return IntPtr.Zero;
                }
                // Handles here are a counter starting at 1, not native handles, and a closed
                // handle number is never reused.
                lastHandle++;
                IntPtr handle = new IntPtr(lastHandle);
                openCameras[handle] = cam;
                return handle;
            }
        }

        public static UInt32 CloseQHYCCD(IntPtr handle)
        {
            lock (sdkLock)
            {
                return openCameras.Remove(handle) ? QHYCCDSDK_RETVAL_SUCCESS : QHYCCDSDK_RETVAL_ERROR;
            }
        }

        /// <summary>
        /// The mode is ignored: the stub only checks the handle, where the SDK switches the camera
        /// between single-frame and live capture.
        /// </summary>
        public static UInt32 SetQHYCCDStreamMode(IntPtr handle, UInt32 mode)
        {
            lock (sdkLock)
            {
                return openCameras.ContainsKey(handle) ? QHYCCDSDK_RETVAL_SUCCESS : QHYCCDSDK_RETVAL_ERROR;
            }
        }

        private static Control FindControl(IntPtr handle, StructModel.CONTROL_ID controlId)
        {
            CameraEntry cam;
            Control control;
            if (openCameras.TryGetValue(handle, out cam) && cam.controls.TryGetValue(controlId, out control))
            {
                return control;
            }
            return null;
        }

        public static UInt32 IsQHYCCDControlAvailable(IntPtr handle, StructModel.CONTROL_ID controlId)
        {
            lock (sdkLock)
            {
                return FindControl(handle, controlId) != null ? QHYCCDSDK_RETVAL_SUCCESS : QHYCCDSDK_RETVAL_ERROR;
            }
        }

        public static UInt32 GetQHYCCDParamMinMaxStep(IntPtr handle, StructModel.CONTROL_ID controlId, ref double min, ref double max, ref double step)
        {
            lock (sdkLock)
            {
                Control control = FindControl(handle, controlId);
                if (control == null || !control.hasRange)
                {
                    return QHYCCDSDK_RETVAL_ERROR;
                }
                min = control.min;
                max = control.max;
                step = control.step;
                return QHYCCDSDK_RETVAL_SUCCESS;
            }
        }

        public static double GetQHYCCDParam(IntPtr handle, StructModel.CONTROL_ID controlId)
        {
            lock (sdkLock)
            {
                Control control = FindControl(handle, controlId);
                return control == null ? QHYCCDSDK_RETVAL_ERROR : control.value;
            }
        }

        public static UInt32 SetQHYCCDParam(IntPtr handle, StructModel.CONTROL_ID controlId, double value)
        {
            lock (sdkLock)
            {
                Control control = FindControl(handle, controlId);
                if (control == null)
                {
                    return QHYCCDSDK_RETVAL_ERROR;
                }
                // Only the stored number changes; no camera is touched, and ParamWrites is an
                // addition of this stub.
                control.value = value;
                ParamWrites.Add(new KeyValuePair<StructModel.CONTROL_ID, double>(controlId, value));
                return QHYCCDSDK_RETVAL_SUCCESS;
            }
        }

        public static UInt32 C_GetQHYCCDFWVersion(IntPtr handle, byte[] buf)
        {
            lock (sdkLock)
            {
                CameraEntry cam;
                if (!openCameras.TryGetValue(handle, out cam) || cam.firmware == null)
                {
                    return QHYCCDSDK_RETVAL_ERROR;
                }
                // Copies the two bytes given by fw= in the camera file instead of reading them
                // from a device.
                Array.Copy(cam.firmware, buf, cam.firmware.Length);
                return QHYCCDSDK_RETVAL_SUCCESS;
            }
        }
    }
}
