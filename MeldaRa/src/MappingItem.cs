/*
 * Holds one input mapping as plain data: the kind of source control and target, deadzone and
 * anti-deadzone bounds, the pressed state, and how a key code is sent.
 */
using Microsoft.DirectX.DirectInput;
using System;

namespace MeldaRa
{
    public class MappingItem
    {
        public string Action { get; set; } = "";

        public MappingItem.Types DestType { get; set; }

        public MappingItem.Types SrcType { get; set; }

        /// <summary>
        /// All four bounds default to 37767; nothing here checks that From is less than or equal to
        /// To.
        /// </summary>
        public int DeadzoneFrom { get; set; } = 37767;

        public int DeadzoneTo { get; set; } = 37767;

        public int AntiDeadzoneFrom { get; set; } = 37767;

        public int AntiDeadzoneTo { get; set; } = 37767;

        /// <summary>
        /// Target and Source are typed as object, so readers must cast them to the type they
        /// expect.
        /// </summary>
        public object Target { get; set; }

        public object Source { get; set; }

        public bool Pressed { get; set; }

        public bool ExtKey { get; set; }

        public MappingItem.CodeTypes CodeType { get; set; }

        public enum CodeTypes
        {
            Vk_NoRepeat,
            Vk_Repeat,
            Scan,
        }

        public enum Types
        {
            JoystickBtn,
            JoystickAxis,
            JoystickPedal,
            XboxButton,
            XboxBumper,
            XboxDpad,
            XboxStickBtn,
            XboxTrigger,
            XboxStick,
            SensitivitySwitch,
        }
    }
}
