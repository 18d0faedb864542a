/*
 * Serves many request kinds: remaining-quantity lists, document and settlement creation, filtered
 * document lists and option lists. ProcessRequest picks the handler from the "type" value and
 * answers with a JSON-shaped string. ProcessRequest first sets the shared ConnectionString from
 * projectid, and every query and stored-procedure command reads that field, so it has to run
 * before the handlers. The creating methods share one path: read source rows, fill a header row
 * and detail rows in empty tables loaded with "where 1=2", then save both through adapters that
 * ReadSP builds from the form code's stored procedure settings. After a successful save,
 * FunctionHelp.checkfunction is called for the new header when the CanNeedToCheck setting reads
 * "0". The query text is built by concatenation, with EscapeSql wrapped around request values, and
 * three list methods first run a permission count that "admin" skips.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace appserver {
    /// <summary>
    /// Its only field, ConnectionString, is overwritten by each ProcessRequest call, so an instance
    /// works against one project at a time.
    /// </summary>
    public class listAdd {
        /// <summary>
        /// Starts empty and is assigned only in ProcessRequest. Every DataHelp call here and every
        /// SqlConnection made in SetSPCommand reads it, so public methods called directly use
        /// whatever value was last assigned.
        /// </summary>
        public string ConnectionString = "";
        /// <summary>
        /// 查询列表的
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string ProcessRequest(string context) {
            string type = Extensions.Request(context, "type").ToString();
            string projectid = Extensions.Request(context, "projectid") ?? "";
            // Must come before the switch because every handler queries through ConnectionString.
            // An absent projectid is passed on as an empty string.
            ConnectionString = Extensions.getCon(projectid);
            // Each type value maps to exactly one handler. addbs01507 and rudetail read "type"
            // again to pick the sign of their quantities, and any unlisted or missing type is
            // served by getdetal.
            switch (type) {
                case "xsckl": {
                        return getdetal(context);
                    }

                case "xsrkl": {
                        return getdetal1(context);
                    }

                case "xsckd": {
                        return addbs01507(context);
                    }
                case "xsrkd":
                    return addbs01523(context);
                case "cgrkl": { return getdetalcg(context); }//入库单
                case "cgckl": { return getdetalcg1(context); }//出库单
                case "cgrkd":
                    return rudetail(context);
                case "cgckd": {  return addbs01521(context); }
                case "listsel": {
                        return getlistxs(context);
                    }
                case "opbank":
                    return opbank(context);
                case "option":
                    return getoption(context);
                case "kehulist":
                    return GetCustomers(context);
                //核销列表
                case "paydd": return getpaylist(context);
                case "cgmd": return AddPurchasePayment(context);
                //加工待排单
                case "jiagongd": return getjiagong(context);
                case "jiadet": return GetProcessingDetail(context);
                case "addjiag": return addyanshou(context);
                case "xsmd":
                    return addpayxs(context);
                // An unknown type gets the same reply as "xsckl".
                default: return getdetal(context);
            }
        }
        /// <summary>
        /// Doubles each single quote so that a value stays inside the quoted literal it is pasted
        /// into, e.g. a'b becomes a''b, and null comes back as null. Commas are left alone, which
        /// the IN-list builders below rely on.
        /// </summary>
        private static string EscapeSql(string value) {
            return value == null ? value : value.Replace("'", "''");
        }
        //新增验收单
        public string addyanshou(string context) {
            string keyid = Extensions.Request(context, "jiagongid").ToString();
            string uid = Extensions.Request(context, "userid").ToString();
            double amt = double.Parse(Extensions.Request(context, "yanamt").ToString());
            // noyanamt defaults to 0 when absent. yanamt and danjia have no default and must parse
            // as doubles.
            double noyanamt = double.Parse(Extensions.Request(context, "noyanamt")??"0");
            string remk = Extensions.Request(context, "beizhu").ToString();
            double prices = double.Parse(Extensions.Request(context, "danjia"));
            string ddnum = Extensions.Request(context, "ddnum").ToString();
            string isruku = Extensions.Request(context, "isruku").ToString();
            string bank = "";
            // The storage location is read only when isruku is "1". Otherwise ym01014 is saved as
            // an empty string.
            if(isruku=="1"){
                bank=Extensions.Request(context, "cangku").ToString();
            }
            string[] sqlp = new string[4];
            sqlp[0]="select * from sdym006 where ym00601='"+EscapeSql(keyid)+"'";
            sqlp[1] = "select * from sdym007 where ym00702='" + EscapeSql(keyid) + "'";
            // The "where 1=2" queries return no rows but keep the columns, so tab and tab1 are
            // empty tables whose NewRow has the exact sdym010 and sdym011 schema.
            sqlp[2] = "select * from sdym010 where 1=2";
            sqlp[3] = "select * from sdym011 where 1=2";
            DataSet ds = DataHelp.getDs(sqlp,ConnectionString);
            // Read before the save and tested after it. Only the exact value "0" triggers the
            // checkfunction call.
            string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'",ConnectionString);
            System.Data.DataTable mastertable = ds.Tables[0];
            System.Data.DataTable detailtable = ds.Tables[1];
            System.Data.DataTable tab = ds.Tables[2];
            System.Data.DataTable tab1 = ds.Tables[3];
            string mainid =FunctionHelp.getRandomStrByTime();
            System.Data.DataRow row = tab.NewRow();
            row["ym01001"] = mainid; //主键ID
            row["ym01002"] = ddnum; //单据编号
            row["ym01003"] = System.DateTime.Now.ToString("yyyy-MM-dd"); //单据日期
            row["ym01004"] = keyid;//
            row["ym01005"] = amt;
            row["ym01006"] = noyanamt;
            row["ym01007"] = uid;
            row["ym01008"] = "";
            row["ym01009"] = "";
            row["ym01010"] = 0;
            row["ym01011"] = remk; //备注
            row["ym01012"] = 0;
            // Rows[0] needs the jiagongid to exist in sdym006. An unknown id throws
            // IndexOutOfRangeException here, outside the try.
            row["ym01013"] = mastertable.Rows[0]["ym00617"];
            row["ym01014"] = bank; //存储地点
            // int.Parse needs isruku to be numeric. The same value decided above whether cangku is
            // read.
            row["ym01015"] = int.Parse(isruku);//是否要入库
            row["ym01016"] = prices; //单价
            // The amount is the price times yanamt minus noyanamt. For example, danjia 2.5, yanamt
            // 10 and noyanamt 2 give 2.5 × 8 = 20.
            row["ym01017"] = prices*(amt-noyanamt);
            row["ym01018"] = mastertable.Rows[0]["ym00624"];
            row["ym01019"] = System.DateTime.Now.ToString("yyyy-MM-dd");
            row["ym01020"] = null;
            tab.Rows.Add(row);
            //检验表
            for (int i = 0; i < detailtable.Rows.Count; i++) {
                System.Data.DataRow prow = tab1.NewRow();
                prow["ym01101"] =FunctionHelp.getRandomStrByTime();         
                prow["ym01102"] = mainid;//主表ID
                prow["ym01103"] = detailtable.Rows[i]["ym00703"]; //生产批号
                prow["ym01104"] = detailtable.Rows[i]["ym00704"];//测试项目
                prow["ym01105"] = detailtable.Rows[i]["ym00706"];//测试值
                prow["ym01106"] = detailtable.Rows[i]["ym00707"];//测试值2
                prow["ym01107"] = detailtable.Rows[i]["ym00708"];//测试值3
                prow["ym01108"] = null;
                prow["ym01109"] = detailtable.Rows[i]["ym00710"];
                prow["ym01110"] = detailtable.Rows[i]["ym00701"];

                tab1.Rows.Add(prow);
            }
            // Two adapters for the same form: true selects the header procedure names of 02510 and
            // false the detail ones, so each table is written by its own procedures.
            SqlDataAdapter adp1 = ReadSP("02510", true);
            SqlDataAdapter adp2 = ReadSP("02510", false);
            try {
                // The header table goes with adp1 and the detail table with adp2. Rows added with
                // Rows.Add are in the Added state, which is the state a DataAdapter's
                // InsertCommand handles.
                DataHelp.UpdateInTransaction(ConnectionString, adp1, tab, adp2, tab1);
                // Runs only after the save returned. Its result is not used, and an exception here
                // is reported in the same way as a failed save.
                if (needcheck == "0") {
                    string msg=FunctionHelp.checkfunction(uid,"02510",mainid,ConnectionString);
                }
                return "\"yes\"";
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }
        }
        //得到编号
        public string getcodes(string keyid) {
            string sql = "SELECT top 1 ym00602 FROM   sdym006 ";
            sql += " WHERE  ym00601='" + EscapeSql(keyid) + "'";
            string qrcode = DataHelp.countUser(sql, ConnectionString);//得到二维码
            string splits = qrcode.Split('/')[0];
            // The LIKE is a substring match and the sort is textual, descending. That order finds
            // the highest counter because the counters are zero-padded to the same width, so
            // "JY010" sorts above "JY009".
            string sql2 = " SELECT TOP 1  ym01002 FROM dbo.sdym010 WHERE ym01002 LIKE '%" + EscapeSql(splits) + "%'  ORDER BY  ym01002 DESC";
            string agcode = DataHelp.countUser(sql2, ConnectionString);
            if (agcode == "") {
                return splits + "/JY001";
            } else {
                //获取顺序号
                string[] spu = Regex.Split(agcode, "/JY", RegexOptions.IgnoreCase);
                int n = int.Parse(spu[1]) + 1;
                // {0:000} pads to at least three digits: 8 becomes "008", while 1000 stays "1000".
                string agcode2 = String.Format("{0:000}", n);

                return spu[0] + "/JY" + agcode2;
            }
        }
        //加工单的检验明细
        public string GetProcessingDetail(string context) {
            string uid = Extensions.Request(context, "logid").ToString();
            bool ispow = false;
            // "admin" skips the lookup. Anyone else passes only when the count returns exactly
            // "1", so zero matching rows, or more than one, both lead to the error reply.
            if (uid == "admin") {
                ispow = true;
            } else {
                // Counts the sdpz025 rows for this user that have pz02504=2 and a pz02503 equal to
                // the first sdpz017 row tied to the sdpz001 entry with code 02510.
                string sqlp = "select count(1) from sdpz025 where pz02502='" + EscapeSql(uid) + "' and pz02504=2   AND pz02503 =(SELECT TOP  1 pz01701 FROM sdpz017 WHERE pz01704 IN (SELECT  pz00101 FROM sdpz001 WHERE pz00102='02510'))";
                string powc = DataHelp.countUser(sqlp, ConnectionString);
                if (powc == "1") {
                    ispow = true;
                }
            }
            if (!ispow) {
                return "{\"statue\":\"error\",\"msg\":\"权限不足\"}";
            }
            string id = Extensions.Request(context, "keyid").ToString();
            //生成编号
            string magcode = getcodes(id);
            // danjia resolves in order: ym00621 when ym00615 is non-zero; otherwise bs00210 when
            // ym00623 is non-zero; otherwise perCost from ProdCostCalc for the row's ym00604, or 0
            // when no cost row exists. NULL flags count as 0. ps00401 and ps00402 come from the
            // first sdps004 row with ps00411=1, or '' when there is none.
            string sql = string.Format(@"SELECT qrcode=bs00202,ddnum='{0}',danjia=
                    (case isnull(ym00615,0) when 0 then
                    (case isnull(ym00623,0) when 0 then isnull((select perCost from ProdCostCalc where ProdCostCalc.ym00501=sdym006.ym00604),0) else bs00210 end)
                    else ym00621 end ), ps00402=ISNULL((SELECT TOP 1 ps00402  FROM  dbo.sdps004   WHERE  ISNULL(ps00411,0)=1),''),ps00401=ISNULL((SELECT TOP 1 ps00401  FROM  dbo.sdps004   WHERE  ISNULL(ps00411,0)=1),''), ym00601,ym00602,ym00603,ym00624,ym00605,ym00606,ym00502,ym00508,bs00202,bs00203,bs00205,st00102=isnull((select top 1 st00102 from sdst001 where st00101=bs00208),''),oths=ym00616
            ,st00402=isnull((select top 1 st00402 from sdst004 where st00401=ym00609),''),st00602a=isnull((select top 1 st00602 from sdst006 where st00601 = ym00610),'')
             from sdym006 left join sdym005 on ym00501 = ym00604 left join sdbs002 on bs00201 = ym00617", EscapeSql(magcode));
            // An unknown keyid gives an empty table. Unlike getjiagong, no error reply is produced
            // for that case.
            sql += " where ym00601='" + EscapeSql(id) + "'";
            string json = "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(DataHelp.GetDataSet(sql, ConnectionString)) + "}";
            return json;
        }
        //加工单待允许列表
        public string getjiagong(string context) {
            string uid = Extensions.Request(context, "logid").ToString();
            bool ispow = false;
            if (uid == "admin") {
                ispow = true;
            } else {
                string sqlp = "select count(1) from sdpz025 where pz02502='" + EscapeSql(uid) + "' and pz02504=2   AND pz02503 =(SELECT TOP  1 pz01701 FROM sdpz017 WHERE pz01704 IN (SELECT  pz00101 FROM sdpz001 WHERE pz00102='02506'))";
                string powc = DataHelp.countUser(sqlp, ConnectionString);
                if (powc == "1") {
                    ispow = true;
                }
            }
            if (!ispow) {
                return "{\"statue\":\"error\",\"msg\":\"权限不足\"}";
            }
            string sql = "";
            // An absent stime or etime falls back to a fixed wide bound, so the range filter is
            // always present when no qrcode is given.
            string dt1 = Extensions.Request(context, "stime") ?? "1977-01-01";
            string dt2 = Extensions.Request(context, "etime") ?? "2050-12-30";
            sql = @" SELECT  ym00601,ym00602,ym00603,ym00605,ym00606,ym00502,ym00508,bs00203,bs00205,st00102=isnull((select top 1 st00102 from sdst001 where st00101=bs00208),''),oths=ym00616
           from sdym006 left join sdym005 on ym00501 = ym00604 left join sdbs002 on bs00201 = ym00617
            WHERE  ISNULL(ym00614,0)=1 AND ISNULL(ym00618,0)=0 ";
            string qrcode = Extensions.Request(context, "qrcode") ?? "";
            // A qrcode must match exactly on bs00202, ym00602 or ym00622, and it replaces both the
            // date range and the keyword filter.
            if (qrcode!="") {
                sql=sql+"and (bs00202='"+EscapeSql(qrcode)+"' or ym00602='"+EscapeSql(qrcode)+"' or ym00622 ='"+EscapeSql(qrcode)+"')";
            } else {
                // Without a qrcode, the date range always applies, and a keyword adds a substring
                // match on four columns.
                sql = sql + "AND ym00603>='" + EscapeSql(dt1) + "' and ym00603<='" + EscapeSql(dt2) + "'";
                string searchstr = Extensions.Request(context, "keyword") ?? "";
                if (searchstr != "") {
                    searchstr = EscapeSql(searchstr);
                    sql = sql + "and (bs00202 like'%" + searchstr + "%' or ym00602 like '%" + searchstr + "%' or ym00622 like '%" + searchstr + "%' or bs00203 like'%" + searchstr + "%')";
                }
            }
            
            System.Data.DataTable dttabel = DataHelp.GetDataSet(sql, ConnectionString);
            // An empty result returns an error object instead of an empty data list, so a null or
            // empty table never reaches ToJson.
            if (dttabel == null || dttabel.Rows.Count == 0) {
                return "{\"statue\":\"error\",\"msg\":\"该加工单不存在或已完工\"}";
            }
            return  "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(dttabel) + "}";
        }
        //客户列表
        public string GetCustomers(string context) {
            string paytype = Extensions.Request(context, "paytype") ?? "";
            string kehustr = " isnull(st00914,0)=1 ";
            if (paytype == "xs") {
                kehustr = " isnull(st00915,0)=1 ";
            }
            string keystr = Extensions.Request(context, "keyword") ?? "";
            if (keystr != "") {
                // The keyword is matched against st00902 and st00907 joined together, so a term
                // can span the end of one and the start of the other. Under SQL Server's default
                // null concatenation, a NULL in either column makes the joined value NULL and the
                // row cannot match.
                kehustr = kehustr + " and  (st00902+st00907) like '%" + EscapeSql(keystr) + "%'";
            }
            string sql = "select st00901,st00902,st00903,st00907,st00908 from sdst009 where isnull(st00920,0)=0 and " + kehustr;
            string json = "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(DataHelp.GetDataSet(sql, ConnectionString)) + "}";
            return json;
        }
        //获取付款列表
        public string getpaylist(string context) {
            try {
                string keyid = Extensions.Request(context, "keyid").ToString();
                string sql = "";
                //bs01514含税价税金
                //bs01510 单价
                //bs01515应付账款
                //bs01516  已付
                //bs01517  未冲金额
                //bs01508   是审核状态
                //bs01509 整单折扣
                //bs01505 业务员
                //bs01513 价税合计
                string paytype = Extensions.Request(context, "paytype") ?? "";
                if (paytype == "cg") {
                    // NeedPay sums bs00614 over the sdbs006 rows of every sdbs005 header that
                    // points at this order and has bs00509=1. holdPay is bs00314 minus bs00316,
                    // with NULLs counted as 0.
                    sql = @"SELECT bs00301,bs00302,types='采购订单',bs00303,bs00314,bs00316=ISNULL(bs00316,0),NeedPay=isnull((select sum(isnull(bs00614,0)) from sdbs006 where bs00602 in (select bs00501 from sdbs005 where bs00506=bs00301 and isnull(bs00509,0)=1)),0),
                     holdPay=isnull(bs00314,0)-isnull(bs00316,0),bs00311 FROM  dbo.sdbs003 WHERE    ISNULL(bs00315,0)=0 AND  bs00314!=0 AND ISNULL(bs00308,0)=1 and bs00304=";
                    sql += "'" + EscapeSql(keyid) + "' ";
                    // UNION ALL takes its column names from the first SELECT, so these rows appear
                    // under bs00301 through bs00311 by position. Here NeedPay is the full bs02114,
                    // and holdPay is what remains above bs02117.
                    sql += @"UNION ALL( SELECT bs02101 ,bs02102,types='采购退货',bs02103,bs02114,bs02117=ISNULL(bs02117,0),NeedPay=bs02114,
                     holdPay=isnull(bs02114,0)-isnull(bs02117,0),bs02112 FROM dbo.sdbs021 WHERE ISNULL(bs02116,0)=2 AND ISNULL(bs02109,0)=1 AND bs02114>0 AND ISNULL(bs02117,0)<bs02114 and bs02113=";
                    sql+="'" + EscapeSql(keyid) + "' )";
                } else {
                    // OutAmt totals bs01815 over every sdbs018 row whose sdbs017 header points at
                    // the order. NeedPay is bs01514 minus bs01517.
                    sql = @"SELECT bs01501,bs01502,types='销售订单',bs01503,bs01514,bs01517=ISNULL(bs01517,0),OutAmt=isnull((select sum(isnull(bs01815,0)) from sdbs018 where bs01802 in (select bs01701 from sdbs017 where bs01706=bs01501)),0),
                NeedPay=isnull(bs01514,0) - isnull(bs01517,0),bs01511 FROM  dbo.sdbs015 WHERE    ISNULL(bs01515,0)=0 AND  bs01514!=0 AND ISNULL(bs01508,0)=1 and bs01504=";
                    sql += "'" + EscapeSql(keyid) + "' ";
                    // Placed by position under the first SELECT's names: these rows' NeedPay lands
                    // under OutAmt and their holdPay under NeedPay. Only rows with bs02316=2,
                    // bs02309=1 and bs02317 below bs02314 are included.
                    sql += @"UNION ALL( SELECT bs02301 ,bs02302,types='销售退货',bs02303,bs02314,bs02317=ISNULL(bs02317,0),NeedPay=bs02314,
                     holdPay=isnull(bs02314,0)-isnull(bs02317,0),bs02312 FROM dbo.sdbs023 WHERE ISNULL(bs02316,0)=2 AND ISNULL(bs02309,0)=1 AND bs02314>0 AND ISNULL(bs02317,0)<bs02314 and bs02313=";
                    sql += "'" + EscapeSql(keyid) + "' )";
                }
                System.Data.DataTable dt = DataHelp.GetDataSet(sql, ConnectionString);
                // No rows gives an error object rather than an empty list.
                if (dt == null || dt.Rows.Count == 0) {
                    return "{\"statue\":\"error\",\"msg\":\"该客户没有对应单据\"}";
                }
                return "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJsonN(dt) + "}";
            } catch (Exception) {
                return "{\"statue\":\"error\",\"msg\":\"系统错误\"}";
            }
        }
        //销售单核销
        public string addpayxs(string context) {
            try {
                //核销金额
                string[] orderid = Extensions.Request(context, "jsonid").ToString().Split(',');
                string numid = Extensions.Request(context, "jsonid").ToString();
                string[] orderamt = Extensions.Request(context, "jsonnum").ToString().Split(',');

                string bankid = Extensions.Request(context, "bankid").ToString();
                string cuid = Extensions.Request(context, "keyid").ToString();
                string userid = Extensions.Request(context, "userid").ToString();
                //关联订单取 价税合计、已付
                string sql = "select monall=sum(bs01514),monpay=sum(bs01517) from sdbs015 where bs01501 in ('" + EscapeSql(numid).Replace(",", "','") + @"') union all(select 0-sum(bs02314),0-sum(bs02317) from sdbs023 where bs02301 in ('" + EscapeSql(numid).Replace(",", "','") + @"'))";
                // The outer SUM folds the two UNION rows into one, so mtable always has a single
                // row for the header totals below.
                sql = "SELECT mon1=SUM(monall),mon3=SUM(monpay) FROM (" + sql + ") as BTN";
                System.Data.DataTable mtable = DataHelp.GetDataSet(sql, ConnectionString);
                // Numbered by getAuto with form 12192's rule, before any row is built.
                string xsno = getAuto("12192");
                System.Data.DataTable dt = DataHelp.GetDataSet("select  * from sdim092 where 1=2", ConnectionString);    //创建主表 用于插入响应字段
                string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'", ConnectionString);
                dt.Clear();
                System.Data.DataRow row = dt.NewRow();
                string mainid = FunctionHelp.getRandomStrByTime();
                row["im09201"] = mainid; //主键ID
                row["im09202"] = xsno;//单据编号
                row["im09203"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); //单据日期
                row["im09205"] = cuid;
                row["im09206"] = userid;
                row["im09207"] = mtable.Rows[0]["mon1"];
                row["im09208"] = mtable.Rows[0]["mon3"];
                // Placeholder, overwritten with the signed total after the detail loop.
                row["im09209"] = 0;
                row["im09210"] = bankid;
                row["im09211"] = "";
                row["im09212"] = "";
                row["im09213"] = userid;
                row["im09214"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                row["im09215"] = 0;
                row["im09216"] = "";
                row["im09217"] = "";
                row["im09219"] = 0;
                string paytype = Extensions.Request(context, "paytype").ToString();
                // paytype has no default and must be an integer string. A missing or non-numeric
                // value throws, which the outer handler catches.
                row["im09220"] = int.Parse(paytype);
                row["im09221"] = 0;
                SqlDataAdapter adp1 = ReadSP("12192", true);
                SqlDataAdapter adp2 = ReadSP("12192", false);
                //明细
                DataTable tab = DataHelp.GetDataSet("select * from sdim093 where 1=2", ConnectionString);
                double subamt = 0;
                // jsonnum needs at least as many entries as jsonid, or orderamt[i] throws
                // IndexOutOfRangeException. Extra amounts are ignored.
                for (int i = 0; i < orderid.Length; i++) {
                    System.Data.DataRow taborow = tab.NewRow();
                    taborow["im09301"] = FunctionHelp.getRandomStrByTime();
                    taborow["im09302"] = mainid; //主表ID
                    taborow["im09303"] = orderid[i];
                    taborow["im09304"] = double.Parse(orderamt[i]);
                    subamt += double.Parse(orderamt[i]);
                    taborow["im09305"] = "";
                    // Positive amounts get flag 0, and zero or negative amounts get flag 1. For
                    // example, jsonnum "100,-30" gives flags 0 and 1 and a subamt of 70.
                    if (double.Parse(orderamt[i]) > 0) {
                        taborow["im09306"] = 0;
                    } else {
                        taborow["im09306"] = 1;
                    }
                    tab.Rows.Add(taborow);
                }
                // Both header total fields take the signed sum of all detail amounts, set after
                // the loop has seen every one.
                row["im09209"] = subamt;
                row["im09221"] = subamt;
                dt.Rows.Add(row);
                // The inner catch covers the save and the check call, and the outer one covers
                // parsing and lookups. Both return only the message text in quotes.
                try {
                    DataHelp.UpdateInTransaction(ConnectionString, adp1, dt, adp2, tab);
                    if (needcheck == "0") {
                        FunctionHelp.checkfunction(userid, "12192", mainid, ConnectionString);
                    }
                    return "\"yes\"";
                } catch (Exception ex) {
                    return "\"" + ex.Message + "\"";
                }
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }

        }

        //采购单核销
        public string AddPurchasePayment(string context) {
            try {
                //核销金额
                string[] orderid = Extensions.Request(context, "jsonid").ToString().Split(',');
                string numid = Extensions.Request(context, "jsonid").ToString();
                string[] orderamt = Extensions.Request(context, "jsonnum").ToString().Split(',');

                string bankid = Extensions.Request(context, "bankid").ToString();
                string cuid = Extensions.Request(context, "keyid").ToString();
                string userid = Extensions.Request(context, "userid").ToString();
                //关联订单取 价税合计、已付
                string sql = "select monall=sum(bs00314),monyu=sum(bs00326),monpay=sum(bs00316) from sdbs003 where bs00301 in ('" + EscapeSql(numid).Replace(",", "','") + @"') union all(select 0-sum(bs02114),0,0-sum(bs02117) from sdbs021 where bs02101 in ('" + EscapeSql(numid).Replace(",", "','") + @"'))";
                sql = "SELECT mon1=SUM(monall),mon2=SUM(monyu),mon3=SUM(monpay) FROM (" + sql + ") as BTN";
                System.Data.DataTable mtable = DataHelp.GetDataSet(sql, ConnectionString);
                string cgno = getAuto("12190");
                DataTable dt = DataHelp.GetDataSet("select  * from sdim090 where 1=2", ConnectionString);    //创建主表 用于插入响应字段
                string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'", ConnectionString);
                dt.Clear();
                System.Data.DataRow row = dt.NewRow();
                string mainid = FunctionHelp.getRandomStrByTime();

                row["im09001"] = mainid; //主键ID
                row["im09002"] = cgno;//单据编号
                row["im09003"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); //单据日期
                row["im09005"] = cuid;
                row["im09006"] = userid;
                row["im09007"] = mtable.Rows[0]["mon1"];
                row["im09008"] = mtable.Rows[0]["mon3"];
                row["im09009"] = 0;
                row["im09010"] = bankid;
                row["im09011"] = "";
                row["im09012"] = "";
                row["im09013"] = userid;
                row["im09014"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                row["im09015"] = 0;
                row["im09016"] = "";
                row["im09017"] = "";
                row["im09019"] = 0;
                string paytype = Extensions.Request(context, "paytype").ToString();
                row["im09020"] = int.Parse(paytype);
                row["im09021"] = 0;
                SqlDataAdapter adp1 = ReadSP("12190", true);
                SqlDataAdapter adp2 = ReadSP("12190", false);
                //明细

                DataTable tab = DataHelp.GetDataSet("select * from sdim091 where 1=2", ConnectionString);
                double subamt = 0;
                // Uses the same id and amount pairing and the same sign flag as the sales version:
                // im09106 is 0 for positive amounts and 1 otherwise.
                for (int i = 0; i < orderid.Length; i++) {
                    System.Data.DataRow taborow = tab.NewRow();
                    taborow["im09101"] = FunctionHelp.getRandomStrByTime();
                    taborow["im09102"] = mainid; //主表ID
                    taborow["im09103"] = orderid[i];
                    taborow["im09104"] = double.Parse(orderamt[i]);
                    subamt += double.Parse(orderamt[i]);
                    taborow["im09105"] = "";
                    if (double.Parse(orderamt[i]) > 0) {
                        taborow["im09106"] = 0;
                    } else {
                        taborow["im09106"] = 1;
                    }
                    tab.Rows.Add(taborow);
                   
                }
                // The header totals are again the signed sum of the detail amounts.
                row["im09009"] = subamt;
                row["im09021"] = subamt;
                dt.Rows.Add(row);
               
                try {
                    DataHelp.UpdateInTransaction(ConnectionString, adp1, dt, adp2, tab);
                    if (needcheck == "0") {
                        FunctionHelp.checkfunction(userid, "12190", mainid, ConnectionString);
                    }
                    return "\"yes\"";
                } catch (Exception ex) {
                    return "\"" + ex.Message + "\"";
                }
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }

        }
        //单据列表
        public string getlistxs(string context) {
            // logid drives the permission check, while userid, read later, drives the row scope.
            // They are separate request fields.
            string uid = Extensions.Request(context, "logid").ToString();
            bool ispow = false;
            string stype = Extensions.Request(context, "stype") ?? "";
            if (uid == "admin") {
                ispow = true;
            } else {
                string sqlp = "select count(1) from sdpz025 where pz02502='" + EscapeSql(uid) + "' and pz02504=2   AND pz02503 =(SELECT TOP  1 pz01701 FROM sdpz017 WHERE pz01704 IN (SELECT  pz00101 FROM sdpz001 WHERE pz00102='12015'))";
                string powc = DataHelp.countUser(sqlp, ConnectionString);
                if (powc == "1") {
                    ispow = true;
                }
            }
            if (!ispow) {
                return "{\"statue\":\"error\",\"msg\":\"权限不足\"}";
            }
            string sql = "";
            string dt1 = Extensions.Request(context, "stime") ?? "1977-01-01";
            string dt2 = Extensions.Request(context, "etime") ?? "2050-12-30";
            switch (stype) {
                //出库单
                case "xsck":
                    // Each query is wrapped in a derived table so that its aliases ddnum, kehu,
                    // person, cangku and uid can be used in the appended conditions. WHERE 1=1
                    // lets every appended clause start with "and".
                    sql = string.Format(@"SELECT *  FROM ( SELECT id=bs01501,ddnum=bs01502,stime=bs01503,kehu=ISNULL((SELECT TOP 1 st00902 FROM sdst009 WHERE st00901=bs01504),'')
                    ,person=ISNULL((SELECT TOP 1 st00603 FROM sdst006 WHERE st00601=bs01505),''),
                    cangku=ISNULL((SELECT TOP 1 ps00402 FROM sdps004 WHERE ps00401=bs01516),''),etime=bs01512,uid=bs01505
                     FROM dbo.sdbs015 WHERE  bs01508=1 AND ISNULL(bs01513,0)=0 and bs01503>='{0}' and bs01503<='{1}') AS BNT WHERE 1=1", EscapeSql(dt1), EscapeSql(dt2));
                    break;
                //销售退货
                case "xsrk":
                    // The sdbs017 rows are listed when bs01709=1. etime reuses bs01703, the same
                    // column as stime.
                    sql = string.Format(@"SELECT *  FROM ( SELECT id=bs01701,ddnum=bs01702,stime=bs01703,kehu=ISNULL((SELECT TOP 1 st00902 FROM sdst009 WHERE st00901=bs01713),'')
                    ,person=ISNULL((SELECT TOP 1 st00603 FROM sdst006 WHERE st00601=bs01705),''),
                    cangku=ISNULL((SELECT TOP 1 ps00402 FROM sdps004 WHERE ps00401=bs01704),''),etime=bs01703,uid=bs01705
                     FROM dbo.sdbs017 WHERE  bs01709=1  and bs01703>='{0}' and bs01703<='{1}') AS BNT WHERE 1=1", EscapeSql(dt1), EscapeSql(dt2));
                    break;
                //采购入库
                case "cgrk":
                    // Same shape as the sdbs015 query, for sdbs003 rows with bs00308=1 and bs00313
                    // null or 0, with cangku taken from bs00322.
                    sql = string.Format(@" SELECT *  FROM ( SELECT id=bs00301,ddnum=bs00302,stime=bs00303,kehu=ISNULL((SELECT TOP 1 st00902 FROM sdst009 WHERE st00901=bs00304),'')
                    ,person=ISNULL((SELECT TOP 1 st00603 FROM sdst006 WHERE st00601=bs00305),''),
                    cangku=ISNULL((SELECT TOP 1 ps00402 FROM sdps004 WHERE ps00401=bs00322),''),etime=bs00312,uid=bs00305
                     FROM dbo.sdbs003 WHERE  bs00308=1 AND ISNULL(bs00313,0)=0 and bs00303>='{0}' and bs00303<='{1}') AS BNT WHERE 1=1", EscapeSql(dt1), EscapeSql(dt2));
                    break;
                //出库单
                case "cgck":
                    // Same shape for sdbs005 rows with bs00509=1. etime again repeats the date
                    // column.
                    sql = string.Format(@" SELECT *  FROM ( SELECT id=bs00501,ddnum=bs00502,stime=bs00503,kehu=ISNULL((SELECT TOP 1 st00902 FROM sdst009 WHERE st00901=bs00513),'')
                    ,person=ISNULL((SELECT TOP 1 st00603 FROM sdst006 WHERE st00601=bs00505),''),
                    cangku=ISNULL((SELECT TOP 1 ps00402 FROM sdps004 WHERE ps00401=bs00504),''),etime=bs00503,uid=bs00505
                     FROM dbo.sdbs005 WHERE  bs00509=1  and bs00503>='{0}' and bs00503<='{1}') AS BNT WHERE 1=1", EscapeSql(dt1), EscapeSql(dt2));
                    break;
            }
            string searchstr = Extensions.Request(context, "keyword") ?? "";
            if (searchstr != "") {
                // The keyword is matched against ddnum, kehu, person and cangku run together, so a
                // single term can hit any of them.
                sql = sql + " and ddnum+kehu+person+cangku like '%" + EscapeSql(searchstr) + "%'";
            }
            string powsql = Extensions.Request(context, "ddpow") ?? "";
            string userid = Extensions.Request(context, "userid").ToString();
            // "admin" sees every row. For others, powuser adds a condition chosen by ddpow.
            if (userid != "admin") {
                sql += powuser(userid, powsql);
            }
            return "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(DataHelp.GetDataSet(sql, ConnectionString)) + "}";
        }
        //权限用户
        public string powuser(string uid, string pow) {
            if (pow == "") {
                return "";
            } else if (pow == "1") {
                return " and uid='" + EscapeSql(uid) + "' ";
            } else if (pow == "2") {
                // If the user has no sdst006 row, the inner select yields NULL, the comparison is
                // never true, and the list comes back empty.
                return " and  uid in (select st00601 from sdst006 where  st00609=(select st00609 from sdst006 s1 where s1.st00601='" + EscapeSql(uid) + "')) ";
            } else {
                return "";
            }
        }
        //新增出库
        public string addbs01507(string context) {
            try {
                string[] bs01601s = Extensions.Request(context, "jsonid").ToString().Split(',');
                string bs16301 = Extensions.Request(context, "jsonid").ToString();
                string[] bs01610 = Extensions.Request(context, "jsonnum").ToString().Split(',');

                string keyid = Extensions.Request(context, "keyid").ToString();
                string userid = Extensions.Request(context, "userid").ToString();
                // isadd signs the quantities: 1 for "xsckd" and -1 otherwise. Through
                // ProcessRequest only "xsckd" reaches this method.
                int isadd = Extensions.Request(context, "type").ToString() == "xsckd" ? 1 : -1;
                string[] bb = new string[3];
                bb[0] = "select bs01501,bs01502,bs01504,bs01516 from sdbs015 where bs01501='" + EscapeSql(keyid) + "'";
                bb[1] = "select bs01601,bs01603,bs01604,bs01605,bs01606,bs01608,bs01609,bs01610,bs01611,bs01616,bs01617 from sdbs016 where bs01601 in ('" + EscapeSql(bs16301).Replace(",", "','") + "')";
                // With 1=2 this query only supplies the sdbs018 columns, plus a computed bs01605
                // column. That column is the sdbs016 row's bs01605 minus the bs01805 of the other
                // sdbs018 rows for the same sdbs016 row.
                bb[2] = "select *,bs01605=isnull((select top 1 bs01605 from sdbs016 where bs01601=bs01806),0)-isnull((select sum(isnull(#1.bs01805,0)) from sdbs018 #1 where #1.bs01806=#2.bs01806 and #1.bs01801<>#2.bs01801),0) from sdbs018 #2 where 1=2";
                DataSet ds = DataHelp.getDs(bb, ConnectionString);
                // The three results are read by the names "0", "1" and "2", one per query in bb,
                // in order.
                System.Data.DataTable dt = ds.Tables["0"];
                System.Data.DataTable dt1 = ds.Tables["1"];
                System.Data.DataTable tabs = ds.Tables["2"];
                string bsno = dt.Rows[0]["bs01502"].ToString();
                string bsno1 = "/XS";
                if (isadd == -1) {
                    bsno1 = "/TT";
                }
                // The number is the source document's bs01502 plus "/XS" (or "/TT" when isadd is
                // -1) plus a three-digit counter. The highest existing bs01702 with that prefix is
                // read back to continue the counter.
                System.Data.DataTable pickTable = DataHelp.GetDataSet("select top 1 * from sdbs017 where bs01702 like '" + EscapeSql(bsno + bsno1) + "%' order by bs01702 desc", ConnectionString);

                string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'", ConnectionString);

                string pickno = "";
                if (pickTable.Rows.Count > 0) {
                    string code = pickTable.Rows[0]["bs01702"].ToString();
                    int len = code.Length;
                    // The last three characters are the counter: "S5/XS009" gives "009", then 10,
                    // padded to "010", so the result is "S5/XS010". 999 becomes "1000", one digit
                    // longer. With no earlier row, the counter starts at "001".
                    string num = code.Substring(len - 3, 3);
                    string code1 = (System.Convert.ToInt32(num) + 1).ToString();
                    int i = code1.Length;
                    for (; i < 3; i++) {
                        code1 = "0" + code1;
                    }
                    pickno = code.Substring(0, len - 3) + code1;
                } else {
                    pickno = bsno + bsno1+"001";
                }

                // The table just read is cleared and reused, so the new row has exactly the
                // sdbs017 columns.
                pickTable.Clear();
                System.Data.DataRow pickrow = pickTable.NewRow();
                string pickguid = FunctionHelp.getRandomStrByTime();
                pickrow["bs01701"] = pickguid;
                pickrow["bs01702"] = pickno;
                pickrow["bs01703"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                string bank = Extensions.Request(context, "cangku") ?? "";
                // An absent or empty cangku falls back to the source document's bs01516.
                if (bank == "") {
                    bank = dt.Rows[0]["bs01516"].ToString();
                }
                pickrow["bs01704"] = bank;
                pickrow["bs01705"] = userid;
                pickrow["bs01706"] = dt.Rows[0]["bs01501"].ToString();
                pickrow["bs01707"] = userid;
                pickrow["bs01708"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                pickrow["bs01709"] = 0;
                pickrow["bs01710"] = "";
                pickrow["bs01711"] = "";
                pickrow["bs01712"] = "";
                pickrow["bs01713"] = dt.Rows[0]["bs01504"].ToString();
                pickrow["bs01714"] = "";
                pickrow["bs01715"] = "";
                pickrow["bs01716"] = 0;
                pickrow["bs01717"] = 0;
                pickTable.Rows.Add(pickrow);

                SqlDataAdapter adp1 = ReadSP("12017", true);
                SqlDataAdapter adp2 = ReadSP("12017", false);
                for (int i = 0; i < bs01601s.Length; i++) {
                    // Every jsonid must be among the sdbs016 rows loaded above. An id outside that
                    // set gives an empty array, and [0] throws IndexOutOfRangeException, which the
                    // outer handler catches.
                    System.Data.DataRow bs01s = dt1.Select("bs01601='" + EscapeSql(bs01601s[i]) + "'")[0];
                    System.Data.DataRow taborow = tabs.NewRow();
                    taborow["bs01801"] = FunctionHelp.getRandomStrByTime();
                    taborow["bs01802"] = pickguid;
                    taborow["bs01803"] = bs01s["bs01603"].ToString();
                    taborow["bs01804"] = bs01s["bs01604"].ToString();
                    // The quantity and, below, bs01809 carry the isadd sign, while bs01815 is
                    // bs01617 times the unsigned quantity.
                    taborow["bs01805"] = (float.Parse(bs01610[i]) * isadd).ToString();
                    taborow["bs01806"] = bs01s["bs01601"].ToString();
                    taborow["bs01807"] = bs01s["bs01606"].ToString();
                    taborow["bs01808"] = bs01s["bs01606"].ToString();
                    taborow["bs01809"] = (float.Parse(bs01s["bs01606"].ToString()) * float.Parse(bs01610[i]) * isadd);
                    taborow["bs01810"] = "";
                    taborow["bs01813"] = bs01s["bs01616"];
                    taborow["bs01814"] = bs01s["bs01617"];
                    taborow["bs01815"] = (float.Parse(bs01s["bs01617"].ToString()) * float.Parse(bs01610[i]));
                    // Fills the computed column with the quantity left on the sdbs016 row after
                    // this entry. For example, bs01605 10, quantity 4 and isadd 1 give "6".
                    taborow["bs01605"] = (float.Parse(bs01s["bs01605"].ToString()) - float.Parse(bs01610[i]) * isadd).ToString();
                    tabs.Rows.Add(taborow);
                }
                try {
                    DataHelp.UpdateInTransaction(ConnectionString, adp1, pickTable, adp2, tabs);
                    if (needcheck == "0") {
                        FunctionHelp.checkfunction(userid, "12017", pickguid, ConnectionString);
                    }
                    return "\"yes\"";
                } catch (Exception ex) {
                    return "\"" + ex.Message + "\"";
                }
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }
        }
        //采购出库单
        public string addbs01521(string context) {
            try {
                string[] bs01601s = Extensions.Request(context, "jsonid").ToString().Split(',');
                string bs16301 = Extensions.Request(context, "jsonid").ToString();
                string[] bs01610 = Extensions.Request(context, "jsonnum").ToString().Split(',');

                string keyid = Extensions.Request(context, "keyid").ToString();
                string userid = Extensions.Request(context, "userid").ToString();
                string[] bb = new string[3];
                // payid copies bs00325 from the sdbs003 row that this sdbs005 row points to
                // through bs00506, or '' when there is none.
                bb[0] = "select bs00501,bs00502,bs00504,bs00513,bs00516,payid=isnull((select top 1  bs00325 from sdbs003 where bs00301=bs00506),'') from sdbs005 where bs00501='" + EscapeSql(keyid) + "'";
                bb[1] = "select bs00601,bs00603,bs00604,bs00605,bs00606,bs00608,bs00607,bs00612,bs00613,bs00614,bs00609,bs00610,bs00611 from sdbs006 where bs00601 in ('" + EscapeSql(bs16301).Replace(",", "','") + "')";
                bb[2] = "select * from sdbs022  where 1=2";
                DataSet ds = DataHelp.getDs(bb, ConnectionString);
                System.Data.DataTable dt = ds.Tables["0"];
                System.Data.DataTable dt1 = ds.Tables["1"];
                System.Data.DataTable tabs = ds.Tables["2"];
                System.Data.DataTable pickTable = DataHelp.GetDataSet("select top 1 * from sdbs021 where 1=2", ConnectionString);
                string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'", ConnectionString);
                string pickno = getAuto("12021");
                pickTable.Clear();
                System.Data.DataRow pickrow = pickTable.NewRow();
                string pickguid = FunctionHelp.getRandomStrByTime();
                pickrow["bs02101"] = pickguid;
                pickrow["bs02102"] = pickno;
                pickrow["bs02103"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                string bank = Extensions.Request(context, "cangku") ?? "";
                if (bank == "") {
                    // An absent or empty cangku falls back to the source document's bs00504.
                    bank = dt.Rows[0]["bs00504"].ToString();
                }
                pickrow["bs02104"] = bank;   
                pickrow["bs02105"] = userid;
                pickrow["bs02106"] = dt.Rows[0]["bs00501"].ToString();
                pickrow["bs02107"] = userid;
                pickrow["bs02108"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                pickrow["bs02109"] = 0;
                pickrow["bs02110"] = "";
                pickrow["bs02111"] = "";
                pickrow["bs02112"] = "";
                pickrow["bs02113"] = dt.Rows[0]["bs00513"].ToString();
                pickrow["bs02114"] = 0;
                pickrow["bs02115"] = dt.Rows[0]["payid"].ToString();
                pickrow["bs02116"] = 0;
                pickrow["bs02117"] = 0;
                pickTable.Rows.Add(pickrow);
                SqlDataAdapter adp1 = ReadSP("12021", true);
                SqlDataAdapter adp2 = ReadSP("12021", false);
                double priceamt = 0;
                // Each jsonid must match a loaded sdbs006 row, and jsonnum needs a value at each
                // position. Otherwise the indexing throws and the outer handler reports it.
                for (int i = 0; i < bs01601s.Length; i++) {
                    System.Data.DataRow bs01s = dt1.Select("bs00601='" + EscapeSql(bs01601s[i]) + "'")[0];
                    System.Data.DataRow taborow = tabs.NewRow();
                    taborow["bs02201"] = FunctionHelp.getRandomStrByTime();
                    taborow["bs02202"] = pickguid;
                    taborow["bs02203"] = bs01s["bs00603"].ToString();
                    taborow["bs02204"] = bs01s["bs00604"].ToString();
                    taborow["bs02205"] = float.Parse(bs01610[i]).ToString();
                    taborow["bs02206"] = bs01s["bs00601"].ToString();
                    taborow["bs02207"] = float.Parse(bs01610[i]).ToString();
                    taborow["bs02208"] = bs01s["bs00607"];
                    // The line value is bs00607 times the quantity, and the same product is added
                    // to priceamt. For example, 5 × 2 plus 3 × 1 gives 13.
                    taborow["bs02209"] = (float.Parse(bs01s["bs00607"].ToString()) * float.Parse(bs01610[i]));
                    taborow["bs02210"] = 0;
                    priceamt += (float.Parse(bs01s["bs00607"].ToString()) * float.Parse(bs01610[i]));
                    taborow["bs02211"] = bs01s["bs00612"];
                    taborow["bs02212"] = bs01s["bs00613"];
                    // bs02213 is the quantity times bs00613. The quantity is never signed here.
                    taborow["bs02213"] = (float.Parse(bs01610[i]) * float.Parse(bs01s["bs00613"].ToString()));
                    tabs.Rows.Add(taborow);
                }
                //退货价税合计
                pickrow["bs02114"] = priceamt;
                // The header's bs02114 was set from priceamt just above. pickrow was already added
                // to pickTable, and changing it afterwards still changes that same row, so the
                // saved total equals the sum of line values.
                try {
                    DataHelp.UpdateInTransaction(ConnectionString, adp1, pickTable, adp2, tabs);
                    if (needcheck == "0") {
                        FunctionHelp.checkfunction(userid, "12021", pickguid, ConnectionString);
                    }
                    return "\"yes\"";
                } catch (Exception ex) {
                    return "\"" + ex.Message + "\"";
                }
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }
        }
        //销售退货
        public string addbs01523(string context) {
            try {
                string[] bs01601s = Extensions.Request(context, "jsonid").ToString().Split(',');
                string bs16301 = Extensions.Request(context, "jsonid").ToString();
                string[] bs01610 = Extensions.Request(context, "jsonnum").ToString().Split(',');

                string keyid = Extensions.Request(context, "keyid").ToString();
                string userid = Extensions.Request(context, "userid").ToString();

                string[] bb = new string[3];
                //原订单检索
                bb[0] = "select bs01701,bs01702,bs01704,bs01713,bs01716,payid=isnull((select top 1  bs01524 from sdbs015 where bs01501=bs01706),'') from sdbs017 where bs01701='" + EscapeSql(keyid) + "'";
                //要退的数量
                bb[1] = "select bs01801,bs01803,bs01804,bs01805,bs01806,bs01807,bs01813,bs01814,bs01808,bs01809,bs01810,bs01811 from sdbs018 where bs01801 in ('" + EscapeSql(bs16301).Replace(",", "','") + "')";
                bb[2] = "select * from sdbs024  where 1=2";
                DataSet ds = DataHelp.getDs(bb, ConnectionString);
                System.Data.DataTable dt = ds.Tables["0"];
                System.Data.DataTable dt1 = ds.Tables["1"];
                System.Data.DataTable tabs = ds.Tables["2"];
                //增加退货单
                System.Data.DataTable pickTable = DataHelp.GetDataSet("select top 1 * from sdbs023 where 1=2", ConnectionString);
                string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'", ConnectionString);
                string pickno = getAuto("12023");
                pickTable.Clear();
                System.Data.DataRow pickrow = pickTable.NewRow();
                string pickguid = FunctionHelp.getRandomStrByTime();
                pickrow["bs02301"] = pickguid;
                pickrow["bs02302"] = pickno;
                pickrow["bs02303"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                string bank = Extensions.Request(context, "cangku") ?? "";
                if (bank == "") {
                    // An absent or empty cangku falls back to the source document's bs01704.
                    bank = dt.Rows[0]["bs01704"].ToString();
                }
                pickrow["bs02304"] = bank;
                pickrow["bs02305"] = userid;
                pickrow["bs02306"] = dt.Rows[0]["bs01701"].ToString();
                pickrow["bs02307"] = userid;
                pickrow["bs02308"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                pickrow["bs02309"] = 0;
                pickrow["bs02310"] = "";
                pickrow["bs02311"] = "";
                pickrow["bs02312"] = "";
                pickrow["bs02313"] = dt.Rows[0]["bs01713"].ToString();
                pickrow["bs02314"] = 0;
                pickrow["bs02315"] = dt.Rows[0]["payid"].ToString();
                pickrow["bs02316"] = 0;
                pickrow["bs02317"] = 0;
                pickTable.Rows.Add(pickrow);
                SqlDataAdapter adp1 = ReadSP("12023", true);
                SqlDataAdapter adp2 = ReadSP("12023", false);
                double priceamt = 0;
                //退货价税金额的计算
                for (int i = 0; i < bs01601s.Length; i++) {
                    // Each jsonid must be among the sdbs018 rows loaded above, or [0] throws and
                    // the outer handler reports it.
                    System.Data.DataRow bs01s = dt1.Select("bs01801='" + EscapeSql(bs01601s[i]) + "'")[0];
                    System.Data.DataRow taborow = tabs.NewRow();
                    taborow["bs02401"] = FunctionHelp.getRandomStrByTime();
                    taborow["bs02402"] = pickguid;
                    taborow["bs02403"] = bs01s["bs01803"].ToString();
                    taborow["bs02404"] = bs01s["bs01804"].ToString();
                    taborow["bs02405"] = float.Parse(bs01610[i]).ToString();
                    taborow["bs02406"] = bs01s["bs01801"].ToString();
                    taborow["bs02407"] = bs01s["bs01807"];
                    // The line value is bs01807 times the quantity and is added to priceamt.
                    // bs02412 is bs01814 times the same quantity.
                    taborow["bs02408"] = (float.Parse(bs01s["bs01807"].ToString()) * float.Parse(bs01610[i]));
                    priceamt += (float.Parse(bs01s["bs01807"].ToString()) * float.Parse(bs01610[i]));
                    taborow["bs02409"] = 0;
                    taborow["bs02410"] = bs01s["bs01813"];
                    taborow["bs02411"] = bs01s["bs01814"];
                    taborow["bs02412"] = (float.Parse(bs01s["bs01814"].ToString()) * float.Parse(bs01610[i])); 
                    tabs.Rows.Add(taborow);
                }
                //退货价税合计
                pickrow["bs02314"] = priceamt;
                // The header total set just above is the sum of every line value, because pickrow
                // is the same object already held in pickTable.
                try {
                    DataHelp.UpdateInTransaction(ConnectionString, adp1, pickTable, adp2, tabs);
                    if (needcheck == "0") {
                        FunctionHelp.checkfunction(userid, "12023", pickguid, ConnectionString);
                    }
                    return "\"yes\"";
                } catch (Exception ex) {
                    return "\"" + ex.Message + "\"";
                }
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }
        }
        //采购入库
        public string rudetail(string context) {
            string[] bs02101s = Extensions.Request(context, "jsonid").ToString().Split(',');
            string bs16301 = Extensions.Request(context, "jsonid").ToString();
            string[] bs02110 = Extensions.Request(context, "jsonnum").ToString().Split(',');

            string keyid = Extensions.Request(context, "keyid").ToString();
            string userid = Extensions.Request(context, "userid").ToString();
            // Through ProcessRequest only "cgrkd" reaches this method, so isadd is 1 on that path.
            int isadd = Extensions.Request(context, "type").ToString() == "cgrkd" ? 1 : -1;
            string[] bb = new string[3];
            //查询采购订单
            bb[0] = "select* from sdbs003 where bs00301='" + EscapeSql(keyid) + "'";
            // Each selected sdbs004 row gets an extra bs00605 column holding the total bs00605
            // already recorded against it in sdbs006, or 0 when there is none.
            bb[1] = "select *,bs00605=isnull((select sum(isnull(bs00605,0)) from sdbs006 where bs00606=bs00401),0) from sdbs004 where bs00401 in ('" + EscapeSql(bs16301).Replace(",", "','") + "')";
            // Only supplies the sdbs006 columns, plus a computed bs00405 column: the sdbs004 row's
            // bs00405 minus the bs00605 of the other sdbs006 rows for the same sdbs004 row.
            bb[2] = "select *,bs00405=isnull((select top 1 bs00405 from sdbs004 where bs00401=bs00606),0)-isnull((select sum(isnull(#1.bs00605,0)) from sdbs006 #1 where #1.bs00606=#2.bs00606 and #1.bs00601<>#2.bs00601),0) from sdbs006 #2 where 1=2";
            DataSet ds = DataHelp.getDs(bb, ConnectionString);
            System.Data.DataTable dt = ds.Tables["0"];
            System.Data.DataTable dt1 = ds.Tables["1"];
            System.Data.DataTable tabs = ds.Tables["2"];
            //采购订单
            string bsno = dt.Rows[0]["bs00302"].ToString();
            // The suffix is "/CG", or "/TH" when isadd is -1. The counter is continued the same
            // way as in addbs01507, with the last three characters incremented and padded.
            string bsno1 = "/CG";
            if (isadd == -1) {
                bsno1 = "/TH";
            }
            //到货单
            System.Data.DataTable pickTable = DataHelp.GetDataSet("select top 1 * from sdbs005 where bs00502 like '" + EscapeSql(bsno + bsno1) + "%' order by bs00502 desc", ConnectionString);
            string needcheck = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'", ConnectionString);
            string pickno = "";
            if (pickTable.Rows.Count > 0) {
                string code = pickTable.Rows[0]["bs00502"].ToString();
                int len = code.Length;
                string num = code.Substring(len - 3, 3);
                string code1 = (System.Convert.ToInt32(num) + 1).ToString();
                int i = code1.Length;
                for (; i < 3; i++) {
                    code1 = "0" + code1;
                }
                pickno = code.Substring(0, len - 3) + code1;
            } else {
                pickno = bsno + bsno1 + "001";
            }
            pickTable.Clear();
            System.Data.DataRow pickrow = pickTable.NewRow();
            string pickguid = FunctionHelp.getRandomStrByTime();
            pickrow["bs00501"] = pickguid;
            pickrow["bs00502"] = pickno;
            pickrow["bs00503"] = System.DateTime.Now.ToString("yyyy-MM-dd");
            string bank = Extensions.Request(context, "cangku") ?? "";
            if (bank == "") {
                // An absent or empty cangku falls back to the order's bs00322.
                bank=dt.Rows[0]["bs00322"].ToString();
            }
            pickrow["bs00504"] = bank;
            pickrow["bs00505"] = userid;
            pickrow["bs00506"] = dt.Rows[0]["bs00301"].ToString();
            pickrow["bs00507"] = userid;
            pickrow["bs00508"] = System.DateTime.Now.ToString("yyyy-MM-dd");
            pickrow["bs00509"] = 0;
            pickrow["bs00510"] = "";
            pickrow["bs00511"] = "";
            pickrow["bs00512"] = "";
            pickrow["bs00513"] = dt.Rows[0]["bs00304"].ToString();
            pickrow["bs00514"] = 0;
            pickrow["bs00515"] = 0;
            double priceamt = 0;
            SqlDataAdapter adp1 = ReadSP("12005", true);
            SqlDataAdapter adp2 = ReadSP("12005", false);
            for (int i = 0; i < bs02101s.Length; i++) {
                // Each jsonid must be among the sdbs004 rows loaded above, or [0] throws to the
                // caller.
                System.Data.DataRow bs01s = dt1.Select("bs00401='" + EscapeSql(bs02101s[i]) + "'")[0];
                System.Data.DataRow taborow = tabs.NewRow();
                taborow["bs00601"] = FunctionHelp.getRandomStrByTime();
                taborow["bs00602"] = pickguid;
                taborow["bs00603"] = bs01s["bs00403"].ToString();
                taborow["bs00604"] = bs01s["bs00404"].ToString();
                // The quantity and bs00608 carry the isadd sign, while bs00614 and priceamt use
                // the unsigned quantity times bs00417.
                taborow["bs00605"] = (float.Parse(bs02110[i]) * isadd).ToString();
                taborow["bs00606"] = bs01s["bs00401"].ToString();
                taborow["bs00607"] = bs01s["bs00406"].ToString();
                taborow["bs00608"] = (float.Parse(bs01s["bs00406"].ToString()) * float.Parse(bs02110[i]) * isadd);
                taborow["bs00609"] = "";
                taborow["bs00610"] = "";
                taborow["bs00612"] = bs01s["bs00408"];
                taborow["bs00613"] = bs01s["bs00417"].ToString();
                taborow["bs00614"] = (float.Parse(bs01s["bs00417"].ToString()) * float.Parse(bs02110[i]));
                priceamt += float.Parse(bs01s["bs00417"].ToString()) * float.Parse(bs02110[i]);
                taborow["bs00405"] = (float.Parse(bs01s["bs00405"].ToString()) - float.Parse(bs01s["bs00605"].ToString()) * isadd).ToString();
                tabs.Rows.Add(taborow);
            }
            // Here the header row is added only after its total is set.
            pickrow["bs00515"] = priceamt;
            pickTable.Rows.Add(pickrow);
            try {
                // Only this try turns exceptions into a quoted message. Everything earlier in the
                // method reaches the caller directly.
                DataHelp.UpdateInTransaction(ConnectionString, adp1, pickTable, adp2, tabs);
                if (needcheck == "0") {
                    FunctionHelp.checkfunction(userid, "12005", pickguid, ConnectionString);
                }
                return "\"yes\"";
            } catch (Exception ex) {
                return "\"" + ex.Message + "\"";
            }
        }
        //付款方列表
        public string opbank(string context) {
            string sql = @" SELECT * FROM   sdst011 WHERE  ISNULL(st01109,0)=0   ";
            return JsonHelp.ToJsonN(DataHelp.GetDataSet(sql, ConnectionString));
        }
        //仓库
        public string getoption(string context) {
            // Leaves out sdps004 rows with ps00410=1. A NULL counts as 0, so those rows are kept.
            string sql = @" SELECT ps00401,ps00402  FROM sdps004 WHERE ISNULL(ps00410,0)<>1 ";
            return JsonHelp.ToJsonN(DataHelp.GetDataSet(sql, ConnectionString));
        }
        //获取销售单据明细不包含关联领料单未领完的产品
        public string getdetal(string context) {
            try {
                string keyid = Extensions.Request(context, "keyid").ToString();
                //amt是未领完的 等于零不显示在列表上
                string sql = string.Format(@"SELECT * FROM (SELECT bs00201,bs00202,qrcode=bs00202,bs00203,id=bs01601,bs01605,st00102=ISNULL((SELECT st00102 FROM sdst001 WHERE st00101=bs01604),''), 
            amt=bs01605-ISNULL((SELECT SUM(bs01805) FROM dbo.sdbs018 
            WHERE  bs01806 =bs01601   ),0)
             FROM  dbo.sdbs016 LEFT JOIN sdbs002 ON bs00201=bs01603
              WHERE  bs01602 IN (SELECT bs01501 FROM dbo.sdbs015 WHERE bs01501='{0}' and bs01508=1 AND ISNULL(bs01513,0)=0) ) AS BTN where amt>0", EscapeSql(keyid));
                System.Data.DataTable dt = DataHelp.GetDataSet(sql, ConnectionString);
                string json = "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(dt) + "}";
                return json;
            } catch (Exception ex) {
                // Failures return an error object carrying the exception text.
                return "{\"statue\":\"error\",\"msg\":\"" + ex.Message + "\"}";
            }
        }
        //获取退货 销售退货单的明细
        public string getdetal1(string context) {
            try {
                string keyid = Extensions.Request(context, "keyid").ToString();
                //amt是未领完的 等于零不显示在列表上
                string sql = string.Format(@"SELECT * FROM (SELECT bs00201,bs00202,qrcode=bs00202,bs00203,id=bs01801,bs01805,st00102=ISNULL((SELECT st00102 FROM sdst001 WHERE st00101=bs01804),''), 
            amt=bs01805-ISNULL((SELECT SUM(bs02405) FROM dbo.sdbs024 
            WHERE  bs02406 =bs01801   ),0)
             FROM  dbo.sdbs018 LEFT JOIN sdbs002 ON bs00201=bs01803
              WHERE  bs01802 IN (SELECT bs01701 FROM dbo.sdbs017 WHERE bs01701='{0}' and bs01709=1  )) AS BTN where amt>0", EscapeSql(keyid));
                System.Data.DataTable dt = DataHelp.GetDataSet(sql, ConnectionString);
                string json = "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(dt) + "}";
                return json;
            } catch (Exception ex) {
                return "{\"statue\":\"error\",\"msg\":\"" + ex.Message + "\"}";
            }
        }

        //采购明细----出库单
        public string getdetalcg1(string context){
            try {
                string keyid = Extensions.Request(context, "keyid").ToString();
                //amt是未领完的 等于零不显示在列表上
                string sql = string.Format(@"SELECT * FROM (SELECT bs00201,bs00202,qrcode=bs00202,bs00203,id=bs00601,bs00605,st00102=ISNULL((SELECT st00102 FROM sdst001 WHERE st00101=bs00604),''), 
            amt=bs00605-ISNULL((SELECT SUM(bs02205) FROM dbo.sdbs022 
            WHERE  bs02206 =bs00601   ),0)
             FROM  dbo.sdbs006 LEFT JOIN sdbs002 ON bs00201=bs00603
              WHERE  bs00602 IN (SELECT bs00501 FROM dbo.sdbs005 WHERE bs00501='{0}' and bs00509=1  )) AS BTN where amt>0", EscapeSql(keyid));
                System.Data.DataTable dt = DataHelp.GetDataSet(sql, ConnectionString);
                string json = "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(dt) + "}";
                return json;
            } catch(Exception ex) {
                return "{\"statue\":\"error\",\"msg\":\"" + ex.Message + "\"}";
            }
        }

        //采购明细 采购入库单
        public string getdetalcg(string context) {
            try {
                string keyid = Extensions.Request(context, "keyid").ToString();
                string sql = string.Format(@"SELECT * FROM (SELECT bs00201,bs00202,qrcode=bs00202,bs00203,id=bs00401,bs00405,st00102=ISNULL((SELECT st00102 FROM sdst001 WHERE st00101=bs00404),''), 
            amt=bs00405-ISNULL((SELECT SUM(bs00605) FROM dbo.sdbs006 
            WHERE  bs00606 =bs00401   ),0)
             FROM  dbo.sdbs004 LEFT JOIN sdbs002 ON bs00201=bs00403
              WHERE  bs00402 IN (SELECT bs00301 FROM dbo.sdbs003 WHERE bs00301='{0}' and bs00308=1 AND ISNULL(bs00313,0)=0) ) AS BTN where amt>0", EscapeSql(keyid));
                System.Data.DataTable dt = DataHelp.GetDataSet(sql, ConnectionString);
                string json = "{\"statue\":\"success\",\"data\":" + JsonHelp.ToJson(dt) + "}";
                return json;
            } catch (Exception ex) {
                return "{\"statue\":\"error\",\"msg\":\"" + ex.Message + "\"}";
            }
        }
        /// <summary>
        /// Builds an adapter whose insert, update and delete commands call the stored procedures
        /// named in the sdpz001 row for vFormCode. The names come from pz00109 to pz00111 when
        /// MasterOrDetail is true, and from pz00117 to pz00119 when it is false. No select command
        /// is set.
        /// </summary>
        public virtual SqlDataAdapter ReadSP(string vFormCode, bool MasterOrDetail) {
            SqlDataAdapter adp = new SqlDataAdapter();
            DataTable DT;
            System.Data.DataRow MRow = null;
            string SPMain = "";
            string SPEdit = "";
            string SPDel = "";
            DataTable PZT1 = DataHelp.GetDataSet("select * from sdpz001 where pz00102='" + vFormCode + "'", ConnectionString);
            // With no sdpz001 row, MRow stays null and the next indexer call throws
            // NullReferenceException.
            if (PZT1.Rows.Count > 0) MRow = PZT1.Rows[0];
            if (MasterOrDetail) {
                SPMain = MRow["pz00109"].ToString();
                SPEdit = MRow["pz00110"].ToString();
                SPDel = MRow["pz00111"].ToString();
            } else {
                SPMain = MRow["pz00117"].ToString();
                SPEdit = MRow["pz00118"].ToString();
                SPDel = MRow["pz00119"].ToString();
            }
            // The parameter rows of all three procedures are loaded in one query. Ordering by
            // len(pz00203), then pz00203, puts "2" before "10", so digit-only values come out in
            // numeric order.
            string sql = "select pz00202, pz00204,pz00205,pz00206 from sdpz002 where (pz00202='" + SPMain + "'" + " or pz00202='" + SPEdit + "' or pz00202 = '" + SPDel + "') and pz00208=" + vFormCode + " order by len(pz00203),pz00203";
            DT = DataHelp.GetDataSet(sql, ConnectionString);
            // Each command takes only its own procedure's rows from DT, chosen by name inside
            // SetSPCommand.
            adp.InsertCommand = SetSPCommand(SPMain, DT);
            adp.UpdateCommand = SetSPCommand(SPEdit, DT);
            adp.DeleteCommand = SetSPCommand(SPDel, DT);
            return adp;
        }
        //获取sql存储过程命令根据存储过程的名称
        public SqlCommand SetSPCommand(string SPName, DataTable SPTable) {
            SqlCommand cmd = new SqlCommand();
            SqlConnection con1 = new SqlConnection();
            con1.ConnectionString = ConnectionString;
            cmd.Connection = con1;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = SPName;
            System.Data.DataRow[] rows = SPTable.Select("pz00202='" + SPName + "'");
            foreach (System.Data.DataRow row in rows) {
                // Every branch reassigns t, so the initial Char never survives. Type names not
                // listed, such as datetime or bit, become VarChar.
                SqlDbType t = SqlDbType.Char;
                switch (row["pz00206"].ToString()) {
                    case "varchar": t = SqlDbType.VarChar; break;
                    case "nvarchar": t = SqlDbType.NVarChar; break;
                    case "decimal": t = SqlDbType.Decimal; break;
                    case "tinyint": t = SqlDbType.TinyInt; break;
                    case "int": t = SqlDbType.Int; break;
                    case "image": t = SqlDbType.Image; break;
                    default: t = SqlDbType.VarChar; break;
                }
                SqlParameter a = new SqlParameter(row["pz00204"].ToString(), t);
                // SourceColumn ties the parameter to a column of the saved DataTable, so the
                // adapter takes each row's value from that column.
                a.SourceColumn = row["pz00205"].ToString();
                cmd.Parameters.Add(a);
            }
            return cmd;
        }
        //获取自动编号
        public string getAuto(string fid) {
            try {
                string[] sqlsp ={ "SELECT  TOP 1 pa00103 FROM sdpa001 WHERE  pa00107='C" + fid + "'" ,//自动编号规则
                            "select pz00112,pz00137 from sdpz001 where pz00102='"+fid+"'"
                                       };
                DataSet ds = DataHelp.getDs(sqlsp, ConnectionString);
                if (ds.Tables["0"].Rows.Count == 0) {
                    return "";
                }

                string codeRule = ds.Tables["0"].Rows[0]["pa00103"].ToString();
                string zdbm = ds.Tables["1"].Rows[0]["pz00137"].ToString();
                string bdbm = ds.Tables["1"].Rows[0]["pz00112"].ToString();
                DateTime dt = DateTime.Now;
                //修改年月日part
                string sqlCodeRule = codeRule.Replace("<YEAR>", dt.Year.ToString())
                    .Replace("<MONTH>", dt.Month > 9 ? dt.Month.ToString() : "0" + dt.Month)
                    .Replace("<DAY>", dt.Day > 9 ? dt.Day.ToString() : "0" + dt.Day);
                // The run of '*' marks the counter: first and last are its end indexes, and its
                // width is last - first + 1.
                int first = sqlCodeRule.IndexOf('*');
                int last = sqlCodeRule.LastIndexOf('*');
                sqlCodeRule = sqlCodeRule.Replace("*", "");//去掉星号
                // Finds the highest stored number that contains the fixed text. Sorting by length
                // first keeps a four-digit counter above any three-digit one.
                string sql = "select top 1 " + zdbm + " from " + bdbm + "  where " + zdbm + " like '%" + sqlCodeRule + "%' order by  len(" + zdbm + ") desc," + zdbm + " desc";
                DataTable dt2 = DataHelp.GetDataSet(sql, ConnectionString);
                int bm = 1; //自动编号
                string bm1 = "";//编号
                if (dt2.Rows.Count > 0) {
                    bm1 = dt2.Rows[0][0].ToString();
                    // Example: rule "P<MONTH><DAY>***" with month 3 and day 7 gives "P0307***",
                    // first 5, last 7, fixed text "P0307". A stored "P0307012" is not longer than
                    // 5 + 3, so bm2 is "012" and bm becomes 13. A stored "P03071000" is longer, so
                    // last moves to 8, bm2 is "1000" and bm becomes 1001.
                    if (sqlCodeRule.Length + last - first + 1 < bm1.Length) {
                        last = last + 1;//如果从数据库中获取的字符比这边的长 则要将last+1
                    }
                    string bm2 = bm1.Substring(first, last - first + 1);
                    bm = Convert.ToInt32(bm2) + 1;
                } else {
                    // With no stored match, the stars become zeros and bm stays 1, so "P0307000"
                    // leads to "P0307001".
                    bm1 = codeRule.Replace("*", "0").Replace("<YEAR>", dt.Year.ToString())
                    .Replace("<MONTH>", dt.Month > 9 ? dt.Month.ToString() : "0" + dt.Month)
                    .Replace("<DAY>", dt.Day > 9 ? dt.Day.ToString() : "0" + dt.Day);
                }
                // Pads bm with zeros up to the counter width: width 3 and bm 13 add one zero,
                // giving "P0307013". When bm is as wide as the counter or wider, num is 0 or less
                // and nothing is added.
                int num = last + 1 - first - bm.ToString().Length;
                string zeros = "";
                for (int i = 0; i < num; i++) {
                    zeros = zeros + "0";
                }
                string result = bm1.Substring(0, first) + zeros + bm.ToString();
                // Any text after the counter in the rule or the stored number is kept as the
                // suffix.
                if (last + 1 < bm1.Length) {
                    result = result + bm1.Substring(last + 1);
                }
                return result;
            } catch (Exception) {
                // throw; rethrows with the original stack trace, so callers see where the query or
                // the parse failed.
                throw;
            }
        }
        /// <summary>
        /// Always false, and nothing in this class reads it.
        /// </summary>
        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
