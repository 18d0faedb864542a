/*
 * Reads and writes mail-style messages in table sdpz029 for one project. ProcessRequest resolves
 * the project's connection string into con and routes on the type field. The routes list received
 * or sent messages, load one message, or insert a new one. Each handler builds SQL text with
 * EscapeSql around request values and runs it on con through DataHelp. Each returns JSON or a
 * quoted message string. Every handler reads con, so ProcessRequest has to run first.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
namespace appserver
{
    public class maillist  
    {
        /// <summary>
        /// A type that matches no case falls through to an empty string. con is reassigned on every
        /// call, so the instance follows the project named by the latest request.
        /// </summary>
        public string ProcessRequest(string context)
        {

            string projectId = Extensions.Request(context, "projectid") ?? "";
            con = Extensions.getCon(projectId);
            string type = Extensions.Request(context, "type").ToString();
           
            switch (type) {
                case "recive":
                    return getrelist(context);
                case "detail":
                    return getdetail(context);
                case "send":
                    return getselist(context);
                case "add":
                    return addems(context);
                default:
                    break;
            }
            return "";
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; O'Neil
        /// becomes O''Neil, and null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        public string addems(string contetx)
        {
            string sender = Extensions.Request(contetx, "userid").ToString();
            string strtime = DateTime.Now.ToString("yyyy-MM-dd");
            string writeto = Extensions.Request(contetx, "recives").ToString();
            string title = Extensions.Request(contetx, "msgtitle").ToString();
            string content = Extensions.Request(contetx, "msgcontent").ToString();

            string sql = "insert into sdpz029 (pz02901,pz02902,pz02903,pz02904,pz02905,pz02906,pz02907,pz02908,pz02911,pz02914)";
            sql = sql + " values('" + Guid.NewGuid().ToString() + "','" + EscapeSql(writeto) + "','" + strtime + "','" + EscapeSql(title) + "','" + EscapeSql(content) + "',0,'" + EscapeSql(sender) + "','" + strtime + "',1,'" + strtime + "')";
            int result = DataHelp.ExecuteNonQuery(sql, con);
            // Only exactly one inserted row counts as success; zero or any other count returns the
            // failure text.
            if (result == 1)
            {
                return "\"发送成功\"";
            }
            else
            {
                return "\"发送失败\"";
            }
        }
        public string getrelist(string contetx)
        {
            string userid = Extensions.Request(contetx, "userid").ToString();
            string stime = Extensions.Request(contetx, "stime")??"";
            string etime =Extensions.Request(contetx, "etime") ?? "";
             
            // Takes up to 30 rows addressed to userid through pz02902 and skips rows whose pz02906
            // is 3, with null counted as 0. The sender id in pz02907 is replaced by its sdst006
            // name, or by empty text when there is none.
            string strdetail ="select top 30 pz02901,pz02904,pz02907=isnull((select top 1 st00602 from sdst006 where st00601=pz02907),''),pz02906 from sdpz029 where  pz02902='" + EscapeSql(userid) + "' and isnull(pz02906,0)<>3  ";
            // The filter is added only when stime is given. AND binds before OR, so a row passes
            // if its date text lies in [stime, etime) or starts with etime. Rows dated exactly
            // etime, which the strict comparison drops, are therefore kept.
            if (stime != "")
                strdetail = strdetail + " and (pz02903>='" + EscapeSql(stime) + "' and pz02903<'" + EscapeSql(etime) + "' or pz02903 like '" + EscapeSql(etime) + "%') "; 

            string json = JsonHelp.ToJsonN(DataHelp.GetDataSet(strdetail, con));
            return json;
        }
        public string getdetail(string contetx)
        {
            string keyid = Extensions.Request(contetx, "keyid").ToString();

            string sql = "select pz02901,pz02902,pz02903,pz02904,pz02905,pz02906,pz02907,pz02911,senduser=isnull((select top 1 st00602 from sdst006 where st00601=pz02907),''),reuser=isnull((select top 1 st00602 from sdst006 where st00601=pz02902),'') from sdpz029 where pz02901='" + EscapeSql(keyid) + "'";

            string json = JsonHelp.ToJson(DataHelp.GetDataSet(sql, con));
            return json;
        }
        public string getselist(string contetx)
        {
            string userid = Extensions.Request(contetx, "userid").ToString();
            string stime = Extensions.Request(contetx, "stime") ?? "";
            string etime = Extensions.Request(contetx, "etime") ?? "";

            // Mirrors getrelist from the sender side: it filters on pz02907, resolves the
            // recipient name instead, and applies no pz02906 exclusion.
            string strdetail = "select top 30 pz02901,pz02904,pz02902=isnull((select top 1 st00602 from sdst006 where st00601=pz02902),''),pz02906 from sdpz029 where  pz02907='" + EscapeSql(userid) + "'   ";
            if (stime != "")
                strdetail = strdetail + " and (pz02903>='" + EscapeSql(stime) + "' and pz02903<'" + EscapeSql(etime) + "' or pz02903 like '" + EscapeSql(etime) + "%') "; 

            string json = JsonHelp.ToJsonN(DataHelp.GetDataSet(strdetail, con));
            return json;
        }
        


        public bool IsReusable
        {
            get
            {
                return false;
            }
        } 
        private string con = "";
    }
}
