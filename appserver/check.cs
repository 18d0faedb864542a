/*
 * Audits and unaudits form records and lists the forms that can be audited. ProcessRequest sets
 * Connection from the project id, then picks a method by btntype. upStatue handles a
 * comma-separated batch of keys through FormMessage, via checkfunction and checkfunctionS.
 * UpStatue1 toggles one record and writes its status columns directly after a permission check in
 * isUpOk. All results are JSON strings; for the two helper methods, an empty quoted string means
 * success and any other text is a message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace appserver
{
    public class check 
    {
        /// <summary>
        /// Set by ProcessRequest before a dispatched method runs; every query here uses it.
        /// </summary>
        public String Connection = "";

        private static string Esc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string ProcessRequest(string context)
        {
            String projectid = Extensions.Request(context, "projectid") == null ? "" : Extensions.Request(context, "projectid");
            Connection = Extensions.getCon(projectid); 
            string btntype = Extensions.Request(context, "btntype");
            // "getData" is also served by getTreeList; an unrecognized btntype returns an empty
            // string.
            if (btntype == "getTreeList")
            {
                return this.getTreeList(context);
            }
            else if (btntype == "upStatue")
            {
                return this.upStatue(context);
            }
            else if (btntype == "UpStatue1")
            {
                return this.UpStatue1(context);
            }
            else if (btntype == "getData")
            {
                return this.getTreeList(context);
            }
            else
            {
                return "";
            }
          
        }


        /// <summary>
        /// Returns whether user uid holds permission number num on form fId. An empty uid is
        /// refused and "admin" always passes. Any other user passes when sdpz025 has a row with
        /// that user, num, and the pz01703 value that sdpz017 gives for the form's pz00101.
        /// </summary>
        public bool isUpOk(String fId,String num,String uid)
        {
             if(uid == "")
            {
                return false;
            }else  if(uid=="admin")
            {
                return true;
            }else{

               String sql="select  count(1) from sdpz025 where pz02502='"+uid+"' and pz02503=(select top 1 pz01703 from sdpz017 where pz01704=(select top 1  pz00101 from sdpz001 where pz00102='"+fId+"')) and pz02504='"+num+"'";
                
               return  Convert.ToInt32(DataHelp.countUser(sql, Connection))>0;
            }
            
           
        }
        
        public string UpStatue1(string context)
         {

             //CanNeedToCheck
             String canNeedCheck = DataHelp.countUser("select top 1 pa00103 from sdpa001 where pa00107='CanNeedToCheck'", Connection);
             // Manual audit requires the CanNeedToCheck setting to be "1"; otherwise the method
             // returns a message saying that under automatic audit no audit or unaudit is needed.
             if (canNeedCheck != "1")
                 return "自动审核的情况下，不需要做审核/反审核操作";
           
            string FormID = Extensions.Request(context, "formid").ToString();
            string KeyID = Extensions.Request(context, "keyId");
            // Form metadata as used below: pz00112 is the table, pz00127 the status column,
            // pz00128 the auditor column, pz00140 the date column and pz00147 the key column.
            string sql = "select pz00112,pz00127,pz00128,pz00140,pz00147 from sdpz001 where pz00102='" + Esc(FormID) + "'";
            DataTable dt = DataHelp.GetDataSet(sql, Connection);
            String ccs = "select top 1 " + dt.Rows[0]["pz00127"] + "  from  " + dt.Rows[0]["pz00112"] + " where " + dt.Rows[0]["pz00147"] + " ='" + Esc(KeyID) + "'";
            String statues = DataHelp.countUser(ccs, Connection);
            // Toggles the state: any status other than "1" becomes "1" and needs permission "3",
            // while "1" becomes "0" and needs permission "7". A denied permission returns an empty
            // JSON string and changes nothing.
            if (statues != "1")
            {
                statues = "1";
                if (!this.isUpOk(FormID, "3", Extensions.Request(context, "userid") ?? ""))
                {
                    return "\"\"";
                }
            }
            else
            {
                statues = "0";
                if (!this.isUpOk(FormID, "7", Extensions.Request(context, "userid") ?? ""))
                {
                    return "\"\"";
                }
            }
            
          String msgUp = "";
          String uids = Extensions.Request(context, "userid").ToString();
         // For an unaudit, checkfunctionS runs first; a non-empty message from it skips the direct
         // update and is returned instead.
         if (statues == "0")
         {
             msgUp=checkfunctionS(uids, FormID, KeyID).Trim('"');
         } 
         


 
         // Writes the new status, the user id and today's date in yyyy-MM-dd form to the record
         // with the given key.
         String sqld = "update " + dt.Rows[0]["pz00112"] + " set " + dt.Rows[0]["pz00127"] + " ='" + statues + "'," + dt.Rows[0]["pz00128"] + " ='" + Esc(uids) + "'," + dt.Rows[0]["pz00140"] + " ='" + DateTime.Now.ToString("yyyy-MM-dd") + "'  where " + dt.Rows[0]["pz00147"] + " = '" + Esc(KeyID) + "'";
 
        int aa = msgUp == "" ? DataHelp.ExecuteNonQuery(sqld,Connection) : 0;
        if(msgUp=="")
        {
            if(statues == "0")
            {
                return "\"反审核成功，状态已修改为未审核\"";
            }
            else
            {
                return "\"审核成功，状态已修改为已审核\"";
            }
        }
        else
        {
            return "\"" + msgUp + "\"";
        }
         }
        
        /// <summary>
        /// Applies one action to each id in keyIds: StatueNow "1" audits through checkfunction, and
        /// any other value unaudits through checkfunctionS. The quotes are trimmed from each
        /// helper's reply and the replies are joined, so an empty total means every key succeeded.
        /// An exception returns its message as a JSON string.
        /// </summary>
        public string upStatue(string context)
        {
            try
            {
                string FormID = Extensions.Request(context, "formid").ToString();
                string StatueNow = Extensions.Request(context, "StatueNow").ToString();
                string uid = Extensions.Request(context, "userid").ToString();
               
                string retu = "";

                String keyIds  = Extensions.Request(context, "keyIds").ToString();
 
               String []ss = keyIds.Split(',');
                if (StatueNow == "1")
                {
                foreach (String s in ss)
                {
                retu += checkfunction(uid, FormID, s).Trim('"');
                }
                 
                }
                else
                {
                 

                foreach (String s1 in ss)
                {
                    retu += checkfunctionS(uid, FormID, s1).Trim('"');
                }
                 
                }
                if(retu.Trim()=="")
                return "\"操作成功\"";
                else
                    return "\"" + retu + "\"";
            }
            catch (Exception ex)
            {
                return "\"" + ex.Message + "\"";
            }

        }   
        
        /// <summary>
        /// Audits one record through FormMessage. It loads the master row by the form's key field
        /// and requires exactly one row and a configured CheckField. It refuses a record whose
        /// check value is already 1, then sets the check field to "1" with today's date and the
        /// user. It returns an empty quoted string on success, which upStatue counts as no message.
        /// </summary>
        public string checkfunction(string uid, string formID, string keyid)
        {
            try
            {
                Global1 global = new Global1();
                global.LoginUserID = global.UserID = uid;
                global.LoginUserName = "";
                global.ConnectionString = Connection;

                FormMessage fm = new FormMessage(global, formID, false, true);
                fm.GetDTMaster(fm.KeyField + "='" + Esc(keyid) + "'");
                if (fm.DTMaster == null || fm.DTMaster.Rows.Count != 1)
                {
                    return "\"无法获取要审核的单据\"";
                }
                if (fm.CheckField != "")
                {
                    fm.LockMaster = fm.DTMaster.Rows[0];
                    if (DataHelp.FormatToInt(fm.LockMaster[fm.CheckField]) == 1)
                    {
                        return "\"该单据已审核\"";
                    }
                    fm.LockMaster[fm.CheckField] = "1";
                    fm.LockMaster[fm.CheckDateField] = DateTime.Now.ToString("yyyy-MM-dd");
                    fm.LockMaster[fm.CheckManField] = global==null?"":global.UserID;
                    // When the save fails, the check fields in the in-memory row are reset before
                    // failure is reported.
                    if (!fm.DTMasterUpdate())
                    {
                        fm.LockMaster[fm.CheckField] = "0";
                        fm.LockMaster[fm.CheckDateField] = "";
                        fm.LockMaster[fm.CheckManField] = "";
                        return "\"审核失败\"";
                    }
                    return "\"\"";
                }
                else
                {
                    return "\"审核失败\"";
                }
            }
            catch (Exception)
            {
                return "\"审核失败\"";
            }
        }

        /// <summary>
        /// Unaudits one record the same way checkfunction audits, except that it requires the
        /// current check value to be 1, sets it to "0" and clears the auditor. Exceptions return
        /// their own message rather than a fixed failure text.
        /// </summary>
        public string checkfunctionS(string uid, string formID, string keyid)
        {
            try
            {
                Global1 global = new Global1();
                global.LoginUserID = global.UserID = uid;
                global.LoginUserName = "";
                global.ConnectionString = Connection;

                FormMessage fm = new FormMessage(global, formID, false, true);
                fm.GetDTMaster(fm.KeyField + "='" + Esc(keyid) + "'");
                if (fm.DTMaster == null || fm.DTMaster.Rows.Count != 1)
                {
                    return "\"无法获取要审核的单据\"";
                }
                if (fm.CheckField != "")
                {
                    fm.LockMaster = fm.DTMaster.Rows[0];
                    if (DataHelp.FormatToInt(fm.LockMaster[fm.CheckField]) != 1)
                    {
                        return "\"该单据已审核\"";
                    }
                    fm.LockMaster[fm.CheckField] = "0";
                    fm.LockMaster[fm.CheckDateField] = DateTime.Now.ToString("yyyy-MM-dd");
                    fm.LockMaster[fm.CheckManField] = "";
                    if (!fm.DTMasterUpdate())
                    {
                        fm.LockMaster[fm.CheckField] = "0";
                        fm.LockMaster[fm.CheckDateField] = "";
                        fm.LockMaster[fm.CheckManField] = "";
                        return "\"反审核失败\"";
                    }
                    return "\"\"";
                }
                else
                {
                    return "\"反审核失败\"";
                }
            }
            catch (Exception ex)
            {
                return "\""+ex.Message+"\"";
            }
        }
        
        /// <summary>
        /// Lists forms that have a status column configured (a non-empty pz00127) and whose pz00101
        /// appears in sdpz017. They come back as id/text pairs ordered by form id and serialized by
        /// JsonHelp.ToJsonN.
        /// </summary>
        public string getTreeList(string context)
        {



            String sql = @"select id=pz00102,text=pz00103 from sdpz001 where pz00127 is not null and pz00127!='' 
                        and pz00101 in(select pz01704 from sdpz017) order by pz00102";

                
           DataTable dbs = DataHelp.GetDataSet(sql, Connection);
           string ss = JsonHelp.ToJsonN(dbs);
          return ss;
            
        }







        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
