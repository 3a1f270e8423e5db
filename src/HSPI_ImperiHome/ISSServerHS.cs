/*
 * Hands requests from HomeSeer's page callbacks to HandleRequest, and Start only registers the
 * page. Both callbacks swap the page name for "/issapi", so page "ImperiHomeISS/devices" becomes
 * "/issapi/devices".
 */
namespace HSPI_ImperiHome
{
    // The ISS API served through HomeSeer's own web server, on the page PageName
    class ISSServerHS : ISSServer
    {
        public const string PAGE_NAME = "ImperiHomeISS";

        public ISSServerHS(ISSCache cache) : base(cache)
        {
        }

        public string PageName => PAGE_NAME;

        public override void Start()
        {
            m_hs.RegisterPage(PageName, ImperiHomeApp.PLUGIN_IN_NAME_SHORT, m_app.Instance);
        }

        public override void Stop()
        {
        }

        public string GetPagePlugin(string page, string user, int userRights, string queryString)
        {
            // The query string, user and rights are not used.
            return HandleRequest("/issapi" + page.Substring(PageName.Length));
        }

        public string PostBackProc(string page, string data, string user, int userRights)
        {
            return HandleRequest("/issapi" + page.Substring(PageName.Length));
        }
    }
}
