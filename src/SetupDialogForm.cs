/*
 * Lists attached cameras, probes the chosen camera's capabilities into the shared Common fields,
 * overlays the values saved for that camera in the ASCOM Profile, and mirrors the result into the
 * dialog's controls. ScanQHYCCDDevices fills the camera combo and selects its first entry, which
 * fires coboCamereName_SelectedIndexChanged. While no camera is connected, that handler runs
 * QueryCamProperties, then readProfileValues, then setValue4GUIControls. This order is required
 * because the profile step builds preset defaults from the gain and offset ranges and the can-set
 * flags that the probe sets. While a camera is connected, the probe and profile steps are skipped,
 * only the current Common values are shown, and options that cannot change mid-session are
 * disabled. OK copies the control values back into Common through SaveProperties.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Util = ASCOM.Utilities;
using System.Globalization;

namespace ASCOM.TalteVia
{
    [ComVisible(false)]					// Form not registered for COM!
    public partial class SetupDialogForm : Form
    {
        public SetupDialogForm()
        {
            InitializeComponent();
            // The designer code already sets DPI scaling, so this line sets the same mode again
            // once all controls exist.
            this.AutoScaleMode = AutoScaleMode.Dpi;
        }

        #region private functions

        /// <summary>
        /// The designer gives this button DialogResult.OK, so the dialog closes with OK after the
        /// control values have been copied into Common; nothing is written to the Profile here.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e) // OK button event handler
        {
            SaveProperties();
        }

        /// <summary>
        /// SaveProperties is not called on this path, so Common keeps the values that the probe and
        /// profile read put there. The dialog is disposed directly.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e) // Cancel button event handler
        {
            coboCamereName.ResetText();
            this.Dispose();
        }

        /// <summary>
        /// Opens the ASCOM site through the shell's default handler. A Win32Exception is shown only
        /// when its ErrorCode equals the tested value; any other Win32Exception is caught and
        /// ignored.
        /// </summary>
        private void BrowseToAscom(object sender, EventArgs e) // Click on ASCOM logo event handler
        {
            try
            {
                System.Diagnostics.Process.Start("http://ascom-standards.org/");
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);
            }
            catch (System.Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }
        /// <summary>
        /// Works the same way as BrowseToAscom, but for the logo at the top right. The same
        /// ErrorCode filter decides whether a Win32Exception is shown.
        /// </summary>
        private void picQHYCCD_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://camera-vendor.example/");
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);                
            }
            catch (System.Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }


        /// <summary>
        /// Fires when ScanQHYCCDDevices sets SelectedIndex and again whenever the user picks a
        /// camera.
        /// </summary>
        private void coboCamereName_SelectedIndexChanged(object sender, EventArgs e)
        {
            string strCamName = coboCamereName.Text;
            // An empty selection changes nothing, so no probe runs and no control is touched.
            if (!string.IsNullOrEmpty(strCamName))
            {
                // While connected, the camera must not be reopened or its settings replaced from
                // the Profile, so only the display refresh below runs.
                if (Common.connectedState == false)
                {
                    // The camera name is stored as a StringBuilder because QueryCamProperties
                    // passes it straight to OpenQHYCCD.
                    Common.camid = new StringBuilder(strCamName);
                    // The probe must come before the profile read. readProfileValues checks
                    // canSetGain and canSetOffset and uses gainmax, gainmin, offsetmax and
                    // offsetmin for preset defaults.
                    QueryCamProperties();
                    readProfileValues(coboCamereName.Text);
                    
                }
                // Runs in both states. While connected, it shows whatever Common already holds for
                // the open camera.
                setValue4GUIControls();
            }
        }

        /// <summary>
        /// Also fires when setValue4GUIControls or a preset sets Value in code. In those cases a
        /// connected camera receives the new gain without the user moving the slider.
        /// </summary>
        private void trkBarGain_ValueChanged(object sender, EventArgs e)
        {
            gainValue.Text = trkBarGain.Value.ToString();
            // When no camera is connected, the slider value reaches Common only through
            // SaveProperties on OK.
            if (Common.connectedState)
            {
                string strMessage = "Set Gain " + trkBarGain.Value.ToString();
                Log.LogMessage("CalibrateFrame", strMessage);
                libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, trkBarGain.Value);
            }
        }

        /// <summary>
        /// Only the label is updated. The offset is never sent to the camera from this dialog; it
        /// is stored in Common when OK is pressed.
        /// </summary>
        private void trackBar_offset_ValueChanged(object sender, EventArgs e)
        {
            offsetValue.Text = trackBar_offset.Value.ToString();
        }


        /// <summary>
        /// async void so the 3-second wait does not freeze the dialog. Nothing happens unless a
        /// camera is connected and no calibration is already running.
        /// </summary>
        private async void btnCalibrateFrame_MouseClick(object sender, MouseEventArgs e)
        {
            if (Common.connectedState == true)
            {
                // camIsCalibrateFrame stays true for the whole sequence, including the 3 s pause,
                // which does not block the dialog. A second click during that time does nothing.
                if (Common.camIsCalibrateFrame == false)
                {
                    Log.LogMessage("SetupDialogForm", "CalibrateFrame start " );
                    Common.camIsCalibrateFrame = true;
                    // Writes the gain values 0 through 4 to the camera in this order, then
                    // restores the slider's gain on the next line. The slider value is never
                    // changed, so its label stays correct.
                    libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, 0);
                    libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, 1);
                    libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, 2);
                    libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, 3);
                    libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, 4);
                    libqhyccd.SetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, trkBarGain.Value);

                    // Because of ConfigureAwait(false), the code after the delay may run on a
                    // thread-pool thread. It touches only Common and the log, not any control.
                    await System.Threading.Tasks.Task.Delay(3000).ConfigureAwait(false);
                    Common.camIsCalibrateFrame = false;
                    Log.LogMessage("SetupDialogForm", "CalibrateFrame done" );

                }

            }
        }


        #endregion

        #region public functions

        /// <summary>
        /// Copies the current control values into Common. It does not check visibility, so a hidden
        /// gain or offset slider still gives its last value.
        /// </summary>
        private void SaveProperties() //set Common variables
        {
            // The same camera name goes into both the current and the last-used ID.
            Common.curCamId = coboCamereName.Text;
            Common.lastCamId = coboCamereName.Text;
            Common.curgain = Convert.ToUInt32(trkBarGain.Value);
            Common.curoffset = Convert.ToUInt32(trackBar_offset.Value);
            // The radios are checked from largest to smallest bin. If none is checked, curbinmode
            // keeps its previous value.
            if (raBtn_4x4.Checked)
            {
                Common.curbinmode = 4;
            }
            else if (raBtn_3x3.Checked)
            {
                Common.curbinmode = 3;
            }
            else if (raBtn_2x2.Checked)
            {
                Common.curbinmode = 2;
            }
            else if (raBtn_1x1.Checked)
            {
                Common.curbinmode = 1;
            }
            // High maps to 1 and Low to 0, matching how setValue4GUIControls reads curspeed back.
            if (raBtn_HighSpeed.Checked)
            {
                Common.curspeed = 1;
            }
            else if (raBtn_lowSpeed.Checked)
            {
                Common.curspeed = 0;
            }

            // The checkbox becomes the number 1 when checked and 0 when not, matching the test
            // against 1 in setValue4GUIControls.
            if (checkBox_qhy5iiGuideMode.Checked)
            {
                Common.qhy5iiGuidePortOnOff = 1;
            }
            else
            {
                Common.qhy5iiGuidePortOnOff = 0;
            }
            Common.removeOverscan = chkBox_removeOverscan.Checked;
            // NumericUpDown.Value is a decimal. Its Minimum comes from the camera's unsigned
            // range, so the value is not negative when converted here.
            Common.curUsbtraffic = Convert.ToUInt32(numericUpDown_usbtraffic.Value);
            if (checkBox_delRowNoise.Checked)
            {
                Common.delRowNoise = 1;
            }
            else
            {
                Common.delRowNoise = 0;
            }
        }

        /// <summary>
        /// Shows Common.verStr, so it should be called after ScanQHYCCDDevices or
        /// QueryCamProperties has set that string.
        /// </summary>
        internal void showFWInfo()
        {
            labelVer.Text = Common.verStr;
        }

        /// <summary>
        /// Returns how many cameras are listed. That count is 1 in the connected branch, and the
        /// camera count found by the scan otherwise.
        /// </summary>
        internal int ScanQHYCCDDevices()
        {
            if (Common.connectedState == false)
            {
                // A buffer of 127 characters that GetQHYCCDId fills with each camera's ID. It is
                // reused for every index.
                StringBuilder strModel = new StringBuilder(127);
                UInt32 num = 0;
                IntPtr handle = IntPtr.Zero;
                string strID = "";
                // Asks the SDK for the number of cameras. Each index from 0 up to that count is
                // then read in turn.
                num = libqhyccd.ScanQHYCCD();
                for (int i = 0; i < num; i++)
                {
                    if (libqhyccd.GetQHYCCDId(i, strModel) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        strID = strModel.ToString();
                        // Any ID containing "POLEMASTER" is skipped without being opened.
                        if (!strID.Contains("POLEMASTER"))
                        {
                            handle = libqhyccd.OpenQHYCCD(strModel);
                            if (handle != IntPtr.Zero)
                            {
                                // Each remaining camera is opened briefly and listed only if it
                                // reports the ST4 port control. It is closed again right away,
                                // whether or not it was listed.
                                if (libqhyccd.IsQHYCCDControlAvailable(handle, StructModel.CONTROL_ID.CONTROL_ST4PORT) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                                    coboCamereName.Items.Add(strModel.ToString());
                                libqhyccd.CloseQHYCCD(handle);
                                handle = IntPtr.Zero;
                            }
                        }

                    }
                }
                // With at least one camera, selecting index 0 fires the selection handler, which
                // probes that camera. With none, OK and every settings group are disabled, so the
                // dialog can only be cancelled.
                if (coboCamereName.Items.Count > 0)
                {
                    coboCamereName.SelectedIndex = 0;
                    cmdOK.Enabled = true;
                    groupBox_gainOffset.Enabled = true;
                    groupBox_bin.Enabled = true;
                    groupBox_speed.Enabled = true;
                    groupBox_advanced.Enabled = true;
                }
                else
                {
                    cmdOK.Enabled = false;
                    groupBox_gainOffset.Enabled = false;
                    groupBox_bin.Enabled = false;
                    groupBox_speed.Enabled = false;
                    groupBox_advanced.Enabled = false;
                }
                return coboCamereName.Items.Count;
            }
            else
            {
                // No rescan happens while connected. Only the open camera's ID is listed.
                // Selecting it refreshes the controls from Common without reopening the camera.
                coboCamereName.Items.Add(Common.camid.ToString());
                coboCamereName.SelectedIndex = 0;
                cmdOK.Enabled = true;

                // Reads the firmware through the existing open handle rather than opening the
                // camera again. QueryCamProperties holds an identical formatting block, and the
                // two must be kept in step.
                if (libqhyccd.C_GetQHYCCDFWVersion(Common.camhandle, Common.verbuf) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                {
                    int buf1;
                    buf1 = Common.verbuf[0] >> 4;
                    // The string has three parts: the high nibble of verbuf[0], plus 16 when that
                    // nibble is 9 or less; then the low nibble; then verbuf[1]. For example, 0x35
                    // and 7 give "FW=19-5-7", and 0xA2 and 7 give "FW=10-2-7".
                    if (buf1 <= 9)
                    {
                        Common.verStr = "FW=" + Convert.ToString(buf1 + 16) + "-" + Convert.ToString(Common.verbuf[0] & 0xf) + "-" + Convert.ToString(Common.verbuf[1]);
                    }
                    else
                    {
                        Common.verStr = "FW=" + Convert.ToString(buf1) + "-" + Convert.ToString(Common.verbuf[0] & 0xf) + "-" + Convert.ToString(Common.verbuf[1]);
                    }
                }
                else
                {
                    Common.verStr = "FW=unknown";
                }

                return 1;
            }
        }


        #endregion

        #region query for Camera Properties

        /// <summary>
        /// Opens the camera named by Common.camid and records which controls it offers, along with
        /// their ranges and current values, in Common. It then reads the firmware and closes the
        /// camera again. If camid is empty or the open returns a zero handle, no Common field is
        /// changed, so values from any earlier probe stay in place.
        /// </summary>
        private void QueryCamProperties()
        {
            double dMin = 0, dMax = 0, dStep = 0;
            if (Common.camid.Length > 0)
            {
                Common.camhandle = libqhyccd.OpenQHYCCD(Common.camid);


                if (Common.camhandle != IntPtr.Zero)
                {
                    // set stream mode for query camera's functions
                    libqhyccd.SetQHYCCDStreamMode(Common.camhandle, 0);//set single frame mode

                    UInt32 ret;

                    // The exposure range is divided by 1,000,000, so a reported maximum of
                    // 3,600,000,000 becomes an expmax of 3600. If the query fails, the previous
                    // exposure values are kept.
                    ret = libqhyccd.GetQHYCCDParamMinMaxStep(Common.camhandle, StructModel.CONTROL_ID.CONTROL_EXPOSURE, ref dMin, ref dMax, ref dStep);
                    if (ret == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.expmax = dMax / 1000000;
                        Common.expmin = dMin / 1000000;
                        Common.expstep = dStep / 1000000;
                    }

                    // Each capability check below follows the same pattern. A success result sets
                    // the flag and, where there is one, reads the range or current value; any
                    // other result clears the flag.
                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {

                        Common.canSetGain = true;
                        ret = libqhyccd.GetQHYCCDParamMinMaxStep(Common.camhandle, StructModel.CONTROL_ID.CONTROL_GAIN, ref dMin, ref dMax, ref dStep);
                        if (ret == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                        {
                            Common.gainmax = Convert.ToUInt32(dMax, CultureInfo.InvariantCulture);
                            Common.gainmin = Convert.ToUInt32(dMin, CultureInfo.InvariantCulture);
                            Common.gainstep = Convert.ToUInt32(dStep, CultureInfo.InvariantCulture);
                        }
                        // The starting gain is 30% of the maximum. Convert.ToUInt32 rounds to the
                        // nearest integer, so a gainmax of 100 gives 30 and 51 gives 15. A saved
                        // Profile gain replaces this value later.
                        Common.curgain = Convert.ToUInt32(Common.gainmax * 0.3);
                    }
                    else
                    {
                        Common.canSetGain = false;
                    }


                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_OFFSET) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {

                        Common.canSetOffset = true;
                        ret = libqhyccd.GetQHYCCDParamMinMaxStep(Common.camhandle, StructModel.CONTROL_ID.CONTROL_OFFSET, ref dMin, ref dMax, ref dStep);
                        if (ret == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                        {
                            Common.offsetmax = Convert.ToUInt32(dMax, CultureInfo.InvariantCulture);
                            Common.offsetmin = Convert.ToUInt32(dMin, CultureInfo.InvariantCulture);
                            Common.offsetstep = Convert.ToUInt32(dStep, CultureInfo.InvariantCulture);
                        }
                        // Works the same way for offset. An offsetmax of 255 gives 76 here,
                        // because Convert.ToUInt32 rounds a midpoint to the even neighbour.
                        Common.curoffset = Convert.ToUInt32(Common.offsetmax * 0.3);
                    }
                    else
                    {
                        Common.canSetOffset = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_SPEED) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canSetSpeed = true;
                        // The current speed is read from the camera, so a camera with no saved
                        // profile starts on its own setting.
                        Common.curspeed = Convert.ToUInt32(libqhyccd.GetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_SPEED), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        Common.canSetSpeed = false;
                    }

                    // The bin modes are tested from 1x1 up to 4x4, and each available mode
                    // overwrites maxBinX and maxBinY. The end result is the largest available
                    // mode. For example, if only 1x1 and 2x2 are supported, both maxima end up as
                    // 2.
                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_BIN1X1MODE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canSetBin11 = true;
                        Common.maxBinX = 1;
                        Common.maxBinY = 1;

                    }
                    else
                    {
                        Common.canSetBin11 = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_BIN2X2MODE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {

                        Common.canSetBin22 = true;
                        Common.maxBinX = 2;
                        Common.maxBinY = 2;
                    }
                    else
                    {
                        Common.canSetBin22 = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_BIN3X3MODE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {

                        Common.canSetBin33 = true;
                        Common.maxBinX = 3;
                        Common.maxBinY = 3;
                    }
                    else
                    {
                        Common.canSetBin33 = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_BIN4X4MODE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {

                        Common.canSetBin44 = true;
                        Common.maxBinX = 4;
                        Common.maxBinY = 4;
                    }
                    else
                    {
                        Common.canSetBin44 = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_CALIBRATEFPN_INTERFACE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canCalibrateFPN = true;
                    }
                    else
                    {
                        Common.canCalibrateFPN = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_USBTRAFFIC) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canUsbTraffic = true;
                        ret = libqhyccd.GetQHYCCDParamMinMaxStep(Common.camhandle, StructModel.CONTROL_ID.CONTROL_USBTRAFFIC, ref dMin, ref dMax, ref dStep);
                        if (ret == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                        {
                            Common.usbtrafficMax = Convert.ToUInt32(dMax, CultureInfo.InvariantCulture);
                            Common.usbtrafficMin = Convert.ToUInt32(dMin, CultureInfo.InvariantCulture);
                            Common.usbtrafficStep = Convert.ToUInt32(dStep, CultureInfo.InvariantCulture);
                        }
                        // The current USB traffic is read from the camera. The Profile's
                        // "USBTraffic" value can replace it later.
                        Common.curUsbtraffic = Convert.ToUInt32(libqhyccd.GetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_USBTRAFFIC), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        Common.canUsbTraffic = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_MECHANICALSHUTTER) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.hasMechanicalShutter = true;
                    }
                    else
                    {
                        Common.hasMechanicalShutter = false;
                    }

                    // A single cooler check sets three flags, so temperature setting and
                    // cooler-power reading are always enabled or disabled together with the
                    // cooler.
                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_COOLER) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.hasCooler = true;
                        Common.canSetCcdTemperature = true;
                        Common.canGetCoolerPower = true;                        
                    }
                    else
                    {
                        Common.hasCooler = false;
                        Common.canSetCcdTemperature = false;
                        Common.canGetCoolerPower = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_ST4PORT) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.hasGuiderPort = true;
                    }
                    else
                    {
                        Common.hasGuiderPort = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_QHY5II_GUIDE_MODE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canSetQHY5IIGuidePortOnOff = true;
                        // Stores the camera's current guide-mode value. setValue4GUIControls
                        // checks the box only when this value is 1.
                        Common.qhy5iiGuidePortOnOff = Convert.ToUInt32(libqhyccd.GetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CAM_QHY5II_GUIDE_MODE), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        Common.canSetQHY5IIGuidePortOnOff = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_TRANSFERBIT) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canSetTransferBits = true;

                        // The transfer bits read from the camera are replaced by 16 when the
                        // 16-bit mode control is available. A saved "TransferBits" value can still
                        // replace the result afterwards.
                        Common.curbits = Convert.ToUInt32(libqhyccd.GetQHYCCDParam(Common.camhandle, StructModel.CONTROL_ID.CONTROL_TRANSFERBIT), CultureInfo.InvariantCulture);

                        if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CAM_16BITS) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                        {
                            Common.curbits = 16;
                        }
                    }
                    else
                    {
                        Common.canSetTransferBits = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_CFWPORT) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canSetCFW = true;
                    }
                    else
                    {
                        Common.canSetCFW = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.CONTROL_ROWNOISERE) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canDelRowNoise = true;
                    }
                    else
                    {
                        Common.canDelRowNoise = false;
                    }

                    if (libqhyccd.IsQHYCCDControlAvailable(Common.camhandle, StructModel.CONTROL_ID.DDR_BUFFER_CAPACITY) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        Common.canDDRStatusLogger = true;
                    }
                    else
                    {
                        Common.canDDRStatusLogger = false;
                    }

                    // Uses the same formatting as ScanQHYCCDDevices. For example, 0x35 and 7
                    // produce "FW=19-5-7".
                    if (libqhyccd.C_GetQHYCCDFWVersion(Common.camhandle, Common.verbuf) == libqhyccd.QHYCCDSDK_RETVAL_SUCCESS)
                    {
                        int buf1;
                        buf1 = Common.verbuf[0] >> 4;
                        if (buf1 <= 9)
                        {
                            Common.verStr = "FW=" + Convert.ToString(buf1 + 16) + "-" + Convert.ToString(Common.verbuf[0] & 0xf) + "-" + Convert.ToString(Common.verbuf[1]);
                        }
                        else
                        {
                            Common.verStr = "FW=" + Convert.ToString(buf1) + "-" + Convert.ToString(Common.verbuf[0] & 0xf) + "-" + Convert.ToString(Common.verbuf[1]);
                        }

                    }
                    else
                    {
                        Common.verStr = "FW=unknown";
                    }

                    // The probe leaves the camera closed. The handle is reset to zero so Common
                    // does not keep a handle that is no longer open.
                    libqhyccd.CloseQHYCCD(Common.camhandle);
                    Common.camhandle = IntPtr.Zero;

                }
            }
        }

        /// <summary>
        /// Overlays the values saved for one camera, keyed by subkey, onto the defaults the probe
        /// left in Common. A missing or empty entry leaves the current value as it is. A saved
        /// value that is not a valid number or boolean makes Convert throw.
        /// </summary>
        private void readProfileValues(string subkey)
        {

            // The Profile is opened in a using block, so it is disposed when reading ends, even if
            // a conversion throws.
            using (Util.Profile driverProfile = new Util.Profile())
            {
                driverProfile.DeviceType = "Camera";

                // When no ID is saved, the camera's own name is used as the current ID.
                string strValue = driverProfile.GetValue(Camera.driverID, "CameraID", subkey);
                if (string.IsNullOrEmpty(strValue))
                {
                    Common.curCamId = subkey;
                }
                else
                {
                    Common.curCamId = strValue;
                }

                strValue = driverProfile.GetValue(Camera.driverID, "Gain", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.curgain = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                }

                strValue = driverProfile.GetValue(Camera.driverID, "Offset", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.curoffset = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                }

                strValue = driverProfile.GetValue(Camera.driverID, "Speed", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.curspeed = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                }

                strValue = driverProfile.GetValue(Camera.driverID, "USBTraffic", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.curUsbtraffic = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                }

                strValue = driverProfile.GetValue(Camera.driverID, "RemoveOverscan", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.removeOverscan = System.Convert.ToBoolean(strValue, CultureInfo.InvariantCulture);
                }

                strValue = driverProfile.GetValue(Camera.driverID, "TransferBits", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.curbits = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                }
                strValue = driverProfile.GetValue(Camera.driverID, "QHY5IIGuidePortOnOff", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    Common.qhy5iiGuidePortOnOff = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                }
                // Preset names are stored as one comma-separated string. Entry i goes into slot i,
                // and any slots beyond the saved entries keep their earlier names.
                strValue = driverProfile.GetValue(Camera.driverID, "PresetKeywords", subkey);
                if (!string.IsNullOrEmpty(strValue))
                {
                    string[] arr;
                    // "Dark,Flat" splits into two entries that fill slots 0 and 1. The saved
                    // string must not have more entries than presetKeywordList has slots.
                    arr = strValue.Split(',');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        Common.presetKeywordList[i] = arr[i];
                    }

                }

                // Preset gains are read only when the probe found a gain control, because the
                // defaults depend on the gain range.
                if (Common.canSetGain)
                {
                    strValue = driverProfile.GetValue(Camera.driverID, "PresetGains", subkey);
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        string[] arr;
                        arr = strValue.Split(',');
                        for (int i = 0; i < arr.Length; i++)
                        {
                            Common.presetsGainList[i] = System.Convert.ToUInt32(arr[i], CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        // Without saved gains, slots 0 and 1 get 30% of gainmax and every other
                        // slot gets gainmin. For example, a range of 0 to 100 gives 30, 30, 0, 0,
                        // and so on.
                        Common.presetsGainList[0] = Convert.ToUInt32(Common.gainmax * 0.3);
                        Common.presetsGainList[1] = Convert.ToUInt32(Common.gainmax * 0.3);
                        for (int i = 2; i < Common.presetsGainList.Length; i++)
                        {
                            Common.presetsGainList[i] = Common.gainmin;
                        }
                    }

                }
                if (Common.canSetOffset)
                {
                    strValue = driverProfile.GetValue(Camera.driverID, "PresetOffsets", subkey);
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        string[] arr;
                        arr = strValue.Split(',');
                        for (int i = 0; i < arr.Length; i++)
                        {
                            Common.presetOffsetList[i] = System.Convert.ToUInt32(arr[i], CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        // Without saved offsets, only slot 0 gets 30% of offsetmax, for example 76
                        // for a maximum of 255. Every other slot, including slot 1, gets
                        // offsetmin.
                        Common.presetOffsetList[0] = Convert.ToUInt32(Common.offsetmax * 0.3);
                        Common.presetOffsetList[1] = Common.offsetmin;
                        for (int i = 2; i < Common.presetOffsetList.Length; i++)
                        {
                            Common.presetOffsetList[i] = Common.offsetmin;
                        }
                    }

                }
                // The row-noise setting is read only when the camera supports it. Otherwise
                // delRowNoise keeps its previous value.
                if (Common.canDelRowNoise)
                {
                    strValue = driverProfile.GetValue(Camera.driverID, "RemoveRowNoise", subkey);
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        Common.delRowNoise = System.Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
                    }
                }

            }
        }

        /// <summary>
        /// Shows each control only when its capability flag is set, then loads its range and value
        /// from Common. A value outside a control's range makes the control throw. That error is
        /// caught and rethrown as a DriverException that names the setting.
        /// </summary>
        private void setValue4GUIControls()
        {
            trkBarGain.Visible = Common.canSetGain;
            labelGain.Visible = Common.canSetGain;
            gainValue.Visible = Common.canSetGain;
            if (Common.canSetGain)
            {
                try
                {
                    // The range is set before Value, because setting a Value outside the current
                    // range throws ArgumentOutOfRangeException. If the value changes while
                    // connected, trkBarGain_ValueChanged also sends the gain to the camera.
                    trkBarGain.Maximum = (int)(Common.gainmax);
                    trkBarGain.Minimum = (int)(Common.gainmin);
                    trkBarGain.SmallChange = (int)(Common.gainstep);
                    trkBarGain.Value = (int)(Common.curgain);
                    gainValue.Text = Common.curgain.ToString();
                }
                catch (System.SystemException ex)
                {
                    throw new DriverException("\n Set Gain error: \n" + ex.Message);
                }
            }

            trackBar_offset.Visible = Common.canSetOffset;
            label_offset.Visible = Common.canSetOffset;
            offsetValue.Visible = Common.canSetOffset;
            if (Common.canSetOffset)
            {
                try
                {
                    // Here Minimum is set before Maximum, unlike the gain slider. Value still
                    // comes last, after the range is in place.
                    trackBar_offset.Minimum = (int)(Common.offsetmin);
                    trackBar_offset.Maximum = (int)(Common.offsetmax);
                    trackBar_offset.SmallChange = (int)(Common.offsetstep);
                    trackBar_offset.Value = (int)(Common.curoffset);
                    offsetValue.Text = Common.curoffset.ToString();
                }
                catch (System.SystemException ex)
                {
                    throw new DriverException("\n Set Offset error:\n" + ex.Message);
                }
            }

            // Every keyword slot is listed, including unnamed ones.
            // comboBox_presets_SelectedIndexChanged ignores a slot named "-Undefined-".
            comboBox_presets.Items.Clear();
            for (int i = 0; i < Common.presetKeywordList.Length; i++)
            {
                comboBox_presets.Items.Add(Common.presetKeywordList[i]);
            }

            panel_speed.Visible = Common.canSetSpeed;

            if (Common.canSetSpeed)
            {
                // A curspeed of 1 selects High. Any other value selects Low, matching how
                // SaveProperties stores 1 and 0.
                if (Common.curspeed == 1)
                {
                    raBtn_HighSpeed.Checked = true;
                }
                else
                {
                    raBtn_lowSpeed.Checked = true;
                }
            }


            if (Common.canSetBin11 || Common.canSetBin22 || Common.canSetBin33 || Common.canSetBin44)
            {
                groupBox_bin.Visible = true;
                label_binMode.Visible = true;
                raBtn_1x1.Visible = Common.canSetBin11;
                raBtn_2x2.Visible = Common.canSetBin22;
                raBtn_3x3.Visible = Common.canSetBin33;
                raBtn_4x4.Visible = Common.canSetBin44;
                // Bin radios are set from Common only while connected. When not connected, the
                // checked radio stays as it was, starting from the designer's 1x1. A curbinmode
                // other than 2, 3 or 4 selects 1x1.
                if (Common.connectedState)
                {
                    if (Common.curbinmode == 4)
                    {
                        raBtn_4x4.Checked = true;
                    }
                    else if (Common.curbinmode == 3)
                    {
                        raBtn_3x3.Checked = true;
                    }
                    else if (Common.curbinmode == 2)
                    {
                        raBtn_2x2.Checked = true;
                    }
                    else
                    {
                        raBtn_1x1.Checked = true;
                    }
                }
            }
            else
            {
                groupBox_bin.Visible = false;
                label_binMode.Visible = false;
            }

            numericUpDown_usbtraffic.Visible = Common.canUsbTraffic;
            label_usbtraffic.Visible = Common.canUsbTraffic;
            if (Common.canUsbTraffic)
            {
                try
                {
                    // Minimum and Maximum are set before Value. A Value outside the range makes
                    // NumericUpDown throw, and that error becomes the DriverException below.
                    numericUpDown_usbtraffic.Minimum = Convert.ToDecimal(Common.usbtrafficMin);
                    numericUpDown_usbtraffic.Maximum = Convert.ToDecimal(Common.usbtrafficMax);
                    numericUpDown_usbtraffic.Increment = Convert.ToDecimal(Common.usbtrafficStep);
                    numericUpDown_usbtraffic.Value = Convert.ToDecimal(Common.curUsbtraffic);
                }
                catch (System.SystemException ex)
                {
                    throw new DriverException("\n Set USBTraffic error:\n" + ex.Message);
                }
            }

            checkBox_qhy5iiGuideMode.Visible = Common.canSetQHY5IIGuidePortOnOff;
            if (Common.canSetQHY5IIGuidePortOnOff)
            {
                if (Common.qhy5iiGuidePortOnOff == 1)
                {
                    checkBox_qhy5iiGuideMode.Checked = true;
                }
                else
                {
                    checkBox_qhy5iiGuideMode.Checked = false;
                }
                // The guide-port option, overscan removal and row-noise reduction are all locked
                // while connected. Only the gain slider changes the open camera live.
                checkBox_qhy5iiGuideMode.Enabled = !Common.connectedState;
            }


            if (Common.canCalibrateFPN)
            {
                btnCalibrateFrame.Visible = true;
                // Calibration needs an open camera. Without one, the button is still shown but
                // disabled.
                btnCalibrateFrame.Enabled = Common.connectedState;
            }
            else
            {
                btnCalibrateFrame.Visible = false;
            }

            chkBox_removeOverscan.Checked = Common.removeOverscan;
            chkBox_removeOverscan.Enabled = !Common.connectedState;

            checkBox_delRowNoise.Visible = Common.canDelRowNoise;
            if (Common.canDelRowNoise)
            {
                if (Common.delRowNoise == 1)
                {
                    checkBox_delRowNoise.Checked = true;
                }
                else
                {
                    checkBox_delRowNoise.Checked = false;
                }
                checkBox_delRowNoise.Enabled = !Common.connectedState;
            }

            checkBox_debugLog.Visible = Common.canDDRStatusLogger;
            if (Common.canDDRStatusLogger)
            {
                // Setting Checked fires checkBox_debugLog_CheckedChanged when the value changes,
                // which passes the state on to Camera.SetDDRStatusLoggerEnabled.
                checkBox_debugLog.Checked = Common.ddrStatusLoggerEnabled;
            }
        }

        private void btnEditPresets_Click(object sender, EventArgs e)
        {
            using (PresetsSettingForm form = new PresetsSettingForm())
            {
                // The presets editor runs modally, with this dialog as its owner, and is disposed
                // when the using block ends.
                var result = form.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    // Only an OK result rebuilds the list from Common.presetKeywordList, so names
                    // changed in the editor appear here. Any other result leaves the list as it
                    // was.
                    comboBox_presets.Items.Clear();
                    for (int i = 0; i < Common.presetKeywordList.Length; i++)
                    {
                        comboBox_presets.Items.Add(Common.presetKeywordList[i]);
                    }

                }
            }
        }

        private void comboBox_presets_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = comboBox_presets.SelectedIndex;
            // A slot named exactly "-Undefined-" is ignored, so neither slider moves.
            if (string.Compare("-Undefined-", Common.presetKeywordList[idx]) == 0)
            {
                return;
            }
            if (Common.canSetGain)
            {
                // Setting the slider fires its ValueChanged handler, which updates the label and,
                // while connected, sends the gain to the camera. A preset value outside the
                // slider's range throws.
                trkBarGain.Value=Convert.ToInt32(Common.presetsGainList[idx]);
            }

            if (Common.canSetOffset)
            {
                trackBar_offset.Value = Convert.ToInt32(Common.presetOffsetList[idx]);
            }

        }

        private void checkBox_debugLog_CheckedChanged(object sender, EventArgs e)
        {
            bool flag = checkBox_debugLog.Checked;
            // The change is passed on only when the camera reports the DDR buffer control.
            // Otherwise the checkbox is hidden by setValue4GUIControls.
            if (Common.canDDRStatusLogger)
            {
                Camera.SetDDRStatusLoggerEnabled(flag);
            }
        }


        #endregion
    }
}
