/*
 * Drives the app server's form handlers (add, update, edit, autocode, delete, detail, check, list,
 * tree, data, rights and options) through Get with url=... query strings, then checks the stored
 * rows with Scalar and Sql. Most tests create their own records with NewCategory (form 12001) or
 * NewOrder (sales form 12015) and use the returned string as the record key. Tests that change
 * shared settings restore them in finally blocks so later tests see the defaults. The list and
 * tree tests replace every category row, so tests must not depend on categories made elsewhere.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, which keeps these tests from running
    /// alongside others that share the "db" collection and its database.
    /// </summary>
    [Collection("db")]
    public class FormJobsTests
    {
        /// <summary>
        /// Built in yyyyMMdd form to match the date part of the codes that autocode returns.
        /// </summary>
        static string Today { get { return DateTime.Now.ToString("yyyyMMdd"); } }

        static string NewCategory(string name, string parent = "")
        {
            // colvalue gives the values in colname order, separated by commas: the name, then the
            // parent key (empty for a root). The answer is used as the new bs00101 key.
            return (string)Get("url=Add.ashx&formid=12001&mainid=&bakid=1&userid=admin&colname=bs00102,bs00103&colvalue=" + name + "," + parent);
        }

        [Fact]
        public void AddSavesUpdatesAndRefusesDuplicate()
        {
            string id = NewCategory("五金");
            Assert.Equal("五金", Scalar("select bs00102 from sdbs001 where bs00101='" + id + "'"));
            // A second add with the same name gets the duplicate message instead of a key. The two
            // calls below show the same check when the mainid parameter is left out entirely.
            Assert.Equal("你输入的信息有重复!", (string)NewCategory("五金"));
            string noMainid = "url=Add.ashx&formid=12001&bakid=1&userid=admin&colname=bs00102,bs00103&colvalue=";
            Assert.Equal("你输入的信息有重复!", (string)Get(noMainid + "五金,"));
            Assert.Equal("钢材", Scalar("select bs00102 from sdbs001 where bs00101='" + (string)Get(noMainid + "钢材,") + "'"));
            Assert.Equal("yes", (string)Get("url=update.ashx&formid=12001&mainid=" + id + "&userid=admin&colname=bs00102,bs00103&colvalue=工具,"));
            Assert.Equal("工具", Scalar("select bs00102 from sdbs001 where bs00101='" + id + "'"));
            // Leaving out formid gives the parameter error instead of a save.
            Assert.Equal("请正确填写参数", (string)Get("url=Add.ashx&mainid=&userid=admin"));
        }

        [Fact]
        public void EditAnswersRecordAndFields()
        {
            string id = NewCategory("电器");
            // The answer is an array: [0] holds the record's rows and [1] the form's field
            // settings, each naming its column in pz00803. Without keyid, [0] comes back empty.
            JToken data = Get("url=Edit.ashx&formid=12001&keyid=" + id + "&userid=admin");
            Assert.Equal("电器", (string)data[0][0]["bs00102"]);
            Assert.Contains(data[1], f => (string)f["pz00803"] == "bs00102");
            Assert.Empty(Get("url=Edit.ashx&formid=12001&userid=admin")[0]);
        }
    
        static string NewOrder(string code)
        {
            // Deletes product GA1 and inserts it again, so every order starts from the same
            // product whatever earlier tests left. The order has one line for GA1 with quantity 2,
            // amount 5 and price 2.5.
            Sql("delete sdbs002 where bs00201='GA1' insert into sdbs002 (bs00201,bs00202,bs00203,bs00208,bs00210,bs00211,bs00233) values ('GA1','P001','螺丝','个',1.5,2.5,0)");
            return (string)Get("url=Add.ashx&formid=12015&mainid=&bakid=1&userid=admin&colname=bs01502,bs01503,bs01504&colvalue=" + code + ",2026-12-01,C1&ids=GA1&nums=2&mons=5&price=2.5");
        }

        [Fact]
        public void AutocodeContinuesFromHighestCode()
        {
            // Before any order with today's code exists, the first code ends in 001. After an
            // order saved as ...007, the next code is 008, so numbering follows the highest stored
            // code rather than a count of orders. Form 12001 has no code rule and gives an empty
            // array.
            Assert.Equal("XS" + Today + "001", (string)Get("url=autocode.ashx&formid=12015")[0]["text"]);
            NewOrder("XS" + Today + "007");
            JToken code = Get("url=autocode.ashx&formid=12015")[0];
            Assert.Equal("bs01502", (string)code["id"]);
            Assert.Equal("XS" + Today + "008", (string)code["text"]);
            Assert.Empty(Get("url=autocode.ashx&formid=12001"));
        }

        [Fact]
        public void AddWritesDetailRowsAndChecksAtOnceWithoutCheckStep()
        {
            string id = NewOrder("A-1");
            // The detail row takes quantity, amount and price from the request and the unit 个 from
            // product GA1. By default the saved order stays unchecked, with bs01508 equal to 0.
            Assert.Equal("2|5|2.5|个", Scalar("select bs01605||'|'||bs01607||'|'||bs01606||'|'||bs01604 from sdbs016 where bs01602='" + id + "'"));
            Assert.Equal("0", Scalar("select bs01508 from sdbs015 where bs01501='" + id + "'"));
            // With the CanNeedToCheck setting at 0, Add checks the order at once and records the
            // user in bs01509. The finally block puts the setting back to 1.
            Sql("update sdpa001 set pa00103='0' where pa00107='CanNeedToCheck'");
            try
            {
                string checkedId = NewOrder("A-2");
                Assert.Equal("1|admin", Scalar("select bs01508||'|'||bs01509 from sdbs015 where bs01501='" + checkedId + "'"));
            }
            finally { Sql("update sdpa001 set pa00103='1' where pa00107='CanNeedToCheck'"); }
        }

        [Fact]
        public void AddSavesPurchaseOrderWithItsLines()
        {
            Sql("insert into sdbs002 (bs00201,bs00202,bs00203,bs00208,bs00210,bs00211,bs00233) values ('PA1','P101','扳手','个',8,10,0),('PA2','P102','钳子','把',20,25,0)");
            // Two purchase lines of 20×8 and 8×20. The stored line prices 8 and 20 equal the
            // products' bs00210 values, not the bs00211 values 10 and 25.
            string id = (string)Get("url=Add.ashx&formid=12003&mainid=&bakid=1&userid=admin&colname=bs00302,bs00303,bs00304,bs00322,bs00314&colvalue=CG-A1,2026-12-11,KH2,CK1,320&ids=PA1,PA2&nums=20,8&mons=160,160");
            Assert.Equal("CG-A1|320", Scalar("select bs00302||'|'||bs00314 from sdbs003 where bs00301='" + id + "'"));
            // The ordered subquery puts PA1 before PA2 in the joined text.
            Assert.Equal("PA1 20 8 个,PA2 8 20 把", Scalar("select group_concat(bs00403||' '||bs00405||' '||bs00406||' '||bs00404) from (select * from sdbs004 where bs00402='" + id + "' order by bs00403)"));
        }
    
        [Fact]
        public void DelRemovesOneOrSeveralRecordsThroughDeleteProcedure()
        {
            string one = NewOrder("D-1");
            // Deleting one order removes both its header row and its detail rows. The del button
            // with two comma-separated keys answers with an empty string, and a request without
            // formid gets the parameter error.
            Assert.Equal("删除成功", (string)Get("url=Del.ashx&btntype=delone&formid=12015&keyid=" + one));
            Assert.Equal("0|0", Scalar("select (select count(1) from sdbs015 where bs01501='" + one + "')||'|'||(select count(1) from sdbs016 where bs01602='" + one + "')"));
            string a = NewCategory("D-a"), b = NewCategory("D-b");
            Assert.Equal("", (string)Get("url=Del.ashx&btntype=del&formid=12001&keyid=" + a + "," + b));
            Assert.Equal("0", Scalar("select count(1) from sdbs001 where bs00101 in ('" + a + "','" + b + "')"));
            Assert.Equal("请正确填写参数", (string)Get("url=Del.ashx&btntype=delone&keyid=" + a));
        }

        [Fact]
        public void DetailAnswersRecordAndItsGrid()
        {
            string id = NewOrder("E-1");
            Assert.Equal("E-1", (string)Get("url=detail.ashx&formid=12015&keyid=" + id)[0]["bs01502"]);
            // With type=all the answer is [record rows, grid, ...]. The grid holds [0] row values
            // with the product key in column 1, [1] column names and [2] per-column settings.
            JToken all = Get("url=detail.ashx&type=all&formid=12015&keyid=" + id);
            Assert.Equal("E-1", (string)all[0][0]["bs01502"]);
            JToken grid = all[1];
            Assert.Equal("GA1", (string)grid[0][0][1]);
            Assert.Equal(new[] { "id", "bs01603", "bs01605", "bs01606", "bs01607" }, grid[1].Select(t => (string)t));
            Assert.Equal("0", (string)all[2][0]);
            // The added sdpz013 rows change what grid part [2] returns, in both the detail and the
            // list detailList answers. They are deleted in finally so that other tests get the
            // default grid.
            Sql("insert into sdpz013 (pz01301,pz01313,pz01315) values ('T1','bs01606','1,2'),('T2','bs01607','3,4')");
            try
            {
                Assert.Equal("3|4", string.Join("|", Get("url=detail.ashx&type=all&formid=12015&keyid=" + id)[1][2].Select(o => o["num"])));
                Assert.Equal("3|4", string.Join("|", Get("url=list.ashx&type=detailList&formid=12015&keyid=" + id)[2].Select(o => o["num"])));
            }
            finally { Sql("delete sdpz013 where pz01301 in ('T1','T2')"); }
        }

        [Fact]
        public void CheckAndUncheckSeveralRecords()
        {
            string a = NewOrder("K-1"), b = NewOrder("K-2");
            Assert.Equal("操作成功", (string)Get("url=check.ashx&btntype=upStatue&formid=12015&StatueNow=1&userid=admin&keyIds=" + a));
            Assert.Equal("1|admin", Scalar("select bs01508||'|'||bs01509 from sdbs015 where bs01501='" + a + "'"));
            // A batch that includes the already-checked record a answers with the already-checked
            // message, yet record b still ends up checked, so the batch carries on past a.
            Assert.Equal("该单据已审核", (string)Get("url=check.ashx&btntype=upStatue&formid=12015&StatueNow=1&userid=admin&keyIds=" + a + "," + b));
            Assert.Equal("1", Scalar("select bs01508 from sdbs015 where bs01501='" + b + "'"));
            // StatueNow=0 unchecks the record again.
            Assert.Equal("操作成功", (string)Get("url=check.ashx&btntype=upStatue&formid=12015&StatueNow=0&userid=admin&keyIds=" + a));
            Assert.Equal("0", Scalar("select bs01508 from sdbs015 where bs01501='" + a + "'"));
            Assert.Contains(Get("url=check.ashx&btntype=getTreeList"), f => (string)f[0] == "12015");
        }

        [Fact]
        public void CheckToggleNeedsTheUsersRight()
        {
            string id = NewOrder("R-1");
            // UpStatue1 toggles between checked and unchecked. Without a matching sdpz025 right
            // the answer is empty and nothing changes.
            string toggle = "url=check.ashx&btntype=UpStatue1&formid=12015&keyId=" + id + "&userid=";
            Assert.Equal("", (string)Get(toggle + "u1"));
            // Right 3 on group G12015 lets u1 check. The next toggle by u1 is refused, while admin
            // can both uncheck and check.
            Sql("insert into sdpz025 (pz02501,pz02502,pz02503,pz02504) values ('R1','u1','G12015','3')");
            Assert.Equal("审核成功，状态已修改为已审核", (string)Get(toggle + "u1"));
            Assert.Equal("1|u1", Scalar("select bs01508||'|'||bs01509 from sdbs015 where bs01501='" + id + "'"));
            Assert.Equal("", (string)Get(toggle + "u1"));
            Assert.Equal("反审核成功，状态已修改为未审核", (string)Get(toggle + "admin"));
            Assert.Equal("0", Scalar("select bs01508 from sdbs015 where bs01501='" + id + "'"));
            Assert.Equal("审核成功，状态已修改为已审核", (string)Get(toggle + "admin"));
            // Pointing the form's update procedure at a name with no procedure makes the uncheck
            // fail, and the status stays 1. The finally block restores sp_sdbs015_update.
            Sql("update sdpz001 set pz00110='sp_missing' where pz00102='12015'");
            try { Assert.Equal("反审核失败", (string)Get(toggle + "admin")); }
            finally { Sql("update sdpz001 set pz00110='sp_sdbs015_update' where pz00102='12015'"); }
            Assert.Equal("1", Scalar("select bs01508 from sdbs015 where bs01501='" + id + "'"));
        }

        [Fact]
        public void FormSettingsRefreshAndAFailedSaveIsReported()
        {
            // Builds the form settings object directly instead of going through a handler.
            // RefreshData loads the code and key field of form 12001.
            var global = new appserver.Global1 { ConnectionString = Con, LoginUserID = "admin", UserID = "admin", LoginUserName = "" };
            var fm = new appserver.FormMessage(global, "12001", false, true);
            fm.RefreshData();
            Assert.Equal("12001|bs00101", fm.FormCode + "|" + fm.KeyField);
            fm.GetDTMaster("1=1");
            // Port 1 on the loopback address with a 2-second timeout gives a connection that
            // cannot succeed, so DTMasterUpdate must report failure by returning false.
            global.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=erp;User ID=sa;Password=x;Connect Timeout=2";
            Assert.False(fm.DTMasterUpdate());
        }

        [Fact]
        public void ErrorLogIsMovedAsidePastTwoMegabytes()
        {
            string log = Path.Combine(Directory.GetParent(System.Windows.Forms.Application.StartupPath).FullName, "Log.txt");
            // 2100 KB is more than 2 MB (2048 KB). After one new error, Log.txt holds only the new
            // entry and is far smaller than before.
            File.WriteAllText(log, new string('x', 2100 * 1024));
            appserver.FunctionHelp.WriteErorrLog(new Exception("新错误"));
            Assert.Contains("新错误", File.ReadAllText(log));
            Assert.True(new FileInfo(log).Length < 10000);
        }
    
        [Fact]
        public void ListPagesRecordsAndDetailRows()
        {
            // Replaces all categories with three rows: C2 has C1 as its parent, and C1 and C3 are
            // roots.
            Sql("delete sdbs001 insert into sdbs001 values ('C1','金属',''),('C2','螺钉类','C1'),('C3','刀具','')");
            // lensize=2 gives the first page [rows, total count, column names]. The total is 3
            // even though only 2 rows are returned.
            JToken first = Get("url=list.ashx&type=reload&formid=12001&lensize=2");
            Assert.Equal(new[] { "C1", "C2" }, first[0].Select(r => (string)r[0]));
            Assert.Equal("3", (string)first[1]);
            Assert.Equal(new[] { "id", "bs00102", "bs00103" }, first[2].Select(t => (string)t));
            // The list type reads its page size from lengSize, spelled differently from the reload
            // type's lensize.
            string page = "url=list.ashx&type=list&formid=12001&lengSize=2";
            Assert.Equal(new[] { "C3", "C2" }, Get(page + "&startIndex=1")[0].Select(r => (string)r[0]));
            // The keyword filters the rows, and the count part follows the filter (1, not 3).
            JToken found = Get(page + "&startIndex=0&keyword=螺钉");
            Assert.Equal("C2", (string)found[0].Single()[0]);
            Assert.Equal("1", (string)found[1]);
            // Part [6] of the sales form's reload answer lists its option columns, here one with
            // num 4 whose first choice is 现金.
            JToken options = Get("url=list.ashx&type=reload&formid=12015")[6].Single();
            Assert.Equal("4|现金", options["num"] + "|" + options["sjson"][0]);
            string order = NewOrder("L-1");
            JToken lines = Get("url=list.ashx&type=detailList&formid=12015&keyid=" + order);
            // The detail quantity 2 comes back as text with four decimals.
            Assert.Equal("2.0000", (string)lines[0].Single()[2]);
            Assert.Equal("bs01605", (string)lines[1][2]);
        }

        [Fact]
        public void TreesAnswerFlatAndNested()
        {
            Sql("delete sdbs001 insert into sdbs001 values ('C1','金属',''),('C2','螺钉类','C1'),('C3','刀具','')");
            // getTree1 answers a flat list in which each node names its parentId. getTree2 nests
            // C2 under C1 and returns only the roots C1 and C3.
            JToken flat = Get("url=TreeList.ashx&type=getTree1&formid=12001");
            Assert.Equal(new[] { "C1", "C2", "C3" }, flat.Select(n => (string)n["id"]));
            Assert.Equal("C1", (string)flat[1]["parentId"]);
            JToken nested = Get("url=TreeList.ashx&type=getTree2&formid=12001");
            Assert.Equal(new[] { "C1", "C3" }, nested.Select(n => (string)n["id"]));
            Assert.Equal("螺钉类", (string)nested[0]["children"][0]["text"]);
            // getData adds the parent's name to each row as parentname.
            Assert.Equal("金属", (string)Get("url=getData.ashx&formid=12001").Single(r => (string)r["bs00101"] == "C2")["parentname"]);
            // Registers form 19929, whose stored query selects sdpz029. With userid=t1 only M1 is
            // returned, so the rows are filtered by the pz02902 user column.
            Sql("insert into sdpz001 (pz00101,pz00102,pz00104) values ('F19929','19929','select * from sdpz029') insert into sdpz029 (pz02901,pz02902,pz02907) values ('M1','t1','x'),('M2','t2','x')");
            Assert.Equal("M1", (string)Get("url=getData.ashx&formid=19929&userid=t1").Single()["pz02901"]);
        }

        [Fact]
        public void RightsAndOptions()
        {
            // admin gets every right digit. u2 gets nothing until it has sdpz025 rows, and then
            // only the digits of those rows are joined in order: 1 and 2 give "12".
            Assert.Equal("1234567", (string)Get("url=getpow.ashx&formid=12003&logid=admin"));
            Assert.Equal("", (string)Get("url=getpow.ashx&formid=12003&logid=u2"));
            Sql("insert into sdpz025 (pz02501,pz02502,pz02503,pz02504) values ('P1','u2','G12003','1'),('P2','u2','G12003','2')");
            Assert.Equal("12", (string)Get("url=getpow.ashx&formid=12003&logid=u2"));
            // Gives the choices stored for a column, and an empty array for a column that has
            // none.
            Assert.Equal(new[] { "现金", "转账", "支票" }, Get("url=jqurysel.ashx&colname=bs01511").Select(t => (string)t));
            Assert.Empty(Get("url=jqurysel.ashx&colname=nothing"));
        }
    }
}
