/*
 * Returns sdbs002 rows whose bs00233 is 0 or null, wrapped as {"statue":"success","data":[...]}. A
 * non-empty keyword keeps only rows whose bs00202 followed by bs00203 contains it. The @keyword
 * parameter is always added but is used only then.
 */
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// 可选的物品（未停用），按编号+名称查找
    /// </summary>
    public class goods
    {
        public string ProcessRequest(string context)
        {
            string con = Extensions.getCon(context.Request("projectid") ?? "");
            string sql = "select bs00201,bs00202,bs00203,bs00208,bs00210,bs00211 from sdbs002 where isnull(bs00233,0)=0";
            string keyword = context.Request("keyword") ?? "";
            if (keyword != "")
            {
                sql += " and (bs00202+bs00203) like @keyword";
            }
            return "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(DataHelp.GetDataSet(sql, con, new SqlParameter("@keyword", "%" + keyword + "%"))) + "}";
        }
    }
}
