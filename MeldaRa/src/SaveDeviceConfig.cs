/*
 * Serialises the per-device configuration of the given joysticks through XMLmngr as a Devices
 * element holding one child per configured device. Each child carries the device identity and
 * image name, per-axis deadzone attributes, vibration and stick sensitivity settings, and the
 * mapping rows. A joystick whose MelrarenDeviceInfo is null gets no child. The method only emits
 * nested elements, so the caller decides where they land and must have the writer open at that
 * point.
 */
using System;
namespace MeldaRa
{
    public static class SaveDeviceConfig
    {
        public static void SaveConfig(XMLmanager XMLmngr, EmbJoystick[] joysticks)
        {
            XMLmngr.WriteStartElement("", "Devices", "");
            // The child name uses the array index, so skipped joysticks leave gaps. For example,
            // with devices only at 0 and 2, Device_0 and Device_2 are written.
            for (int i = 0; i < joysticks.Length; i++)
            {
                EmbJoystick s = joysticks[i];
                if (s.MelrarenDeviceInfo != null)
                {
                    XMLmngr.WriteStartElement("", "Device_" + i.ToString(), "");
                    // Ampersands in the type name become spaces, while the free-text device name
                    // goes through CleanInvalidXmlChars instead.
                    XMLmngr.WriteElement("DeviceTypeName", s.DeviceTypeName.Replace('&', ' '));
                    XMLmngr.WriteElement("DeviceName", Utils.CleanInvalidXmlChars(s.DeviceName));
                    // Only the value returned by GetImage is stored, not any image data.
                    XMLmngr.WriteElement("DeviceImage", s.MelrarenDeviceInfo.GetImage());

                    XMLmngr.WriteStartElement("", "Deadzones", "");
                    // One element per axis in DirectInputAxes, named after the axis. Each name
                    // must therefore be a valid XML element name, and each axis is looked up in
                    // Deadzones.
                    foreach (string axis in DeviceConfigData.DirectInputAxes)
                    {
                        XMLmngr.WriteStartElement("", axis, "");
                        // The four bounds go out as attributes on the axis element rather than as
                        // child elements.
                        XMLmngr.WriteAttributeString("", "From", "", s.MelrarenDeviceInfo.ConfigInfo.Deadzones[axis].from.ToString());
                        XMLmngr.WriteAttributeString("", "To", "", s.MelrarenDeviceInfo.ConfigInfo.Deadzones[axis].to.ToString());
                        XMLmngr.WriteAttributeString("", "AntiFrom", "", s.MelrarenDeviceInfo.ConfigInfo.Deadzones[axis].anti_from.ToString());
                        XMLmngr.WriteAttributeString("", "AntiTo", "", s.MelrarenDeviceInfo.ConfigInfo.Deadzones[axis].anti_to.ToString());
                        XMLmngr.WriteEndElement();
                    }
                    // Closes Deadzones. Start and end calls must stay paired in this order, or
                    // later settings would nest under the wrong parent.
                    XMLmngr.WriteEndElement();
                    // Values here are written as their ToString text, so a reader must parse that
                    // same text back.
                    XMLmngr.WriteElement("VibrationEnabled", s.MelrarenDeviceInfo.ConfigInfo.VibrationEnabled.ToString());
                    // The converter preferences are written as stored, without passing through
                    // CleanInvalidXmlChars.
                    XMLmngr.WriteElement("VibrationConverterPreferences", s.MelrarenDeviceInfo.ConfigInfo.VibrationConverterData);

                    XMLmngr.WriteElement("LeftStick_X1_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity.ToString());
                    XMLmngr.WriteElement("LeftStick_Y1_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity.ToString());
                    XMLmngr.WriteElement("LeftStick_X2_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity.ToString());
                    XMLmngr.WriteElement("LeftStick_Y2_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity.ToString());
                    XMLmngr.WriteElement("RightStick_X1_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity.ToString());
                    XMLmngr.WriteElement("RightStick_Y1_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity.ToString());
                    XMLmngr.WriteElement("RightStick_X2_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity.ToString());
                    XMLmngr.WriteElement("RightStick_Y2_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity.ToString());
                    XMLmngr.WriteElement("LeftTrigger_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Left_Trigger_Sensitivity.ToString());
                    XMLmngr.WriteElement("RightTrigger_Sensitivity", s.MelrarenDeviceInfo.ConfigInfo.Right_Trigger_Sensitivity.ToString());
                    XMLmngr.WriteElement("SensitivitySwitchType", s.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchType.ToString());
                    XMLmngr.WriteElement("SensitivitySwitchBehavior", s.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior.ToString());
                    XMLmngr.WriteElement("SensitivitySwitchStick", s.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchStick.ToString());
                    // The radial deadzone elements take their values from SmartStickLeft and
                    // SmartStickRight.
                    XMLmngr.WriteElement("RadialDeadzones_StickLeft", s.MelrarenDeviceInfo.ConfigInfo.SmartStickLeft.ToString());
                    XMLmngr.WriteElement("RadialDeadzones_StickRight", s.MelrarenDeviceInfo.ConfigInfo.SmartStickRight.ToString());

                    XMLmngr.WriteStartElement("", "Mapping", "");
                    // Items are named Item0, Item1 and so on, in list order with no gaps.
                    for (int j = 0; j < s.MelrarenDeviceInfo.ConfigInfo.GridItems.Count; j++)
                    {
                        XMLmngr.WriteStartElement("", "Item" + j.ToString(), "");
                        // Src and Dest are written as stored; only the comment and overlay strings
                        // are cleaned of characters invalid in XML.
                        XMLmngr.WriteElement("Src", s.MelrarenDeviceInfo.ConfigInfo.GridItems[j].Joystick);
                        XMLmngr.WriteElement("Dest", s.MelrarenDeviceInfo.ConfigInfo.GridItems[j].XboxGamepad);
                        XMLmngr.WriteElement("Comment", Utils.CleanInvalidXmlChars(s.MelrarenDeviceInfo.ConfigInfo.GridItems[j].Comment));
                        XMLmngr.WriteElement("OverlayLine", Utils.CleanInvalidXmlChars(s.MelrarenDeviceInfo.ConfigInfo.GridItems[j].OverlayLine));
                        XMLmngr.WriteElement("OverlayRect", Utils.CleanInvalidXmlChars(s.MelrarenDeviceInfo.ConfigInfo.GridItems[j].OverlayRect));
                        XMLmngr.WriteEndElement();
                    }
                    XMLmngr.WriteEndElement();
                    // Closes Device_i. The end after the loop closes Devices, which is written
                    // even when no joystick qualifies.
                    XMLmngr.WriteEndElement();
                }
            }
            XMLmngr.WriteEndElement();
        }
    }
}
