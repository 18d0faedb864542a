/*
 * Builds the edit-page reply from request fields. A Global1 set from userid and projectid is
 * handed to FormMessage for formid, and when keyid is non-empty the master query runs filtered to
 * that key as a parameter. The reply is a two-element JSON array: the matching rows (or []) and
 * fm.DTField.
 */
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// 编辑页所需数据：[记录, 字段]
    /// </summary>
    public class Edit
    {
        public string ProcessRequest(string context)
        {
            Global1 global = new Global1();
            global.LoginUserID = global.UserID = context.Request("userid") ?? "";
            global.LoginUserName = "";
            global.ConnectionString = Extensions.getCon(context.Request("projectid") ?? "");
            FormMessage fm = new FormMessage(global, context.Request("formid") ?? "", false, false);
            string keyid = context.Request("keyid") ?? "";
            string record = "[]";
            if (keyid != "")
            {
                record = JsonHelp.ToJson(DataHelp.GetDataSet(fm.MasterSqlString + " where " + fm.KeyField + "=@keyid", global.ConnectionString, new SqlParameter("@keyid", keyid)));
            }
            return "[" + record + "," + JsonHelp.ToJson(fm.DTField) + "]";
        }
    }
}
