/*
 * Static helpers used by the request handlers: reading connection strings and project entries out
 * of XML text, escaping values and adding per-form clauses to SQL text, making random strings and
 * GUIDs, fetching a user's rights string for a form, appending to a log file, and approving one
 * record through FormMessage. The only state they share is a single Random instance. Each XML
 * reader parses its argument afresh and catches parse errors, returning an empty string or the
 * list built so far. getPow and checkfunction reach the database through the connection string
 * passed in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.Common;

namespace appserver
{
    public static class FunctionHelp
    {
          
        /// <summary>
        /// Parses the argument as XML markup (it is assigned to InnerXml, not opened as a file) and
        /// returns the connStr text of the first NewPage element, at any depth, whose ID child
        /// equals Id. No match gives an empty string, and so do malformed markup and a matching
        /// node with no connStr child, both through the catch.
        /// </summary>
        public static string getConByIdByXml(string filename, string Id)
        {
            string val = "";
            XmlDocument XmlDoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the markup are not fetched
            // while parsing.
            XmlDoc.XmlResolver = null;
            try
            {
                XmlDoc.InnerXml = filename;
                XmlNodeList XmlNodes = XmlDoc.SelectNodes("//NewPage");
                if (XmlNodes != null)
                {
                    foreach (XmlNode node in XmlNodes)
                    {
                        // A NewPage with no ID child yields null here and is skipped, unless Id
                        // itself is null.
                        if (Id == node.SelectSingleNode("ID")?.InnerText)
                        {
                            val = node.SelectSingleNode("connStr").InnerText;
                            // Stops at the first match, so later NewPage elements with the same ID
                            // are ignored.
                            break;
                        }
                    }

                }
            }
            catch (Exception)
            {
                val = "";
            }
            return val;
        }
        /// <summary>
        /// Same parsing, but picks the NewPage by its zero-based position in document order. An
        /// index outside the list gives a null node, and dereferencing it lands in the catch, so
        /// the result is an empty string.
        /// </summary>
        public static string getConByIdByXml(string filename, int Nums)
        {
            string val = "";
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            try
            {  

                XmlDoc.InnerXml = filename;
                XmlNodeList XmlNodes = XmlDoc.SelectNodes("//NewPage");
                if (XmlNodes != null)
                {
                        val = XmlNodes[Nums].SelectSingleNode("connStr").InnerText;
                    
                }
            }
            catch (Exception)
            {
                val = "";
            }
            return val;
        }
        /// <summary>
        /// Builds one proXml per NewPage element by copying six child texts. Each NewPage must have
        /// ID, number, name, connStr, onlinetype and hostname. The first node lacking one throws,
        /// the message goes to the console, and the list comes back holding only the entries read
        /// before that node. Malformed markup gives an empty list.
        /// </summary>
        public static List<proXml> getXmlAll(string val)
        {
            List<proXml> list = new List<proXml>();
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            try
            {
                XmlDoc.InnerXml = val;
                XmlNodeList XmlNodes = XmlDoc.SelectNodes("//NewPage");
                if (XmlNodes != null)
                {
                    foreach (XmlNode node in XmlNodes)
                    {
                        proXml pro = new proXml();
                        pro.ID = node.SelectSingleNode("ID").InnerText;
                        pro.number = node.SelectSingleNode("number").InnerText;
                        pro.name = node.SelectSingleNode("name").InnerText;
                        pro.connStr = node.SelectSingleNode("connStr").InnerText;
                        pro.onlinetype = node.SelectSingleNode("onlinetype").InnerText;
                        pro.hostname = node.SelectSingleNode("hostname").InnerText;
                        list.Add(pro);
                    }
                }
                else
                {
                    Console.WriteLine("the node  is not existed");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return list;
        }
        /// <summary>
        /// Splits on commas with no trimming: "a, b" gives "a" and " b", an empty string gives one
        /// empty element, and null throws.
        /// </summary>
        public static string[] strToArry(string str)
        {
            return str.Split(',');
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. Null is returned as null, which string concatenation by callers
        /// turns into empty text.
        /// </summary>
        public static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
  
        /// <summary>
        /// Adjusts SQL text for a form ID. One form replaces the text outright and another trims
        /// its start. Most append a GROUP BY or an AND filter on the user's ID, so the incoming
        /// text must already end at a point where that clause can follow. Unknown form IDs return
        /// the text unchanged, with null turned into an empty string.
        /// </summary>
        public static string sqlUp(string sql, string formId, string uid)
        {
            switch (formId)
            {
                //库存查询（子仓库）
                case "12001": sql = @"select #a.*,parentname=isnull((select bs00102 from sdbs001 where bs00101=#a.bs00103),'') from (select * from sdbs001 )#a";

                    break;

                //进销存
                case "1200204":
                    sql += " group by #2.bs00201,#2.bs00202,#2.bs00203,#2.bs00204,#2.bs00205,#2.bs00206,#2.bs00207,#2.bs00208,#2.bs00209,#2.bs00210 ";
                    break;
                //收发明细账
                case "1200206":
                    sql += " group by #1.bs00201,#1.bs00210,#1.bs00203,#1.bs00202,#1.bs00205,#1.st00901,#1.st00901,#1.st00902,#1.bs01601,#1.st00903 ";
                    break;
                //收发流水账
                case "1200213":
                    sql += " group by #1.st00901,#1.st00902,#1.st00903 ";
                    break;
                //采购对账
                case "1200207":
                    sql += " group by #1.st00601,#1.st00602,#1.st00603 ";
                    break;
                //销售对账
                case "1200214":
                    sql += " group by #a.st00901,#a.st00902,#a.st00903 ";
                    break;
                //库存成品产品成本查询
                case "1200205":
                    sql += " group by StuffReport.bs00304,StuffReport.StuffID,StuffReport.bs00304,StuffReport.bs00304,sdbs002.bs00202,sdbs002.bs00203,StuffReport.StuffID ";
                    break;
                //物料库存查询
                case "1200203":
                    sql += " group by  sdbs002.bs00202,sdbs002.bs00203,sdbs002.bs00204,sdbs002.bs00205,sdbs002.bs00206,sdbs002.bs00207,StuffReport.StuffID";
                    break;
                //看板
                case "1200907":
                    // Drops the first 40 characters. Text shorter than 40 characters makes
                    // Substring throw ArgumentOutOfRangeException.
                    sql = sql.Substring(40, sql.Length - 40);
                    break;
                //客户信用评价
                case "00126":
                    // Qualifies every asterisk in the text with sdst026, not only the one in the
                    // select list.
                    sql = sql.Replace("*", "sdst026.*");
                    break;
                //待办任务查看身份
                case "19929":
                    // The admin login gets no extra filter. Every other user is limited to rows
                    // where pz02902 or pz02907 equals its ID.
                    if (uid != "admin")
                    { sql += "  and (pz02902='" + uid + "' or pz02907='" + uid + "')"; } break;
                //客户来访管理查询身份
                case "19930":
                    sql += "  and pz03010='" + uid + "'"; break;
                //工作联系单查询身份
               case "19938":
                    sql += "  and pz03802='" + uid + "'"; break;
                //办公用品领取申请单(对应操作员；部分属性可查询，不可修改)
                case "13104":
                    sql += "  and oa00311='" + uid + "'"; break;
                //办公用品领取申请单发放(领用人)(对应领用人；全部不可查询修改)
                case "13103":
                    sql += "  and oa00311='" + uid + "'"; break;
                // The appending cases need no null check, because string concatenation also treats
                // a null sql as empty.
                default: sql = sql??""; break;
            }

            return sql;
        }

        /// <summary>
        /// One generator for the whole process, so calls made in quick succession do not start from
        /// the same time-based seed.
        /// </summary>
        private static readonly Random m_rnd = new Random();
        /// <summary>
        /// Draws codes 48 to 121 (the upper bound of Next is exclusive) and redraws while the code
        /// is 58–64 or 91–96. The result is therefore an ASCII digit, an uppercase letter, or a
        /// lowercase letter up to y.
        /// </summary>
        private static char getRandomChar()
        {
            int rint = m_rnd.Next(48, 122);
            while ((rint <= 57 && rint >= 65) || (rint > 90 && rint < 97) || rint == 58 || rint == 59 || rint == 60 || rint == 61 || rint == 62 || rint == 63 || rint == 64)
                rint = m_rnd.Next(48, 122);
            return (char)rint;
        }
        /// <summary>
        /// Returns a new GUID in the default 36-character hyphenated form; the handlers use it as
        /// row keys.
        /// </summary>
        public static string getRandomStrByTime()
        {
            return Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Builds a string of length characters from getRandomChar. Zero gives an empty string, and
        /// a negative length throws from the StringBuilder constructor.
        /// </summary>
        public static string getRandomString(int length)
        {
            StringBuilder r = new StringBuilder(length);
            //设置随机值生成范围
            for (int i = 0; i < length; i++)
            {
                r.Append(getRandomChar());
            }
            return r.ToString();
        }

        /// <summary>
        /// Returns the concatenated pz02504 rights values granted to logId for formId, or an empty
        /// string when nothing matches. The admin login returns at once without touching the
        /// database.
        /// </summary>
        public static string getPow(string formId, string logId,string con)
        {
            if (logId == "admin")
            {
                return "1234567";   // admin 拥有所有权限
            }

            // The inner query takes only one sdpz017 row (TOP 1 with no ORDER BY) among those with
            // pz01707=0 whose pz01704 is one of the sdpz001 keys for this form. Both arguments are
            // quote-escaped with SqlText before being formatted in.
            string sql = String.Format(@"select pz02504 from sdpz025 WHERE pz02503=(
                        SELECT TOP 1 pz01701 from sdpz017 WHERE pz01704 IN(SELECT pz00101 FROM dbo.sdpz001 WHERE pz00102='{0}') AND pz01707=0
                        ) and pz02502='{1}'", SqlText(formId), SqlText(logId));
            DataTable dt = DataHelp.GetDataSet(sql,con);
            string rightFunstr = "";
            foreach (DataRow dr in dt.Rows)
            {
                // Values are joined in the order the rows come back; for example, rows "12" and
                // "5" give "125".
                rightFunstr += dr["pz02504"].ToString();
            }
            return rightFunstr;
        }
        /// <summary>
        /// Appends an exception entry to Log.txt in the parent of the application start-up folder,
        /// creating the file first if needed. Above 2 MB (2,097,152 bytes) the file is renamed with
        /// a timestamp suffix. The FileInfo still points at the old path, so OpenWrite then creates
        /// a fresh Log.txt and this entry starts the new file.
        /// </summary>
        public static void WriteErorrLog(Exception ex)//错误日志
        {
            string Path = Directory.GetParent(Application.StartupPath).FullName;
            string logFile = Path + "\\\\Log.txt";
            //创建日志文件组 
            FileInfo EditoLog = new FileInfo(logFile);
            if (!EditoLog.Exists)
            {
                FileStream fs = File.Create(logFile);
                fs.Close();
                // Re-created because the earlier instance cached the file as absent, and its
                // Length would throw.
                EditoLog = new FileInfo(logFile);
            }
            if (EditoLog.Length > 1024 * 1024 * 2)
            {
                File.Move(logFile, Path + "\\Log" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
            }
            //写入错误日志
            using (FileStream fileStream = EditoLog.OpenWrite())
            {
                StreamWriter w = new StreamWriter(fileStream);
                // OpenWrite starts at offset zero, so seeking to the end turns the write into an
                // append.
                w.BaseStream.Seek(0, SeekOrigin.End);
                w.Write("\n\rLog Entry : ");
                w.Write("{0} {1} \n\r", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                w.WriteLine(ex.Message);
                w.WriteLine("异常信息：" + ex.ToString());
                w.Write("------------------------------------\n\r");
                w.Flush();
                w.Close();
            }
        }
        /// <summary>
        /// Writes the given text as an entry in the same Log.txt, without the create step or the
        /// size check. OpenWrite opens or creates the file, so a missing log is still created, but
        /// this overload never renames the file.
        /// </summary>
        public static void WriteErorrLog(string str)//错误日志
        {
            string Path = Directory.GetParent(Application.StartupPath).FullName;
            string logFile = Path + "\\\\Log.txt";
            //创建日志文件组 
            FileInfo EditoLog = new FileInfo(logFile);

            //写入错误日志
            using (FileStream fileStream = EditoLog.OpenWrite())
            {
                StreamWriter w = new StreamWriter(fileStream);
                w.BaseStream.Seek(0, SeekOrigin.End);
                w.Write("\n\rLog Entry : ");
                w.Write("{0} {1} \n\r", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                w.WriteLine(str);
                w.Write("------------------------------------\n\r");
                w.Flush();
                w.Close();
            }
        }
        /// <summary>
        /// Approves the record of form formid whose key field equals keyid, acting as uid over
        /// connection con. Returns an empty string on success. Otherwise it returns a message: the
        /// record is missing or not unique, it is already approved, the form has no check field, or
        /// the save failed.
        /// </summary>
        public static string checkfunction(string uid,string formid,string keyid,string con)
        {
            Global1 gLoginfo = new Global1();  //全局属性
            gLoginfo.LoginUserID = gLoginfo.UserID = uid;
            gLoginfo.LoginUserName = "";
            gLoginfo.ConnectionString = con;
            FormMessage fm = new FormMessage(gLoginfo, formid, false, true);
            // Loads master rows with a filter built from KeyField and the escaped key; anything
            // other than exactly one row is reported as not found.
            fm.GetDTMaster(fm.KeyField + "='" + SqlText(keyid) + "'");
            if (fm.DTMaster == null || fm.DTMaster.Rows.Count != 1)
            {
                return "无法获取要审核的单据";
            }
            else
            {
                if (fm.CheckField != "")
                {
                    fm.LockMaster = fm.DTMaster.Rows[0];
                    // Only a stored check value of 1 counts as already approved; any other value
                    // goes on to approval.
                    if (DataHelp.FormatToInt(fm.LockMaster[fm.CheckField]) == 1)
                    {
                        return "该单据已审核";
                    }
                    else
                    {
                        fm.LockMaster[fm.CheckField] = "1";
                        fm.LockMaster[fm.CheckDateField] = DateTime.Now.ToString("yyyy-MM-dd");
                        fm.LockMaster[fm.CheckManField] = gLoginfo == null ? "" : gLoginfo.UserID;
                        // When the save fails, the flag, date and approver are set back to
                        // unapproved values in the loaded row before the failure is reported.
                        if (!fm.DTMasterUpdate())
                        {
                            fm.LockMaster[fm.CheckField] = "0";
                            fm.LockMaster[fm.CheckDateField] = "";
                            fm.LockMaster[fm.CheckManField] = "";
                            return "审核失败";
                        }
                        else
                        return "";
                    }
                }
                else
                {
                    return "审核失败";
                }

            }

        }

    }
}
