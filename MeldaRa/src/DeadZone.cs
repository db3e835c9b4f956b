/*
 * A plain value type holding four integer bounds, from, to, anti_from and anti_to, which the
 * constructor sets together.
 */
namespace MeldaRa
{
    public struct Deadzone
    {
        public int from;
        public int to;
        public int anti_from;
        public int anti_to;

        public Deadzone(int from, int to, int anti_from, int anti_to)
        {
            this.from = from;
            this.to = to;
            this.anti_from = anti_from;
            this.anti_to = anti_to;
        }
    }
}
