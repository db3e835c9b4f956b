/*
 * A plain holder for nine settable menu-item texts, with no logic; each one stays null until
 * assigned.
 */
namespace MeldaRa
{
    public class MyTooltips
    {
        public string Show_menuItem_Text { get; set; }

        public string AxesDeadzone_menuItem_Text { get; set; }

        public string AntiDeadzone_menuItem_Text { get; set; }

        public string Autostart_menuItem_Text { get; set; }

        public string Autoconnect_menuItem_Text { get; set; }

        public string DirectInputExclusiveMode_menuItem_Text { get; set; }

        public string HandleFailures_menuItem_Text { get; set; }

        public string EmulateSingleGamepad_menuItem_Text { get; set; }

        public string HidHide_menuItem_Text { get; set; }
    }
}
