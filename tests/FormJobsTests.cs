using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
    [Collection("db")]
    public class FormJobsTests
    {
        static string Today { get { return DateTime.Now.ToString("yyyyMMdd"); } }

        static string NewCategory(string name, string parent = "")
        {
            return (string)Get("url=Add.ashx&formid=12001&mainid=&bakid=1&userid=admin&colname=bs00102,bs00103&colvalue=" + name + "," + parent);
        }

        [Fact]
        public void AddSavesUpdatesAndRefusesDuplicate()
        {
            string id = NewCategory("五金");
            Assert.Equal("五金", Scalar("select bs00102 from sdbs001 where bs00101='" + id + "'"));
            Assert.Equal("你输入的信息有重复!", (string)NewCategory("五金"));
            Assert.Equal("yes", (string)Get("url=update.ashx&formid=12001&mainid=" + id + "&userid=admin&colname=bs00102,bs00103&colvalue=工具,"));
            Assert.Equal("工具", Scalar("select bs00102 from sdbs001 where bs00101='" + id + "'"));
            Assert.Equal("请正确填写参数", (string)Get("url=Add.ashx&mainid=&userid=admin"));
        }

        [Fact]
        public void EditAnswersRecordAndFields()
        {
            string id = NewCategory("电器");
            JToken data = Get("url=Edit.ashx&formid=12001&keyid=" + id + "&userid=admin");
            Assert.Equal("电器", (string)data[0][0]["bs00102"]);
            Assert.Contains(data[1], f => (string)f["pz00803"] == "bs00102");
            Assert.Empty(Get("url=Edit.ashx&formid=12001&userid=admin")[0]);
        }
    
        static string NewOrder(string code)
        {
            Sql("delete sdbs002 where bs00201='GA1' insert into sdbs002 (bs00201,bs00202,bs00203,bs00208,bs00210,bs00211,bs00233) values ('GA1','P001','螺丝','个',1.5,2.5,0)");
            return (string)Get("url=Add.ashx&formid=12015&mainid=&bakid=1&userid=admin&colname=bs01502,bs01503,bs01504&colvalue=" + code + ",2026-12-01,C1&ids=GA1&nums=2&mons=5&price=2.5");
        }

        [Fact]
        public void AutocodeContinuesFromHighestCode()
        {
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
            Assert.Equal("2|5|2.5|个", Scalar("select bs01605||'|'||bs01607||'|'||bs01606||'|'||bs01604 from sdbs016 where bs01602='" + id + "'"));
            Assert.Equal("0", Scalar("select bs01508 from sdbs015 where bs01501='" + id + "'"));
            Sql("update sdpa001 set pa00103='0' where pa00107='CanNeedToCheck'");
            try
            {
                string checkedId = NewOrder("A-2");
                Assert.Equal("1|admin", Scalar("select bs01508||'|'||bs01509 from sdbs015 where bs01501='" + checkedId + "'"));
            }
            finally { Sql("update sdpa001 set pa00103='1' where pa00107='CanNeedToCheck'"); }
        }
    }
}
