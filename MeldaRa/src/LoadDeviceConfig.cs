/*
 * Builds one MelraRenDeviceInfo per configured device from a configuration XML string, reading
 * each Device_N section for N from 0 to numOfDev - 1. Single values come through
 * XMLmanager.GetChildElementByName with Device_N as the parent, while the Deadzones and Mapping
 * blocks are fetched by XPath and walked child by child. Each value read overwrites a field of the
 * device's ConfigInfo, so the constructor's defaults survive for anything absent. Conversion
 * failures are not caught here and propagate to the caller.
 */
using System.Collections.Generic;
using System.Xml;

namespace MeldaRa
{
    static public class LoadDeviceConfig
    {
        /// <summary>
        /// Returns only devices with a non-empty type name, so list position and device number can
        /// differ: with numOfDev 3 and an empty type name under Device_1, the list holds two
        /// entries built with numbers 0 and 2. A numOfDev of zero or less yields an empty list. The
        /// whole XML string is handed to XMLmanager for every lookup.
        /// </summary>
        static public List<MelraRenDeviceInfo> ParseConfig(string xmlString, int numOfDev)
        {
            List<MelraRenDeviceInfo> configs = new List<MelraRenDeviceInfo>();

            for (int numDev = 0; numDev < numOfDev; numDev++)
            {
                string deviceTypeName = XMLmanager.GetChildElementByName(xmlString, "DeviceTypeName", "Device_" + numDev.ToString());
                // Spaces in the type name become '&' before the name is stored; the replacement
                // keeps the length, so the emptiness check below gives the same result either way.
                deviceTypeName = deviceTypeName.Replace(' ', '&');
                // An empty type name marks the slot as unused: the rest of that device is not read
                // and nothing is added for it.
                if (deviceTypeName.Length == 0)
                {
                    continue;
                }

                string deviceName = XMLmanager.GetChildElementByName(xmlString, "DeviceName", "Device_" + numDev.ToString());
                string deviceImageFile = XMLmanager.GetChildElementByName(xmlString, "DeviceImage", "Device_" + numDev.ToString());
                // The device number is kept in the object, which is the only link back to Device_N
                // once gaps appear in the list.
                MelraRenDeviceInfo configInfo = new MelraRenDeviceInfo(deviceName, deviceTypeName, deviceImageFile, numDev);

                // Only the first node matching this path is used; each of its children is one
                // deadzone entry.
                XmlNodeList deadzones = XMLmanager.GetElementsByXPath(xmlString, "Configuration/Settings/Devices/Device_" + numDev.ToString() + "/Deadzones");
                if ((deadzones != null) && (deadzones.Count > 0))
                {
                    for (int i = 0; i < deadzones[0].ChildNodes.Count; i++)
                    {
                        // The child's element name is the key, so the set of deadzone kinds comes
                        // from the XML rather than from a fixed list.
                        string deadZoneType = deadzones[0].ChildNodes.Item(i).Name;
                        // Every child must carry From, To, AntiFrom and AntiTo as integer text; a
                        // missing attribute or non-numeric value throws out of ParseConfig and no
                        // list is returned.
                        configInfo.ConfigInfo.Deadzones[deadZoneType] = new Deadzone(
                            System.Convert.ToInt32(deadzones[0].ChildNodes.Item(i).Attributes["From"].Value),
                            System.Convert.ToInt32(deadzones[0].ChildNodes.Item(i).Attributes["To"].Value),
                            System.Convert.ToInt32(deadzones[0].ChildNodes.Item(i).Attributes["AntiFrom"].Value),
                            System.Convert.ToInt32(deadzones[0].ChildNodes.Item(i).Attributes["AntiTo"].Value)
                        );
                    }
                }

                // From here on, a missing or empty element leaves the default that
                // MelraRenDeviceInfo set. Only non-empty text is converted.
                string elemVal = XMLmanager.GetChildElementByName(xmlString, "VibrationEnabled", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    // Convert.ToBoolean accepts True or False in any letter case and throws
                    // FormatException on anything else.
                    configInfo.ConfigInfo.VibrationEnabled = System.Convert.ToBoolean(elemVal);
                }

                elemVal = XMLmanager.GetChildElementByName(xmlString, "RadialDeadzones_StickLeft", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.SmartStickLeft = System.Convert.ToBoolean(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "RadialDeadzones_StickRight", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.SmartStickRight = System.Convert.ToBoolean(elemVal);
                }

                elemVal = XMLmanager.GetChildElementByName(xmlString, "VibrationConverterPreferences", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    // Stored as raw text; it is not parsed here.
                    configInfo.ConfigInfo.VibrationConverterData = elemVal;
                }

                // Sensitivities are bytes, so Convert.ToByte throws OverflowException for values
                // outside 0 to 255, for example 256 or -1.
                elemVal = XMLmanager.GetChildElementByName(xmlString, "LeftStick_X1_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Left_X1_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "LeftStick_Y1_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Left_Y1_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "LeftStick_X2_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Left_X2_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "LeftStick_Y2_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Left_Y2_Sensitivity = System.Convert.ToByte(elemVal);
                }

                elemVal = XMLmanager.GetChildElementByName(xmlString, "RightStick_X1_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Right_X1_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "RightStick_Y1_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Right_Y1_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "RightStick_X2_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Right_X2_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "RightStick_Y2_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Right_Y2_Sensitivity = System.Convert.ToByte(elemVal);
                }

                elemVal = XMLmanager.GetChildElementByName(xmlString, "LeftTrigger_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Left_Trigger_Sensitivity = System.Convert.ToByte(elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "RightTrigger_Sensitivity", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.Right_Trigger_Sensitivity = System.Convert.ToByte(elemVal);
                }


                elemVal = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchType", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    // Enum.Parse matches member names case-sensitively and also accepts numeric
                    // text, so a number with no matching member is stored without error, while an
                    // unknown name throws ArgumentException.
                    configInfo.ConfigInfo.SensitivitySwitchType = (DeviceConfigData.SENS_SW_TYPE)System.Enum.Parse(typeof(DeviceConfigData.SENS_SW_TYPE), elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchBehavior", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.SensitivitySwitchBehavior = (DeviceConfigData.SENS_SW_BEHABIOR)System.Enum.Parse(typeof(DeviceConfigData.SENS_SW_BEHABIOR), elemVal);
                }
                elemVal = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchStick", "Device_" + numDev.ToString());
                if (elemVal.Length > 0)
                {
                    configInfo.ConfigInfo.SensitivitySwitchStick = (DeviceConfigData.SENS_SW_STICK)System.Enum.Parse(typeof(DeviceConfigData.SENS_SW_STICK), elemVal);
                }


                // Mapping children become grid items in document order, appended to GridItems.
                XmlNodeList mapping = XMLmanager.GetElementsByXPath(xmlString, "Configuration/Settings/Devices/Device_" + numDev.ToString() + "/Mapping");
                if ((mapping != null) && (mapping.Count > 0))
                {
                    for (int i = 0; i < mapping[0].ChildNodes.Count; i++)
                    {
                        // Comment, OverlayLine and OverlayRect are optional and fall back to empty
                        // strings when their child element is absent.
                        string commentData = "";
                        if (mapping[0].ChildNodes.Item(i)["Comment"] != null)
                        {
                            commentData = mapping[0].ChildNodes.Item(i)["Comment"].InnerText;
                        }

                        string overlayLineData = "";
                        if (mapping[0].ChildNodes.Item(i)["OverlayLine"] != null)
                        {
                            overlayLineData = mapping[0].ChildNodes.Item(i)["OverlayLine"].InnerText;
                        }

                        string overlayRectData = "";
                        if (mapping[0].ChildNodes.Item(i)["OverlayRect"] != null)
                        {
                            overlayRectData = mapping[0].ChildNodes.Item(i)["OverlayRect"].InnerText;
                        }


                        // Dest and Src are required; a mapping entry lacking either dereferences
                        // null and throws. Dest is passed before Src.
                        configInfo.ConfigInfo.GridItems.Add(new GridItem(mapping[0].ChildNodes.Item(i)["Dest"].InnerText,
                                                   mapping[0].ChildNodes.Item(i)["Src"].InnerText,
                                                   commentData,
                                                   overlayLineData,
                                                   overlayRectData));
                    }
                }

                // Reached only for devices with a type name, after all their settings are applied.
                configs.Add(configInfo);
            }

            return configs;
        }
    }
}
