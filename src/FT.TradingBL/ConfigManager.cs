using System.Configuration;

namespace FT.TradingBL
{
    public static class ConfigManager
    {
        /// <summary>The key of the TripleDES-encrypted query string (type=2).</summary>
        public static string WAVE_API_KEY
        {
            // The front end must encrypt with this same key. The tests read it from the same
            // web.config.
            get { return ConfigurationManager.AppSettings["WAVE_API_KEY"]; }
        }

        /// <summary>
        /// The page shows this text as it is in lblDisclaimer, as the tests check.
        /// </summary>
        public static string BROKERAGE_DISCLAIMER
        {
            get { return ConfigurationManager.AppSettings["BROKERAGE_DISCLAIMER"]; }
        }

        /// <summary>Brokerage in percent of turnover when the order gives none.</summary>
        public static string DEFAULT_BROKERAGE
        {
            get { return ConfigurationManager.AppSettings["DEFAULT_BROKERAGE"]; }
        }
    }
}
