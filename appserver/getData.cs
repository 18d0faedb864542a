/*
 * Reads formid's row in sdpz001 to get a base query (pz00104) and an optional condition (pz00105).
 * The condition is appended after "where 1=1", so it can always start with "and". The text then
 * goes through FunctionHelp.sqlUp with formid and the SqlText form of userid, and the rows are
 * returned as JSON. A missing form row or a failed lookup gives [].
 */
using System.Data;
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// 表单 formid 的列表数据
    /// </summary>
    public class getData
    {
        public string ProcessRequest(string context)
        {
            string con = Extensions.getCon(context.Request("projectid") ?? "");
            string formid = context.Request("formid") ?? "";
            DataTable dt = DataHelp.GetDataSet("select pz00104,pz00105 from sdpz001 where pz00102=@formid", con, new SqlParameter("@formid", formid));
            if (dt == null || dt.Rows.Count == 0)
            {
                return "[]";
            }
            string sql = dt.Rows[0]["pz00104"] + " where 1=1 ";
            if (dt.Rows[0]["pz00105"].ToString() != "")
            {
                sql = sql + " and " + dt.Rows[0]["pz00105"];
            }
            return JsonHelp.ToJson(DataHelp.GetDataSet(FunctionHelp.sqlUp(sql, formid, FunctionHelp.SqlText(context.Request("userid") ?? "")), con));
        }
    }
}
