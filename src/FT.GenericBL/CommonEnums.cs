namespace FT.GenericBL
{
    public static class CommonEnums
    {
        /// <summary>Our commodity segment numbers (1 NSE equity, 2 NSE F&amp;O, 3 BSE equity and 4 BSE F&amp;O are the others).</summary>
        public enum MarketSegment
        {
            /// <summary>
            /// ConvertToMappedSegmentId turns the trading API's 16 into 5 and 64 into 8.
            /// </summary>
            FuturesEnergy = 5,
            OptionsEnergy = 6,
            NonFuturesEnergy = 7,
            NCDEX = 8
        }
    }
}
