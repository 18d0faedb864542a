/*
 * Returns st00601 and st00602 of every sdst006 row as JSON objects, or [] if the query fails.
 */
namespace appserver
{
    /// <summary>
    /// 可发送的员工列表
    /// </summary>
    public class userlist
    {
        public string ProcessRequest(string context)
        {
            string con = Extensions.getCon(context.Request("projectid") ?? "");
            return JsonHelp.ToJson(DataHelp.GetDataSet("select st00601,st00602 from sdst006", con));
        }
    }
}
