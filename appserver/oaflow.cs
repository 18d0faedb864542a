/*
 * Runs a workflow to-do and approval module over sdpz043 step rows, with flow headers in sdoa011
 * and names in sdst006. ProcessRequest puts the project's connection string into con and
 * dispatches on btntype to handlers that list, read, finish, delete, reply to, approve or reject
 * steps. Replies and status changes are appended to the text column pz04311 as
 * {[name],[time],[text]}, fragments. Approval and rejection refuse flows whose sdoa011 status is
 * already 1 or 2. Approving the last step marks the source document checked through FormMessage
 * before closing the flow. sendsysinfo records notifications in sdpz029.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Data;
using Newtonsoft.Json;
namespace appserver
{
    public class oaflow 
    {
        /// <summary>
        /// Each btntype value maps to one handler, and unknown values return an empty string.
        /// upstatue, getoadetail and sData are not among the cases. con must be set here before any
        /// handler runs.
        /// </summary>
        public string ProcessRequest(string context)
        {

            string projectId = Extensions.Request(context, "projectid") ?? "";
            con = Extensions.getCon(projectId);


            string btntype = Extensions.Request(context, "btntype");
            switch (btntype.ToString())
            {
                case "getlist"://待办消息
                    return getoalist(context);
                case "checks"://审批通过
                    return checkrightmessage(context);//审批通过
                case "checkf"://审批不通过 
                    return checkNo(context);
                case "read"://标记已阅读 
                    return readmessage(context);
                case "finsh"://标记为完成或者未完成 
                    return finishmessage(context);
                case "detail"://获取详细信息 
                    return getdetail(context);
                case "delthis":
                    return delthis(context);
                case "getmsg"://获取回复数据 
                    return getmsg(context);
                case "sendmsg"://发送回复
                    return sendmsg(context);
                default:
                    break; 
            }
            return "";
        }
        /// <summary>
        /// Doubles single quotes so values can be embedded in quoted SQL literals; null yields an
        /// empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        public string upstatue(string context)
        {
            string keyid = Extensions.Request(context, "keyid").ToString();
            string itype = Extensions.Request(context, "style").ToString();
            string status = Extensions.Request(context, "statue").ToString();
            string updatesql = "";
            // Deletes the step row keyed by keyid and returns the affected row count as text. This
            // is the same statement delthis runs.
            updatesql = @"delete sdpz043  where pz04301='" + EscapeSql(keyid) + "'";
            return DataHelp.ExecuteNonQuery(updatesql, con).ToString();
        }
        public string delthis(string context)
        {
            string keyid = Extensions.Request(context, "keyid").ToString(); 
            string updatesql = @"delete sdpz043  where pz04301='" + EscapeSql(keyid) + "'";
            return DataHelp.ExecuteNonQuery(updatesql, con).ToString();
        }
        public string getmsg(string context)
        {
            string keyid = Extensions.Request(context, "keyid").ToString();
            string sql = "select pz04311=isnull(pz04311,'') from sdpz043 where pz04301='" + EscapeSql(keyid) + "'";  
            // Converts the reply history from pz04311 (empty text when null) with String2Json and
            // wraps it in quotes, so the caller receives a JSON string.
            string json = JsonHelp.String2Json(DataHelp.countUser(sql, con)); 
            return "\"" + json + "\"";
        }
        public string sendmsg(string context)
        {
            string content= Extensions.Request(context, "msgcontent") ?? "";
            string keyid = Extensions.Request(context, "keyid").ToString(); 
            string strmsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            string username = Extensions.Request(context, "username") ?? "";
            
            // Builds one history fragment. For example, username u1 and content ok give
            // {[u1],[time],[ok]},; the trailing comma separates it from the next fragment appended
            // later.
            string reply = "{[" + username+ "],[" + strmsg + "],[" + content + "]},";


            // isnull turns a NULL history into empty text first; without it, NULL concatenated
            // with the reply stays NULL and the first reply would be lost. Returns the updated row
            // count as text.
            string updatediv = "update sdpz043 set pz04311=isnull(pz04311,'')+'" + EscapeSql(reply) + "'  where pz04301='" + EscapeSql(keyid) + "'";
            return DataHelp.ExecuteNonQuery(updatediv, con).ToString(); 
        }
        public string getdetail(string context)
        {
            // Any exception while querying or serializing yields the error object from the catch.
            try
            {
                string keyid = Extensions.Request(context, "keyid").ToString();
                string[] sql = new string[2];
                sql[0] = @"SELECT pz04301,pz04302,pz04303,
                    st00602a=isnull((select top 1 st00602 from sdst006 where st00601 = pz04304),''),
                    pz04305,pz04307,pz04308,
                    st00602b=isnull((select top 1 st00602 from sdst006 where st00601 = pz04309),''),
                    pz04310,pz04312,pz04313,pz04314
                     FROM   dbo.sdpz043";
                sql[0] = sql[0] + " where pz04301='" + EscapeSql(keyid) + "'" ;
                sql[1] = @"SELECT  pz04307,pz04308,pz04314,
        st00602=isnull((select top 1 st00602 from sdst006 where st00601 = pz04304),'') FROM sdpz043";
                // The second query selects every step row that shares this step's pz04313 value,
                // each with the name behind its pz04304.
                sql[1] = sql[1] + " where  pz04313=(SELECT TOP 1 pz04313 FROM sdpz043 WHERE  pz04301='" + EscapeSql(keyid) + "')";
                DataSet ds = DataHelp.getDs(sql, con);
                // Both statements go to getDs, and its tables are read back by the names "0" and
                // "1", matching the array positions, as data and list.
                return "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(ds.Tables["0"]) + ",\"list\":" + JsonHelp.ToJson(ds.Tables["1"]) + "}";

            }
            catch
            {
                return "{\"statue\":\"error\"}";
            }
        }
        public string getoalist(string context)
        {
            try
            {
                string userid = Extensions.Request(context, "userid").ToString();
                string tfrom = Extensions.Request(context, "tfrom").ToString();
                string itype = Extensions.Request(context, "itype").ToString();
                string sql ="";
                
                // itype picks the status group from pz04307/pz04308 combinations: 0 is pending, 1
                // is handled, 2 is finished, and 3 matches any status. The WHERE keyword comes
                // only from this switch, so the and clauses appended below need one of these cases
                // to have run.
                switch (itype) {
                    case "0"://未办理
                        sql += "where (isnull(pz04307,0)=0 or (isnull(pz04307,0)=1 and isnull(pz04308,0)>0)) and not (isnull(pz04308,0)=2 and isnull(pz04314,0)=0 ) ";
                        break;
                    case "1"://已办理
                        sql += "where ((isnull(pz04307,0)>1 and isnull(pz04308,0)<2) or (isnull(pz04307,0)=1 and isnull(pz04308,0)=0)) ";
                        break;
                    case "2"://已完成
                        sql += "where (isnull(pz04307,0)=2 and isnull(pz04308,0)=2) ";
                        break;
                    case "3":
                        sql += "where 1=1 ";
                        break;
                }
                // Keeps rows whose pz04305 text sorts at or after tfrom; the clause is skipped
                // when tfrom is empty.
                if (tfrom != "")
                    sql = sql + " and (isnull(pz04305,'')>='" + EscapeSql(tfrom) + "') ";   
                // Groups 0 to 2 match the user on pz04304; group 3 matches on pz04309 instead.
                if (itype != "3") {
                    sql = sql + " and (isnull(pz04304,'') = '" + EscapeSql(userid) + "')";
                }
                else {
                    sql = sql + " and (isnull(pz04309,'') = '" + EscapeSql(userid) + "')";
                }

                string index = Extensions.Request(context, "index") ?? "";
                string strdetail = "";
                // With an index, returns one page of 10 rows; without one, returns every matching
                // row with the pz04309 name added.
                if (index != "")
                {
                    // index is zero-based. Index 2 gives point 3, so the inner query takes the top
                    // 30 by pz04310 descending and the outer query drops the top 20 keys, leaving
                    // rows 21 to 30. A non-numeric index throws here and is caught below.
                    int point = Convert.ToInt32(index) + 1;
                    // Unlike the unpaged query, the paged query returns all sdpz043 columns and no
                    // st00602b name.
                    strdetail = "select  top 10 * from ( select top " + (point * 10) + " * from sdpz043 "  + sql + @" order by pz04310 desc) as Ntb where pz04301 not in (select top " + (point * 10 - 10) + " pz04301 from sdpz043 " + sql + " order by pz04310 desc) order by pz04310 desc";
                }
                else
                    strdetail = @"select pz04301,pz04302,pz04303,pz04304,pz04305,pz04306,pz04307,pz04308,pz04310,pz04311,pz04312,pz04313,pz04316,
                    st00602b=isnull((select top 1 st00602 from sdst006 where st00601 = pz04309),'') from sdpz043 " + sql + " order by pz04310 desc";

                string json = JsonHelp.ToJson(DataHelp.GetDataSet(strdetail, con));
                return json;
            }
            catch (Exception e)
            {
                // Any exception, including a non-numeric index, yields an empty JSON string.
                return "\"\"";
            }
        }
        /// <summary>
        /// Appends a timestamped entry and a separator line to Log.txt in a fixed folder. OpenWrite
        /// opens an existing file at position 0 without truncating it. The seek to the end is
        /// therefore what makes this append rather than overwrite earlier entries.
        /// </summary>
        public void sData(string str)
        {
            //输入文件名
            string filename = "Log.txt";
            //输出路径

            string sWebRootFolder = @"C://Error//";
            {
                string sFileName;
                //得到绝对路径
                sFileName = sWebRootFolder + filename;
                //声明文件指针
                FileInfo f = new FileInfo(sFileName);
                //以写的形式打开文本
                using (FileStream fs = f.OpenWrite())
                {
                    //得到流指针
                    StreamWriter w = new StreamWriter(fs);
                    //流指针指到文件尾部
                    w.BaseStream.Seek(0, SeekOrigin.End);
                    //写入一行时间文本  
                    w.Write("\n\rLog Entry : ");
                    //写入一行时间文本
                    w.Write("{0} {1} \n\r", DateTime.Now.ToLongTimeString(),
                    DateTime.Now.ToLongDateString());
                    //写入文本
                    w.WriteLine(str);
                    //写分隔线
                    w.Write("------------------------------------\n\r");
                    w.Flush();
                    w.Close();
                }
            }
        }
        public string getoadetail(string context)
        {
            string keyid = Extensions.Request(context, "keyid");
            string sql = "select *,st00602=isnull((select st00602 from sdst006 where st00601=pz04309),'') from sdpz043 where pz04301='" + EscapeSql(keyid) + "'";

            string json = JsonHelp.ToJson(DataHelp.GetDataSet(sql, con));
            return json;
        }
        public string readmessage(string context)
        {
            string keyid = Extensions.Request(context, "keyid"); 
            // Sets pz04307 to 1 to mark the step read. Any affected row counts as success; none
            // returns the permission hint.
            string sql = "update sdpz043 set pz04307=1 where pz04301='" + EscapeSql(keyid) + "'";
            int result = DataHelp.ExecuteNonQuery(sql, con);
            if (result > 0)
            {
                return "\"操作完成\"";
            }
            else
            {
                return "\"操作失败，请检查有无权限\"";
            }
        }

        public string finishmessage(string context)
        {

            string keyid = Extensions.Request(context, "keyid");
            // A missing sta defaults to 2. Values 2, 1 and 3 pick the status text below; any other
            // value leaves that text empty but is still written to pz04307.
            string status = Extensions.Request(context, "sta")??"2";
            string replymsg = "";
            string strmsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            string userid = Extensions.Request(context, "userid") ?? "";
            string username = Extensions.Request(context, "username") ?? "";
            string reasion= Extensions.Request(context, "remsg") ?? "";
            string strname = "";
            // When only the user id is sent, the display name is looked up in sdst006.
            if (userid != "" && username =="") {
                username = DataHelp.countUser("select top 1 st00602 from sdst006 where st00601='" + EscapeSql(userid) + "'");  
            }
            string uname = "系统消息";
            if (status == "2") { 
                strname = "任务变更成：已完成";

            } else if (status == "1")
            {

                strname = "任务变更成：未完成";

            }
            else if (status == "3")
            {

                strname = "任务变更成：已终止";
            }
            if (username != "")
            {
                strname = strname + "(" + username + ")";
            }

            // The status change is logged under the fixed system label in uname, and a non-empty
            // remsg adds a second fragment under the user's name. For example, sta 3 with username
            // u1 and remsg x gives two fragments, the first ending in (u1).
            replymsg = "{[" + uname + "],[" + strmsg + "],[" + strname + "]},";
            if (reasion != "")
            {
                replymsg = replymsg + "{[" + username + "],[" + strmsg + "],[" + reasion + "]},";

            }
            // One statement writes the status into pz04307 and appends both fragments to the
            // history.
            string sql = "update sdpz043 set pz04307='" + EscapeSql(status) + "',pz04311=isnull(pz04311,'')+'" + EscapeSql(replymsg) + "' where pz04301='" + EscapeSql(keyid) + "'";

            int result = DataHelp.ExecuteNonQuery(sql, con);
            // Runs whether or not the update matched a row; the insert inside sendsysinfo is
            // limited to this keyid.
            sendsysinfo(keyid);//发送系统消息
            if (result > 0)
            {

                return "\"操作完成\"";
           
            }
            else
            {
                return "\"操作失败，请检查有无权限\"";
            }
        }

        /// <summary>
        /// Approves one step. When pz04316 is sent, the flow key, the pz04312 value handed to
        /// FormMessage and the document key pz04313 come from the request; otherwise they come from
        /// the stored step row. After the flow status check, the step's position among the flow's
        /// steps decides whether the flow passes on or completes.
        /// </summary>
        public string checkrightmessage(string context)
        {

            string keyid = Extensions.Request(context, "keyid").ToString();
            string keyfield = Extensions.Request(context, "pz04316")??"";

            string pz04312 = "";
            string pz04313 = "";
            if (keyfield == "")
            { 

                 // Rows[0] assumes the keyid row exists; its three columns replace the request
                 // values.
                 DataTable statupdt = DataHelp.GetDataSet("select pz04312,pz04313,pz04316 from sdpz043 where pz04301='" + EscapeSql(keyid) + "'", con);
                 keyfield = statupdt.Rows[0]["pz04316"].ToString();
                 pz04312 = statupdt.Rows[0]["pz04312"].ToString();
                 pz04313 = statupdt.Rows[0]["pz04313"].ToString();

            }
            else
            {
                pz04312 = Extensions.Request(context, "pz04312").ToString();
                pz04313 = Extensions.Request(context, "pz04313").ToString();
            }


            string userid = Extensions.Request(context, "userid").ToString();
            // The login name given to FormMessage is fixed; only the user id comes from the
            // request.
            string username = "admin";
            string reasion = Extensions.Request(context, "msgcontent") ?? "";
            if (reasion != "")
            {
                reasion = " 备注:" + reasion;
            }
            string strmsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // uname defaults to a system label when no username is sent. It heads the approval
            // fragment, which also carries any remark.
            string uname = Extensions.Request(context, "username") ?? "系统信息";
            string replymsg = "{[" + uname + "],[" + strmsg + "],[审批通过 " + reasion + "]},";


            //判定该工作流状态，如果已经处理则不处理
            DataTable statusdt = DataHelp.GetDataSet("select * from sdoa011 where oa01101='" + EscapeSql(keyfield) + "'", con);
            // sdoa011 holds the flow header keyed by pz04316; with no header row, nothing is
            // approved.
            if (statusdt == null || statusdt.Rows.Count == 0)
            {
                return "\"审批失败，当前审批流程的状态已经不需要审批\""; 


            }
            else
            {
                // Status 1 and status 2 both return early without changing data. checkNo sets 2,
                // and the completion path below sets 1.
                if (DataHelp.FormatToInt(statusdt.Rows[0]["oa01108"]) == 1)
                {
                    return "\"审批流程已经完成，不需要再审批\""; 
                }
                else if (DataHelp.FormatToInt(statusdt.Rows[0]["oa01108"]) == 2)
                {
                    return "\"审批流程已经停止，不需要再审批\"";
                }
            }

            //逻辑判定 

            //的流程状态
            //1.确定该单据是否是已经最后一次审批
            //2.如果是最后一次审批，当前审批完成则审批到此为止  
            //3。如果不是最后一次审批，则继续走流程
            //检查是否是最后一个
            DataTable dtpz043 = DataHelp.GetDataSet("select * from sdpz043 where pz04316='" + EscapeSql(keyfield) + "' and isnull(pz04308,0)=2 order by len(isnull(pz04315,0)),isnull(pz04315,0)", con);
            // The query keeps this flow's steps whose pz04308 is 2 and orders them by pz04315
            // length, then value, so numeric text sorts numerically: 9 comes before 10.
            if (dtpz043 == null)
            {
                return "\"审批错误\"";
            }
            // pos becomes the current step's index in that order, or stays -1 if keyid is not
            // among those rows.
            int pos = -1;
            for (int i = 0; i < dtpz043.Rows.Count; i++)
            {
                if (DataHelp.FormatToString(dtpz043.Rows[i]["pz04301"]) == keyid)
                {
                    pos = i;
                    break;
                }
            }
            // The last step, or a step outside the ordered list, completes the flow. For example,
            // with three steps and keyid second, pos is 1 and the else branch hands over to the
            // third.
            if (pos == dtpz043.Rows.Count - 1 || pos < 0)
            {
                //完成审时   
                string finishsql = "update sdpz043 set pz04314=2,pz04307=2,pz04311=isnull(pz04311,'')+'" + EscapeSql(replymsg) + "' where pz04301='" + EscapeSql(keyid) + "'" +
                " update sdoa011 set oa01108=1 where oa01101='" + EscapeSql(keyfield) + "'";


                Global1 global1 = new Global1();
                global1.LoginUserID = global1.UserID = userid;
                global1.LoginUserName = username;
                global1.ConnectionString = con;

                FormMessage fc = new FormMessage(global1, pz04312, false, true);

                // Loads the document whose key field equals pz04313. Anything other than exactly
                // one row stops here without touching the flow.
                fc.GetDTMaster(fc.KeyField + "='" + EscapeSql(pz04313) + "'");

                if (fc.DTMaster == null || fc.DTMaster.Rows.Count != 1)
                {
                    return "\"无法获取要审核的单据\""; 
                }
                // An empty CheckField means the document has no check column, so only the flow is
                // closed.
                if (fc.CheckField != "")
                {//确认单据
                    fc.LockMaster = fc.DTMaster.Rows[0];

                    // A document that is already checked just closes the flow and reports that.
                    if (DataHelp.FormatToInt(fc.LockMaster[fc.CheckField]) == 1)
                    {
                        DataHelp.ExecuteNonQuery(finishsql, con);
                        return "\"该单据已审核\"";
                    }
                    // Marks the document checked with today's date and the approving user, then
                    // saves it.
                    fc.LockMaster[fc.CheckField] = "1";
                    fc.LockMaster[fc.CheckDateField] = DateTime.Now.ToString("yyyy-MM-dd");
                    fc.LockMaster[fc.CheckManField] = global1 == null ? "" : global1.UserID;
                    // On a failed save, the in-memory fields are reset and finishsql is skipped,
                    // so the flow stays open for another attempt.
                    if (!fc.DTMasterUpdate())
                    {
                        fc.LockMaster[fc.CheckField] = "0";
                        fc.LockMaster[fc.CheckDateField] = "";
                        fc.LockMaster[fc.CheckManField] = "";
                        return "\"审批失败\"";
                    }
                }
                //单据保存成功后流程才算完成
                DataHelp.ExecuteNonQuery(finishsql, con);

            }
            else if (pos >= 0)
            {
                // Here pos is below the last index, so pos + 1 is valid; that row becomes the
                // active step through pz04314 = 1.
                string nkey = DataHelp.FormatToString(dtpz043.Rows[pos + 1]["pz04301"]);
                string updatesql = "update sdpz043 set pz04314=2,pz04307=2,pz04311=isnull(pz04311,'')+'" + EscapeSql(replymsg) + "' where pz04301='" + EscapeSql(keyid) + "' " +
                      " update sdpz043 set pz04314=1 where pz04301='" + EscapeSql(nkey) + "' ";

                DataHelp.ExecuteNonQuery(updatesql, con);


                // Only this branch sends a notification; the completion path returns without one.
                sendsysinfo(keyid);//发送系统消息

            }

            return "\"审批完成\""; 
        }
        /// <summary>
        /// Writes one sdpz029 message for each sdpz043 row keyed by keyid, addressed to pz04309 and
        /// sent by pz04304, describing the status from pz04308, pz04307 and pz04314. The INSERT has
        /// no column list, so the SELECT must match sdpz029's column order. The EXISTS clause
        /// inserts only when an sdoa012 row for the same flow (pz04316) and step (pz04315) meets
        /// the flag condition.
        /// </summary>
        public void sendsysinfo(string keyid)
        {
            string sqlSys = @"INSERT INTO   sdpz029  
SELECT  NEWID(),pz04309,Convert(VARCHAR(20),GetDate(),20),
'我已经完成了 流程:['+pz04302+'],状态更新为:'+
 CASE  WHEN pz04308=0 THEN '已阅读' 
       WHEN (pz04308=2 AND pz04314=2 ) THEN '审核通过'
       WHEN (pz04308=2 AND pz04314=3 ) THEN '审核拒绝'
       WHEN (pz04308=1 AND pz04307=1 ) THEN '审核通过'
        WHEN (pz04308=1 AND pz04307=2 ) THEN '已完成'
         WHEN (pz04308=1 AND pz04307=2 ) THEN '未完成' 
         ELSE  ''   END
+'','员工['+ISNULL((SELECT TOP 1 st00602 FROM sdst006 WHERE  st00601=pz04304),pz04304)+'],在'+pz04305+',将流程['+pz04302+']已经修改',0,pz04304,Convert(VARCHAR(10),GetDate(),120),
'19943',pz04301,1,Convert(Datetime,GetDate(),2),pz04301,Convert(VARCHAR(20),GetDate(),20)   from  sdpz043 
WHERE  EXISTS (SELECT oa01201 FROM sdoa012 WHERE ((oa01213=0 AND oa01211=0) OR (oa01213<>0 AND oa01212=0)) " +
"  AND oa01202=pz04316  AND  oa01204=pz04315 )";

            sqlSys = sqlSys + " and  pz04301='" + EscapeSql(keyid) + "'";
            DataHelp.ExecuteNonQuery(sqlSys, con);
        }
        /// <summary>
        /// Rejects one step, resolving pz04316 the same way as checkrightmessage and applying the
        /// same flow status check.
        /// </summary>
        public string checkNo(string context)
        {  
            string keyid = Extensions.Request(context, "keyid").ToString();
            string keyfield = Extensions.Request(context, "pz04316").ToString() ;

            string pz04312 = "";
            string pz04313 = ""; 
            if (keyfield == "")
            { 

                DataTable statupdt = DataHelp.GetDataSet("select pz04312,pz04313,pz04316 from sdpz043 where pz04301='" + EscapeSql(keyid) + "'", con);
                keyfield = statupdt.Rows[0]["pz04316"].ToString();
                pz04312 = statupdt.Rows[0]["pz04312"].ToString();
                pz04313 = statupdt.Rows[0]["pz04313"].ToString();

            }
            else
            {
                pz04312 = Extensions.Request(context, "pz04312").ToString();
                pz04313 = Extensions.Request(context, "pz04313").ToString();
            }
            string reasion = Extensions.Request(context, "msgcontent") ?? "";
            string strmsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (reasion != "")
            {
                reasion = " 备注:" + reasion;
            }
            string uname = Extensions.Request(context, "username") ?? "系统信息";
            string replymsg = "{[" + uname + "],[" + strmsg + "],[审批拒绝 " + reasion + "]},";
            
            //判定该工作流状态，如果已经处理则不处理
            DataTable statusdt = DataHelp.GetDataSet("select * from sdoa011 where oa01101='" + EscapeSql(keyfield) + "'", con);
            if (statusdt == null || statusdt.Rows.Count == 0)
            { 
                return "\"审批失败，当前审批流程的状态已经不需要审批\"";
                

            }
            else
            {
                if (DataHelp.FormatToInt(statusdt.Rows[0]["oa01108"]) == 1)
                {
                    return "\"审批流程已经完成，不需要再审批\""; 
                }
                else if (DataHelp.FormatToInt(statusdt.Rows[0]["oa01108"]) == 2)
                {
           
                    return "\"审批流程已经停止，不需要再审批\"";
                }
            }  
            //审批拒绝话，则审批被终止
            string updatesql = "update sdpz043 set pz04307=2,pz04314=3,pz04311=isnull(pz04311,'')+'" + EscapeSql(replymsg) + "' where pz04301='" + EscapeSql(keyid) + "' " +
                 " update sdoa011 set oa01108=2 where oa01101='" + EscapeSql(statusdt.Rows[0]["oa01101"].ToString()) + "'";

            // One batch marks the step rejected (pz04314 3, pz04307 2) with the history fragment
            // and sets the flow header to 2. Later approve and reject calls refuse that status.
            DataHelp.ExecuteNonQuery(updatesql, con);

            //发送消息
            sendsysinfo(keyid);//发送系统消息

            return "\"操作成功\"";
        }
        
        public bool IsReusable
        {
            get
            {
                return false;
            }
        } 
        /// <summary>
        /// Holds the connection string set per project in ProcessRequest; it is empty until then.
        /// </summary>
        private string con = "";
    }
}
