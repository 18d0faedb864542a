/*
 * Reads the first pz01315 value of sdpz013 for colname, a comma-separated list, and returns its
 * parts as a JSON string array, e.g. "a,b" gives ["a","b"]. No row or an empty value gives [].
 * Parts are not trimmed, so "a, b" keeps the space.
 */
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// 下拉字段 colname 的选项
    /// </summary>
    public class jqurysel
    {
        public string ProcessRequest(string context)
        {
            string con = Extensions.getCon(context.Request("projectid") ?? "");
            string options = DataHelp.countUser("select top 1 pz01315 from sdpz013 where pz01313=@colname", con, new SqlParameter("@colname", context.Request("colname") ?? ""));
            string json = "";
            if (options != "")
            {
                foreach (string s in options.Split(','))
                {
                    json += (json == "" ? "" : ",") + "\"" + JsonHelp.String2Json(s) + "\"";
                }
            }
            return "[" + json + "]";
        }
    }
}
