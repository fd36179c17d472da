/*
 * Connects the driver to one camera and keeps its setup choices in the ASCOM profile, with every
 * piece of state held in Common's static fields rather than in the Camera object. SetupDialog
 * fills the setup form from the camera scan before showing it, and writes to the profile only when
 * the user accepts. Connected opens the camera whose ID is in Common.curCamId through libqhyccd
 * and stores the handle back in Common. A pick made in the dialog therefore takes effect on the
 * next connect. A static timer, switched by SetDDRStatusLoggerEnabled, reads the DDR buffer
 * control through that same handle once a second.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Util = ASCOM.Utilities;

namespace ASCOM.TalteVia
{
    /// <summary>
    /// The driver's start: the class an ASCOM client creates. It opens the setup dialog, keeps
    /// its choices in the profile, and connects to the chosen camera.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Profile key for every value WriteProfile stores; each camera's values go in a subkey
        /// named by its ID, so two cameras keep separate settings.
        /// </summary>
        internal static string driverID = "ASCOM.TalteVia.Camera";

        /// <summary>
        /// Static, so one timer serves every Camera instance; null means the logger is off.
        /// </summary>
        private static System.Threading.Timer ddrStatusLogger;

        /// <summary>
        /// Shows the setup dialog. On OK the choices in Common are written to the profile under
        /// the camera's name, in the forms readProfileValues reads back.
        /// </summary>
        public void SetupDialog()
        {
            // The using block disposes the form once ShowDialog returns, whatever the result.
            using (SetupDialogForm F = new SetupDialogForm())
            {
                F.ScanQHYCCDDevices();
                F.showFWInfo();
                // ShowDialog blocks until the form closes, and the form is filled before this call
                // so it shows the scan's result.
                var result = F.ShowDialog();
                // Any other result writes nothing to the profile.
                if (result == DialogResult.OK)
                {
                    WriteProfile();
                }
            }
        }

        public bool Connected
        {
            get
            {
                return Common.connectedState;
            }
            set
            {
                // Setting the current state again returns at once, so a second connect opens no
                // second handle and a disconnect while already disconnected closes nothing.
                if (value == Common.connectedState)
                {
                    return;
                }
                if (value)
                {
                    StringBuilder id = new StringBuilder(Common.curCamId);
                    // A zero handle means no camera has that ID. Throwing before Common is touched
                    // leaves connectedState false and the previous handle unchanged.
                    IntPtr handle = libqhyccd.OpenQHYCCD(id);
                    if (handle == IntPtr.Zero)
                    {
                        throw new DriverException("Cannot open camera '" + Common.curCamId + "'");
                    }
                    Common.camhandle = handle;
                    // Keeps the same builder that was passed to OpenQHYCCD.
                    Common.camid = id;
                    Common.connectedState = true;
                }
                else
                {
                    // The state is cleared whatever CloseQHYCCD returns, so Connected reads false
                    // afterwards and camhandle is back to zero.
                    libqhyccd.CloseQHYCCD(Common.camhandle);
                    Common.camhandle = IntPtr.Zero;
                    Common.connectedState = false;
                }
            }
        }

        /// <summary>
        /// Turns the DDR status logger on or off. While on and connected, the camera's DDR buffer
        /// reading goes to the log once a second.
        /// </summary>
        public static void SetDDRStatusLoggerEnabled(bool enabled)
        {
            Common.ddrStatusLoggerEnabled = enabled;
            // The two guards make repeated calls with the same value harmless: a second enable
            // creates no second timer, and a second disable does nothing.
            if (enabled && ddrStatusLogger == null)
            {
                // First tick after 1000 ms, then every 1000 ms, on a thread-pool thread rather
                // than the UI thread.
                ddrStatusLogger = new System.Threading.Timer(LogDDRStatus, null, 1000, 1000);
            }
            else if (!enabled && ddrStatusLogger != null)
            {
                ddrStatusLogger.Dispose();
                ddrStatusLogger = null;
            }
        }

        /// <summary>
        /// Ticks while disconnected do nothing, so the logger can stay on across a disconnect and
        /// resumes logging after the next connect.
        /// </summary>
        private static void LogDDRStatus(object state)
        {
            if (Common.connectedState)
            {
                double ddr = libqhyccd.GetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.DDR_BUFFER_CAPACITY);
                // Invariant culture keeps the number free of locale separators, e.g. a reading of
                // 777 gives "DDR buffer 777".
                Log.LogMessage("DDRStatusLogger", "DDR buffer " + ddr.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static void WriteProfile()
        {
            using (Util.Profile driverProfile = new Util.Profile())
            {
                driverProfile.DeviceType = "Camera";
                // The subkey is the chosen camera's ID, so an empty curCamId writes directly under
                // the driver's key.
                string subkey = Common.curCamId;
                // Invariant culture makes numbers and booleans come out the same on every locale,
                // e.g. true becomes "True" and a gain of 30 becomes "30".
                CultureInfo ic = CultureInfo.InvariantCulture;
                driverProfile.WriteValue(driverID, "CameraID", Common.curCamId, subkey);
                driverProfile.WriteValue(driverID, "Gain", Common.curgain.ToString(ic), subkey);
                driverProfile.WriteValue(driverID, "Offset", Common.curoffset.ToString(ic), subkey);
                driverProfile.WriteValue(driverID, "Speed", Common.curspeed.ToString(ic), subkey);
                driverProfile.WriteValue(driverID, "USBTraffic", Common.curUsbtraffic.ToString(ic), subkey);
                driverProfile.WriteValue(driverID, "RemoveOverscan", Common.removeOverscan.ToString(ic), subkey);
                driverProfile.WriteValue(driverID, "TransferBits", Common.curbits.ToString(ic), subkey);
                driverProfile.WriteValue(driverID, "QHY5IIGuidePortOnOff", Common.qhy5iiGuidePortOnOff.ToString(ic), subkey);
                // Each preset array becomes one comma-separated string in slot order, e.g. gains
                // {10, 20, 0, 0, 0, 0} become "10,20,0,0,0,0".
                driverProfile.WriteValue(driverID, "PresetKeywords", string.Join(",", Common.presetKeywordList), subkey);
                driverProfile.WriteValue(driverID, "PresetGains", string.Join(",", Array.ConvertAll(Common.presetsGainList, g => g.ToString(ic))), subkey);
                driverProfile.WriteValue(driverID, "PresetOffsets", string.Join(",", Array.ConvertAll(Common.presetOffsetList, o => o.ToString(ic))), subkey);
                driverProfile.WriteValue(driverID, "RemoveRowNoise", Common.delRowNoise.ToString(ic), subkey);
            }
        }
    }
}
