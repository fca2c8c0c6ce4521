/*
 * Drives the brokerage page end to end over HTTP: each test sends an order as a plain or encoded
 * query string, a form post or a postback, then scrapes label spans and compares their text with
 * fixed figures. Get and Post return the raw HTML. PostBack replays the hidden view state and
 * event validation of an earlier response, so it must follow a Get of the same page. ConfigValue
 * and ExecuteSql read web.config from the site folder, so the tests use the site's own keys and
 * database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Npgsql;
using Xunit;

namespace BrokerageDetails.Tests
{
    /// <summary>Sends the trading front end's requests to the site that start.sh started and reads the page's labels.</summary>
    public class BrokerageDetailsPageTests
    {
        private const string PageUrl = "http://127.0.0.1:8080/BrokerageDetails.aspx";
        /// <summary>
        /// A cash-segment CNC buy of 10 at 100, so the turnover is 10 × 100 = 1000.00.
        /// </summary>
        private const string CashBuy = "MarketSegmentId=1&ProductType=CNC&TransactionType=1&Quantity=10&Price=100";
        /// <summary>
        /// A buy of 10 at 100 and a sell of 10 at 101, whose turnovers add to 1000 + 1010 = 2010.
        /// </summary>
        private const string TwoLegs = "[{\"TransactionType\":1,\"Quantity\":10,\"Price\":100},{\"TransactionType\":2,\"Quantity\":10,\"Price\":101}]";
        private const string NoRateError = "could not be calculated";
        /// <summary>
        /// Order matters: Charges returns the labels in this order, and it must line up position by
        /// position with WorkedFigures and the other expected arrays.
        /// </summary>
        private static readonly string[] ChargeLabels = { "lblTurnOver", "lblBrokerage", "lblSTT", "lblTransCharge", "lblSEBICharge",
            "lblGST", "lblStampDuty", "lblDPCharge", "lblClearingCharge", "lblTotalCostBuy" };
        /// <summary>
        /// For the cash buy, the total is the sum of the charges: 0.30 + 1.00 + 0.03 + 0.06 + 0.15
        /// = 1.54.
        /// </summary>
        private static readonly string[] WorkedFigures = { "1000.00", "0.30", "1.00", "0.03", "0.00", "0.06", "0.15", "0.00", "0.00", "1.54" };
        /// <summary>
        /// The site folder is located from the repository root, so the tests do not depend on the
        /// folder they run from.
        /// </summary>
        private static readonly string SiteRoot = Path.Combine(FindRepositoryRoot(AppDomain.CurrentDomain.BaseDirectory),
            "src", "TENANT_WEBADMIN", "AeroSkriptTest_In", "BACKOFFICE_BROKER", "BINARY_WEB");
        /// <summary>
        /// Loaded once for the whole class; a missing web.config fails every test when the class is
        /// first used.
        /// </summary>
        private static readonly XDocument WebConfig = XDocument.Load(Path.Combine(SiteRoot, "web.config"));

        [Fact]
        public void ClearQueryStringShowsTheWorkedCharges()
        {
            Assert.Equal(WorkedFigures, Charges(Get("type=1&" + CashBuy)));
        }

        [Fact]
        public void Base64EnctShowsTheSameCharges()
        {
            // Base64 can contain +, / and =, so the value is escaped before it goes into the query
            // string.
            string enct = Convert.ToBase64String(Encoding.ASCII.GetBytes(CashBuy));
            Assert.Equal(WorkedFigures, Charges(Get("type=1&enct=" + Uri.EscapeDataString(enct))));
        }

        [Fact]
        public void TdesEnctShowsTheSameCharges()
        {
            // Type 2 marks a TripleDES-encrypted enct whose key is the site's WAVE_API_KEY, the
            // same value DecryptTDES is given.
            string enct = EncryptTdes(CashBuy, ConfigValue("WAVE_API_KEY"));
            Assert.Equal(WorkedFigures, Charges(Get("type=2&enct=" + Uri.EscapeDataString(enct))));
        }

        [Fact]
        public void TdesEnctWithAnotherKeyShowsTheError()
        {
            // The key differs from the site's, so no readable order reaches the page; the page
            // must show the error and no charge labels.
            string html = Get("type=2&enct=" + Uri.EscapeDataString(EncryptTdes(CashBuy, "not the WAVE key")));
            Assert.Contains(NoRateError, Label(html, "lblErr"));
            Assert.DoesNotContain("lblTurnOver", html);
        }

        [Fact]
        public void OutsideFormPostShowsTheSameCharges()
        {
            // The same fields arrive in a form body with no type parameter and must give the same
            // figures as the query-string request.
            Assert.Equal(WorkedFigures, Charges(Post(CashBuy)));
        }

        [Fact]
        public void LegDetailsAreSummed()
        {
            // Turnover 2010.00 is the sum of both legs. The 13.50 DP charge is the one the
            // cash-sell test also shows, and the second leg is a sell.
            Assert.Equal(new[] { "2010.00", "0.60", "2.01", "0.06", "0.00", "0.12", "0.15", "13.50", "0.00", "16.44" },
                Charges(Get("type=1&" + CashBuy + "&LegDetails=" + Uri.EscapeDataString(TwoLegs))));
        }

        [Fact]
        public void MktSegmentIdIsMappedToOurSegment()
        {
            // ConvertToMappedSegmentId turns 16 into our segment 5, so the commodity tax label is
            // expected.
            string html = Get("type=1&MktSegmentId=16&ProductType=NRML&Instrument=FUTCOM&TransactionType=1&Quantity=10&Price=100");
            Assert.Equal(new[] { "1000.00", "0.30", "0.00", "0.02", "0.00", "0.06", "0.02", "0.00", "0.01", "0.41" }, Charges(html));
            Assert.Equal("Commodities Transaction Tax - CTT", Label(html, "lblTT"));
        }

        [Fact]
        public void UnmappedMktSegmentIdStaysOurs()
        {
            // The number 2 has no mapping and stays 2, so the securities tax label is expected.
            string html = Get("type=1&MktSegmentId=2&ProductType=NRML&Instrument=OPTIDX&TransactionType=1&Quantity=10&Price=100");
            Assert.Equal(new[] { "1000.00", "0.30", "0.00", "0.35", "0.00", "0.12", "0.03", "0.00", "0.01", "0.80" }, Charges(html));
            Assert.Equal("Securities Transaction Tax - STT", Label(html, "lblTT"));
        }

        [Fact]
        public void LookFollowsProductThemeAndDefaults()
        {
            string wave = Get("type=1&Product=WAVE2&Theme=D&" + CashBuy);
            Assert.Contains("href=\"CSS/styles_pledge_wave_2_0.css\"", wave);
            Assert.Contains("href=\"CSS/wave2_styles_pledge_dark.css\"", wave);
            Assert.Equal("Brokerage and Charges", Label(wave, "lblPageTitle"));
            Assert.Equal("Securities Transaction Tax - STT", Label(wave, "lblTT"));
            Assert.Equal(ConfigValue("BROKERAGE_DISCLAIMER"), Label(wave, "lblDisclaimer"));
            // No Brokerage parameter is given, so the default rate from configuration applies.
            Assert.Equal("0.30", Label(wave, "lblBrokerage"));

            // Brokerage=0.05 is a percent of turnover: 1000 × 0.05 / 100 = 0.50.
            string aero = Get("type=1&Product=ODIN%20Aero&Theme=L&Brokerage=0.05&" + CashBuy);
            Assert.Contains("href=\"CSS/styles_pledge.css\"", aero);
            Assert.Contains("href=\"CSS/style_light_aero_vars.css\"", aero);
            Assert.Equal("", Label(aero, "lblPageTitle"));
            Assert.Equal("0.50", Label(aero, "lblBrokerage"));
        }

        [Fact]
        public void NoRateShowsTheErrorAndWritesALogLine()
        {
            // The path assumes LOG_PATH points at App_Data/Logs, and uses the same date-named file
            // that ErrorLog.WriteLog appends to.
            string logFile = Path.Combine(SiteRoot, "App_Data", "Logs", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The length is taken before the request, so only lines this request adds are
            // searched; a file that does not exist yet counts as length 0.
            long logLength = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            string html = Get("type=1&MarketSegmentId=1&ProductType=XYZ&TransactionType=1&Quantity=10&Price=100");
            Assert.Contains(NoRateError, Label(html, "lblErr"));
            Assert.DoesNotContain("lblTurnOver", html);
            // The text matches the "method | message" part of the log line that WriteLog writes.
            Assert.Contains("getBrokerageDetails | stp not found any data", File.ReadAllText(logFile).Substring((int)logLength));
        }

        [Fact]
        public void BuyAndSellTakeTheirOwnCharges()
        {
            // On a cash sell, stamp duty drops to zero and a DP charge appears; for MIS, only the
            // sell pays STT.
            string cashSell = Get("type=1&MarketSegmentId=1&ProductType=CNC&TransactionType=2&Quantity=10&Price=100");
            Assert.Equal("0.00", Label(cashSell, "lblStampDuty"));
            Assert.Equal("13.50", Label(cashSell, "lblDPCharge"));
            Assert.Equal("0.00", Label(Get("type=1&MarketSegmentId=1&ProductType=MIS&TransactionType=1&Quantity=10&Price=100"), "lblSTT"));
            Assert.Equal("0.25", Label(Get("type=1&MarketSegmentId=1&ProductType=MIS&TransactionType=2&Quantity=10&Price=100"), "lblSTT"));
        }

        [Fact]
        public void RetryRecomputesFromTheViewStateOnceTheRateExists()
        {
            // The postback later carries no query string, so the page can only get this order back
            // from its view state.
            string order = "&TransactionType=1&Quantity=10&Price=100&PriceLocator=0.5&LegDetails="
                + Uri.EscapeDataString(TwoLegs);
            string html = Get("type=1&MarketSegmentId=1&ProductType=RETRY" + order);
            Assert.Contains(NoRateError, Label(html, "lblErr"));
            // A rate row for the product is added after the failed request, so that Retry can
            // succeed on the next postback.
            ExecuteSql("INSERT INTO BrokerageChargeRates VALUES (1, 'RETRY', '', 0.1, 0.1, 0.00297, 0.0001, 0.015, 13.5, 0, 18)");
            try
            {
                // The expected figures come from a CNC request for the same order, so this holds
                // only while the RETRY row yields the same charges as the CNC rate.
                Assert.Equal(Charges(Get("type=1&MarketSegmentId=1&ProductType=CNC" + order)), Charges(PostBack(html, "btnBrokerageErr=Retry")));
            }
            finally
            {
                // The row is removed even if the assertion fails, so later runs start again with
                // no RETRY rate.
                ExecuteSql("DELETE FROM BrokerageChargeRates WHERE sProductType = 'RETRY'");
            }
        }

        [Fact]
        public void CloseAnswersWithWindowClose()
        {
            Assert.Contains("<script>window.close();</script>", PostBack(Get("type=1&" + CashBuy), "btnClose=Close"));
        }

        private static string Get(string query)
        {
            using (WebClient client = new WebClient())
            {
                // DownloadString throws a WebException on an error status, so a failing page fails
                // the test instead of returning HTML.
                return client.DownloadString(PageUrl + "?" + query);
            }
        }

        private static string Post(string form)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(PageUrl, form);
            }
        }

        /// <summary>Posts the page back as the browser does when the button is clicked.</summary>
        private static string PostBack(string html, string button)
        {
            // With __EVENTTARGET empty, WebForms raises the click of the button whose name=value
            // pair is in the form, and __EVENTVALIDATION must come back for that event to be
            // accepted.
            return Post("__EVENTTARGET=&__EVENTARGUMENT=&__VIEWSTATE=" + Uri.EscapeDataString(Hidden(html, "__VIEWSTATE"))
                + "&__EVENTVALIDATION=" + Uri.EscapeDataString(Hidden(html, "__EVENTVALIDATION")) + "&" + button);
        }

        private static string Hidden(string html, string name)
        {
            // The pattern needs id directly followed by value, as the hidden inputs are rendered;
            // when nothing matches, the group value is "", not null.
            return Regex.Match(html, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Label(string html, string id)
        {
            // Only spans whose sole attribute is the id and that hold no child markup match. A
            // missing label gives "", and entities such as &amp; are decoded before comparison.
            return WebUtility.HtmlDecode(Regex.Match(html, "<span id=\"" + id + "\">([^<]*)</span>").Groups[1].Value);
        }

        private static string[] Charges(string html)
        {
            return ChargeLabels.Select(id => Label(html, id)).ToArray();
        }

        private static string ConfigValue(string key)
        {
            // First throws when the key is absent, so a missing setting fails the test at once.
            return WebConfig.Descendants("add").First(add => (string)add.Attribute("key") == key).Attribute("value").Value;
        }

        private static void ExecuteSql(string sql)
        {
            // This is the WEBADMIN connection string that GenericConfigManager returns to the
            // site, so rows written here are in the database the site uses.
            string connectionString = WebConfig.Descendants("add").First(add => (string)add.Attribute("name") == "WEBADMIN")
                .Attribute("connectionString").Value;
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This mirrors DecryptTDES: the MD5 of the UTF-8 key as the key, in ECB mode, with the
        /// default PKCS7 padding, then Base64.
        /// </summary>
        private static string EncryptTdes(string plainText, string key)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES tripleDes = TripleDES.Create())
            {
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tripleDes.Mode = CipherMode.ECB;
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(tripleDes.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        private static string FindRepositoryRoot(string folder)
        {
            // Walks up one folder at a time until it finds BrokerageDetails.slnx. Trimming the
            // trailing '/' makes GetDirectoryName climb instead of returning the same folder. If
            // the file is never found, the walk ends in an exception past the root.
            return File.Exists(Path.Combine(folder, "BrokerageDetails.slnx")) ? folder : FindRepositoryRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }
    }
}
