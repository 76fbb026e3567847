/*
 * Sends one blocking GET to the online service, carrying the studio's status, version and culture,
 * and keeps the JSON reply. The getters then read fields from that reply by path.
 */
using System;
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Cupola360_Studio
{
    /// <summary>
    /// Client of the online service at Config.json's online_service_url: reports the studio online
    /// and keeps the notice and links that come back. Every getter is empty or false when nothing
    /// came.
    /// </summary>
    class OSC_APIHandler
    {
        private JObject m_answer = new JObject();

        public void ClientOnline(int status, string version, string culture)
        {
            // The base URL from the config is joined directly before "client_online", so it must
            // end with a slash; version and culture are escaped for the query string.
            string url = string.Format("{0}client_online?status={1}&version={2}&culture={3}", Cupola360Studio.static_inst.json_handler_inst.GetOnlineServiceUrl(),
                status, Uri.EscapeDataString(version), Uri.EscapeDataString(culture));
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // Result blocks the calling thread until the reply comes or the 10-second
                    // timeout passes. On any failure the previous answer, at first an empty
                    // object, stays in place.
                    m_answer = JObject.Parse(client.GetStringAsync(url).Result);
                }
            }
            catch (Exception e)
            {
                Cupola360Studio.static_inst.DebugPrint("Online service not reached: " + e.GetBaseException().Message);
            }
        }

        private string Get(string key)
        {
            // SelectToken takes a dotted path such as "notification.link"; a missing token gives
            // an empty string.
            return (string)m_answer.SelectToken(key) ?? "";
        }

        public bool HasNotification()
        {
            // A notice counts as present only when it has a non-empty link.
            return Get("notification.link") != "";
        }

        public DateTime GetNotificationTime()
        {
            DateTime time;
            // A missing or unparseable time leaves time at DateTime.MinValue.
            DateTime.TryParse(Get("notification.time"), CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
            return time;
        }

        public string GetNotificationLink() { return Get("notification.link"); }
        public string GetReportPageLink() { return Get("report_page_link"); }
        public string GetDocPageLink() { return Get("doc_page_link"); }
        public string GetCupolaOffcialLink() { return Get("official_link"); }
        public string GetLatestVersion() { return Get("latest_version"); }
    }
}
