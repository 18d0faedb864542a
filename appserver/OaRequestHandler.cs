/*
 * Serves phone requests for one project. ProcessRequest resolves the project's connection string
 * into the con field, then dispatches on the type parameter. The handlers check a user's phone
 * binding and today's sign-ins, record a sign-in, bind a phone, list sdoa010 or sdoa009 rows, and
 * submit a request. The dispatched handlers all read con, so ProcessRequest has to run first on an
 * instance. They build SQL text by concatenation, passing values taken from the request through
 * SqlText, and answer with JSON strings built by hand. Submitting saves master and detail rows
 * through stored-procedure adapters that ReadSP and SetSPCommand assemble from the sdpz001 and
 * sdpz002 tables, then inserts notification rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Net.Mail;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Dynamic;
namespace appserver
{ 
   public class OaRequestHandler
    {
       /// <summary>
       /// Connection string of the current project. It stays empty until ProcessRequest sets it and
       /// is reused by every later call on this instance, including the connections SetSPCommand
       /// creates.
       /// </summary>
       string con = "";
       /// <summary>
       /// A missing projectid becomes "" before the lookup. "getstatue" and "qiandao" both route to
       /// getsta, and an unknown type returns an empty string.
       /// </summary>
       public string ProcessRequest(string context)
       {
           string projectid = context.Request("projectid") ?? "";
            con = Extensions.getCon(projectid);
           switch (context.Request("type").ToString())
           {
               case "getstatue":
                   { return getsta(context); }
               case "qiandao":
                   { return getsta(context); }
               case "qiandaogx":
                   { return SaveSignInRecord(context); }
               case "bangd":
                   {
                       return bangd(context);
                   }

               case "getck":
                   {
                       return getck(context);
                   }
               case "getoamb":
                   {
                       return getoamb(context);
                   }


               case "send":
                     {
                       return sendoa(context);
                   }
               default: return "";
           }
          
       }

       /// <summary>
       /// Submits a request. It parses datajson into oainfo items, then saves one sdoa011 master
       /// row and one sdoa012 detail row per item in a single transaction. Afterwards it queues
       /// notifications for the new master key. Any exception is logged and answered with the error
       /// status, including malformed JSON and a keyid with no sdoa009 row (Rows[0] throws).
       /// </summary>
       public string sendoa(string context)
       {
           try
           { 
           string datajson = context.Request("datajson").ToString();
           List<oainfo> list = JsonConvert.DeserializeObject<List<oainfo>>(datajson);
           string title = context.Request("title");
           // When absent, formid defaults to 19943 and maind to a new GUID.
           string formid = context.Request("formid")??"19943";
           string maind = context.Request("maind")??"";
           if (maind == "")
           {
               maind = FunctionHelp.getRandomStrByTime();
           }
           string content=context.Request("content")??"";
           string keyid = context.Request("keyid");
           string userid = context.Request("userid"); 

           DataTable astlist = DataHelp.GetDataSet("select * from sdoa009 where oa00901='" + FunctionHelp.SqlText(keyid) + "'", con);
           // Both queries match nothing (1=2), so the two returned tables are empty and carry the
           // sdoa011 and sdoa012 schemas for the new rows.
           string sqlset = @"select * from sdoa011 where 1=2  select * from sdoa012 where 1=2";
           DataSet ds_sendinfo = DataHelp.getDs(sqlset, con);
           DataTable dt_main = ds_sendinfo.Tables[0];
           DataTable dt_detail = ds_sendinfo.Tables[1];

           // Both adapters come from the configuration of form 13111: the first uses its master
           // procedures, the second its detail ones.
           SqlDataAdapter sda_main = ReadSP("13111", true);
            SqlDataAdapter sda_detail = ReadSP("13111", false);
           DataRow dr_main = dt_main.NewRow();
           string guid=FunctionHelp.getRandomStrByTime();
           dr_main["oa01101"] = guid;
           dr_main["oa01102"] = formid;
           dr_main["oa01103"] = maind;
           dr_main["oa01104"] = keyid;
           dr_main["oa01105"] = userid;
           dr_main["oa01106"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
           dr_main["oa01107"] = 0;
           dr_main["oa01108"] = 0;
           // Copies oa00903 from the first sdoa009 row found for keyid.
           dr_main["oa01109"] = astlist.Rows[0]["oa00903"];
           dt_main.Rows.Add(dr_main);
           int  od = 0;
           foreach (var item in list)
           {
               DataRow dr_detail = dt_detail.NewRow();
               dr_detail["oa01201"] = FunctionHelp.getRandomStrByTime();
               dr_detail["oa01202"] = guid;
               dr_detail["oa01203"] = maind;
               // oa01204 numbers the details 0, 1, 2 and so on, in list order.
               dr_detail["oa01204"] = od++;
               dr_detail["oa01205"]=item.UserId;
               dr_detail["oa01206"]=DateTime.Now.ToString("yyyy-MM-dd");
               dr_detail["oa01207"]=item.ItemType;
               dr_detail["oa01208"]=item.Category;
               
               dr_detail["oa01209"]=item.SubCategory;
               dr_detail["oa01210"] ="";
               dr_detail["oa01211"] = item.BeginDate;
               dr_detail["oa01212"] = item.EndDate;
               dr_detail["oa01213"] = item.Remark;
               dr_detail["oa01214"] =0;
               dt_detail.Rows.Add(dr_detail);
           }
           // Master and details are saved together. sendsysinfo runs only if this call returns
           // without throwing, and it is keyed by the new master GUID.
           DataHelp.UpdateInTransaction(con, sda_main, dt_main, sda_detail, dt_detail);
           sendsysinfo(guid);
           return "{\"statue\":\"success\"}";
           }catch(Exception e)
           {
               FunctionHelp.WriteErorrLog(e);
               return "{\"statue\":\"error\"}";
           }
       }
       /// <summary>
       /// Inserts one sdpz029 message row for each sdpz043 row with pz04314=0 and pz04316 equal to
       /// keyid; if no rows match, nothing is inserted. The title and body are assembled in SQL
       /// from pz04302, pz04305 and the sender's sdst006 name, which falls back to pz04309 when no
       /// name is found.
       /// </summary>
       public void sendsysinfo(string keyid)
       {
           string sqlSys = @"INSERT INTO   sdpz029  
SELECT  NEWID(),pz04309,Convert(VARCHAR(20),GetDate(),20),
'流程:['+pz04302+']已经发起，请注意查看','员工['+ISNULL((SELECT TOP 1 st00602 FROM sdst006 WHERE  st00601=pz04309),pz04309)+'],在'+pz04305+',发起流程，通知您审阅',0,pz04309,Convert(VARCHAR(10),GetDate(),120),
'19943',pz04301,1,Convert(Datetime,GetDate(),2),pz04301,Convert(VARCHAR(20),GetDate(),20)   from  sdpz043 
WHERE  pz04314=0   ";
           sqlSys = sqlSys + " and  pz04316='" + keyid + "'";
           DataHelp.ExecuteNonQuery(sqlSys, con);
       }
       /// <summary>
       /// One entry of the datajson array. Its JSON keys are the column names getck returns, so
       /// rows from getck can be posted back as datajson. UserName and ItemName are read but not
       /// copied into detail rows.
       /// </summary>
       public class oainfo
       {
           string _remark;

           [JsonProperty("oa01003")]
           public string Remark
           {
               get { return _remark; }
               set { _remark = value; }
           }
           string _userName;

           [JsonProperty("st00602")]
           public string UserName
           {
               get { return _userName; }
               set { _userName = value; }
           }
           string _userId;

           [JsonProperty("oa01004")]
           public string UserId
           {
               get { return _userId; }
               set { _userId = value; }
           }
           string _itemName;

           [JsonProperty("oa01005")]
           public string ItemName
           {
               get { return _itemName; }
               set { _itemName = value; }
           }
           string _category;

           [JsonProperty("oa01009")]
           public string Category
           {
               get { return _category; }
               set { _category = value; }
           }
           string _subCategory;

           [JsonProperty("oa01010")]
           public string SubCategory
           {
               get { return _subCategory; }
               set { _subCategory = value; }
           }
           string _itemType;

           [JsonProperty("oa01007")]
           public string ItemType
           {
               get { return _itemType; }
               set { _itemType = value; }
           }
           string _beginDate;

           [JsonProperty("oa01011")]
           public string BeginDate
           {
               get { return _beginDate; }
               set { _beginDate = value; }
           }
           string _endDate;

           [JsonProperty("oa01012")]
           public string EndDate
           {
               get { return _endDate; }
               set { _endDate = value; }
           }
       }

       /// <summary>
       /// Inserts one sdst050 sign-in row and returns its new GUID as a JSON string. It returns ""
       /// when the insert does not affect exactly one row or when anything throws.
       /// </summary>
       public string SaveSignInRecord(string context)
       {
           try
           {
               string userId = context.Request("userId").ToString();
               string beizhu = context.Request("beizhu")??"";
               string phoneid = context.Request("phoneid")??"";
               string loaction = context.Request("loaction") ?? "";
               string guid = Guid.NewGuid().ToString();
               string reportcode = "";
               DateTime date=DateTime.Now;
               string yminter = date.ToString("yyyyMMdd");
               // Finds today's highest st05002 code, which starts with the yyyyMMdd date; an empty
               // answer means there is no code yet for today, so the serial starts at 001.
               string repconuter = "select  top 1 st05002 from sdst050  where  st05002 like '" + yminter + "%' order by st05002 desc";
               string counid = DataHelp.countUser(repconuter, con);
               if (counid == "")
               {
                   reportcode = yminter + "001";
               }
               else
               {
                   // The serial is the code with the date removed, plus one, left-padded to three
                   // digits. Example: with prefix P and last code P007, 7 + 1 = 8, padded to 008,
                   // giving P008. From 1000 on, the serial has four digits.
                   int inirem = int.Parse(counid.Replace(yminter, "")) + 1;
                   reportcode = inirem.ToString();
                   if (inirem < 100)
                   {
                       reportcode = "0" + reportcode;

                   }
                   if (inirem < 10)
                   {
                       reportcode = "0" + reportcode;

                   }
                   reportcode = yminter + reportcode;
               }
               string timestr = date.ToString("yyyy-MM-dd HH:mm:ss");
               // Values follow the twelve listed columns in order. userId fills both st05004 and
               // st05005, st05007 and st05008 are empty, and st05009 is 0.
               string sql = "insert into sdst050 (st05001,st05002,st05003,st05004,st05005,st05006,st05007,st05008,st05009,st05010,st05011,st05012) values ('" + guid + "','" + reportcode + "','" + timestr + "','" + FunctionHelp.SqlText(userId) + "','" + FunctionHelp.SqlText(userId) + "','" + date.ToString("yyyy-MM-dd") + "','','',0,'" + FunctionHelp.SqlText(loaction) + "','" + FunctionHelp.SqlText(beizhu) + "','" + FunctionHelp.SqlText(phoneid) + "')";
              int stv= DataHelp.ExecuteNonQuery(sql, con);
              if (stv == 1)
              {
                  return "\"" + guid + "\"";
              }
              else
              {
                  return "\"\"";
              }
           }catch(Exception er)
           {
               FunctionHelp.WriteErorrLog(er); 
               return "\"\"";
           }
       }
       /// <summary>
       /// Returns the sdoa010 rows whose oa01002 equals keyid, ordered by oa01013. Each row
       /// includes the st00602 name looked up in sdst006 for oa01004, or '' when there is none.
       /// </summary>
       public string getck(string context)
       {
           string keyid = context.Request("keyid").ToString();
           string sql = "select oa01003,oa01005,oa01007,oa01011,oa01012,st00602=isnull((select top 1 st00602 from sdst006 where st00601=oa01004),''), oa01004,oa01005,oa01009,oa01010 from sdoa010 where oa01002='" + FunctionHelp.SqlText(keyid) + "' order by  oa01013";
           return JsonHelp.ToJson(DataHelp.GetDataSet(sql, con));
       }
       /// <summary>
       /// Lists oa00901 and oa00902 for each sdoa009 row whose oa00904 is null or empty; it uses no
       /// request values.
       /// </summary>
       public string getoamb(string context)
       {
          
           string sql = "SELECT oa00901,oa00902 FROM   sdoa009  where   ISNULL(oa00904,'')='' ";
           return JsonHelp.ToJsonN(DataHelp.GetDataSet(sql, con));
       }


       /// <summary>
       /// Allows one sdoa060 sign-in per user, date and style. If today's row already exists it
       /// answers with an error; otherwise it inserts a row and reports success only when exactly
       /// one row was written. These DataHelp calls pass no connection string, unlike the other
       /// handlers.
       /// </summary>
       public string SignIn(string context)
       {
           string loaction = context.Request("location") ?? "";
           string phoneId = context.Request("phoneid").ToString();
           string userId = context.Request("userid").ToString();
           string style = context.Request("style").ToString();
           DateTime dt = DateTime.Now;
           string date = dt.ToString("yyyy-MM-dd");
           string time = dt.ToString("HH:mm");
           string getqiandaosql = "select top 1 oa06001 from sdoa060 where oa06004='" + date + "' and  oa06006='" + FunctionHelp.SqlText(style) + "' and oa06008='" + FunctionHelp.SqlText(userId) + "'";
           string countinter = DataHelp.countUser(getqiandaosql);
           if (countinter != "")
           {
               return "{\"statue\":\"error\",\"msg\":\"你已经签到，无须重复签到\"}";
           }
           else
           {
              
               // Values are positional: a new GUID, the phone, the HH:mm time, the yyyy-MM-dd
               // date, the location, the style, an empty column, then the user.
               string sql = " insert into sdoa060  values ('" + FunctionHelp.getRandomStrByTime() + "','" + FunctionHelp.SqlText(phoneId) + "','" + time + "','" + date + "','" + FunctionHelp.SqlText(loaction) + "','" + FunctionHelp.SqlText(style) + "','','" + FunctionHelp.SqlText(userId) + "')";
               int vlcount = DataHelp.ExecuteNonQuery(sql);
               if (vlcount == 1)
               {
                   return "{\"statue\":\"success\",\"msg\":\"签到成功\"}";
               }
               else
               {
                   return "{\"statue\":\"error\",\"msg\":\"系统错误\"}";
               }
           }
       }
        /// <summary>
        /// Checks that the user has an active binding (oa05004=1) in sdoa050 and that the bound
        /// phone is this phone. If so, it reports how many sdoa060 rows the user has today, with
        /// their oa06003 values ordered by oa06006. Error type 0 means no active binding; type 1
        /// means a different phone.
        /// </summary>
        public string getsta(string context)
        {
            DateTime dt = DateTime.Now;
            string userId = context.Request("userid").ToString();
            string phoneId = context.Request("phoneid").ToString();
            string vlid = DataHelp.countUser("select  top 1 oa05002 from  sdoa050 where oa05003='" + FunctionHelp.SqlText(userId) + "' and oa05004=1", con);
            if (vlid == "")
            {
                return "{\"statue\":\"error\",\"type\":0,\"msg\":\"该用户尚未绑定手机，绑定手机\"}";
            }
            else if (vlid != phoneId)
            {
                return "{\"statue\":\"error\",\"type\":1,\"msg\":\"该用户已经绑定其他手机，请勿代签\"}";
            }
            else
            {
                string date = dt.ToString("yyyy-MM-dd");
                string cont = "select  oa06003 from sdoa060 where oa06008='" + FunctionHelp.SqlText(userId) + "' and oa06004='" + date + "' order by oa06006 ";
                DataTable dtable = DataHelp.GetDataSet(cont, con);
                // A null table is answered as zero rows; an empty table still goes through
                // ToJsonN, with data 0.
                if (dtable == null)
                {
                    return "{\"statue\":\"success\",\"data\":0}";
                }
                else
                {
                    return "{\"statue\":\"success\",\"data\":" + dtable.Rows.Count + ",\"detail\":" + JsonHelp.ToJsonN(dtable) + "}";
                }
            }
        }
        /// <summary>
        /// Binds a phone to a user in sdoa050. The user's row is looked up first, whatever its
        /// oa05004 value: the same phone answers yes, and another phone answers user. Otherwise the
        /// phone's row is looked up by oa05002; an existing row answers phone unless its oa05003
        /// equals phoneId. Only when neither row exists is a new one inserted.
        /// </summary>
        public string bangd(string context)
        {
            string userId = context.Request("userid").ToString();
            string phoneId = context.Request("phoneid").ToString();
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string vlid = DataHelp.countUser("select  top 1 oa05002 from sdoa050 where  oa05003='" + FunctionHelp.SqlText(userId) + "'",con);
            if (vlid != "")
            {
                if (vlid == phoneId)
                {
                    return "{\"statue\":\"yes\",\"msg\":\"已经绑定，无须重复绑定\"}";
                }
                else
                {
                    return "{\"statue\":\"user\",\"msg\":\"该用户已经绑定其他手机\"}";
                }
            }
            else
            {
                 
               vlid= DataHelp.countUser("select  top 1 oa05003 from sdoa050 where oa05002='" + FunctionHelp.SqlText(phoneId) + "' " ,con);

                    if (vlid != "")
                    {
                        if (vlid == phoneId)
                        {
                            return "{\"statue\":\"yes\",\"msg\":\"已经绑定，无须重复绑定\"}";
                        }
                        else
                        {
                            return "{\"statue\":\"phone\",\"msg\":\"该手机已经绑定其他用户\"}";
                        }
                    }
                
                
                // Values are positional: a new GUID, the phone, the user, the active flag 1,
                // today's date and an empty last column.
                string sqlinfo = "insert into sdoa050 values ('" + Guid.NewGuid().ToString() + "','" + FunctionHelp.SqlText(phoneId) + "','" + FunctionHelp.SqlText(userId) + "',1,'" + date + "','')";
                int val = DataHelp.ExecuteNonQuery(sqlinfo,con);
                if (val == 1)
                {
                    return "{\"statue\":\"yes\",\"msg\":\"绑定成功\"}";
                }
                else
                {
                    return "{\"statue\":\"error\",\"msg\":\"绑定失败\"}";
                }
            }
        }
        /// <summary>
        /// Reads the form's sdpz001 row and builds an adapter whose insert, update and delete
        /// commands call the stored procedures named there. The master uses pz00109 to pz00111 and
        /// the detail uses pz00117 to pz00119. A form code with no sdpz001 row leaves dr null, and
        /// the column lookup then throws.
        /// </summary>
        public virtual SqlDataAdapter ReadSP(string vFormCode, bool MasterOrDetail)
        {
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
            DataRow dr = null;
            DataTable dtPZ = DataHelp.GetDataSet("select * from sdpz001 where pz00102='" + vFormCode + "'", con); if (dtPZ.Rows.Count > 0) dr = dtPZ.Rows[0];


            string spInsert = "";
            string spUpdate = "";
            string spDelete = "";
            if (MasterOrDetail)
            {
                spInsert = dr["pz00109"].ToString();
                spUpdate = dr["pz00110"].ToString();
                spDelete = dr["pz00111"].ToString();
            }
            else
            {
                spInsert = dr["pz00117"].ToString();
                spUpdate = dr["pz00118"].ToString();
                spDelete = dr["pz00119"].ToString();
            }

            // Parameter rows for the three procedures are sorted by length and then by value of
            // pz00203, so numeric text sorts as numbers: 2 comes before 10. SetSPCommand adds
            // parameters in this order. The form code is compared unquoted with pz00208.
            string sql = "select pz00202, pz00204,pz00205,pz00206 from sdpz002 where (pz00202='" + spInsert + "' or pz00202='" + spUpdate + "' or pz00202 = '" + spDelete + "') and pz00208=" + vFormCode + " order by len(pz00203),pz00203";
            DataTable dtSPTable = DataHelp.GetDataSet(sql, con);
            sqlDataAdapter.InsertCommand = SetSPCommand(spInsert, dtSPTable);
            sqlDataAdapter.UpdateCommand = SetSPCommand(spUpdate, dtSPTable);
            sqlDataAdapter.DeleteCommand = SetSPCommand(spDelete, dtSPTable);
            return sqlDataAdapter;
        }

        /// <summary>
        /// Builds a stored-procedure command on its own new, unopened SqlConnection to con. It adds
        /// one parameter per SPTable row whose pz00202 equals SPName: pz00204 gives the parameter
        /// name, pz00205 the DataTable column the adapter reads the value from, and pz00206 the
        /// type name. Type names other than the six listed fall back to VarChar.
        /// </summary>
        public SqlCommand SetSPCommand(string SPName, DataTable SPTable)
        {
            SqlCommand sqlCommand = new SqlCommand();
            SqlConnection sqlConnection = new SqlConnection();

            sqlConnection.ConnectionString = con;


            sqlCommand.Connection = sqlConnection;
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = SPName;
            DataRow[] arrSPTable = SPTable.Select("pz00202='" + SPName + "'");
            SqlDbType type;
            foreach (DataRow dr in arrSPTable)
            {
                switch (dr["pz00206"].ToString())
                {
                    case "varchar": type = SqlDbType.VarChar; break;
                    case "nvarchar": type = SqlDbType.NVarChar; break;
                    case "decimal": type = SqlDbType.Decimal; break;
                    case "tinyint": type = SqlDbType.TinyInt; break;
                    case "int": type = SqlDbType.Int; break;
                    case "image": type = SqlDbType.Image; break;
                    default: type = SqlDbType.VarChar; break;
                }
                SqlParameter sqlParameter = new SqlParameter(dr["pz00204"].ToString(), type);
                sqlParameter.SourceColumn = dr["pz00205"].ToString();
                sqlCommand.Parameters.Add(sqlParameter);
            }


            return sqlCommand;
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
