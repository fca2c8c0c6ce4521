/*
 * Reads the WEBADMIN connection string from configuration anew on every access; a missing entry
 * throws.
 */
using System.Configuration;

namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        /// <summary>The WEBADMIN connection string of web.config.</summary>
        public static string WEBADMIN_CONN_STRING
        {
            get { return ConfigurationManager.ConnectionStrings["WEBADMIN"].ConnectionString; }
        }
    }
}
