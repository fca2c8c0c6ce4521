namespace FT
{
    /// <summary>The base of the site's pages.</summary>
    public class BasePageUI : System.Web.UI.Page
    {
    }
}
