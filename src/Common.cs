/*
 * Holds the driver's state in static fields, with no locking, so Camera, the setup and presets
 * forms, and the DDR timer thread all read and write the same values for the life of the process.
 * Camera.Connected sets the connection fields. The capability flags and ranges decide which
 * controls the presets form shows and the bounds it applies. The current settings and presets are
 * what Camera.WriteProfile saves under the camera's ID. The three preset arrays are read in
 * parallel by slot index, so their lengths must stay equal.
 */
using System;
using System.Text;

namespace ASCOM.TalteVia
{
    /// <summary>
    /// The driver's state, shared by the driver and its setup dialog.
    /// </summary>
    public static class Common
    {
        // Connection and camera
        public static bool connectedState = false;
        /// <summary>
        /// The builder passed to OpenQHYCCD on the last successful connect.
        /// </summary>
        public static StringBuilder camid = new StringBuilder();
        /// <summary>
        /// IntPtr.Zero while no camera is open; Camera.Connected resets it on disconnect.
        /// </summary>
        public static IntPtr camhandle = IntPtr.Zero;
        /// <summary>
        /// ID of the chosen camera. It is both the profile subkey and the ID that Connected opens;
        /// an ID no attached camera has makes connecting throw.
        /// </summary>
        public static string curCamId = "";
        public static string lastCamId = "";
        public static byte[] verbuf = new byte[32];
        public static string verStr = "";

        // Capabilities, set by the setup dialog's query
        public static bool canSetGain = false;
        /// <summary>
        /// When false, the presets form hides its offset boxes and leaves presetOffsetList as it
        /// was.
        /// </summary>
        public static bool canSetOffset = false;
        public static bool canSetSpeed = false;
        public static bool canSetBin11 = false;
        public static bool canSetBin22 = false;
        public static bool canSetBin33 = false;
        public static bool canSetBin44 = false;
        public static bool canCalibrateFPN = false;
        public static bool canUsbTraffic = false;
        public static bool hasMechanicalShutter = false;
        public static bool hasCooler = false;
        public static bool canSetCcdTemperature = false;
        public static bool canGetCoolerPower = false;
        public static bool hasGuiderPort = false;
        public static bool canSetQHY5IIGuidePortOnOff = false;
        public static bool canSetTransferBits = false;
        public static bool canSetCFW = false;
        public static bool canDelRowNoise = false;
        /// <summary>
        /// Capability behind the DDR status logger, whose timer reads DDR_BUFFER_CAPACITY.
        /// </summary>
        public static bool canDDRStatusLogger = false;

        // Ranges
        public static double expmin = 0;
        public static double expmax = 0;
        public static double expstep = 0;
        /// <summary>
        /// Gain bounds and step become the presets form's NumericUpDown Minimum, Maximum and
        /// Increment, so every preset gain must lie between gainmin and gainmax.
        /// </summary>
        public static UInt32 gainmin = 0;
        public static UInt32 gainmax = 0;
        public static UInt32 gainstep = 0;
        /// <summary>
        /// Same role for the offset boxes as the gain fields above.
        /// </summary>
        public static UInt32 offsetmin = 0;
        public static UInt32 offsetmax = 0;
        public static UInt32 offsetstep = 0;
        public static UInt32 usbtrafficMin = 0;
        public static UInt32 usbtrafficMax = 0;
        public static UInt32 usbtrafficStep = 0;
        /// <summary>
        /// 1 means binning up to 1x1 only, until a camera reports more.
        /// </summary>
        public static short maxBinX = 1;
        public static short maxBinY = 1;

        // Current settings
        public static UInt32 curgain = 0;
        public static UInt32 curoffset = 0;
        public static UInt32 curspeed = 0;
        /// <summary>
        /// Binning factor: 1 for 1x1; the tests set 3 and expect the 3x3 button checked.
        /// </summary>
        public static UInt32 curbinmode = 1;
        public static UInt32 curUsbtraffic = 0;
        public static UInt32 curbits = 0;
        public static UInt32 qhy5iiGuidePortOnOff = 0;
        public static UInt32 delRowNoise = 0;
        public static bool removeOverscan = false;
        public static bool camIsCalibrateFrame = false;
        /// <summary>
        /// Mirrors whether Camera's DDR timer exists, and is set before the timer is created or
        /// disposed.
        /// </summary>
        public static bool ddrStatusLoggerEnabled = false;

        // Gain and offset presets, one slot each
        public static string[] presetKeywordList = { "Default", "-Undefined-", "-Undefined-", "-Undefined-", "-Undefined-", "-Undefined-" };
        /// <summary>
        /// Six entries to match presetKeywordList; the presets form indexes this array by keyword
        /// slot.
        /// </summary>
        public static UInt32[] presetsGainList = new UInt32[6];
        public static UInt32[] presetOffsetList = new UInt32[6];
    }
}
