/*
 * Drives the stock, payment and processing handlers (listAdd, mod, goods) through StandIn.Get and
 * checks results with Sql and Scalar against the shared "db" database. The constructor seeds a
 * stopped warehouse, bank and goods item next to active ones so the lookups can be checked for
 * leaving them out. SalesOrder and PurchaseOrder insert an order and its lines directly. Open
 * requests a list of open quantities and asserts "success". Because the database is shared, each
 * test builds its own orders (SO1, PO1 and so on).
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
    [Collection("db")]
    public class StockJobsTests
    {
        /// <summary>
        /// The constructor seeds the shared database only on the first instance, because xUnit
        /// builds a new instance for each test.
        /// </summary>
        static bool seeded;

        public StockJobsTests()
        {
            if (seeded) return;
            seeded = true;
            // W2 (ps00410 1), B2 (st01109 1) and G3 (bs00233 1) are the stopped rows. K1 has
            // st00915 1 and K2 has 0, which decides who appears in the sales customer list.
            Sql(@"insert into sdst001 values ('U1','个')
insert into sdps004 (ps00401,ps00402,ps00410,ps00411) values ('W1','一号仓',0,1),('W2','旧仓',1,0)
insert into sdst009 (st00901,st00902,st00903,st00907,st00914,st00915,st00920) values ('K1','客户甲','张','138',1,1,0),('K2','供应商乙','李','139',1,0,0)
insert into sdst004 values ('D1','销售部')
insert into sdst006 (st00601,st00602,st00603,st00609) values ('admin','管理员','管理员','D1'),('u1','员工一','员工一','D1')
insert into sdst011 (st01101,st01102,st01109) values ('B1','工行',0),('B2','停用行',1)
insert into sdbs002 (bs00201,bs00202,bs00203,bs00208,bs00210,bs00211,bs00233) values ('G1','P001','螺丝','U1',1.5,2.5,0),('G2','P002','螺母','U1',1,2,0),('G3','P003','旧螺栓','U1',1,2,1)");
        }

        static void SalesOrder(string id, string code)
        {
            // The lines are keyed id+"L1" and id+"L2", quantity 10 of G1 and of G2, and these ids
            // come back in the open quantity lists.
            Sql("insert into sdbs015 (bs01501,bs01502,bs01503,bs01504,bs01505,bs01508,bs01513,bs01514,bs01516,bs01517) values ('" + id + "','" + code + "','2026-12-01','K1','u1',1,0,50,'W1',0) " +
                "insert into sdbs016 (bs01601,bs01602,bs01603,bs01604,bs01605,bs01606,bs01607,bs01616,bs01617) values ('" + id + "L1','" + id + "','G1','U1',10,2.5,25,0,2.5),('" + id + "L2','" + id + "','G2','U1',10,2,20,0,2)");
        }

        static void PurchaseOrder(string id, string code)
        {
            // One line of 20 G1 at 1.5 (30), keyed id+"L1".
            Sql("insert into sdbs003 (bs00301,bs00302,bs00303,bs00304,bs00305,bs00308,bs00313,bs00314,bs00316,bs00322,bs00325,bs00326) values ('" + id + "','" + code + "','2026-12-02','K1','u1',1,0,30,0,'W1','',0) " +
                "insert into sdbs004 (bs00401,bs00402,bs00403,bs00404,bs00405,bs00406,bs00407,bs00408,bs00417) values ('" + id + "L1','" + id + "','G1','U1',20,1.5,30,0,1.5)");
        }

        static JToken Open(string type, string keyid)
        {
            JToken answer = Get("url=listAdd.ashx&type=" + type + "&keyid=" + keyid);
            Assert.Equal("success", (string)answer["statue"]);
            return answer["data"];
        }

        [Fact]
        public void SalesDeliveryAndReturnFollowTheOpenQuantities()
        {
            SalesOrder("SO1", "XS101");
            Assert.Equal(new[] { "10", "10" }, Open("xsckl", "SO1").Select(r => (string)r["amt"]));
            Sql("update sdpa001 set pa00103='0' where pa00107='CanNeedToCheck'");
            // CanNeedToCheck is set to '0' only for this delivery, and the finally block restores
            // '1' for later tests. The call delivers 4 of L1 and all 10 of L2.
            try { Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=xsckd&keyid=SO1&jsonid=SO1L1,SO1L2&jsonnum=4,10&userid=admin")); }
            finally { Sql("update sdpa001 set pa00103='1' where pa00107='CanNeedToCheck'"); }
            // L1 has 10 − 4 = 6 left, and the fully delivered L2 drops out of the list.
            Assert.Equal("SO1L1:6", string.Join(",", Open("xsckl", "SO1").Select(r => r["id"] + ":" + r["amt"])));
            string delivery = Scalar("select bs01701 from sdbs017 where bs01706='SO1'");
            // The delivery code is the order code plus "/XS001", and bs01709 is 1.
            Assert.Equal("XS101/XS001|1", Scalar("select bs01702||'|'||bs01709 from sdbs017 where bs01701='" + delivery + "'"));
            string line = Scalar("select bs01801 from sdbs018 where bs01802='" + delivery + "' and bs01803='G1'");
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=xsrkd&keyid=" + delivery + "&jsonid=" + line + "&jsonnum=1&userid=admin"));
            // Four were delivered and one returned, so 4 − 1 = 3 can still be returned.
            Assert.Equal("3", (string)Open("xsrkl", delivery).Single(r => (string)r["id"] == line)["amt"]);
            // The return code is XT plus yyyyMM plus 001, with bs02314 1 × 2.5 = 2.5.
            Assert.Equal("XT" + DateTime.Now.ToString("yyyyMM") + "001|2.5", Scalar("select bs02302||'|'||bs02314 from sdbs023 where bs02306='" + delivery + "'"));
        }

        [Fact]
        public void PurchaseReceiptAndReturnFollowTheOpenQuantities()
        {
            PurchaseOrder("PO1", "CG101");
            Assert.Equal("20", (string)Open("cgrkl", "PO1").Single()["amt"]);
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=cgrkd&keyid=PO1&jsonid=PO1L1&jsonnum=5&userid=admin"));
            // 20 − 5 = 15 still open.
            Assert.Equal("15", (string)Open("cgrkl", "PO1").Single()["amt"]);
            string receipt = Scalar("select bs00501 from sdbs005 where bs00506='PO1'");
            // Receipt code CG101/CG001, amount 5 × 1.5 = 7.5, bs00509 still 0.
            Assert.Equal("CG101/CG001|7.5|0", Scalar("select bs00502||'|'||bs00515||'|'||bs00509 from sdbs005 where bs00501='" + receipt + "'"));
            // While bs00509 is 0 the receipt offers nothing to return. Setting it to 1 makes its
            // line appear.
            Assert.Empty(Open("cgckl", receipt));
            Sql("update sdbs005 set bs00509=1 where bs00501='" + receipt + "'");
            string line = (string)Open("cgckl", receipt).Single()["id"];
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=cgckd&keyid=" + receipt + "&jsonid=" + line + "&jsonnum=2&userid=admin"));
            // 5 received − 2 returned = 3.
            Assert.Equal("3", (string)Open("cgckl", receipt).Single()["amt"]);
            Assert.StartsWith("CT" + DateTime.Now.ToString("yyyyMM"), Scalar("select bs02102 from sdbs021 where bs02106='" + receipt + "'"));
        }

        [Fact]
        public void ModLooksUpOrdersByNumberAndWritesDocuments()
        {
            SalesOrder("SO2", "XS102");
            PurchaseOrder("PO2", "CG102");
            // mod looks orders up by code (XS102), not by id. The answer is [order id, rows], and
            // each row starts with the goods id.
            JToken order = Get("url=mod.ashx&type=xsckl&keyid=XS102");
            Assert.Equal("SO2", (string)order[0]);
            Assert.Equal(new[] { "G1", "G2" }, order[1].Select(r => (string)r[0]));
            Assert.Equal("找不到该单号", (string)Get("url=mod.ashx&type=xsrkl&keyid=NOPE")[0]);
            // Here jsonid is the goods id, not the line id used by listAdd.
            Assert.Equal("yes", (string)Get("url=mod.ashx&type=xsckd&keyid=SO2&jsonid=G1&jsonnum=1&userid=admin"));
            Assert.Equal("yes", (string)Get("url=mod.ashx&type=xsrkd&keyid=SO2&jsonid=G1&jsonnum=1&userid=admin"));
            // Sorted by code, the return XS102/TT001 holds −1 and the delivery XS102/XS001 holds
            // +1. Returns are stored as negative quantities in the same tables.
            Assert.Equal("XS102/TT001:-1,XS102/XS001:1", Scalar("select group_concat(bs01702||':'||cast(bs01805 as int)) from (select bs01702,bs01805 from sdbs017 join sdbs018 on bs01802=bs01701 where bs01706='SO2' order by bs01702)"));
            Assert.Equal("PO2", (string)Get("url=mod.ashx&type=cgrkl&keyid=CG102")[0]);
            Assert.Equal("找不到该单号", (string)Get("url=mod.ashx&type=cgckl&keyid=NOPE")[0]);
            Assert.Equal("yes", (string)Get("url=mod.ashx&type=cgrkd&keyid=PO2&jsonid=G1&jsonnum=2&userid=admin"));
            Assert.Equal("CG102/CG001", Scalar("select bs00502 from sdbs005 where bs00506='PO2'"));
        }

        [Fact]
        public void DocumentListNeedsRightsAndFiltersByKeyword()
        {
            SalesOrder("SO3", "XS103");
            string list = "url=listAdd.ashx&type=listsel&stype=xsck&keyword=XS103&";
            Assert.Equal("SO3", (string)Get(list + "logid=admin&userid=admin")["data"].Single()["id"]);
            // u1 has no right yet, so the list is refused.
            Assert.Equal("权限不足", (string)Get(list + "logid=u1&userid=u1")["msg"]);
            // Grants u1 the G12015 right at level 2. From then on the list answers for u1.
            Sql("insert into sdpz025 (pz02501,pz02502,pz02503,pz02504) values ('L1','u1','G12015','2')");
            Assert.Equal("客户甲", (string)Get(list + "logid=u1&userid=u1")["data"].Single()["kehu"]);
            // ddpow 1 and 2 must still include SO3, whose bs01505 user is u1.
            Assert.Equal("SO3", (string)Get(list + "logid=u1&userid=u1&ddpow=1")["data"].Single()["id"]);
            Assert.Equal("SO3", (string)Get(list + "logid=u1&userid=u1&ddpow=2")["data"].Single()["id"]);
            Assert.Empty(Get("url=listAdd.ashx&type=listsel&stype=xsck&keyword=NOPE&logid=admin&userid=admin")["data"]);
        }

        [Fact]
        public void PaymentsWriteOffOrdersWithTheirCodes()
        {
            SalesOrder("SO4", "XS104");
            PurchaseOrder("PO4", "CG104");
            // By default paydd lists the customer's sales orders. paytype=cg lists purchase orders
            // instead.
            Assert.Contains(Get("url=listAdd.ashx&type=paydd&keyid=K1")["data"], r => (string)r[0] == "SO4");
            Assert.Contains(Get("url=listAdd.ashx&type=paydd&keyid=K1&paytype=cg")["data"], r => (string)r[0] == "PO4");
            Assert.Equal("该客户没有对应单据", (string)Get("url=listAdd.ashx&type=paydd&keyid=K2")["msg"]);
            string month = DateTime.Now.ToString("yyyyMM");
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=cgmd&keyid=K1&jsonid=PO4&jsonnum=30&bankid=B1&userid=admin&paytype=1"));
            // Payment documents are numbered FK plus yyyyMM plus a three-digit counter, and the
            // fresh database gives 001.
            Assert.Equal("FK" + month + "001|30", Scalar("select im09002||'|'||im09009 from sdim090 join sdim091 on im09102=im09001 where im09103='PO4'"));
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=cgmd&keyid=K1&jsonid=PO4&jsonnum=123456.78&bankid=B1&userid=admin&paytype=1"));
            // The second payment must keep all decimal places. The >100 filter picks its line
            // apart from the 30.
            Assert.Equal(123456.78m, decimal.Parse(Scalar("select im09104 from sdim091 where im09103='PO4' and im09104>100")));
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=xsmd&keyid=K1&jsonid=SO4&jsonnum=50&bankid=B1&userid=admin&paytype=1"));
            Assert.Equal("SK" + month + "001|50", Scalar("select im09202||'|'||im09209 from sdim092 join sdim093 on im09302=im09201 where im09303='SO4'"));
        }

        [Fact]
        public void ProcessingOrdersAreAcceptedWithTheirTests()
        {
            // Processing order JG1 (G1, 100 pieces, plan PP1) gets unit price 2.25 from
            // ProdCostCalc and one test item, 硬度 = 5.
            Sql(@"insert into sdym005 (ym00501,ym00502,ym00506,ym00508,ym00512,ym00514) values ('PP1','JH001','2026-12-20','计划一',1,0)
insert into sdym006 (ym00601,ym00602,ym00603,ym00604,ym00605,ym00606,ym00608,ym00609,ym00610,ym00614,ym00615,ym00617,ym00618,ym00622,ym00623,ym00624) values ('JG1','JG001/1','2026-12-03','PP1',100,'批次1','2026-12-20','D1','u1',1,0,'G1',0,'Q1',0,'K1')
insert into ProdCostCalc values ('PP1',2.25)
insert into sdym007 (ym00701,ym00702,ym00703,ym00704,ym00706) values ('T1','JG1','批次1','硬度','5')");
            // The keyword 螺 matches G1's name 螺丝.
            Assert.Equal("JG1", (string)Get("url=listAdd.ashx&type=jiagongd&logid=admin&keyword=螺")["data"].Single()["ym00601"]);
            JToken detail = Get("url=listAdd.ashx&type=jiadet&logid=admin&keyid=JG1")["data"].Single();
            // The proposed acceptance code is the order code prefix plus JY001.
            Assert.Equal("JG001/JY001|2.25|W1", detail["ddnum"] + "|" + detail["danjia"] + "|" + detail["ps00401"]);
            Assert.Equal("yes", (string)Get("url=listAdd.ashx&type=addjiag&jiagongid=JG1&userid=admin&yanamt=100&noyanamt=2&beizhu=ok&danjia=2.25&ddnum=JG001/JY001&isruku=1&cangku=W1"));
            // 100 accepted − 2 rejected = 98, and 98 × 2.25 = 220.5. The test item is copied into
            // sdym011.
            Assert.Equal("220.5|硬度:5", Scalar("select ym01017||'|'||ym01104||':'||ym01105 from sdym010 join sdym011 on ym01102=ym01001"));
            // After one acceptance the proposed code moves on to JY002.
            Assert.Equal("JG001/JY002", (string)Get("url=listAdd.ashx&type=jiadet&logid=admin&keyid=JG1")["data"][0]["ddnum"]);
            // Form 02510's pz00117 is pointed at a name with nothing behind it, so the acceptance
            // fails. The finally block restores it, and the count below checks that no sdym010 row
            // for JY009 is left behind.
            Sql("update sdpz001 set pz00117='sp_missing' where pz00102='02510'");
            try { Assert.NotEqual("yes", (string)Get("url=listAdd.ashx&type=addjiag&jiagongid=JG1&userid=admin&yanamt=1&noyanamt=0&beizhu=x&danjia=2.25&ddnum=JG001/JY009&isruku=0")); }
            finally { Sql("update sdpz001 set pz00117='sp_sdym011_insert' where pz00102='02510'"); }
            Assert.Equal("0", Scalar("select count(1) from sdym010 where ym01002='JG001/JY009'"));
            Assert.Equal("权限不足", (string)Get("url=listAdd.ashx&type=jiagongd&logid=u1")["msg"]);
        }

        [Fact]
        public void LookupsLeaveOutWhatIsStopped()
        {
            Assert.Equal(new[] { "B1" }, Get("url=listAdd.ashx&type=opbank").Select(r => (string)r[0]));
            Assert.Equal(new[] { "W1" }, Get("url=listAdd.ashx&type=option").Select(r => (string)r[0]));
            Assert.Equal(new[] { "K1" }, Get("url=listAdd.ashx&type=kehulist&paytype=xs")["data"].Select(r => (string)r["st00901"]));
            Assert.Equal(new[] { "K2" }, Get("url=listAdd.ashx&type=kehulist&keyword=乙")["data"].Select(r => (string)r["st00901"]));
            Assert.Equal("G2", (string)Get("url=goods.ashx&keyword=螺母")["data"].Single()["bs00201"]);
            // 螺栓 matches only G3, which is stopped, so the result is empty.
            Assert.Empty(Get("url=goods.ashx&keyword=螺栓")["data"]);
            // A keyword made of code and name part still finds G2. The price comes back as text
            // with four decimals.
            Assert.Equal("2.0000", (string)Get("url=goods.ashx&keyword=P002螺")["data"].Single()["bs00211"]);
        }
    }
}
