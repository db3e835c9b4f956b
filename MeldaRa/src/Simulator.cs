/*
 * Turns polled joystick and pedal readings into the control state of up to four emulated gamepads,
 * and feeds game vibration back to the physical devices. Init keeps the main window and creates
 * the XInputEmulator objects, CreateAllEmulatedDevices opens and plugs them, and ReadMapping turns
 * each joystick's grid configuration into a list of MappingItem entries, so all three must run
 * before SimInput. Each SimInput pass rebuilds the shared inputControls slot of every changed
 * joystick from its mapping list, applying deadzones, anti-deadzones and sensitivity. It then
 * reports each slot to its emulator and passes the returned vibration bytes to the LED updates and
 * the joystick. The static arrays emul, inputControls and isOverlayChanged are indexed in parallel
 * by slot.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace MeldaRa
{
    /// <summary>
    /// All state is static, so every caller shares one set of four emulator slots and one main
    /// window reference.
    /// </summary>
    public static class Simulator
    {
        /// <summary>
        /// Set by Init. ReadMapping, ResetSoftener and ChangeSensitivity call its overlay methods,
        /// and SimInput calls OnJoystickMissing and ToggleOverlay on it, so those calls would throw
        /// on a null reference if Init has not run.
        /// </summary>
        static MainWindow frm = null;
        /// <summary>
        /// When true, SimInput writes every joystick's mapped output into slot 0 and reports only
        /// emulator 0. When false, joystick i drives slot i. It is volatile, so each read sees the
        /// latest value written by any thread.
        /// </summary>
        public static volatile bool emulateSingleDevice = false;
        /// <summary>
        /// Upper bound on slots; CreateAllEmulatedDevices clamps the requested count to it.
        /// </summary>
        const byte MAX_NUM_OF_EMUL_DEVICES = 4;
        /// <summary>
        /// One emulator per slot, created in Init for all four slots whether or not they are later
        /// opened. SimInput checks IsActive on entry i to decide whether change detection applies
        /// and whether slot i is reported.
        /// </summary>
        private static readonly XInputEmulator_.XInputEmulator[] emul = new XInputEmulator_.XInputEmulator[MAX_NUM_OF_EMUL_DEVICES];
        /// <summary>
        /// Per-slot control state that mapping items write into and that SimInput hands to
        /// emul[i].Report. A slot is reset at the start of a pass only when its joystick's data
        /// changed, so unchanged passes keep the previous state.
        /// </summary>
        private static readonly XInputEmulator_.XInput_Contorls_Status[] inputControls = new XInputEmulator_.XInput_Contorls_Status[MAX_NUM_OF_EMUL_DEVICES];
        
        /// <summary>
        /// Per-joystick latch so that a chord of more than two pressed buttons queues ToggleOverlay
        /// once per hold rather than on every pass.
        /// </summary>
        static readonly bool[] isOverlayChanged = new bool[MAX_NUM_OF_EMUL_DEVICES];
        
        /// <summary>
        /// Number of slots opened by CreateAllEmulatedDevices; DestroyAllEmulatedDevices walks back
        /// from it and resets it to zero.
        /// </summary>
        static Byte numOfEmulatedDevices = 0;
        /// <summary>
        /// LED output flags. When any of them is set, SimInput reports every slot on every pass and
        /// sends changed vibration bytes to the matching EmbJoystick update. AURA and MSI are
        /// exclusive there, with AURA taking precedence.
        /// </summary>
        public static volatile bool LedAURA = false;
        public static volatile bool LedMSI = false;
        public static volatile bool LedLogitech = false;
        public static volatile bool LedCreative = false;
        public static volatile int CreativeAE5LampsNum = 10;
        public static volatile bool CreativeIsLedOrderingReversed = false;
        /// <summary>
        /// Full scale of the 0 to 65535 axis range, used when rescaling trigger and stick values
        /// for anti-deadzones.
        /// </summary>
        const int MAX_TRIGGER_VALUE = 65535;

        /// <summary>
        /// Last vibration pair sent to the LED updates. It is shared by all slots, so an LED update
        /// fires only when the pair differs from the last one reported by any slot.
        /// </summary>
        public static byte prevLeftVibr = 0;
        public static byte prevRightVibr = 0;

        /// <summary>
        /// Must run before the other methods. It stores the window and creates emulator objects for
        /// all slots without opening them.
        /// </summary>
        public static void Init(MainWindow form)
        {
            frm = form;
            for (int i = 0; i < MAX_NUM_OF_EMUL_DEVICES; i++)
            {
                emul[i] = new XInputEmulator_.XInputEmulator();
            }
        }

        /// <summary>
        /// Clamps the count, so a request for 6 opens slots 0 to 3 and stores 4. Slots are opened
        /// and then plugged in ascending order; any slot above the count stays unopened.
        /// </summary>
        public static void CreateAllEmulatedDevices(byte newNumOfDevices)
        {
            numOfEmulatedDevices = Math.Min(newNumOfDevices, MAX_NUM_OF_EMUL_DEVICES);
            for (int i = 0; i < numOfEmulatedDevices; i++)
            {
                emul[i].Open();
                emul[i].Plugin();
            }
        }

        /// <summary>
        /// Tears slots down in descending order, from the highest opened index to 0, then records
        /// that none are open.
        /// </summary>
        public static void DestroyAllEmulatedDevices()
        {
            for (int i = numOfEmulatedDevices - 1; i >= 0; i--)
            {
                // A pad already destroyed by index is no longer active and is skipped.
                if (!emul[i].IsActive)
                {
                    continue;
                }
                emul[i].Unplug();
                emul[i].Stop();
            }
            // The count is reset even when some slots were already torn down one by one, so a
            // later CreateAllEmulatedDevices starts from a clean count.
            numOfEmulatedDevices = 0;
        }
        /// <summary>
        /// Unplugs and stops one slot without checking IsActive and without changing
        /// numOfEmulatedDevices. The index must lie between 0 and 3, or the array access throws.
        /// </summary>
        public static void DestroyEmulatedDeviceByIndex(int index)
        {
            emul[index].Unplug();
            emul[index].Stop();
        }
        /// <summary>
        /// Rebuilds each configured joystick's mappingList from its GridItems. The joystick-side
        /// text of each row picks SrcType and Source, and SetDest picks DestType and Target from
        /// the gamepad-side text. Joysticks whose MelrarenDeviceInfo is null keep whatever list
        /// they had. Any exception is logged, leaving the current joystick's list partly filled and
        /// later joysticks untouched.
        /// </summary>
        public static void ReadMapping(EmbJoystick[] joysticks)
        {
            try {
                // A null array is a no-op; a null element throws and is logged by the catch below.
                if (joysticks == null)
				{
                    return;
				}
                for (int j = 0; j < joysticks.Length; j++)
                {
                    if (joysticks[j].MelrarenDeviceInfo != null)
                    {
                        // Each re-read starts in sensitivity set One, discarding any toggle made
                        // through a Sensitivity Mode mapping. The overlay is refreshed directly
                        // here rather than through the dispatcher.
                        joysticks[j].MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.One;
                        frm.UpdateOverlaySettingsValues();
                        // A fresh list replaces the old one, so grid rows that were removed stop
                        // taking effect on the next SimInput pass.
                        joysticks[j].mappingList = new List<MappingItem>();
                        foreach (GridItem gridItem in joysticks[j].MelrarenDeviceInfo.ConfigInfo.GridItems)
                        {
                            // If GetButtons returns null, no rows are added and this joystick is
                            // left with an empty list.
                            if (joysticks[j].GetButtons() != null)
                            {
                                MappingItem item = new MappingItem();
                                // The row comment is kept as Action; for Sensitivity Mode rows,
                                // ChangeSensitivity reads it as two comma-separated mode names.
                                item.Action = gridItem.Comment;
                                string joystickData;
                                // The prefixes are tried in the order Button, Pov, Axis, Pedal,
                                // and the first one found anywhere in the text wins. For "Button
                                // 5" the Source is the string "5", which SimInput later passes to
                                // GetBtnState.
                                if (gridItem.Joystick.IndexOf("Button ") != -1)
                                {
                                    joystickData = gridItem.Joystick.Replace("Button ", "");

                                    item.SrcType = MappingItem.Types.JoystickBtn;
                                    item.Source = joystickData;
                                }
                                else if (gridItem.Joystick.IndexOf("Pov ") != -1)
                                {
                                    joystickData = gridItem.Joystick.Replace("Pov ", "");

                                    // POV directions are treated as buttons: each direction maps
                                    // to an index inside the last eight button positions, counted
                                    // back from GetNumOfButtons. With 40 buttons, Up becomes 32
                                    // plus the integer value of POV.Up. A direction not in this
                                    // list leaves Source unassigned by this branch.
                                    item.SrcType = MappingItem.Types.JoystickBtn;
                                    if (joystickData == "Up")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Up);
                                    }
                                    else if (joystickData == "Down")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Down);
                                    }
                                    else if (joystickData == "Left")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Left);
                                    }
                                    else if (joystickData == "Right")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Right);
                                    }
                                    else if (joystickData == "UpLeft")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.UpLeft);
                                    }
                                    else if (joystickData == "UpRight")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.UpRight);
                                    }
                                    else if (joystickData == "DownLeft")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.DownLeft);
                                    }
                                    else if (joystickData == "DownRight")
                                    {
                                        item.Source = (EmbJoystick.POV)(joysticks[j].GetNumOfButtons() - 8 + (int)EmbJoystick.POV.DownRight);
                                    }
                                }
                                else if (gridItem.Joystick.IndexOf("Axis ") != -1)
                                {
                                    joystickData = gridItem.Joystick.Replace("Axis ", "");

                                    item.SrcType = MappingItem.Types.JoystickAxis;
                                    // Axis rows read a live value on each pass through reflection.
                                    // A name containing a bracket gets neither Source nor deadzone
                                    // values, though the item is still added below.
                                    if (joystickData.IndexOf("[") == -1)
                                    {
                                        // The axis name must match a public property on the
                                        // joystick's runtime type. Otherwise GetProperty returns
                                        // null, and the Name access below throws into the outer
                                        // catch.
                                        PropertyInfo axisProperty = joysticks[j].GetType().GetProperty(joystickData);
                                        string gamepad = gridItem.XboxGamepad;
                                        // Both branches store the same property; a gamepad target
                                        // that is neither a trigger nor a stick leaves Source
                                        // unassigned.
                                        if (gamepad.IndexOf("Trigger ") != -1)
                                        {
                                            item.Source = axisProperty;
                                        }
                                        else if (gamepad.IndexOf("Stick ") != -1)
                                        {
                                            item.Source = axisProperty;
                                        }
                                        // Deadzone bounds are looked up by property name, so the
                                        // keys of the Deadzones dictionary must use the same axis
                                        // names.
                                        GetDeadzoneByAxisName(axisProperty.Name, item, joysticks[j].MelrarenDeviceInfo.ConfigInfo);
                                    }
                                }
                                else if (gridItem.Joystick.IndexOf("Pedal ") != -1)
                                {
                                    joystickData = gridItem.Joystick.Replace("Pedal ", "");

                                    // Pedal rows also read a property, but they may drive buttons,
                                    // bumpers, the D-pad and stick buttons as well as triggers and
                                    // sticks. SimInput turns those into digital presses by
                                    // comparing the value against the deadzone bounds.
                                    item.SrcType = MappingItem.Types.JoystickPedal;
                                    if (joystickData.IndexOf("[") == -1)
                                    {
                                        PropertyInfo axisProperty = joysticks[j].GetType().GetProperty(joystickData);
                                        string gamepad = gridItem.XboxGamepad;
                                        if (gamepad.IndexOf("Trigger ") != -1 ||
                                            gamepad.IndexOf("Stick ") != -1 ||
                                            gamepad.IndexOf("Bumper ") != -1 ||
                                            gamepad.IndexOf("Dpad ") != -1 ||
                                            gamepad.IndexOf("StickBtn ") != -1 ||
                                            gamepad.IndexOf("Button ") != -1)
                                        {
                                            item.Source = axisProperty;
                                        }
                                        GetDeadzoneByAxisName(axisProperty.Name, item, joysticks[j].MelrarenDeviceInfo.ConfigInfo);
                                    }
                                }
                                // Every row is added even when SetDest matches no gamepad text; in
                                // that case DestType keeps its initial value.
                                SetDest(gridItem, item);                               
                                joysticks[j].mappingList.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so the caller gets no signal that the mapping
                // is incomplete.
                Utils.Error_log(exc);
            }
        }
        /// <summary>
        /// Splits the gamepad-side text into DestType and Target by prefix. Replace removes every
        /// occurrence of the prefix, so "Trigger Left Inverted" yields the Target "Left Inverted".
        /// The " Inverted" suffix stays on Target for the press, release and analog code to read.
        /// Text that matches nothing leaves DestType unchanged.
        /// </summary>
        static void SetDest(GridItem gridItem, MappingItem item)
        {
            if (gridItem.XboxGamepad.IndexOf("Button ") != -1)
            {
                string btnName = gridItem.XboxGamepad.Replace("Button ", "");

                item.DestType = MappingItem.Types.XboxButton;
                item.Target = btnName;
            }
            else if (gridItem.XboxGamepad.IndexOf("Bumper ") != -1)
            {
                string bumName = gridItem.XboxGamepad.Replace("Bumper ", "");

                item.DestType = MappingItem.Types.XboxBumper;
                item.Target = bumName;
            }
            else if (gridItem.XboxGamepad.IndexOf("Dpad ") != -1)
            {
                string dpadName = gridItem.XboxGamepad.Replace("Dpad ", "");

                item.DestType = MappingItem.Types.XboxDpad;
                item.Target = dpadName;
            }
            else if (gridItem.XboxGamepad.IndexOf("StickBtn ") != -1)
            {
                string stickBtnName = gridItem.XboxGamepad.Replace("StickBtn ", "");

                item.DestType = MappingItem.Types.XboxStickBtn;
                item.Target = stickBtnName;
            }
            else if (gridItem.XboxGamepad.IndexOf("Trigger ") != -1)
            {
                string trgName = gridItem.XboxGamepad.Replace("Trigger ", "");

                item.DestType = MappingItem.Types.XboxTrigger;
                item.Target = trgName;
            }
            else if (gridItem.XboxGamepad.IndexOf("Stick ") != -1)
            {
                string stickName = gridItem.XboxGamepad.Replace("Stick ", "");

                item.DestType = MappingItem.Types.XboxStick;
                item.Target = stickName;
            }
            else if (gridItem.XboxGamepad == "Sensitivity Mode")
            {
                // Only the exact text "Sensitivity Mode" selects the switch. Its Target is empty
                // because ChangeSensitivity reads the item's Action instead.
                item.DestType = MappingItem.Types.SensitivitySwitch;
                item.Target = "";
            }
        }
        /// <summary>
        /// Applies a digital press of one mapping item to the slot given by the joystick's Index.
        /// SimInput passes joysticks[destIndex] here, so in single-device mode the slot is joystick
        /// 0's Index. Button-like targets drop " Inverted" because the caller already swapped the
        /// press threshold for inverted pedal items. Analog targets are driven to full scale, and
        /// Pressed is set so that OnJoystickCtrlReleased knows to undo the press.
        /// </summary>
        static void OnJoystickCtrlPressed(MappingItem item, EmbJoystick joystick)
        {
            if (item.DestType == MappingItem.Types.XboxButton)
            {
                SetXboxButtonState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxBumper)
            {
                SetXboxBumperState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxDpad)
            {
                SetXboxDpadState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxStickBtn)
            {
                SetXboxStickBtnState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxTrigger)
            {
                // A pressed trigger goes to 255, or to 0 for the Inverted variants, whose resting
                // value in OnJoystickCtrlReleased is 255.
                if (item.Target.ToString() == "Left")
                {
                    inputControls[joystick.Index].left_trigger = 255;
                }
                else if (item.Target.ToString() == "Right")
                {
                    inputControls[joystick.Index].right_trigger = 255;
                }
                else if (item.Target.ToString() == "Left Inverted")
                {
                    inputControls[joystick.Index].left_trigger = 0;
                }
                else if (item.Target.ToString() == "Right Inverted")
                {
                    inputControls[joystick.Index].right_trigger = 0;
                }
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxStick)
            {
                // Stick targets name a direction with [+] or [-]. As written, [+] drives the axis
                // to -32768 and [-] drives it to 32767.
                if (item.Target.ToString() == "Left X [+]")
                {
                    inputControls[joystick.Index].ThumbLX = -32768;
                }
                else if (item.Target.ToString() == "Left X [-]")
                {
                    inputControls[joystick.Index].ThumbLX = 32767;
                }
                else if (item.Target.ToString() == "Left Y [+]")
                {
                    inputControls[joystick.Index].ThumbLY = -32768;
                }
                else if (item.Target.ToString() == "Left Y [-]")
                {
                    inputControls[joystick.Index].ThumbLY = 32767;
                }
                else if (item.Target.ToString() == "Right X [+]")
                {
                    inputControls[joystick.Index].ThumbRX = -32768;
                }
                else if (item.Target.ToString() == "Right X [-]")
                {
                    inputControls[joystick.Index].ThumbRX = 32767;
                }
                else if (item.Target.ToString() == "Right Y [+]")
                {
                    inputControls[joystick.Index].ThumbRY = -32768;
                }
                else if (item.Target.ToString() == "Right Y [-]")
                {
                    inputControls[joystick.Index].ThumbRY = 32767;
                }
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.SensitivitySwitch)
            {
                if (!item.Pressed)//another code already pressed sens switch, so do nothing for this call
                {
                    ChangeSensitivity(item, joystick);
                }
                // Pressed is set in every case, so holding the control keeps later calls from
                // toggling again until a release clears it.
                item.Pressed = true;
            }
        }
        /// <summary>
        /// Undoes a press only if this item recorded one, so an item that was never pressed cannot
        /// clear a control that another item is holding.
        /// </summary>
        static void OnJoystickCtrlReleased(MappingItem item, EmbJoystick joystick)
        {
            if (item.Pressed)
            {
                if (item.DestType == MappingItem.Types.XboxButton)
                {
                    SetXboxButtonState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxBumper)
                {
                    SetXboxBumperState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxDpad)
                {
                    SetXboxDpadState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxStickBtn)
                {
                    SetXboxStickBtnState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxTrigger)
                {
                    // Triggers return to rest: 0 for plain targets and 255 for Inverted ones,
                    // mirroring OnJoystickCtrlPressed.
                    if (item.Target.ToString() == "Left")
                    {
                        inputControls[joystick.Index].left_trigger = 0;
                    }
                    else if (item.Target.ToString() == "Right")
                    {
                        inputControls[joystick.Index].right_trigger = 0;
                    }
                    else if (item.Target.ToString() == "Left Inverted")
                    {
                        inputControls[joystick.Index].left_trigger = 255;
                    }
                    else if (item.Target.ToString() == "Right Inverted")
                    {
                        inputControls[joystick.Index].right_trigger = 255;
                    }
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxStick)
                {
                    // Both directions of an axis return it to 0, the stick centre.
                    if (item.Target.ToString() == "Left X [+]")
                    {
                        inputControls[joystick.Index].ThumbLX = 0;
                    }
                    else if (item.Target.ToString() == "Left X [-]")
                    {
                        inputControls[joystick.Index].ThumbLX = 0;
                    }
                    else if (item.Target.ToString() == "Left Y [+]")
                    {
                        inputControls[joystick.Index].ThumbLY = 0;
                    }
                    else if (item.Target.ToString() == "Left Y [-]")
                    {
                        inputControls[joystick.Index].ThumbLY = 0;
                    }
                    else if (item.Target.ToString() == "Right X [+]")
                    {
                        inputControls[joystick.Index].ThumbRX = 0;
                    }
                    else if (item.Target.ToString() == "Right X [-]")
                    {
                        inputControls[joystick.Index].ThumbRX = 0;
                    }
                    else if (item.Target.ToString() == "Right Y [+]")
                    {
                        inputControls[joystick.Index].ThumbRY = 0;
                    }
                    else if (item.Target.ToString() == "Right Y [-]")
                    {
                        inputControls[joystick.Index].ThumbRY = 0;
                    }
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.SensitivitySwitch)
                {
                    // In Hold mode, releasing flips the set back, so set Two lasts only while the
                    // control is held. In Toggle mode, release leaves the set chosen by the press.
                    if (joystick.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior == DeviceConfigData.SENS_SW_BEHABIOR.Hold)
                    {
                        ChangeSensitivity(item, joystick);
                    }
                    item.Pressed = false;
                }
            }
        }
        /// <summary>
        /// Flips SelectedSensitivity between One and Two; SimInput reads this to choose between the
        /// X1/Y1 and X2/Y2 stick multipliers.
        /// </summary>
        static void ChangeSensitivity(MappingItem item, EmbJoystick joystick)
        {
            if (joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.One)
            {
                joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.Two;
            }
            else
            {
                joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.One;
            }
            // Only Toggle mode announces the new set. Action must hold exactly two comma-separated
            // names. With "Slow,Fast", the name at the integer value of the new SEL_SENS is
            // spoken; any other shape stays silent.
            if (joystick.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior == DeviceConfigData.SENS_SW_BEHABIOR.Toggle)
            {
                if (item.Action.Length > 0)
                {
                    string[] modeNames = item.Action.Split(',');
                    if (modeNames.Length == 2)
                    {
                        Utils.SpeakText(modeNames[(int)joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity]);
                    }
                }
            }
            // The overlay refresh is queued on the WPF application dispatcher with BeginInvoke and
            // runs later on its thread, so this call returns without waiting.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => frm.UpdateOverlaySettingsValues()));
        }
        /// <summary>
        /// Sets one face or menu button flag in slot jstIndex; an unrecognised name changes
        /// nothing.
        /// </summary>
        static void SetXboxButtonState(string btn, bool state, int jstIndex)
        {
            if (btn == "A")
            {
                inputControls[jstIndex].btn_A = state;
            }
            else if (btn == "B")
            {
                inputControls[jstIndex].btn_B = state;
            }
            else if (btn == "X")
            {
                inputControls[jstIndex].btn_X = state;
            }
            else if (btn == "Y")
            {
                inputControls[jstIndex].btn_Y = state;
            }
            else if (btn == "Guide")
            {
                inputControls[jstIndex].btn_Guide = state;
            }
            else if (btn == "Start")
            {
                inputControls[jstIndex].btn_start = state;
            }
            else if (btn == "Back")
            {
                inputControls[jstIndex].btn_back = state;
            }
        }
        /// <summary>
        /// Left and Right map to the shoulder flags; other names are ignored.
        /// </summary>
        static void SetXboxBumperState(string bumper, bool state, int jstIndex)
        {
            if (bumper == "Left")
            {
                inputControls[jstIndex].btn_left_shoulder = state;
            }
            else if (bumper == "Right")
            {
                inputControls[jstIndex].btn_right_shoulder = state;
            }
        }
        static void SetXboxStickBtnState(string btn, bool state, int jstIndex)
        {
            if (btn == "Left")
            {
                inputControls[jstIndex].btn_left_thumb = state;
            }
            if (btn == "Right")
            {
                inputControls[jstIndex].btn_right_thumb = state;
            }
        }
        /// <summary>
        /// Diagonal names set or clear two direction flags at once, so releasing UpLeft also clears
        /// Up and Left even if another item had set them.
        /// </summary>
        static void SetXboxDpadState(string dpad, bool state, int jstIndex)
        {
            if (dpad == "Left")
            {
                inputControls[jstIndex].dpad_LEFT = state;
            }
            else if (dpad == "Right")
            {
                inputControls[jstIndex].dpad_RIGHT = state;
            }
            else if (dpad == "Up")
            {
                inputControls[jstIndex].dpad_UP = state;
            }
            else if (dpad == "Down")
            {
                inputControls[jstIndex].dpad_DOWN = state;
            }
            else if (dpad == "UpLeft")
            {
                inputControls[jstIndex].dpad_UP = state;
                inputControls[jstIndex].dpad_LEFT = state;
            }
            else if (dpad == "UpRight")
            {
                inputControls[jstIndex].dpad_UP = state;
                inputControls[jstIndex].dpad_RIGHT = state;
            }
            else if (dpad == "DownLeft")
            {
                inputControls[jstIndex].dpad_DOWN = state;
                inputControls[jstIndex].dpad_LEFT = state;
            }
            else if (dpad == "DownRight")
            {
                inputControls[jstIndex].dpad_DOWN = state;
                inputControls[jstIndex].dpad_RIGHT = state;
            }
        }
        /// <summary>
        /// Passes game vibration to the physical joystick only when its configuration enables
        /// vibration; otherwise the values are dropped.
        /// </summary>
        public static void VibrationFromGame(byte leftVibr, byte rightVibr, EmbJoystick joy)
        {
            if (!joy.MelrarenDeviceInfo.ConfigInfo.VibrationEnabled)
            {
                return;
            }
            else
            {
                joy.VibrationFromGame(leftVibr, rightVibr);
            }
        }
        /// <summary>
        /// Copies the four deadzone bounds of one axis into the mapping item, so SimInput does not
        /// have to look them up on each pass.
        /// </summary>
        static void GetDeadzoneByAxisName(string name, MappingItem item, DeviceConfigData configInfo)
        {
            Deadzone val;
            // The result of TryGetValue is not checked; a missing key leaves val at the default
            // for Deadzone.
            configInfo.Deadzones.TryGetValue(name, out val);
            item.DeadzoneFrom = val.from;
            item.DeadzoneTo = val.to;
            item.AntiDeadzoneFrom = val.anti_from;
            item.AntiDeadzoneTo = val.anti_to;
        }
        /// <summary>
        /// Sets every DirectInputAxes entry to 32767 for all four bounds. With equal anti bounds
        /// the anti-deadzone rescaling is skipped, the stick test value &gt; 32767 &amp;&amp; value
        /// &lt; 32767 never holds, and the smart-stick averages come out as 0, so sticks pass
        /// through unshaped. This takes effect only after ReadMapping copies the values into the
        /// items again.
        /// </summary>
        public static void ResetDeadzones(EmbJoystick[] joysticks)
        {
            if (joysticks == null)
            {
                return;
            }
            for (int j = 0; j < joysticks.Length; j++)
            {
                // The null check sits inside the key loop, so joysticks without device info are
                // skipped for every key.
                foreach (var key in DeviceConfigData.DirectInputAxes)
                {
                    if (joysticks[j].MelrarenDeviceInfo != null)
                    {
                        joysticks[j].MelrarenDeviceInfo.ConfigInfo.Deadzones[key] = new Deadzone(32767, 32767, 32767, 32767);
                    }
                }
            }
        }
        /// <summary>
        /// Returns every joystick to set One with all stick and trigger sensitivities at 100, which
        /// SimInput turns into a multiplier of 1.0. It then refreshes the overlay directly.
        /// </summary>
        public static void ResetSoftener(EmbJoystick[] joysticks)
        {
            if (joysticks == null)
            {
                return;
            }
            foreach (EmbJoystick joystick in joysticks)
            {
                if (joystick.MelrarenDeviceInfo != null)
                {
                    joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.One;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Left_Trigger_Sensitivity = 100;
                    joystick.MelrarenDeviceInfo.ConfigInfo.Right_Trigger_Sensitivity = 100;
                }
            }
            frm.UpdateOverlaySettingsValues();
        }

        /// <summary>
        /// One polling pass in two phases. Phase one updates each joystick. When its data changed,
        /// or its emulator is inactive, it rebuilds the destination slot from the mapping list,
        /// applies smart-stick shaping and counts button presses for the overlay chord. Phase two
        /// reports slots to the active emulators and routes the returned vibration.
        /// </summary>
        public static void SimInput(EmbJoystick[] joysticks)
        {
            try
            {
                if (joysticks == null)
                {
                    return;
                }
                for (int i = 0; i < joysticks.Length; i++)
                {
                    // The default slot 0 serves single-device mode, where every joystick merges
                    // into one emulated pad.
                    int destIndex = 0;
                    if(!emulateSingleDevice)
                    {
                        destIndex = i;
                    }
                    // Joysticks with ConfigIndex -1 are skipped before UpdateStatus, so they are
                    // neither polled nor reported missing.
                    if(joysticks[i].ConfigIndex == -1)
                    {
                        continue;
                    }
                    bool prevDataEquals = false;                    
                    // A failed status update reports the position to the window and skips the
                    // joystick for this pass, leaving its slot as it was.
                    if (!joysticks[i].UpdateStatus())
                    {
                        frm.OnJoystickMissing(i);
                        continue;
                    }
                    // Change detection applies only when emulator i is active; otherwise
                    // prevDataEquals stays false and the mapping runs on every pass. On changed
                    // data, slot i (not destIndex) is reset. In single-device mode, slot 0 is
                    // therefore cleared only during joystick 0's turn, and later joysticks add
                    // their controls on top.
                    if (emul[i].IsActive)
                    {
                        prevDataEquals = joysticks[i].IsEqual;
                        if (!prevDataEquals)
                        {
                            inputControls[i] = new XInputEmulator_.XInput_Contorls_Status();
                        }
                    }
                    // Sensitivity, smart-stick and switch settings come from the source joystick
                    // i, even when its output lands in another slot.
                    DeviceConfigData configInfo = joysticks[i].MelrarenDeviceInfo.ConfigInfo;
                    int pressedButtonsCount = 0;
                    // On an unchanged pass the slot keeps the values from the last pass, including
                    // smart-stick results, and is not rebuilt.
                    if (!prevDataEquals)
                    {
                        // Items are handled in list order, so when two items target the same
                        // analog control, the later item's write wins.
                        foreach (MappingItem item in joysticks[i].mappingList)
                        {
                            if (item != null)
                            {
                                if (item.SrcType == MappingItem.Types.JoystickBtn)
                                {
                                    if (joysticks[i].GetBtnState(item.Source) > 0) //With new code for touch button we return 1 if touched but not pressed or 0 if not touched at all
                                    {
                                        // The press lands in the slot of
                                        // joysticks[destIndex].Index. A Sensitivity Mode item
                                        // toggles that joystick's configuration rather than
                                        // joystick i's.
                                        OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                        // Only presses from button sources count toward the
                                        // overlay chord; pedal and axis presses do not.
                                        pressedButtonsCount++;
                                    }
                                    else
                                    {
                                        OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                    }
                                }
                                else if (item.SrcType == MappingItem.Types.JoystickPedal)
                                {
                                    // Pedal to trigger: ProcessPedalDeadzones shapes the raw
                                    // value, which is then scaled by the trigger sensitivity
                                    // percent and divided by 128.4 to fit 0 to 255.
                                    if (item.DestType == MappingItem.Types.XboxTrigger)
                                    {
                                        double multiplier = 1;
                                        int value = (int)((PropertyInfo)item.Source).GetValue(joysticks[i], null);
                                        string tg = item.Target.ToString();
                                        if (tg == "Left")
                                        {
                                            ProcessPedalDeadzones(ref value, item, false);
                                            multiplier = configInfo.Left_Trigger_Sensitivity / 100.0;
                                            // Plain pedals read full at 0: value 0 gives 32767 /
                                            // 128.4 ≈ 255.2, truncated to 255, and value 32767
                                            // gives 0. With sensitivity 150, a value of 16383
                                            // gives 16384 × 1.5 / 128.4 ≈ 191.
                                            inputControls[destIndex].left_trigger = (byte)LimitTriggerSetValue((int)(((32767 - value) * multiplier) / 128.4));
                                        }
                                        else if (tg == "Left Inverted")
                                        {
                                            ProcessPedalDeadzones(ref value, item, true);
                                            multiplier = configInfo.Left_Trigger_Sensitivity / 100.0;
                                            // Inverted pedals read full at 65535: (65535 - 32768)
                                            // / 128.4 ≈ 255.2 gives 255, and anything at or below
                                            // 32768 gives 0 after clamping.
                                            inputControls[destIndex].left_trigger = (byte)LimitTriggerSetValue((int)(((value - 32768) * multiplier) / 128.4));
                                        }
                                        else if (tg == "Right")
                                        {
                                            ProcessPedalDeadzones(ref value, item, false);
                                            multiplier = configInfo.Right_Trigger_Sensitivity / 100.0;
                                            inputControls[destIndex].right_trigger = (byte)LimitTriggerSetValue((int)(((32767 - value) * multiplier) / 128.4));
                                        }
                                        else if (tg == "Right Inverted")
                                        {
                                            ProcessPedalDeadzones(ref value, item, true);
                                            multiplier = configInfo.Right_Trigger_Sensitivity / 100.0;
                                            inputControls[destIndex].right_trigger = (byte)LimitTriggerSetValue((int)(((value - 32768) * multiplier) / 128.4));
                                        }
                                    }
                                    else if (item.DestType == MappingItem.Types.XboxBumper)
                                    {
                                        int value = (int)((PropertyInfo)item.Source).GetValue(joysticks[i], null);
                                        // Bumper from pedal: while the value sits strictly between
                                        // the deadzone bounds and the bumper is not already
                                        // pressed, the item is skipped. If it is pressed, the code
                                        // falls through and the branches below release it.
                                        if (value > item.DeadzoneFrom && value < item.DeadzoneTo && !item.Pressed)
                                        {
                                            continue;
                                        }
                                        string bump = item.Target.ToString();
                                        if (bump == "Left")
                                        {
                                            // Plain bumpers press at or below DeadzoneFrom;
                                            // Inverted ones press at or above DeadzoneTo.
                                            if (value <= item.DeadzoneFrom)
                                            {
                                                OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                            }
                                            else
                                            {
                                                OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                            }
                                        }
                                        else if (bump == "Left Inverted")
                                        {
                                            if (value >= item.DeadzoneTo)
                                            {
                                                OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                            }
                                            else
                                            {
                                                OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                            }
                                        }
                                        else if (bump == "Right")
                                        {
                                            if (value <= item.DeadzoneFrom)
                                            {
                                                OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                            }
                                            else
                                            {
                                                OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                            }
                                        }
                                        else if (bump == "Right Inverted")
                                        {
                                            if (value >= item.DeadzoneTo)
                                            {
                                                OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                            }
                                            else
                                            {
                                                OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                            }
                                        }
                                    }
                                    else if (item.DestType == MappingItem.Types.XboxButton ||
                                        item.DestType == MappingItem.Types.XboxDpad || //для стрелок
                                        item.DestType == MappingItem.Types.XboxStickBtn)
                                    {
                                        // Buttons, the D-pad and stick buttons from a pedal use
                                        // the same thresholds but have no skip for the deadzone
                                        // band. Any value above DeadzoneFrom releases a plain
                                        // item, and any value below DeadzoneTo releases an
                                        // inverted one.
                                        int value = (int)((PropertyInfo)item.Source).GetValue(joysticks[i], null);
                                        if (item.Target.ToString().IndexOf(" Inverted") == -1)
                                        {
                                            if (value <= item.DeadzoneFrom)
                                            {
                                                OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                            }
                                            else
                                            {
                                                OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                            }
                                        }
                                        else
                                        {
                                            if (value >= item.DeadzoneTo)
                                            {
                                                OnJoystickCtrlPressed(item, joysticks[destIndex]);
                                            }
                                            else
                                            {
                                                OnJoystickCtrlReleased(item, joysticks[destIndex]);
                                            }
                                        }
                                    }
                                }
                                else if (item.SrcType == MappingItem.Types.JoystickAxis)
                                {
                                    // Axis to trigger over the full 0 to 65535 range. Integer
                                    // division by 257 maps that range to 0 to 255 before the
                                    // sensitivity multiplier is applied.
                                    if (item.DestType == MappingItem.Types.XboxTrigger)
                                    {
                                        int value = (int)((PropertyInfo)item.Source).GetValue(joysticks[i], null);
                                        double multiplier = 1;
                                        string tg = item.Target.ToString();
                                        if (tg == "Left")
                                        {
                                            ProcessTriggerDeadzones(ref value, item, false);
                                            multiplier = configInfo.Left_Trigger_Sensitivity / 100.0;
                                            // Plain triggers read full at 0: value 0 gives 255 - 0
                                            // = 255, and value 65535 gives 255 - 255 = 0. With
                                            // sensitivity 120 and value 32767, 255 - 127 = 128
                                            // becomes 153.6, which rounds to 154.
                                            int left_trigger = (int)Math.Round((255 - value / 257) * multiplier);
                                            inputControls[destIndex].left_trigger = (byte)LimitTriggerSetValue(left_trigger);
                                        }
                                        else if (tg == "Right")
                                        {
                                            ProcessTriggerDeadzones(ref value, item, false);
                                            multiplier = configInfo.Right_Trigger_Sensitivity / 100.0;
                                            int right_trigger = (int)Math.Round((255 - value / 257) * multiplier);
                                            inputControls[destIndex].right_trigger = (byte)LimitTriggerSetValue(right_trigger);
                                        }
                                        else if (tg == "Left Inverted")
                                        {
                                            ProcessTriggerDeadzones(ref value, item, true);
                                            multiplier = configInfo.Left_Trigger_Sensitivity / 100.0;
                                            // value / 257 is integer division that happens before
                                            // the * 1.0, so 65535 gives 255 and 300 gives 1.
                                            var left_trigger = (int)Math.Round((value / 257 * 1.0) * multiplier);
                                            inputControls[destIndex].left_trigger = (byte)LimitTriggerSetValue(left_trigger);
                                        }
                                        else if (tg == "Right Inverted")
                                        {
                                            ProcessTriggerDeadzones(ref value, item, true);
                                            multiplier = configInfo.Right_Trigger_Sensitivity / 100.0;
                                            var right_trigger = (int)Math.Round((value / 257 * 1.0) * multiplier);
                                            inputControls[destIndex].right_trigger = (byte)LimitTriggerSetValue(right_trigger);
                                        }                            
                                    }
                                    else if (item.DestType == MappingItem.Types.XboxStick)
                                    {
                                        // Axis to stick: each named axis selects optional per-axis
                                        // deadzone processing, a sensitivity multiplier from set
                                        // One or Two, and a signed conversion centred on 0 that is
                                        // clamped to -32768..32767.
                                        int value = (int)((PropertyInfo)item.Source).GetValue(joysticks[i], null);
                                        string stk = item.Target.ToString();
                                        double multiplier = 1;
                                        int stickvalue = 0;
                                        if (stk == "Left X")
                                        {
                                            // With SmartStickLeft set, the per-axis deadzone is
                                            // skipped here. The bounds are copied into the slot
                                            // instead and applied radially by ProcessSmartLS after
                                            // all items have run.
                                            if (!configInfo.SmartStickLeft)
                                            {
                                                ProcessStickDeadzones(ref value, item, false);
                                            }
                                            // Set Two applies only when the switch type is not
                                            // Skip, the switch stick is not Right, and set Two is
                                            // selected. With Left_X2_Sensitivity at 150, the
                                            // multiplier is 1.5.
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Right &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Left_X2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Left_X1_Sensitivity / 100.0;
                                            }
                                            // The raw range 0..65535 maps to -32768..32767; a
                                            // value of 50000 with multiplier 1.5 gives (50000 -
                                            // 32768) × 1.5 = 25848.
                                            if (value == 32767)
                                            {
                                                value = 32768;  //to make value symmetric
                                            }
                                            stickvalue = (int)Math.Round((value - 32768) * multiplier);
                                            // Values pushed past the range are clamped: 60000 with
                                            // multiplier 1.5 gives 40848, which is stored as
                                            // 32767.
                                            inputControls[destIndex].ThumbLX = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickLeft)
                                            {
                                                inputControls[destIndex].LS_X_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].LS_X_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].LS_X_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].LS_X_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Left X Inverted")
                                        {
                                            if (!configInfo.SmartStickLeft)
                                            {
                                                ProcessStickDeadzones(ref value, item, true);
                                            }
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Right &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Left_X2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Left_X1_Sensitivity / 100.0;
                                            }
                                            // Inverted axes run the other way: 0 gives 32767 and
                                            // 65535 gives -32768. ProcessStickDeadzones centres
                                            // these on 32767, so a centred reading gives 0 without
                                            // the adjustment used for the plain axes.
                                            stickvalue = (int)Math.Round((32767 - value) * multiplier);
                                            inputControls[destIndex].ThumbLX = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickLeft)
                                            {
                                                inputControls[destIndex].LS_X_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].LS_X_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].LS_X_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].LS_X_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Left Y")
                                        {
                                            if (!configInfo.SmartStickLeft)
                                            {
                                                ProcessStickDeadzones(ref value, item, false);
                                            }
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Right &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Left_Y2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Left_Y1_Sensitivity / 100.0;
                                            }
                                            if (value == 32767)
                                            {
                                                value = 32768;  //to make value symmetric
                                            }
                                            stickvalue = (int)Math.Round((value - 32768) * multiplier);
                                            inputControls[destIndex].ThumbLY = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickLeft)
                                            {
                                                inputControls[destIndex].LS_Y_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].LS_Y_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].LS_Y_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].LS_Y_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Left Y Inverted")
                                        {
                                            if (!configInfo.SmartStickLeft)
                                            {
                                                ProcessStickDeadzones(ref value, item, true);
                                            }
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Right &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Left_Y2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Left_Y1_Sensitivity / 100.0;
                                            }
                                            stickvalue = (int)Math.Round((32767 - value) * multiplier);
                                            inputControls[destIndex].ThumbLY = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickLeft)
                                            {
                                                inputControls[destIndex].LS_Y_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].LS_Y_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].LS_Y_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].LS_Y_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Right X")
                                        {
                                            // The right-stick branches mirror the left ones, using
                                            // SmartStickRight, the RS fields and the Right
                                            // sensitivities.
                                            if (!configInfo.SmartStickRight)
                                            {
                                                ProcessStickDeadzones(ref value, item, false);
                                            }
                                            // For the right stick, set Two applies only if the
                                            // switch stick is not Left.
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Left &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Right_X2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Right_X1_Sensitivity / 100.0;
                                            }
                                            if (value == 32767)
                                            {
                                                value = 32768;  //to make value symmetric
                                            }
                                            stickvalue = (int)Math.Round((value - 32768) * multiplier);
                                            inputControls[destIndex].ThumbRX = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickRight)
                                            {
                                                inputControls[destIndex].RS_X_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].RS_X_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].RS_X_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].RS_X_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Right X Inverted")
                                        {
                                            if (!configInfo.SmartStickRight)
                                            {
                                                ProcessStickDeadzones(ref value, item, true);
                                            }
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Left &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Right_X2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Right_X1_Sensitivity / 100.0;
                                            }
                                            stickvalue = (int)Math.Round((32767 - value) * multiplier);
                                            inputControls[destIndex].ThumbRX = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickRight)
                                            {
                                                inputControls[destIndex].RS_X_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].RS_X_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].RS_X_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].RS_X_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Right Y")
                                        {
                                            if (!configInfo.SmartStickRight)
                                            {
                                                ProcessStickDeadzones(ref value, item, false);
                                            }
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Left &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Right_Y2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Right_Y1_Sensitivity / 100.0;
                                            }
                                            if (value == 32767)
                                            {
                                                value = 32768;  //to make value symmetric
                                            }
                                            stickvalue = (int)Math.Round((value - 32768) * multiplier);
                                            inputControls[destIndex].ThumbRY = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickRight)
                                            {
                                                inputControls[destIndex].RS_Y_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].RS_Y_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].RS_Y_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].RS_Y_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                        else if (stk == "Right Y Inverted")
                                        {
                                            if (!configInfo.SmartStickRight)
                                            {
                                                ProcessStickDeadzones(ref value, item, true);
                                            }
                                            if (configInfo.SensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip &&
                                                configInfo.SensitivitySwitchStick != DeviceConfigData.SENS_SW_STICK.Left &&
                                                configInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                                            {
                                                multiplier = configInfo.Right_Y2_Sensitivity / 100.0;
                                            }
                                            else
                                            {
                                                multiplier = configInfo.Right_Y1_Sensitivity / 100.0;
                                            }
                                            stickvalue = (int)Math.Round((32767 - value) * multiplier);
                                            inputControls[destIndex].ThumbRY = LimitSetValue(stickvalue);
                                            if (configInfo.SmartStickRight)
                                            {
                                                inputControls[destIndex].RS_Y_DZ_From = item.DeadzoneFrom;
                                                inputControls[destIndex].RS_Y_DZ_To = item.DeadzoneTo;
                                                inputControls[destIndex].RS_Y_AntiDZ_From = item.AntiDeadzoneFrom;
                                                inputControls[destIndex].RS_Y_AntiDZ_To = item.AntiDeadzoneTo;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Smart-stick shaping runs after all items so that it sees both axes of
                        // the stick together; it rescales ThumbLX/LY or ThumbRX/RY in place.
                        if (configInfo.SmartStickLeft)
                        {
                            ProcessSmartLS(ref inputControls[destIndex]);
                        }
                        if (configInfo.SmartStickRight)
                        {
                            ProcessSmartRS(ref inputControls[destIndex]);
                        }
                    }
                    // More than two button presses in one pass form the overlay chord. The latch
                    // is set on the first such pass and cleared only on a later changed pass with
                    // fewer presses. Unchanged passes count 0 presses but keep the latch, so
                    // holding the chord toggles only once.
                    if (pressedButtonsCount > 2)
                    {
                        if (!isOverlayChanged[i])
                        {
                            isOverlayChanged[i] = true;
                            // ind copies i because the lambda runs later on the dispatcher and
                            // would otherwise see a later value of the loop variable.
                            int ind = i;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => frm.ToggleOverlay(ind)));
                        }
                    }
                    else if (!prevDataEquals)
                    {
                        isOverlayChanged[i] = false;
                    }
                }

                // In single-device mode only slot 0 is reported; otherwise there is one slot per
                // joystick.
                int numOfRealJoystickInput = 1;
                if (!emulateSingleDevice)
                {
                    numOfRealJoystickInput = joysticks.Length;
                }        
                for (int i = 0; i < numOfRealJoystickInput; i++)
                {
                    if (joysticks[i].MelrarenDeviceInfo != null)
                    {
                        // A slot is reported when its data changed, in single-device mode, when
                        // the joystick has force feedback with vibration enabled, or when any LED
                        // flag is set. The last two conditions keep vibration readback going even
                        // while the input is unchanged.
                        if (!joysticks[i].IsEqual || emulateSingleDevice || ((joysticks[i].IsForceFeedback() && joysticks[i].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled) || LedAURA || LedMSI || LedLogitech || LedCreative))
                        {
                            // Slots whose emulator is not active are never reported.
                            if (emul[i].IsActive)
                            {
                                Byte leftVibr = 0, rightVibr = 0;
                                bool isUpdated = false;
                                // Report sends the slot's control state and fills in the left and
                                // right vibration bytes; they are acted on only when Report sets
                                // isUpdated.
                                emul[i].Report(inputControls[i], ref leftVibr, ref rightVibr, ref isUpdated);
                                if (isUpdated)
                                {
                                    if ((prevLeftVibr != leftVibr) || (prevRightVibr != rightVibr))
                                    {
                                        // LED updates run only when the vibration pair changed.
                                        // AURA and MSI are exclusive, while Logitech and Creative
                                        // each run on their own flag.
                                        if (LedAURA)
                                        {
                                            EmbJoystick.AURA_Update(leftVibr, rightVibr);
                                        }
                                        else if (LedMSI)
                                        {
                                            EmbJoystick.MSI_Update(leftVibr, rightVibr);
                                        }                                        
                                        if (LedLogitech)
                                        {
                                            EmbJoystick.Logitech_Update(leftVibr, rightVibr);
                                        }
                                        if (LedCreative)
                                        {
                                            EmbJoystick.Creative_Update(leftVibr, rightVibr);
                                        }
                                        prevLeftVibr = leftVibr;
                                        prevRightVibr = rightVibr;
                                    }
                                    // The joystick gets the vibration on every updated report,
                                    // even when the pair is unchanged.
                                    VibrationFromGame(leftVibr, rightVibr, joysticks[i]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Logging ends the whole pass, so joysticks after the failing one are neither
                // mapped nor reported this time.
                Utils.Error_log(exc);
            }
        }

        /// <summary>
        /// Averages the four left-stick deadzone bounds as percentages of the half range. With
        /// DeadzoneFrom 29490 and DeadzoneTo 36044 on both axes, each term is 3277 × 100 / 32767 ≈
        /// 10.0, giving 10. ProcessStick uses the result directly as a radius in 0..255 units,
        /// where the half range is about 128.
        /// </summary>
        static int MakeSmart_LS_DZ(XInputEmulator_.XInput_Contorls_Status inputControl)
        {
            float valFromDZ = ((32767 - inputControl.LS_X_DZ_From) * 100) / (32767f);
            float valToDZ = (((inputControl.LS_X_DZ_To - 32767) * 100) / (32767f));
            float valYFromDZ = ((32767 - inputControl.LS_Y_DZ_From) * 100) / (32767f);
            float valYToDZ = (((inputControl.LS_Y_DZ_To - 32767) * 100) / (32767f));
            return (int)Math.Round(((valFromDZ + valToDZ + valYFromDZ + valYToDZ) / 4));
        }
        /// <summary>
        /// The same average over the anti-deadzone bounds; ProcessStick reads the result as a
        /// percent of the output reach.
        /// </summary>
        static int MakeSmart_LS_AntiDZ(XInputEmulator_.XInput_Contorls_Status inputControl)
        {
            float valFromDZ = ((32767 - inputControl.LS_X_AntiDZ_From) * 100) / (32767f);
            float valToDZ = (((inputControl.LS_X_AntiDZ_To - 32767) * 100) / (32767f));
            float valYFromDZ = ((32767 - inputControl.LS_Y_AntiDZ_From) * 100) / (32767f);
            float valYToDZ = (((inputControl.LS_Y_AntiDZ_To - 32767) * 100) / (32767f));
            return (int)Math.Round(((valFromDZ + valToDZ + valYFromDZ + valYToDZ) / 4));
        }
        /// <summary>
        /// Converts both left-stick axes to 0..255 so that ProcessStick can work around centre 128.
        /// -32768 maps to 0, 32767 to 255, and 0 to 127.5, which the default to-even rounding of
        /// Math.Round makes 128.
        /// </summary>
        static void ProcessSmartLS(ref XInputEmulator_.XInput_Contorls_Status inputControl)
        {
            int X = (int)Math.Round((inputControl.ThumbLX + 32768) / 257.0);
            int Y = (int)Math.Round((inputControl.ThumbLY + 32768) / 257.0);
            int lsDeadzone = MakeSmart_LS_DZ(inputControl);
            int lsAntiDead = MakeSmart_LS_AntiDZ(inputControl);
            // ProcessStick changes X and Y in place and converts them back to the -32768..32767
            // scale before they are stored.
            ProcessStick(lsDeadzone, lsAntiDead, ref X, ref Y);
            inputControl.ThumbLX = X;
            inputControl.ThumbLY = Y;
        }

        static int MakeSmart_RS_DZ(XInputEmulator_.XInput_Contorls_Status inputControl)
        {
            float valFromDZ = ((32767 - inputControl.RS_X_DZ_From) * 100) / (32767f);
            float valToDZ = (((inputControl.RS_X_DZ_To - 32767) * 100) / (32767f));
            float valYFromDZ = ((32767 - inputControl.RS_Y_DZ_From) * 100) / (32767f);
            float valYToDZ = (((inputControl.RS_Y_DZ_To - 32767) * 100) / (32767f));
            return (int)Math.Round(((valFromDZ + valToDZ + valYFromDZ + valYToDZ) / 4));
        }
        static int MakeSmart_RS_AntiDZ(XInputEmulator_.XInput_Contorls_Status inputControl)
        {
            float valFromDZ = ((32767 - inputControl.RS_X_AntiDZ_From) * 100) / (32767f);
            float valToDZ = (((inputControl.RS_X_AntiDZ_To - 32767) * 100) / (32767f));
            float valYFromDZ = ((32767 - inputControl.RS_Y_AntiDZ_From) * 100) / (32767f);
            float valYToDZ = (((inputControl.RS_Y_AntiDZ_To - 32767) * 100) / (32767f));
            return (int)Math.Round(((valFromDZ + valToDZ + valYFromDZ + valYToDZ) / 4));
        }

        /// <summary>
        /// Applies a radial deadzone and an anti-deadzone to a point on the 0..255 grid with centre
        /// 128, then converts it to -32768..32767. Points within the deadzone radius snap to the
        /// centre. Other points are measured from the deadzone edge along their angle and rescaled,
        /// so the edge maps to the anti-deadzone fraction and full deflection stays full.
        /// </summary>
        static void ProcessStick(int deadzone, int antiDeadzone, ref int outX, ref int outY)
        {
            // With both values at 0, the point skips the shaping and is only converted back.
            if (deadzone > 0 || antiDeadzone > 0)
            {
                // dist is the squared distance from the centre, compared with the squared radius:
                // X 138, Y 128 and deadzone 10 give 100, which counts as inside and snaps to the
                // centre.
                double dist = Math.Pow(outX - 128f, 2.0) + Math.Pow(outY - 128f, 2.0);
                double deadSquared = Math.Pow(deadzone, 2.0);

                if (deadzone > 0 && dist <= deadSquared)
                {
                    outX = 128;
                    outY = 128;
                }
                else if ((deadzone > 0 && dist > deadSquared) || antiDeadzone > 0)
                {
                    // r is the angle of the point with Y flipped; its cosine and sine split the
                    // deadzone radius and the anti-deadzone between the axes.
                    double r = Math.Atan2(-(outY - 128.0), outX - 128.0);

                    // The factors are 127 on the high side and -128 on the low side, matching the
                    // unequal reach of a 0..255 axis from 128.
                    double xFactor = outX >= 128.0 ? 127.0 : -128.0;
                    double yFactor = outY >= 128.0 ? 127.0 : -128.0;
                    double maxOutputNormalizer = 1.0;
                    // With the normalizer at 1.0, the output limits are 0 and 255, and maxComp and
                    // maxCompY below are 127 or -128.
                    double minOutX = maxOutputNormalizer * -128.0 + 128.0;
                    double maxOutX = maxOutputNormalizer * 127.0 + 128.0;
                    double minOutY = minOutX;
                    double maxOutY = maxOutX;

                    double maxComp = (outX >= 128.0) ? (maxOutX - 128.0) : (minOutX - 128.0);
                    double maxCompY = (outY >= 128.0) ? (maxOutY - 128.0) : (minOutY - 128.0);

                    double deadX = 0.0;
                    double deadY = 0.0;
                    double tanStartX = 0.0;
                    double tanStartY = 0.0;
                    if (deadzone > 0)
                    {
                        // deadX and deadY are the deadzone edge along this angle, in the same
                        // signed units as the position.
                        deadX = Math.Abs(Math.Cos(r)) * (deadzone / 127.0) * xFactor;
                        deadY = Math.Abs(Math.Sin(r)) * (deadzone / 127.0) * yFactor;

                        if (dist > deadSquared)
                        {
                            double clampedMaxX = Clamp(minOutX, outX, maxOutX);
                            double clampedMaxY = Clamp(minOutY, outY, maxOutY);
                            // tanStart is how far past the edge the point lies, as a fraction of
                            // the remaining travel. X 150, Y 128 and deadzone 10 give r 0, deadX
                            // 10 and tanStartX (22 - 10) / (127 - 10) ≈ 0.103, while tanStartY is
                            // 0.
                            tanStartX = (clampedMaxX - 128.0 - deadX) / (maxComp - deadX);
                            tanStartY = (clampedMaxY - 128.0 - deadY) / (maxCompY - deadY);
                        }
                    }
                    else
                    {
                        // Without a deadzone, the fraction is taken from the centre instead of
                        // from the edge.
                        double clampedMaxX = Clamp(minOutX, outX, maxOutX);
                        double clampedMaxY = Clamp(minOutY, outY, maxOutY);
                        tanStartX = (clampedMaxX - 128.0) / (maxComp);
                        tanStartY = (clampedMaxY - 128.0) / (maxCompY);
                    }

                    double antiDeadX = 0.0;
                    double antiDeadY = 0.0;
                    if (antiDeadzone > 0)
                    {
                        // antiDeadzone is a percent: 20 puts the smallest output just past the
                        // edge at 20% of the reach along the angle.
                        antiDeadX = antiDeadzone * 0.01 * Math.Abs(Math.Cos(r));
                        antiDeadY = antiDeadzone * 0.01 * Math.Abs(Math.Sin(r));
                    }

                    if (tanStartX > 0.0)
                    {
                        // Output is antiDead + (1 - antiDead) × fraction of the reach from the
                        // centre. The worked point gives 0.103 × 127 + 128 ≈ 141.03, which the
                        // byte cast truncates to 141. A fraction that is not positive returns the
                        // axis to the centre.
                        outX = (byte)((((1.0 - antiDeadX) * tanStartX + antiDeadX) * xFactor) + 128.0);
                    }
                    else
                    {
                        outX = 128;
                    }

                    if (tanStartY > 0.0)
                    {
                        outY = (byte)((((1.0 - antiDeadY) * tanStartY + antiDeadY) * yFactor) + 128.0);
                    }
                    else
                    {
                        outY = 128;
                    }
                }
            }

            // Back to the signed range: 141 × 257 - 32768 = 3469, 0 gives -32768, and 255 gives
            // 32767.
            outX = outX * 257 - 32768;
            outY = outY * 257 - 32768;

            // Centre 128 converts to 128 × 257 - 32768 = 128, so it is forced to 0 to give an
            // exact rest position.
            if (outX == 128)
                outX = 0;

            if (outY == 128)
                outY = 0;
        }
        /// <summary>
        /// Right-stick counterpart of ProcessSmartLS, using the RS bounds and the ThumbRX and
        /// ThumbRY fields.
        /// </summary>
        static void ProcessSmartRS(ref XInputEmulator_.XInput_Contorls_Status inputControl)
        {
            int X = (int)Math.Round((inputControl.ThumbRX + 32768) / 257.0);
            int Y = (int)Math.Round((inputControl.ThumbRY + 32768) / 257.0);
            int rsDeadzone = MakeSmart_RS_DZ(inputControl);
            int rsAntiDead = MakeSmart_RS_AntiDZ(inputControl);
            ProcessStick(rsDeadzone, rsAntiDead, ref X, ref Y);
            inputControl.ThumbRX = X;
            inputControl.ThumbRY = Y;
        }

        /// <summary>
        /// The parameter order is min, value, max.
        /// </summary>
        static double Clamp(double min, double value, double max)
        {
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Clamps a computed trigger value to the 0..255 byte range before the byte cast, so a
        /// sensitivity above 100 saturates instead of wrapping.
        /// </summary>
        static int LimitTriggerSetValue(int setVal)
        {
            if (setVal < 0)
            {
                return 0;
            }
            else if (setVal > 255)
            {
                return 255;
            }
            return setVal;
        }
        /// <summary>
        /// Clamps to the signed 16-bit stick range.
        /// </summary>
        static int LimitSetValue(int setVal)
        {
            if (setVal < -32768)
            {
                return -32768;
            }
            else if (setVal > 32767)
            {
                return 32767;
            }
            return setVal;
        }
        /// <summary>
        /// Applies a stick axis's deadzone and anti-deadzone on the raw 0..65535 scale. The centre
        /// is 32768 for plain axes and 32767 for inverted ones, so the caller's value - 32768 or
        /// 32767 - value gives 0 at rest.
        /// </summary>
        static void ProcessStickDeadzones(ref int value, MappingItem item, bool isInverted)
        {
            int center;
            if (isInverted)
            {
                center = 32767;
            }
            else
            {
                center = 32768;
            }
            // The band is exclusive at both ends: with bounds 29490 and 36044, 29491 snaps to the
            // centre but 29490 does not.
            if (value > item.DeadzoneFrom && value < item.DeadzoneTo)
            {
                value = center; //zero position
            }
            // Anti-deadzone rescaling runs only when its bounds differ, and only for values
            // outside the deadzone band. A value snapped to the centre above is left alone when
            // the centre lies inside the band.
            if (item.AntiDeadzoneFrom != item.AntiDeadzoneTo)
            {
                if (value < item.DeadzoneFrom)
                {
                    // Below the band, 0..centre maps linearly to 0..AntiDeadzoneFrom. With
                    // AntiDeadzoneFrom 26000 and the plain centre 32768, value 16384 gives 26000 -
                    // 13000 = 13000.
                    long val2 = (center - value) * item.AntiDeadzoneFrom;
                    value = item.AntiDeadzoneFrom - (int)(val2 / center);
                }
                else if (value > item.DeadzoneTo)
                {
                    // Above the band, 32768..65535 maps to AntiDeadzoneTo..65535. With
                    // AntiDeadzoneTo 39000, value 49151 gives 39000 + 16383 × 26535 / 32767 ≈
                    // 39000 + 13267 = 52267.
                    long val2 = (value - 32768) * (MAX_TRIGGER_VALUE - item.AntiDeadzoneTo);
                    value = item.AntiDeadzoneTo + (int)(val2 / 32767);
                }
            }
        }

        /// <summary>
        /// Pedal version that works on one side of the centre only. Plain pedals treat values above
        /// DeadzoneFrom as released and move toward 0 when pressed. Inverted pedals treat values
        /// below DeadzoneTo as released and move toward 65535.
        /// </summary>
        static void ProcessPedalDeadzones(ref int value, MappingItem item, bool isInverted)
        {
            int center;
            if (!isInverted)
            {
                center = 32767;
                // Anything above DeadzoneFrom snaps to 32767, which the trigger formula (32767 -
                // value) / 128.4 turns into 0.
                if (value > item.DeadzoneFrom)
                {
                    value = center;
                }
                // Then 0..32767 maps to 0..AntiDeadzoneFrom. With AntiDeadzoneFrom 26000, value
                // 30000 becomes 26000 - 2767 × 26000 / 32767 ≈ 23805, and the trigger reads (32767
                // - 23805) / 128.4 ≈ 69 instead of about 21.
                if (item.AntiDeadzoneFrom != item.AntiDeadzoneTo && value < center)
                {
                    long val2 = (center - value) * item.AntiDeadzoneFrom;
                    value = item.AntiDeadzoneFrom - (int)(val2 / center);
                }
            }
            else
            {
                center = 32768;
                // Inverted pedals snap anything below DeadzoneTo to 32768, which (value - 32768) /
                // 128.4 turns into 0.
                if (value < item.DeadzoneTo)
                {
                    value = center;
                }
                // Above the centre, 32768..65535 maps to AntiDeadzoneTo..65535, as in
                // ProcessStickDeadzones.
                if (item.AntiDeadzoneFrom != item.AntiDeadzoneTo && value > center)
                {
                    long val2 = (value - 32768) * (MAX_TRIGGER_VALUE - item.AntiDeadzoneTo);
                    value = item.AntiDeadzoneTo + (int)(val2 / 32767);
                }
            }
        }

        /// <summary>
        /// Trigger-axis version over the full 0..65535 range, where plain triggers rest at 65535
        /// and inverted ones rest at 0.
        /// </summary>
        static void ProcessTriggerDeadzones(ref int value, MappingItem item, bool isInverted)
        {
            if (isInverted)
            {
                // Inverted: values below DeadzoneTo count as released and become 0.
                if (value < item.DeadzoneTo)
                {
                    value = 0;
                }
                // Then 1..65535 maps into AntiDeadzoneTo..65535, so the first movement past the
                // deadzone jumps to about AntiDeadzoneTo, while 0 stays at rest.
                if (item.AntiDeadzoneFrom != item.AntiDeadzoneTo && value > 0)
                {
                    long val3 = (long)value * (MAX_TRIGGER_VALUE - item.AntiDeadzoneTo);
                    value = item.AntiDeadzoneTo + (int)(val3 / MAX_TRIGGER_VALUE);
                }
            }
            else
            {
                // Plain: values above DeadzoneFrom count as released and become 65535, which the
                // caller turns into 255 - 255 = 0.
                if (value > item.DeadzoneFrom)
                {
                    value = MAX_TRIGGER_VALUE;
                }
                // Then 0..65534 maps to 0..AntiDeadzoneFrom. With AntiDeadzoneFrom 52428, value
                // 32767 becomes 26213, and the caller gives 255 - 101 = 154 instead of 128 before
                // sensitivity.
                if (item.AntiDeadzoneFrom != item.AntiDeadzoneTo && value < MAX_TRIGGER_VALUE)
                {
                    long val3 = (long)value * item.AntiDeadzoneFrom;
                    value = (int)(val3 / MAX_TRIGGER_VALUE);
                }
            }
        }
    }
}
