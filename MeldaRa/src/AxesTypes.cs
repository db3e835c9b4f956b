namespace MeldaRa
{
    /// <summary>
    /// The axis kinds a dead-zone or anti-dead-zone preset applies to.
    /// </summary>
    public struct AxesTypes
    {
        public bool sticks;
        public bool triggers;
        public bool pedals;
    }
}
