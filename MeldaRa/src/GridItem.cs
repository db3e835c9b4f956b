/*
 * Holds one mapping row as five strings: the gamepad and joystick columns, a comment, and the
 * overlay line and rectangle text that Help_Item reads and writes.
 */
namespace MeldaRa
{
    public class GridItem
    {
        public string XboxGamepad { get; set; } = "";
        public string Joystick { get; set; } = "";
        public string Comment { get; set; } = "";
        public string OverlayLine { get; set; } = "";
        public string OverlayRect { get; set; } = "";

        public GridItem(string xbox, string joy, string comment, string overlayLine, string overlayRect)
        {
            XboxGamepad = xbox;
            Joystick = joy;

            Comment = comment;
            // Only Comment, OverlayLine and OverlayRect turn a null argument into an empty string;
            // XboxGamepad and Joystick keep a null if given one.
            if (Comment == null)
            {
                Comment = "";
            }

            OverlayLine = overlayLine;
            if (OverlayLine == null)
            {
                OverlayLine = "";
            }

            OverlayRect = overlayRect;
            if (OverlayRect == null)
            {
                OverlayRect = "";
            }
        }
    }
}
