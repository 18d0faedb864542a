/*
 * Builds dashboard alert counts and user information as JSON. ProcessRequest sets con from
 * projectid and acts only when btntype is "index", which calls getindex; any other value returns
 * an empty string. Each private SQL template counts the rows for one alert and labels the count
 * with a literal title and formid. Templates containing {0} and {1} are filled with today's date
 * and a day window through string.Format, then joined with union into one query. getdata and
 * getbeiwang also read con, so it has to be set before they are called.
 */
using System;
using System.Data;
namespace appserver {
    public class warnming {
        /// <summary>
        /// Shared by every query method; only ProcessRequest assigns it.
        /// </summary>
        private string con = "";//数据连接
        //获取当前页面的控件值
        public string ProcessRequest(string context) {
            string projectid = context.Request("projectid") ?? "";
            this.con = Extensions.getCon(projectid);
            string btn = context.Request("btntype") ?? "";
            switch (btn) {
                case "index":
                    return getindex(context);
            }
            return "";
        }
        /// <summary>
        /// {0} is today's date and {1} is the day window. The condition datediff(dd, today,
        /// dateColumn) &lt;= N keeps every date up to N days ahead, including all past dates. With
        /// a window of 3, a date two days ago gives -2 &lt;= 3 and is counted.
        /// </summary>
        private string bs003sql= "select  inum=count(1),title='采购待收货',formid='12003' from sdbs003\r\n                                     where datediff(dd,'{0}',bs00312)<={1} and bs00308=1 and isnull(bs00313,0)=0 ";
        private string bs015sql= "select  inum=count(1),title='销售待发货',formid='12015' from sdbs015\r\n                                     where datediff(dd,'{0}',bs01512)<={1} and bs01508=1 and isnull(bs01513,0)=0 ";
        private string ym005sql = "select inum=count(1),title='计划未完工',formid='02505' from sdym005\r\n                                     where datediff(dd,'{0}',ym00506)<={1} and ym00512=1 and isnull(ym00514,0)=0 ";
        private string ym006sql = "select inum=count(1),title='加工未完工',formid='02506' from sdym006 left join sdym005 on ym00501=ym00604\r\n                                     where datediff(dd,'{0}',ym00608)<={1} and ym00614=1 and isnull(ym00615,0)=0 and isnull(ym00618,0)=0 and isnull(ym00514,0)=0 ";
        private string ym006sql02 = "select inum=count(1),title='委外未完工',formid='0250602' from sdym006 left join sdym005 on ym00501=ym00604\r\n                                     where datediff(dd,'{0}',ym00608)<={1} and ym00614=1 and isnull(ym00615,0)=1 and isnull(ym00618,0)=0 and isnull(ym00514,0)=0 ";
        /// <summary>
        /// This template and st009sql have no placeholders and are appended without formatting.
        /// </summary>
        private string bs009sql = "select inum=count(1),title='库存报警',formid='1200905'\r\n                            from sdbs009 left join sdbs002 on bs00902=bs00201 inner join sdbs037 on bs00903=bs03702 and bs03703=bs00201\r\n                        where ((isnull(bs00906,0)-isnull(bs00907,0)-isnull(bs00908,0) <=isnull(bs03705,0) and isnull(bs03705,0)<>0)\r\n                         or (isnull(bs00906,0)-isnull(bs00907,0)-isnull(bs00908,0) >=isnull(bs03704,0) and isnull(bs03704,0)<>0)) and isnull(bs00233,0)=0";
        private string st009sql = "select inum=count(1),title='客户应收付',formid='0010902'\r\n                                from(select * from (select *,\r\n                                    yishouAmt=(select sum(isnull(bs01517,0)) from sdbs015 where bs01508=1 and bs01504=st00901 and isnull(bs01515,0)=0),\r\n                                    yingshouAmt=(select sum(isnull(bs01717,0)) from sdbs017 where bs01709=1 and bs01706 in (select bs01501 from sdbs015 where bs01504=st00901 and isnull(bs01515,0)=0)),\r\n                                    yifuAmt=(select sum(isnull(bs00316,0)) from sdbs003 where bs00308=1 and bs00304=st00901 and isnull(bs00315,0)=0),\r\n                                    yingfuAmt=(select sum(isnull(bs00515,0)) from sdbs005 where bs00506 in (select bs00301 from sdbs003 where bs00304=st00901 and isnull(bs00315,0)=0))\r\n                                    from sdst009)#1)#2\r\n                                    where isnull(yingshouAmt,0)-isnull(yishouAmt,0)<>0  or isnull(yingfuAmt,0)-isnull(yifuAmt,0)<>0  or isnull(st00921,0)<>0 or isnull(st00922,0)<>'0'";
        /// <summary>
        /// 首页
        /// </summary>
        public string getindex(string context) {
            try {
                string backstr = "";
                // The default is "3", and any value that does not parse is replaced by "3", so
                // only integer text reaches the SQL. Negative numbers still parse.
                string day = context.Request("day") ?? "3";
                int dayValue;
                day = int.TryParse(day, out dayValue) ? dayValue.ToString() : "3";
                DateTime time = DateTime.Now;
                string date = time.ToString("yyyy-MM-dd");
                // Each branch carries its own literal title, so union produces one row per alert
                // rather than merging them.
                string sql = string.Format(bs003sql, date, day)
                            +" union "+string.Format(bs015sql, date, day)
                            + " union " + bs009sql
                            + " union " + st009sql;
                string iserp = context.Request("iserp") ?? "";
                // The extra branch has no inum alias, but union takes its column names from the
                // first select, so the column is still named inum.
                if(iserp=="1")
                {
                    sql += " union select count(1),title='待验收加工单',formid='02510' from sdym006  WHERE  ISNULL(ym00614,0)=1 AND ISNULL(ym00618,0)=0 ";
                }
                DataTable tat = DataHelp.GetDataSet(sql, this.con);
                backstr = "{\"datali\":" + JsonHelp.ToJson(tat);
                string userid = context.Request("userid").ToString().Replace("'", "''");
                string sql02 = "SELECT  st00602,st00603,st00402=ISNULL((SELECT st00402 FROM sdst004 WHERE  st00401=st00609),'') FROM sdst006 where st00601='"+userid+"'";
                // Response shape: {"datali":[counts],"msg":[],"info":[user rows]}. msg is always
                // an empty array.
                backstr += ",\"msg\":[],\"info\":"+ JsonHelp.ToJson(DataHelp.GetDataSet(sql02, this.con))+"}";
                return backstr;
            } catch(Exception e)  {
                FunctionHelp.WriteErorrLog(e);
                return "\"\"";
            }
        }
        /// <summary>
        /// 首页，获取数据
        /// </summary>
        public string getdata(string context) {
            // Uses a default window of 7 and adds the three ym templates that getindex leaves out.
            // It returns only the bare array of counts.
            string day = context.Request("day") ?? "7";
            int dayValue;
            day = int.TryParse(day, out dayValue) ? dayValue.ToString() : "7";
            DateTime time = DateTime.Now;
            string date = time.ToString("yyyy-MM-dd");
            string sql = string.Format(bs003sql, date, day)
                +" union "+ string.Format(bs015sql, date, day) 
                + " union " + string.Format(ym005sql, date, day)
                + " union " + string.Format(ym006sql, date, day)
                + " union " + string.Format(ym006sql02, date, day)
                + " union " + bs009sql
                + " union " + st009sql;
            DataTable tat = DataHelp.GetDataSet(sql, this.con);
            return JsonHelp.ToJson(tat);
        }

        /// <summary>
        /// 获取消息
        /// </summary>
        public string getbeiwang(string context) {
            string userid = context.Request("userid").ToString().Replace("'", "''");
            // Returns at most ten rows for the user where pz03612 is 0 or null, ordered by pz03611
            // descending.
            string sql = "select top 10 text=pz03602,id=pz03601,body=pz03603 from sdpz036 where isnull(pz03612,0)=0 and pz03608 = '"+ userid + "' order by pz03611 desc";
            return JsonHelp.ToJson(DataHelp.GetDataSet(sql, this.con));
        }


        //是否有效控制
        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
