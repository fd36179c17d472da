/*
 * Tests of the setup dialog, opened through Camera.SetupDialog on cameras described by one-line
 * strings that Driver.Attach writes to the camera file. Each test first resets state with Attach.
 * Inside the Driver.Setup callback it finds controls by name, sets values and asserts which
 * cameras are listed, which controls show, their limits, how presets work, and how OK and Cancel
 * carry choices into Common and the ASCOM profile. Every Setup callback ends by clicking OK or
 * Cancel so that SetupDialog returns, and a failed assertion inside is thrown again afterwards.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Util = ASCOM.Utilities;

namespace ASCOM.TalteVia.Tests
{
    public class SetupDialogTests
    {
        /// <summary>
        /// Each string is an id, which Attach also uses as the profile subkey, followed by
        /// space-separated capabilities; ranges such as CONTROL_GAIN=0:51:1 set the slider limits
        /// checked below.
        /// </summary>
        private const string FullCamera = "TEST-FULL-01 fw=35,07 CONTROL_ST4PORT CONTROL_GAIN=0:100:1 CONTROL_OFFSET=0:255:1 CONTROL_SPEED=0:1:1:1 CAM_BIN1X1MODE CAM_BIN2X2MODE CAM_BIN4X4MODE CAM_CALIBRATEFPN_INTERFACE CONTROL_USBTRAFFIC=0:60:1:30 CAM_QHY5II_GUIDE_MODE=0 CONTROL_ROWNOISERE DDR_BUFFER_CAPACITY=0:4096:1:777";
        private const string GuideCamera = "TEST-GUIDE-02 fw=A5,07 CONTROL_ST4PORT CONTROL_GAIN=0:51:1 CAM_BIN1X1MODE";
        private const string NoFirmwareCamera = "TEST-NOFW-03 CONTROL_ST4PORT";

        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own Camera.
        /// </summary>
        private readonly Camera camera = new Camera();

        [Fact]
        public void ListsOnlyCamerasWithAGuidePortAndNeverPolemaster()
        {
            // Of these three, only TEST-FULL-01 should be listed: the first lacks CONTROL_ST4PORT,
            // and the second has the port but is a Polemaster.
            Driver.Attach("TEST-NOPORT-09 fw=21,03 CONTROL_GAIN=0:100:1", "TEST-POLEMASTER-08 CONTROL_ST4PORT", FullCamera);
            Driver.Setup(camera, form =>
            {
                ComboBox cameras = form.Find<ComboBox>("coboCamereName");
                Assert.Equal(new object[] { "TEST-FULL-01" }, cameras.Items.Cast<object>().ToArray());
                Assert.Equal(0, cameras.SelectedIndex);
                // The expected label text is compared exactly, so a change in how the firmware
                // token is formatted shows up here.
                Assert.Equal("FW=19-5-7", form.Find<Label>("labelVer").Text);
                // With one camera listed, OK is enabled; the next test shows the opposite when the
                // list is empty.
                Assert.True(form.Find<Button>("cmdOK").Enabled);
                form.Find<Button>("cmdCancel").PerformClick();
            });
        }

        [Fact]
        public void WithNoCameraOkAndEverySettingsGroupAreDisabled()
        {
            Driver.Attach("TEST-NOPORT-09 CONTROL_GAIN=0:100:1");
            Driver.Setup(camera, form =>
            {
                Assert.Empty(form.Find<ComboBox>("coboCamereName").Items);
                Assert.False(form.Find<Button>("cmdOK").Enabled);
                foreach (string group in new[] { "groupBox_gainOffset", "groupBox_bin", "groupBox_speed", "groupBox_advanced" })
                {
                    // The group name is passed as the assertion message, so a failure says which
                    // group was still enabled.
                    Assert.False(form.Find<GroupBox>(group).Enabled, group);
                }
                form.Find<Button>("cmdCancel").PerformClick();
            });
        }

        [Fact]
        public void FirmwareTextFollowsTheChosenCamera()
        {
            Driver.Attach(FullCamera, GuideCamera, NoFirmwareCamera);
            Driver.Setup(camera, form =>
            {
                ComboBox cameras = form.Find<ComboBox>("coboCamereName");
                cameras.SelectedIndex = 1;
                Assert.Equal("FW=10-5-7", Common.verStr);
                cameras.SelectedIndex = 2;
                // TEST-NOFW-03 has no fw= token, so the text falls back to unknown.
                Assert.Equal("FW=unknown", Common.verStr);
                form.Find<Button>("cmdCancel").PerformClick();
            });
        }

        [Fact]
        public void ChoosingACameraShowsOnlyItsControlsAndItsSavedSettings()
        {
            Driver.Attach(FullCamera, GuideCamera);
            using (Util.Profile profile = new Util.Profile())
            {
                profile.DeviceType = "Camera";
                // This is written after Attach because Attach deletes each camera's profile
                // subtree; the value 40 must then appear as the gain once the guide camera is
                // chosen.
                profile.WriteValue(Camera.driverID, "Gain", "40", "TEST-GUIDE-02");
            }
            Driver.Setup(camera, form =>
            {
                Assert.True(form.Find<TrackBar>("trackBar_offset").Visible);
                Assert.True(form.Find<RadioButton>("raBtn_4x4").Visible);
                Assert.True(form.Find<CheckBox>("checkBox_debugLog").Visible);
                // The maximum of 60 comes from CONTROL_USBTRAFFIC=0:60:1:30 on the full camera,
                // which is selected first.
                Assert.Equal(60, form.Find<NumericUpDown>("numericUpDown_usbtraffic").Maximum);

                // Switching to the guide camera must hide every control whose capability it lacks,
                // and must load its own gain range and saved gain.
                form.Find<ComboBox>("coboCamereName").SelectedIndex = 1;
                TrackBar gain = form.Find<TrackBar>("trkBarGain");
                Assert.True(gain.Visible);
                Assert.Equal(51, gain.Maximum);
                Assert.Equal(40, gain.Value);
                Assert.False(form.Find<TrackBar>("trackBar_offset").Visible);
                Assert.False(form.Find<Panel>("panel_speed").Visible);
                Assert.True(form.Find<RadioButton>("raBtn_1x1").Visible);
                Assert.False(form.Find<RadioButton>("raBtn_2x2").Visible);
                Assert.False(form.Find<NumericUpDown>("numericUpDown_usbtraffic").Visible);
                Assert.False(form.Find<CheckBox>("checkBox_qhy5iiGuideMode").Visible);
                Assert.False(form.Find<Button>("btnCalibrateFrame").Visible);
                Assert.False(form.Find<CheckBox>("checkBox_delRowNoise").Visible);
                Assert.False(form.Find<CheckBox>("checkBox_debugLog").Visible);
                form.Find<Button>("cmdCancel").PerformClick();
            });
        }

        [Fact]
        public void SlidersAndPresetsSetGainAndOffset()
        {
            Driver.Attach(FullCamera);
            Driver.Setup(camera, form =>
            {
                TrackBar gain = form.Find<TrackBar>("trkBarGain");
                TrackBar offset = form.Find<TrackBar>("trackBar_offset");
                ComboBox presets = form.Find<ComboBox>("comboBox_presets");
                gain.Value = 55;
                offset.Value = 20;
                Assert.Equal("55", form.Find<Label>("gainValue").Text);
                Assert.Equal("20", form.Find<Label>("offsetValue").Text);

                // The default preset is 30% of each maximum; an undefined one changes nothing.
                presets.SelectedIndex = 0;
                // Worked example: 30% of gain maximum 100 is 30, and 30% of offset maximum 255 is
                // 76.5, shown as 76.
                Assert.Equal(30, gain.Value);
                Assert.Equal(76, offset.Value);
                gain.Value = 55;
                // Index 1 is still -Undefined- from the list Attach reset, so gain keeps 55 and
                // offset keeps 76.
                presets.SelectedIndex = 1;
                Assert.Equal(55, gain.Value);
                Assert.Equal(76, offset.Value);
                form.Find<Button>("cmdCancel").PerformClick();
            });
        }

        [Fact]
        public void EditPresetsKeepsTheRowsOnOkAndNothingOnCancel()
        {
            Driver.Attach(FullCamera);
            Driver.Setup(camera, form =>
            {
                // The hook must be registered before the click, because Driver.WhenShown acts only
                // on a form that is visible at an idle moment after registration.
                Driver.WhenShown<PresetsSettingForm>(editor =>
                {
                    editor.Find<TextBox>("textBox_keyword1").Text = "Bright";
                    editor.Find<NumericUpDown>("numericUpDown_gain1").Value = 80;
                    editor.Find<Button>("cmdOK").PerformClick();
                });
                form.Find<Button>("btnEditPresets").PerformClick();
                ComboBox presets = form.Find<ComboBox>("comboBox_presets");
                // Row 1 of the editor maps to preset index 1, since index 0 is Default.
                Assert.Equal("Bright", presets.Items[1]);
                presets.SelectedIndex = 1;
                Assert.Equal(80, form.Find<TrackBar>("trkBarGain").Value);

                Driver.WhenShown<PresetsSettingForm>(editor =>
                {
                    editor.Find<TextBox>("textBox_keyword2").Text = "Dark";
                    editor.Find<NumericUpDown>("numericUpDown_gain2").Value = 10;
                    editor.Find<Button>("cmdCancel").PerformClick();
                });
                form.Find<Button>("btnEditPresets").PerformClick();
                // After the editor's Cancel, row 2 keeps the values Attach reset: -Undefined- and
                // a gain of 0.
                Assert.Equal("-Undefined-", Common.presetKeywordList[2]);
                Assert.Equal(0u, Common.presetsGainList[2]);
                form.Find<Button>("cmdCancel").PerformClick();
            });
        }

        [Fact]
        public void OkKeepsTheChoicesInCommonAndTheProfileAndCancelKeepsNothing()
        {
            // The guide camera is listed first, so index 1 checks that the chosen entry, not the
            // first one, is saved.
            Driver.Attach(GuideCamera, FullCamera);
            Driver.Setup(camera, form =>
            {
                form.Find<ComboBox>("coboCamereName").SelectedIndex = 1;
                form.Find<TrackBar>("trkBarGain").Value = 45;
                form.Find<TrackBar>("trackBar_offset").Value = 12;
                form.Find<RadioButton>("raBtn_2x2").Checked = true;
                form.Find<RadioButton>("raBtn_lowSpeed").Checked = true;
                form.Find<NumericUpDown>("numericUpDown_usbtraffic").Value = 40;
                form.Find<CheckBox>("checkBox_qhy5iiGuideMode").Checked = true;
                form.Find<CheckBox>("chkBox_removeOverscan").Checked = true;
                form.Find<CheckBox>("checkBox_delRowNoise").Checked = true;
                form.Find<Button>("cmdOK").PerformClick();
            });
            Assert.Equal("TEST-FULL-01", Common.curCamId);
            // The values are, in order: gain, offset, bin mode (2 for 2x2), speed (0 for low
            // speed), USB traffic, and the two checkboxes stored as 1.
            Assert.Equal(new uint[] { 45, 12, 2, 0, 40, 1, 1 }, new[] { Common.curgain, Common.curoffset, Common.curbinmode, Common.curspeed, Common.curUsbtraffic, Common.qhy5iiGuidePortOnOff, Common.delRowNoise });
            Assert.True(Common.removeOverscan);

            // The next dialog shows what was saved for that camera; its Cancel saves nothing.
            Driver.Setup(camera, form =>
            {
                // Index 1 is again TEST-FULL-01, whose saved values must now fill every control
                // set above.
                form.Find<ComboBox>("coboCamereName").SelectedIndex = 1;
                Assert.Equal(45, form.Find<TrackBar>("trkBarGain").Value);
                Assert.Equal(12, form.Find<TrackBar>("trackBar_offset").Value);
                Assert.True(form.Find<RadioButton>("raBtn_lowSpeed").Checked);
                Assert.Equal(40, form.Find<NumericUpDown>("numericUpDown_usbtraffic").Value);
                Assert.True(form.Find<CheckBox>("checkBox_qhy5iiGuideMode").Checked);
                Assert.True(form.Find<CheckBox>("chkBox_removeOverscan").Checked);
                Assert.True(form.Find<CheckBox>("checkBox_delRowNoise").Checked);
                // The changed gain must not reach the profile, because the dialog is left with
                // Cancel; the profile check below still expects 45.
                form.Find<TrackBar>("trkBarGain").Value = 99;
                form.Find<Button>("cmdCancel").PerformClick();
            });
            using (Util.Profile profile = new Util.Profile())
            {
                profile.DeviceType = "Camera";
                Assert.Equal("45", profile.GetValue(Camera.driverID, "Gain", "TEST-FULL-01"));
            }
        }

        [Fact]
        public void LogoClickWithNoBrowserSaysWhy()
        {
            // Mono cannot start a browser here, so the click ends in the message.
            Driver.Attach(FullCamera);
            // This stays null unless the message box is shown and read, so the final assertion
            // also proves that the box appeared.
            string message = null;
            Driver.Setup(camera, form =>
            {
                // The hook is registered and the logo clicked in the same callback, so no idle
                // moment passes before the message box opens. The type check catches the case
                // where the still-visible setup dialog is picked as the last visible form.
                Driver.WhenShown<Form>(shown =>
                {
                    // The message box is a form of the platform's own, with its text in a field.
                    Assert.IsNotType<SetupDialogForm>(shown);
                    // If the field is missing, GetField returns null and GetValue throws.
                    // WhenShown keeps that exception, and Setup throws it again after the dialog
                    // closes.
                    message = (string)shown.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(shown);
                    shown.Close();
                });
                // ClickWithMouse raises both Click and MouseClick, so the handler fires whichever
                // event it listens to.
                form.Find<PictureBox>("picASCOM").ClickWithMouse();
                form.Find<Button>("cmdCancel").PerformClick();
            });
            Assert.False(string.IsNullOrEmpty(message));
        }
    }
}
