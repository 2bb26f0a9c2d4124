namespace IxreRia.BLManager
{
    /// <summary>
    /// Single-bit masks, BITn = 1 &lt;&lt; n (used for LED masks).
    /// </summary>
    public static class BITS
    {
        public const uint BIT2 = 1u << 2;
        public const uint BIT3 = 1u << 3;
        public const uint BIT4 = 1u << 4;
        public const uint BIT5 = 1u << 5;
        public const uint BIT6 = 1u << 6;
        public const uint BIT7 = 1u << 7;
    }
}
