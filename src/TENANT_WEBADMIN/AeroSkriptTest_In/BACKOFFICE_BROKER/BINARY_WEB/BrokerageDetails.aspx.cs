/*
 * Works out brokerage and statutory charges for one order or a set of legs and shows them as a
 * breakdown on a web page. On the first request, Page_Load calls getBrokerageDetails. That method
 * reads the order parameters from a form post or from a query string, which may be plain, Base64
 * or passed through DecryptTDES. It then picks stylesheets, normalises the values and runs the
 * stored procedure stp_CalculateBrokerageAndStatutoryCharges. It fills the labels and saves the
 * inputs in ViewState. The retry button later replays the same call from that ViewState, so it
 * depends on getBrokerageDetails having stored it first. Failures are logged and shown as the
 * message panel rather than thrown.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using FT.GenericBL;
using FT.TradingBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json.Linq;
using System.Web.SessionState;


public class BrokerageDetails : FT.BasePageUI, IRequiresSessionState
{
    protected HtmlLink cssPerProduct;
    protected HtmlLink stylePerProduct;
    protected ScriptManager smPledgeRequest;
    protected Label lblPageTitle;
    protected Label lblTurnOver;
    protected Label lblTotalCostTxt;
    protected Label lblTotalCostBuy;
    protected Label lblBrokerageTxt;
    protected Label lblBrokerage;
    protected Label lblTT;
    protected Label lblSTT;
    protected Label lblTransCharge;
    protected Label lblGST;
    protected Label lblStampDuty;
    protected Label lblSEBICharge;
    protected Label lblDPCharge;
    protected Label lblClearingCharge;
    protected Label lblDisclaimer;
    protected HtmlGenericControl div_Brokerage;
    protected Label lblErr;
    protected Button btnBrokerageErr;
    protected HtmlGenericControl div_Brokerror;
    protected HtmlForm frmBrokerageDetails;

    /// <summary>
    /// Collection that every parameter is read from. It starts empty and is replaced with the form
    /// post, the raw query string or a collection parsed from the decoded "enct" value; if none
    /// applies, it stays empty and no calculation runs.
    /// </summary>
    private NameValueCollection nvQS = new NameValueCollection();

    public int nMarketSegId;
    public string strProduct = string.Empty;
    public string strTheme = string.Empty;
    public string strSeries = string.Empty;
    public string strProductType = string.Empty;
    public int nTransactionType;
    public long nQty;
    public double dPrice = 0;
    public double dBrokerage;
    public string strUserId = string.Empty;
    public string strGroupId = string.Empty;
    public string strInstrument = string.Empty;
    public int nLegIndicator;
    /// <summary>
    /// Multiplier passed to the stored procedure; it defaults to 1 and is reset to 1 whenever
    /// parsing leaves it at 0.
    /// </summary>
    public double dPriceLocator = 1;
    /// <summary>
    /// Leg details converted from the LegDetails JSON; it stays empty when no legs are sent, and
    /// the empty value is then sent to the procedure as null.
    /// </summary>
    string xmldata = string.Empty;
    JArray jLegDtls;

    /// <summary>
    /// To get current session from Profile object for the application
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    /// <summary>
    /// To get current application instance for the application
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    /// <summary>
    /// Only the first, non-postback request reads the incoming parameters; postbacks such as the
    /// retry button work from ViewState instead.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                getBrokerageDetails();
            }
        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "Page_Load", ex.Message);
        }
    }

    #region getBrokerageDetails
    /// <summary>
    /// Builds the charge breakdown from the incoming parameters and, on any exception, falls back
    /// to the error panel.
    /// </summary>
    private void getBrokerageDetails()
    {
        try
        {
            // The result panel stays hidden until a row comes back, so a failure partway through
            // never shows stale or empty figures.
            div_Brokerage.Visible = false;

            // A form post takes priority over the query string; when both are present, the query
            // string is ignored.
            if (Request.Form != null && Request.Form.Keys.Count > 0)
            {
                nvQS = Request.Form;
                ErrorLog.WriteLog("BrokerageDetails.aspx", "Brokerage Form Request data= ", String.Join("|", nvQS));
            }
            else if (Request.QueryString.Count > 0)
            {
                string sType = Request.QueryString["type"];

                #region Set Query String parameters

                // Only type "1" and "2" requests are read from the query string; any other type
                // leaves nvQS empty, so the whole calculation block below is skipped.
                if (sType == "1" || sType == "2")
                {
                    if (Request.QueryString["enct"] != null)
                    {
                        string sEnct = Request.QueryString["enct"];

                        // Type "1" carries the parameters as Base64 ASCII text; if decoding fails,
                        // the exception is swallowed and an empty string is parsed, giving an
                        // empty collection and no calculation.
                        if (sType == "1")
                        {
                            string sDecryptedValue = string.Empty;
                            byte[] EncryptedBytes = null;

                            try
                            {
                                EncryptedBytes = Convert.FromBase64String(sEnct);
                            }
                            catch { }
                            if (EncryptedBytes != null)
                            {
                                sDecryptedValue = System.Text.Encoding.ASCII.GetString(EncryptedBytes);
                            }

                            nvQS = System.Web.HttpUtility.ParseQueryString(sDecryptedValue);
                        }
                        else if (sType == "2")
                        {
                            // Type "2" carries the parameters through CommonMethods.DecryptTDES
                            // with ConfigManager.WAVE_API_KEY, and the result is parsed as a query
                            // string.
                            nvQS = System.Web.HttpUtility.ParseQueryString(CommonMethods.DecryptTDES(sEnct, ConfigManager.WAVE_API_KEY));
                        }
                    }
                    else
                    {
                        // With type "1" or "2" but no "enct" value, the plain query string keys
                        // are used directly.
                        nvQS = Request.QueryString;
                    }
                }

                #endregion
            }

            #region Get the values

            // Every read below is guarded by a null check, so a missing key keeps the field's
            // initial value: 0 for numbers, an empty string for text, 1 for dPriceLocator.
            if (nvQS.AllKeys.Count() > 0)
            {
                /* Get the values */
                if (nvQS["Product"] != null)
                {
                    strProduct = nvQS["Product"].Trim();
                }
                if (nvQS["Theme"] != null)
                {
                    strTheme = nvQS["Theme"].Trim();
                }

                /* To set css product wise */
                if (strProduct.ToUpper() == "WAVE2")
                {
                    cssPerProduct.Attributes.Add("href", "CSS/styles_pledge_wave_2_0.css");
                }
                else
                {
                    cssPerProduct.Attributes.Add("href", "CSS/styles_pledge.css");
                }

                /* To set theme css wise based on product */
                if (strProduct.ToUpper() == "WAVE2")
                {
                    // Theme "L" or "D" selects the light or dark variables file; any other theme
                    // value leaves stylePerProduct without an href.
                    if (strTheme.ToUpper() == "L")
                    {
                        stylePerProduct.Attributes.Add("href", "CSS/wave2_styles_pledge_light.css");
                    }
                    if (strTheme.ToUpper() == "D")
                    {
                        stylePerProduct.Attributes.Add("href", "CSS/wave2_styles_pledge_dark.css");
                    }
                }
                else
                {
                    //default product- ODIN Aero
                    if (strTheme.ToUpper() == "L")
                    {
                        stylePerProduct.Attributes.Add("href", "CSS/style_light_aero_vars.css");
                    }
                    if (strTheme.ToUpper() == "D")
                    {
                        stylePerProduct.Attributes.Add("href", "CSS/style_dark_aero_vars.css");
                    }
                }

                if (nvQS["MarketSegmentId"] != null)
                {
                    // TryParse writes 0 on failure, so a non-numeric segment becomes 0 rather than
                    // throwing.
                    int.TryParse(nvQS["MarketSegmentId"].Trim(), out nMarketSegId);
                }
                if (nvQS["Series"] != null)
                {
                    strSeries = nvQS["Series"].Trim();
                }
                if (nvQS["ProductType"] != null)
                {
                    strProductType = nvQS["ProductType"].Trim();
                }
                if (nvQS["TransactionType"] != null)
                {
                    int.TryParse(nvQS["TransactionType"].Trim(), out nTransactionType);
                }
                if (nvQS["Quantity"] != null)
                {
                    long.TryParse(nvQS["Quantity"].Trim(), out nQty);
                }
                if (nvQS["Price"] != null && nvQS["Price"] != "")
                {
                    dPrice = Convert.ToDouble(nvQS["Price"].Trim());
                }
                if (nvQS["Brokerage"] != null && nvQS["Brokerage"] != "")
                {
                    dBrokerage = Convert.ToDouble(nvQS["Brokerage"].Trim());
                }
                if (nvQS["LegIndicator"] != null)
                {
                    int.TryParse(nvQS["LegIndicator"].Trim(), out nLegIndicator);
                }
                if (nvQS["UserId"] != null)
                {
                    strUserId = nvQS["UserId"].Trim();
                }
                if (nvQS["GroupId"] != null)
                {
                    strGroupId = nvQS["GroupId"].Trim();
                }
                if (nvQS["Instrument"] != null)
                {
                    strInstrument = nvQS["Instrument"].Trim();
                }
                // "MktSegmentId" is read after "MarketSegmentId", so when both are sent, it wins.
                // Its value is also passed through ConvertToMappedSegmentId; for example, text
                // that does not parse becomes 0, and "0" is what gets mapped.
                if (nvQS["MktSegmentId"] != null)
                {
                    int.TryParse(nvQS["MktSegmentId"].Trim(), out nMarketSegId);
                    nMarketSegId = Convert.ToInt32(CommonMethods.ConvertToMappedSegmentId(nMarketSegId.ToString()));
                }
                if (nvQS["PriceLocator"] != null)
                {
                    double.TryParse(nvQS["PriceLocator"].Trim(), out dPriceLocator);
                }

                // Ensures the locator is never 0; for example, "PriceLocator=abc" parses to 0 and
                // becomes 1, while "PriceLocator=100" stays 100.
                if (dPriceLocator == 0)
                {
                    dPriceLocator = 1;
                }

                #region static

                lblTotalCostTxt.Text = "Total Brokerage & Charges";
                lblBrokerageTxt.Text = "Brokerage";
                lblDisclaimer.Text = ConfigManager.BROKERAGE_DISCLAIMER.ToString();

                //new BO-ODIN AERO will not display Brokerage charges description title
                if (strProduct.ToUpper() != "ODIN Aero".ToUpper())
                {
                    lblPageTitle.Text = "Brokerage and Charges";
                } 

                #endregion

                #region Brokerage

                string strInstr = "";

                // Reduces the instrument to the prefix the procedure expects: "FUTIDX" becomes
                // "FUT", "OPTSTK" becomes "OPT", and anything else becomes empty. A trimmed value
                // shorter than three characters makes Substring throw, which ends in the error
                // panel.
                if (strInstrument != "")
                {
                    strInstr = strInstrument.Substring(0, 3);
                    if (strInstr.ToUpper() == "FUT" || strInstr.ToUpper() == "OPT")
                    {
                        strInstrument = strInstr;
                    }
                    else
                    {
                        strInstrument = "";
                    }
                }

                // The four commodity segments label the tax row as CTT, and every other segment,
                // including 0, labels it as STT.
                if (nMarketSegId == (int)CommonEnums.MarketSegment.FuturesEnergy
                    || nMarketSegId == (int)CommonEnums.MarketSegment.OptionsEnergy
                    || nMarketSegId == (int)CommonEnums.MarketSegment.NonFuturesEnergy
                    || nMarketSegId == (int)CommonEnums.MarketSegment.NCDEX)
                {
                    lblTT.Text = "Commodities Transaction Tax - CTT";
                }
                else
                {
                    lblTT.Text = "Securities Transaction Tax - STT";
                }

                /* When Brokerage value is not passed by the consumer set the default brokerage. */
                if (nvQS["Brokerage"] == null || dBrokerage == 0)
                {
                    dBrokerage = Convert.ToDouble(ConfigManager.DEFAULT_BROKERAGE.ToString());
                }

                // LegDetails must be a JSON array; JArray.Parse throws on anything else, which
                // ends in the error panel before the procedure runs.
                if (nvQS["LegDetails"] != null)
                {
                    string LegDetails = nvQS["LegDetails"];
                    jLegDtls = JArray.Parse(LegDetails);
                    xmldata = GenericMethods.CreateBrokerageXML(jLegDtls);
                }

                // The second argument to DatabaseFactory.CreateDatabase is passed as true.
                Database objDB = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                DataSet objDataSet = new DataSet();

                // ***** start: Log *****//

                ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "getBrokerageDetails", "MarketSegId: " + nMarketSegId.ToString() + " Series: " + strSeries + " ProductType: " + strProductType + " TransactionType: " + nTransactionType.ToString() + " Quantity:" + nQty.ToString() + " Price: " + dPrice.ToString() + " Brokerage: " + dBrokerage.ToString() + " LegIndicator: " + nLegIndicator.ToString() + " Instrument: " + strInstrument + " UserId: " + strUserId + " GroupId: " + strGroupId + " PriceLocator: " + dPriceLocator.ToString() + " LegDetails " + xmldata);

                // ***** end: Log *****//

                objDataSet = objDB.ExecuteDataSet("stp_CalculateBrokerageAndStatutoryCharges", nMarketSegId,
                    strSeries, strProductType, nTransactionType, nQty, dPrice, dBrokerage, nLegIndicator, strInstrument, dPriceLocator,
                    xmldata == "" ? null : xmldata);

                // Only the first row of the first table is used. Each column is formatted to two
                // decimals, so 1234.5 shows as "1234.50", and a DBNull column throws into the
                // catch block.
                if (objDataSet != null && objDataSet.Tables.Count > 0 && objDataSet.Tables[0].Rows.Count > 0)
                {
                    lblTurnOver.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nTurnover"]).ToString("0.00");
                    lblBrokerage.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nBrokerage"]).ToString("0.00");
                    lblSTT.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nSTTCharges"]).ToString("0.00");
                    lblTransCharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nTransactionCharges"]).ToString("0.00");
                    lblSEBICharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nSEBICharges"]).ToString("0.00");
                    lblGST.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nGSTCharges"]).ToString("0.00");
                    lblStampDuty.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nStampCharges"]).ToString("0.00");
                    lblDPCharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nDPCharges"]).ToString("0.00");
                    lblClearingCharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nClearingCharges"]).ToString("0.00");
                    lblTotalCostBuy.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nTotalCost"]).ToString("0.00");

                    div_Brokerage.Visible = true;
                    div_Brokerror.Visible = false;
                }
                else
                {
                    // An empty result shows the "OEBROKCHG" message, but the ViewState below is
                    // still saved, so the retry button can call again with the same inputs.
                    div_Brokerage.Visible = false;
                    div_Brokerror.Visible = true;
                    lblErr.Text = MsgManager.GetMsgCodeValue("OEBROKCHG");
                    ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "getBrokerageDetails", "stp not found any data");
                }

                #endregion

                /* ViewState variable used to prefetch data in the UI */
                ViewState["MarketSegId"] = nMarketSegId.ToString();
                ViewState["Series"] = strSeries;
                ViewState["ProductType"] = strProductType;
                ViewState["TransactionType"] = nTransactionType.ToString();
                ViewState["Qty"] = nQty.ToString();
                ViewState["Price"] = dPrice.ToString();
                ViewState["Brokerage"] = dBrokerage.ToString();
                ViewState["LegIndicator"] = nLegIndicator.ToString();
                ViewState["Instrument"] = strInstrument;
                ViewState["PriceLocator"] = dPriceLocator.ToString();
                ViewState["LegDetails"] = xmldata;
            }

            #endregion
        }
        catch (Exception ex)
        {
            // Any exception here, whether from parsing, JSON, Substring or the database, is
            // reported to the user as the same "OEBROKCHG" message and logged with only the
            // exception text.
            div_Brokerage.Visible = false;
            div_Brokerror.Visible = true;
            lblErr.Text = MsgManager.GetMsgCodeValue("OEBROKCHG");
            ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "getBrokerageDetails", ex.Message);
        }
    }

    #endregion

    #region btnBrokerageErr_Click
    /// <summary>
    /// Retry handler for the error panel; it runs on a postback, so it relies on the ViewState
    /// written by the first request.
    /// </summary>
    protected void btnBrokerageErr_Click(object sender, EventArgs e)
    {
        try
        {
            getBrokerageDetailsAfterErr();
        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "btnBrokerageErr_Click", ex.Message);
        }
    }
    #endregion

    #region getBrokerageDetailsAfterErr
    /// <summary>
    /// Repeats the stored procedure call using only the ViewState values saved by
    /// getBrokerageDetails, without reading the request again.
    /// </summary>
    private void getBrokerageDetailsAfterErr()
    {
        // Clears the previous message first, so a successful retry leaves no leftover error text.
        lblErr.Text = string.Empty;

        try
        {
            Database objDB = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
            DataSet objDataSet = new DataSet();

            // Each ViewState entry is read with ToString(), so a missing key throws a
            // NullReferenceException that is caught below and shown as the error panel.
            string MarketSegId = this.ViewState["MarketSegId"].ToString();
            string Series = this.ViewState["Series"].ToString();
            string ProductType = this.ViewState["ProductType"].ToString();
            string TransactionType = this.ViewState["TransactionType"].ToString();
            string Qty = this.ViewState["Qty"].ToString();
            string Price = this.ViewState["Price"].ToString();
            string Brokerage = this.ViewState["Brokerage"].ToString();
            string LegIndicator = this.ViewState["LegIndicator"].ToString();
            string Instrument = this.ViewState["Instrument"].ToString();
            string PriceLocator = this.ViewState["PriceLocator"].ToString();
            string LegDetails = this.ViewState["LegDetails"].ToString();

            // The arguments keep the same positional order as the first call; numbers are
            // converted back from their saved strings, and an empty LegDetails is again sent as
            // null.
            objDataSet = objDB.ExecuteDataSet("stp_CalculateBrokerageAndStatutoryCharges"
                                            , Convert.ToInt32(MarketSegId)
                                            , Series
                                            , ProductType
                                            , Convert.ToInt32(TransactionType)
                                            , Convert.ToInt64(Qty)
                                            , Convert.ToDouble(Price)
                                            , Convert.ToDouble(Brokerage)
                                            , Convert.ToInt32(LegIndicator)
                                            , Instrument
                                            , Convert.ToDouble(PriceLocator)
                                            , LegDetails == "" ? null : LegDetails
                                            );

            if (objDataSet != null && objDataSet.Tables.Count > 0 && objDataSet.Tables[0].Rows.Count > 0)
            {
                lblTurnOver.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nTurnover"]).ToString("0.00");
                lblBrokerage.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nBrokerage"]).ToString("0.00");
                lblSTT.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nSTTCharges"]).ToString("0.00");
                lblTransCharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nTransactionCharges"]).ToString("0.00");
                lblSEBICharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nSEBICharges"]).ToString("0.00");
                lblGST.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nGSTCharges"]).ToString("0.00");
                lblStampDuty.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nStampCharges"]).ToString("0.00");
                lblDPCharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nDPCharges"]).ToString("0.00");
                lblClearingCharge.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nClearingCharges"]).ToString("0.00");
                lblTotalCostBuy.Text = Convert.ToDouble(objDataSet.Tables[0].Rows[0]["nTotalCost"]).ToString("0.00");

                div_Brokerage.Visible = true;
                div_Brokerror.Visible = false;
            }
            else
            {
                div_Brokerage.Visible = false;
                div_Brokerror.Visible = true;
                lblErr.Text = MsgManager.GetMsgCodeValue("OEBROKCHG");
                ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "getBrokerageDetailsAfterErr", "stp not found any data");
            }

        }
        catch (Exception ex)
        {
            // Same fallback as in getBrokerageDetails: the panels are switched and the message is
            // shown, so the user can press retry again.
            div_Brokerage.Visible = false;
            div_Brokerror.Visible = true;
            lblErr.Text = MsgManager.GetMsgCodeValue("OEBROKCHG");
            ErrorLog.WriteLog("BrokerageDetails.aspx.cs", "getBrokerageDetailsAfterErr", ex.Message);
        }
    }
    #endregion

    #region btnClose_Click
    protected void btnClose_Click(object sender, EventArgs e)
    {
        // Registers a script that closes the browser window when the page is next rendered.
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "alert2", "<script>window.close();</script>");
    }
    #endregion
}
