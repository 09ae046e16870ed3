/*
 * Biometric, sound and language, function-key, card-reader and punch-state
 * settings, with the ranges and reader checks they rest on.
 */
using System;
using System.Linq;
using Galderex.Devices;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void BiometricSettingsAreStoredAndReadBack()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // None of the calls up to the palm thresholds flag a reboot. Enabling or disabling
            // palm, fingerprint or face does.
            device.SetDisplayRecognitionScore(true);
            device.SetUserMustInputEnrollID(true);
            device.SetFingerprintThreshold1to1(10);
            device.SetFingerprintThreshold1toN(50);
            device.SetFingerprintSensorSensitivity(ZKFingerprintSensorSensitivity.High);
            device.SetPalmThreshold1to1(65);
            device.SetPalmThreshold1toN(120);
            Assert.False(device.IsRebootRequired);
            device.SetPalmEnabled(true);
            device.SetFingerprintEnabled(false);
            device.SetFaceEnabled(true);

            // The recognition-score and enroll-ID flags are stored as 1 in device-info entries 26
            // and 35 rather than as options.
            Assert.Equal(1, terminal.Info[26]);
            Assert.Equal(1, terminal.Info[35]);
            // High sensitivity is stored as "2", and disabled fingerprint is stored as FingerFunOn
            // "0".
            Assert.Equal(new[] { "10", "50", "2", "65", "120", "1", "0", "1" }, new[] { "VThreshold", "MThreshold",
                "FingerSensitivity", "PvVThreshold", "PvMThreshold", "PvFunOn", "FingerFunOn", "FaceFunOn" }
                .Select(k => terminal.Options[k]));
            Assert.True(device.GetDisplayRecognitionScore() && device.GetUserMustInputEnrollID());
            Assert.Equal((10, 50, 65, 120), (device.GetFingerprintThreshold1to1(), device.GetFingerprintThreshold1toN(),
                device.GetPalmThreshold1to1(), device.GetPalmThreshold1toN()));
            Assert.Equal(ZKFingerprintSensorSensitivity.High, device.GetFingerprintSensorSensitivity());
            Assert.True(device.GetPalmEnabled() && !device.GetFingerprintEnabled() && device.GetFaceEnabled());
            Assert.True(device.IsRebootRequired);
        }

        [Fact]
        public void ThresholdsOutsideTheirRangesAreRefusedBeforeWriting()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // Each pair lies just outside the accepted range. Fingerprint 1:1 accepts 10 to 35,
            // fingerprint 1:N accepts 25 to 50, and both palm thresholds accept 65 to 120.
            foreach (int value in new[] { 9, 36 })
                Assert.Throws<DeviceException>(() => device.SetFingerprintThreshold1to1(value));
            foreach (int value in new[] { 24, 51 })
                Assert.Throws<DeviceException>(() => device.SetFingerprintThreshold1toN(value));
            foreach (int value in new[] { 64, 121 })
            {
                Assert.Throws<DeviceException>(() => device.SetPalmThreshold1to1(value));
                Assert.Throws<DeviceException>(() => device.SetPalmThreshold1toN(value));
            }
            // Volume must be 0 to 100. Any exception type counts as a refusal here.
            foreach (int value in new[] { -1, 101 })
                Assert.ThrowsAny<Exception>(() => device.SetVolume(value));
            // No threshold or volume key was written, so all the refusals happen before writing.
            Assert.DoesNotContain(terminal.Options.Keys, k => k.EndsWith("Threshold") || k == "VOLUME");
        }

        [Fact]
        public void BiometricSettingsRefuseWithoutTheReader()
        {
            var terminal = Terminals.Create();
            terminal.Options["BiometricType"] = "0000000000";
            // Entries 26 and 35 are preset to 1 so that the check below can show a refused setter
            // left them unchanged.
            terminal.Info[26] = 1;
            terminal.Info[35] = 1;
            var device = Terminals.Connect(terminal);

            // The recognition-score and enroll-ID accessors may throw any exception type. The
            // threshold, sensitivity and palm calls must throw DeviceException specifically.
            Assert.ThrowsAny<Exception>(() => device.GetDisplayRecognitionScore());
            Assert.ThrowsAny<Exception>(() => device.SetDisplayRecognitionScore(false));
            Assert.ThrowsAny<Exception>(() => device.GetUserMustInputEnrollID());
            Assert.Throws<DeviceException>(() => device.SetFingerprintThreshold1to1(20));
            Assert.Throws<DeviceException>(() => device.SetFingerprintThreshold1toN(30));
            Assert.Throws<DeviceException>(() => device.SetFingerprintSensorSensitivity(ZKFingerprintSensorSensitivity.Low));
            Assert.Throws<DeviceException>(() => device.SetPalmThreshold1to1(70));
            Assert.Throws<DeviceException>(() => device.SetPalmThreshold1toN(70));
            Assert.Throws<DeviceException>(() => device.GetPalmThreshold1toN());
            Assert.Equal(1, terminal.Info[26]);
            Assert.DoesNotContain("FingerSensitivity", terminal.Options.Keys);
        }

        [Fact]
        public void SoundAndLanguageAreStoredAndReadBack()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            device.SetVoiceActive(true);
            device.SetButtonBeep(true);
            device.SetVolume(100);
            device.SetLanguage(ZKLanguage.French);

            // Voice is stored in device-info entry 16. Key beep and volume are options, and French
            // is stored as Language "70".
            Assert.Equal(1, terminal.Info[16]);
            Assert.Equal(("1", "100", "70"), (terminal.Options["KeyPadBeep"], terminal.Options["VOLUME"], terminal.Options["Language"]));
            Assert.True(device.GetVoiceActive() && device.GetButtonBeep());
            Assert.Equal(100, device.GetVolume());
            Assert.Equal(ZKLanguage.French, device.GetLanguage());
            // An empty KeyPadBeep value cannot be read as a flag, so GetButtonBeep throws.
            terminal.Options["KeyPadBeep"] = "";
            Assert.ThrowsAny<Exception>(() => device.GetButtonBeep());
        }

        [Fact]
        public void FunctionKeysAreMappedAndReadBack()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            // The method groups let one loop cover F1 to F6. Setter i receives a key whose
            // KeyIndex is also i.
            Action<FKey>[] setters = { device.SetF1KeyMapping, device.SetF2KeyMapping, device.SetF3KeyMapping,
                device.SetF4KeyMapping, device.SetF5KeyMapping, device.SetF6KeyMapping };
            Func<FKey>[] getters = { device.GetF1KeyMapping, device.GetF2KeyMapping, device.GetF3KeyMapping,
                device.GetF4KeyMapping, device.GetF5KeyMapping, device.GetF6KeyMapping };

            for (int i = 1; i <= 6; i++)
                setters[i - 1](new FKey { KeyIndex = i, KeyFunction = ZKFKeyFunction.StatusKey, StateCode = i, StateName = "S" + i, AutoChangeTime = "" });

            for (int i = 1; i <= 6; i++)
            {
                // StatusKey is stored as function 1, together with the state code and name of each
                // key.
                Assert.Equal((1, i, "S" + i), (terminal.ShortKeys[i].Function, terminal.ShortKeys[i].StateCode, terminal.ShortKeys[i].StateName));
                var key = getters[i - 1]();
                Assert.Equal((i, ZKFKeyFunction.StatusKey, i, "S" + i), (key.KeyIndex, key.KeyFunction, key.StateCode, key.StateName));
            }
            // The F1 setter refuses a key whose KeyIndex is 2 and leaves key 2 unchanged. Asking
            // for key 7, past the six keys, returns KeyFunction Error instead of throwing.
            Assert.Throws<DeviceException>(() => device.SetF1KeyMapping(new FKey { KeyIndex = 2, StateName = "X" }));
            Assert.Equal("S2", terminal.ShortKeys[2].StateName);
            Assert.Equal(ZKFKeyFunction.Error, device.GetFKeyMapping(7).KeyFunction);
        }

        [Fact]
        public void CardReaderIsSetToNoneOrRfidAndOthersAreRefused()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // RFID writes five options: three set to "1" and the two MIFARE keys set to "0". It
            // also flags a reboot.
            device.SetCardReaderType(ZKCardReaderType.RFID);
            Assert.Equal(("1", "1", "1", "0", "0"), (terminal.Options["~RFCardOn"], terminal.Options["~IntWGInFunOn"],
                terminal.Options["IntWGInFunOn"], terminal.Options["~MIFARE"], terminal.Options["~MIFAREID"]));
            Assert.Equal(ZKCardReaderType.RFID, device.GetCardReaderType());
            Assert.True(device.IsRebootRequired);

            device.SetCardReaderType(ZKCardReaderType.None);
            Assert.Equal("0", terminal.Options["~RFCardOn"]);
            Assert.Equal(ZKCardReaderType.None, device.GetCardReaderType());
            // With ~MIFARE turned on directly, the combination matches neither None nor RFID and
            // reads as Unknown.
            terminal.Options["~MIFARE"] = "1";
            Assert.Equal(ZKCardReaderType.Unknown, device.GetCardReaderType());

            // A fresh terminal refuses HID and Unknown with DeviceConnectionException and flags no
            // reboot.
            var refusing = Terminals.Connect(Terminals.Create());
            Assert.Throws<DeviceConnectionException>(() => refusing.SetCardReaderType(ZKCardReaderType.HID));
            Assert.Throws<DeviceConnectionException>(() => refusing.SetCardReaderType(ZKCardReaderType.Unknown));
            Assert.False(refusing.IsRebootRequired);
        }

        [Fact]
        public void PunchStateAndKeypadSettingsAreStoredAndReadBack()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // ManualAuto is stored as "3" with desktopStyle "4". The Off mode below gives
            // desktopStyle "2" instead.
            device.SetPunchStateOptions(ZKPunchStateMode.ManualAuto, 15, true);
            Assert.Equal(("3", "15", "1", "4"), (terminal.Options["StateMode"], terminal.Options["TOState"],
                terminal.Options["~MustChoiceInOut"], terminal.Options["desktopStyle"]));
            Assert.Equal((ZKPunchStateMode.ManualAuto, 15, true), (device.GetPunchStateModeOption(),
                device.GetPunchStateTimeoutOption(), device.GetPunchStateRequiredOption()));

            device.SetPunchStateOptions(ZKPunchStateMode.Off, 0, true);
            Assert.Equal("2", terminal.Options["desktopStyle"]);
            // SetMustSelectPunchOption changes only the required flag, which now reads false.
            device.SetMustSelectPunchOption(false);
            Assert.False(device.GetPunchStateRequiredOption());

            // Break in/out writes both ~ShowState and ShowCheckIn. Reading it back follows
            // ShowCheckIn, so changing that key alone flips the result.
            device.SetBreakInOutActive(true);
            Assert.Equal(("1", "1"), (terminal.Options["~ShowState"], terminal.Options["ShowCheckIn"]));
            Assert.True(device.GetBreakInOutActive());
            terminal.Options["ShowCheckIn"] = "0";
            Assert.False(device.GetBreakInOutActive());

            // Without an argument, SetKeyLayout writes a fixed layout, which GetKeyLayout returns.
            // With an argument, the string is stored as given in BCIIKeyLayouts.
            device.SetKeyLayout();
            Assert.Equal("3031323334353637383923424143442A9192939443449A94", device.GetKeyLayout());
            device.SetKeyLayout("30313233");
            Assert.Equal("30313233", terminal.Options["BCIIKeyLayouts"]);
        }
    }
}
