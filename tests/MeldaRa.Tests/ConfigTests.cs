using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace MeldaRa.Tests
{
    public class ConfigTests : IDisposable
    {
        private readonly AttachedController pad = JoystickTests.Attach("Pad One");
        private readonly AttachedController wheel = JoystickTests.Attach("Wheel Two");
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            Manager.Detach(pad);
            Manager.Detach(wheel);
            File.Delete(path);
        }

        /// <summary>
        /// Writes the file as MainWindow.SaveAsXml does and returns its text as LoadXml reads it.
        /// </summary>
        private string Save(EmbJoystick[] joysticks)
        {
            XMLmanager xmlOut = new XMLmanager();
            xmlOut.StartFileDoc(path, "Joystick settings and mapping", "Configuration");
            xmlOut.WriteStartElement("", "Settings", "");
            xmlOut.WriteElement("NumOfDevices", joysticks.Length.ToString());
            SaveDeviceConfig.SaveConfig(xmlOut, joysticks);
            xmlOut.WriteEndElement();
            xmlOut.EndFileDoc();
            using (TextReader tr = new StreamReader(path, Encoding.UTF8))
            {
                return tr.ReadToEnd();
            }
        }

        private static List<MelraRenDeviceInfo> Load(string xml)
        {
            // NumOfDevices is read first because ParseConfig needs the count; a non-numeric value
            // makes Convert.ToInt32 throw before any device is parsed.
            return LoadDeviceConfig.ParseConfig(xml, Convert.ToInt32(XMLmanager.GetElementByName(xml, "NumOfDevices")));
        }

        private static IEnumerable<string> Rows(DeviceConfigData config)
        {
            // Grid rows are compared as strings built from their five fields, so the check depends
            // on field values and not on how GridItem compares itself.
            return config.GridItems.Select(g => string.Join("|", g.XboxGamepad, g.Joystick, g.Comment, g.OverlayLine, g.OverlayRect));
        }

        [Fact]
        public void ASavedConfigReadsBackTheSame()
        {
            EmbJoystick[] joysticks = JoystickTests.Connect();
            DeviceConfigData first = joysticks[0].MelrarenDeviceInfo.ConfigInfo;
            // Every value set here differs from its default, so a field dropped on save or load
            // would read back as the default and fail.
            first.Deadzones["X"] = new Deadzone(30000, 35000, 1000, 64000);
            first.Left_X2_Sensitivity = 50;
            first.Right_Trigger_Sensitivity = 255;
            first.SensitivitySwitchType = DeviceConfigData.SENS_SW_TYPE.ExtraBtn;
            first.SensitivitySwitchBehavior = DeviceConfigData.SENS_SW_BEHABIOR.Hold;
            first.SensitivitySwitchStick = DeviceConfigData.SENS_SW_STICK.Left;
            first.VibrationEnabled = true;
            first.SmartStickRight = true;
            // The ampersand in the comment, the comma and the underscore-separated overlay numbers
            // are text the file must keep unchanged.
            first.GridItems.Add(new GridItem("Button A", "Button 0", "Jump & run", "", ""));
            first.GridItems.Add(new GridItem("Sensitivity Mode", "Button 3", "Slow,Fast", "1_2_3_4", "10_20_110_45"));
            DeviceConfigData second = joysticks[1].MelrarenDeviceInfo.ConfigInfo;
            second.GridItems.Add(new GridItem("Trigger Left Inverted", "Pedal Z", "Brake", "", ""));
            joysticks[1].MelrarenDeviceInfo.SetImage("wheel.png");

            List<MelraRenDeviceInfo> configs = Load(Save(joysticks));

            Assert.Equal(2, configs.Count);
            // As the expected value shows, spaces in the product name become '&' and the first
            // group of the product GUID follows; GetName keeps the spaces.
            Assert.Equal("Pad&One&0268054c", configs[0].GetTypeName());
            Assert.Equal("Wheel Two", configs[1].GetName());
            Assert.Equal("wheel.png", configs[1].GetImage());
            DeviceConfigData read = configs[0].ConfigInfo;
            Assert.Equal(new Deadzone(30000, 35000, 1000, 64000), read.Deadzones["X"]);
            // Values never set keep their defaults: 32767 in all four deadzone places and 100 for
            // sensitivity.
            Assert.Equal(new Deadzone(32767, 32767, 32767, 32767), read.Deadzones["Y"]);
            Assert.Equal(50, read.Left_X2_Sensitivity);
            Assert.Equal(100, read.Left_X1_Sensitivity);
            Assert.Equal(255, read.Right_Trigger_Sensitivity);
            Assert.Equal(DeviceConfigData.SENS_SW_TYPE.ExtraBtn, read.SensitivitySwitchType);
            Assert.Equal(DeviceConfigData.SENS_SW_BEHABIOR.Hold, read.SensitivitySwitchBehavior);
            Assert.Equal(DeviceConfigData.SENS_SW_STICK.Left, read.SensitivitySwitchStick);
            Assert.True(read.VibrationEnabled);
            // VibrationConverterData was never set, so this checks that its default survives the
            // round trip.
            Assert.Equal("10000_10000_Cartesian", read.VibrationConverterData);
            Assert.False(read.SmartStickLeft);
            Assert.True(read.SmartStickRight);
            Assert.Equal(Rows(first), Rows(read));
            Assert.Equal(Rows(second), Rows(configs[1].ConfigInfo));
        }

        [Fact]
        public void ASensitivityAbove255StopsTheLoad()
        {
            string xml = Save(JoystickTests.Connect());
            // The saved default of 100 becomes 256, one past the largest byte value, and the load
            // must throw on it.
            xml = xml.Replace("<LeftStick_X1_Sensitivity>100<", "<LeftStick_X1_Sensitivity>256<");
            Assert.Throws<OverflowException>(() => Load(xml));
        }

        [Fact]
        public void TheColourCycleHasOneOwnerAtATime()
        {
            byte aura = (byte)RGB_Manager.EmbJoystickTypes.AURA;
            byte creative = (byte)RGB_Manager.EmbJoystickTypes.Creative;
            // The cycle's owner is static and shared by every test, so it is released first, and
            // released again at the end for later tests.
            RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);

            // One call in every 141 steps the colour.
            Assert.Contains(true, Enumerable.Range(0, 141).Select(i => RGB_Manager.NextColor(aura)).ToList());
            RgbColor colour = EmbJoystick.LedColorRegularRGB;
            // While AURA holds the cycle, 300 calls from Creative (more than two 141-call periods)
            // never step it and leave the colour as it was.
            Assert.DoesNotContain(true, Enumerable.Range(0, 300).Select(i => RGB_Manager.NextColor(creative)).ToList());
            Assert.Equal(colour, EmbJoystick.LedColorRegularRGB);

            RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);
            // Once the cycle is released, Creative takes it and steps it within one period.
            Assert.Contains(true, Enumerable.Range(0, 141).Select(i => RGB_Manager.NextColor(creative)).ToList());
            Assert.NotEqual(colour, EmbJoystick.LedColorRegularRGB);
            RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);
        }
    }
}
