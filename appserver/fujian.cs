/*
 * Returns attachment rows as JSON. A non-empty fid selects from sdpz027 by pz02702; otherwise
 * keyid, or "" if absent, selects from sdoa001 by oa00104. Both values are passed as SQL
 * parameters, and a failed query gives [].
 */
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// 上传记录的附件：有 fid 查 sdpz027，否则按 keyid 查 sdoa001
    /// </summary>
    public class fujian
    {
        public string ProcessRequest(string context)
        {
            string con = Extensions.getCon(context.Request("projectid") ?? "");
            string fid = context.Request("fid") ?? "";
            if (fid != "")
            {
                return JsonHelp.ToJson(DataHelp.GetDataSet("select * from sdpz027 where pz02702=@fid", con, new SqlParameter("@fid", fid)));
            }
            return JsonHelp.ToJson(DataHelp.GetDataSet("select * from sdoa001 where oa00104=@keyid", con, new SqlParameter("@keyid", context.Request("keyid") ?? "")));
        }
    }
}
