using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace JiJianRiLi
{
    /// <summary>PushPlus 微信推送：POST JSON {"token","title","content"}，应答 {"code","msg","data"}，code 200 为已受理。</summary>
    internal static class PushPlus
    {
        /// <summary>
        /// True when the service answers code 200. Every failure, refused or unreachable, is only
        /// logged, so a push can never stop the reminder pop-up.
        /// </summary>
        public static bool Send(string url, string token, string title, string content)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                string body = js.Serialize(new Dictionary<string, string> { { "token", token }, { "title", title }, { "content", content } });
                using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    Dictionary<string, object> ans = js.Deserialize<Dictionary<string, object>>(wc.UploadString(url, body));
                    object code, msg;
                    if (ans.TryGetValue("code", out code) && Convert.ToInt32(code) == 200) return true;
                    ans.TryGetValue("msg", out msg);
                    Program.Trace("PushPlus refused: " + code + " " + msg);
                }
            }
            catch (Exception ex) { Program.Trace("PushPlus failed: " + ex.Message); }
            return false;
        }
    }
}
