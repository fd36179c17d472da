/*
 * Drives a Camera through a connected setup session against the simulated SDK, with camera lines
 * in the cameras.txt format. ConnectToCamera1 attaches two cameras, accepts the first setup
 * dialog, connects, and clears ParamWrites, so later asserts see only writes made while connected.
 * Common and libqhyccd are static and shared between tests, so a test sets what it relies on
 * before using it. Each test that connects also disconnects before it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ASCOM.TalteVia.Tests
{
    public class ConnectedTests
    {
        /// <summary>
        /// Gain range 0..100 step 1; the DDR control's range ends in the value 777, which the
        /// logger test expects to find in the log.
        /// </summary>
        private const string Camera1 = "TEST-CONN-01 fw=35,07 CONTROL_ST4PORT CONTROL_GAIN=0:100:1 CAM_BIN1X1MODE CAM_BIN2X2MODE CAM_BIN3X3MODE CAM_CALIBRATEFPN_INTERFACE CAM_QHY5II_GUIDE_MODE=0 CONTROL_ROWNOISERE DDR_BUFFER_CAPACITY=0:4096:1:777";
        /// <summary>
        /// Has no firmware and fewer controls; it is attached so the connected dialog can be
        /// checked to list only the open camera.
        /// </summary>
        private const string Camera2 = "TEST-CONN-02 CONTROL_ST4PORT CONTROL_GAIN=0:100:1";

        private readonly Camera camera = new Camera();

        private void ConnectToCamera1()
        {
            Driver.Attach(Camera1, Camera2);
            Driver.Setup(camera, form => form.Find<Button>("cmdOK").PerformClick());
            camera.Connected = true;
            // Drops the writes made while connecting, so GainWrites reports only what the test
            // itself triggers.
            libqhyccd.ParamWrites.Clear();
        }

        private static double[] GainWrites()
        {
            return libqhyccd.ParamWrites.Where(w => w.Key == StructModel.CONTROL_ID.CONTROL_GAIN).Select(w => w.Value).ToArray();
        }

        [Fact]
        public void ConnectedDialogShowsOnlyThatCameraAndSendsTheGain()
        {
            ConnectToCamera1();
            // Set before the dialog opens, which the 3x3 radio-button check relies on.
            Common.curbinmode = 3;
            Driver.Setup(camera, form =>
            {
                Assert.Equal(new object[] { "TEST-CONN-01" }, form.Find<ComboBox>("coboCamereName").Items.Cast<object>().ToArray());
                Assert.Equal("FW=19-5-7", form.Find<Label>("labelVer").Text);
                Assert.True(form.Find<RadioButton>("raBtn_3x3").Checked);
                Assert.False(form.Find<CheckBox>("checkBox_qhy5iiGuideMode").Enabled);
                Assert.False(form.Find<CheckBox>("chkBox_removeOverscan").Enabled);
                Assert.False(form.Find<CheckBox>("checkBox_delRowNoise").Enabled);
                form.Find<TrackBar>("trkBarGain").Value = 61;
                form.Find<Button>("cmdCancel").PerformClick();
            });
            // The gain reached the camera although the dialog was cancelled, so slider changes
            // while connected are sent at once, not on OK.
            Assert.Equal(61, GainWrites().Last());

            camera.Connected = false;
            Assert.False(Common.connectedState);
            Assert.Equal(IntPtr.Zero, Common.camhandle);
        }

        [Fact]
        public void CalibrateFrameWritesGainsZeroToFourThenTheSlidersGain()
        {
            ConnectToCamera1();
            Driver.Setup(camera, form =>
            {
                Button calibrate = form.Find<Button>("btnCalibrateFrame");
                Assert.True(calibrate.Enabled);
                form.Find<TrackBar>("trkBarGain").Value = 42;
                // Cleared after the slider moved, so the expected sequence holds only the
                // calibration's writes: gains 0 to 4, then the slider's 42.
                libqhyccd.ParamWrites.Clear();
                calibrate.ClickWithMouse();
                Assert.Equal(new double[] { 0, 1, 2, 3, 4, 42 }, GainWrites());

                // A second click during the 3 s pause does nothing.
                calibrate.ClickWithMouse();
                Assert.Equal(new double[] { 0, 1, 2, 3, 4, 42 }, GainWrites());
                form.Find<Button>("cmdCancel").PerformClick();
            });
            camera.Connected = false;
        }

        [Fact]
        public void DdrStatusLoggerWritesTheDdrReadingWhileOn()
        {
            ConnectToCamera1();
            Driver.Setup(camera, form =>
            {
                CheckBox logger = form.Find<CheckBox>("checkBox_debugLog");
                logger.Checked = true;
                Assert.True(Common.ddrStatusLoggerEnabled);
                // 1500 ms covers the timer's first tick at 1000 ms.
                Thread.Sleep(1500);
                logger.Checked = false;
                Assert.False(Common.ddrStatusLoggerEnabled);
                form.Find<Button>("cmdCancel").PerformClick();
            });
            camera.Connected = false;
            // The log file lives in the temp folder and grows across runs, so the test looks for
            // the line rather than comparing the whole file.
            Assert.Contains("DDR buffer 777", File.ReadAllText(Log.logFilePath));
        }

        [Fact]
        public void ConnectingToACameraThatIsNotAttachedFails()
        {
            Driver.Attach(Camera2);
            // Set directly, without the setup dialog, to an ID that the attached camera list
            // lacks.
            Common.curCamId = "TEST-GONE-09";
            Assert.Throws<DriverException>(() => camera.Connected = true);
            // Connected stays false because the throw comes before Common.connectedState is set.
            Assert.False(camera.Connected);
        }
    }
}
