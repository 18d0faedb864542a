/*
 * Drives the office handlers (approval workflow, tasks, mail, phone binding and sign-in, home page
 * counts, file transfer and pick lists) through StandIn.Get, which passes a query string to
 * appserver.json.common.getdata. Each answer is checked directly, and the database is also read
 * with Sql and Scalar. The class belongs to the "db" collection, so its tests run one after
 * another against the single database that StandIn starts. The constructor seeds users o1 to o3
 * and template M1 with two steps. The workflow tests share StartApproval, and each test uses its
 * own order or task keys because rows left by earlier tests stay in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.StandIn;

namespace Tests
{
    [Collection("db")]
    public class OfficeJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this static flag makes the constructor
        /// seed the shared database only once per run.
        /// </summary>
        static bool seeded;

        public OfficeJobsTests()
        {
            if (seeded) return;
            // The flag is set before the insert runs, so a seed that throws is not tried again by
            // later instances.
            seeded = true;
            // M1's steps S1 and S2 go to o2 and then o3 (oa01013 '1', '2'). M2 has a non-empty
            // last column, and PhoneBindingAndSignIn expects it to be left out of the template
            // list.
            Sql(@"insert into sdst004 values ('D9','办公室')
insert into sdst006 (st00601,st00602,st00603,st00609) values ('o1','员工甲','员工甲','D9'),('o2','员工乙','员工乙','D9'),('o3','员工丙','员工丙','D9')
insert into sdoa009 values ('M1','订单审批',0,''),('M2','已停用模板',0,'12003')
insert into sdoa010 (oa01001,oa01002,oa01003,oa01004,oa01005,oa01007,oa01013) values ('S1','M1','','o2','审批','2','1'),('S2','M1','','o3','审批','2','2')");
        }

        /// <summary>Starts the approval workflow M1 on sales order id; answers the workflow's tasks by step.</summary>
        static string[] StartApproval(string order)
        {
            // The order row starts with bs01508 = 0. The first test checks that it stays 0 until
            // the last step is approved.
            Sql("insert into sdbs015 (bs01501,bs01502,bs01508) values ('" + order + "','" + order + "',0)");
            JToken steps = Get("url=OaRequestHandler.ashx&type=getck&keyid=M1");
            // getck must return M1's steps in seeded order. The returned array relies on this,
            // because task 1 belongs to o2 and task 2 to o3.
            Assert.Equal(new[] { "o2", "o3" }, steps.Select(s => (string)s["oa01004"]));
            // Builds the send payload from the returned steps with an empty oa01003.
            // Formatting.None writes it without whitespace because it goes into the query string
            // as is.
            string datajson = new JArray(steps.Select(s => new JObject { ["oa01004"] = s["oa01004"], ["oa01005"] = s["oa01005"], ["oa01007"] = s["oa01007"], ["oa01003"] = "" })).ToString(Newtonsoft.Json.Formatting.None);
            Assert.Equal("success", (string)Get("url=OaRequestHandler.ashx&type=send&keyid=M1&formid=12015&maind=" + order + "&userid=o1&datajson=" + datajson)["statue"]);
            // The workflow row is found through oa01103, which send fills with the order id passed
            // as maind.
            string flow = Scalar("select oa01101 from sdoa011 where oa01103='" + order + "'");
            Sql("update sdoa012 set oa01211='0',oa01212='0',oa01213='0' where oa01202='" + flow + "'");
            // Returns the workflow id, the task with pz04315 '0' and the task with pz04315 '1'.
            // The tests answer index 1 as o2 and index 2 as o3.
            return new[] { flow, Scalar("select pz04301 from sdpz043 where pz04316='" + flow + "' and pz04315='0'"), Scalar("select pz04301 from sdpz043 where pz04316='" + flow + "' and pz04315='1'") };
        }

        static string Notice(string task)
        {
            // Scalar returns "" if no row matches, so the EndsWith checks fail with an empty
            // string instead of throwing.
            return Scalar("select pz02904 from sdpz029 where pz02910='" + task + "' and pz02904 like '%状态更新为%'");
        }

        [Fact]
        public void ApprovalGoesStepByStepAndChecksTheDocument()
        {
            string[] flow = StartApproval("OA-1");
            // The notice row for the second task names o1, who started the workflow, in pz02902.
            Assert.Equal("o1", Scalar("select pz02902 from sdpz029 where pz02910='" + flow[2] + "'"));
            // o2's pending list (itype=0) must hold exactly one task, the first step.
            Assert.Equal(flow[1], (string)Get("url=oaflow.ashx&btntype=getlist&userid=o2&tfrom=&itype=0").Single()["pz04301"]);
            Assert.Equal("审批完成", (string)Get("url=oaflow.ashx&btntype=checks&keyid=" + flow[1] + "&userid=o2&username=员工乙"));
            // After o2 approves, pz04314 is 2 on the first task and 1 on the second.
            Assert.Equal("2|1", Scalar("select (select pz04314 from sdpz043 where pz04301='" + flow[1] + "')||'|'||(select pz04314 from sdpz043 where pz04301='" + flow[2] + "')"));
            Assert.EndsWith("状态更新为:审核通过", Notice(flow[1]));
            // Only the first of two steps is done, so the order's bs01508 must still be 0.
            Assert.Equal("0", Scalar("select bs01508 from sdbs015 where bs01501='OA-1'"));
            // Form 12015's pz00110 is pointed at a name with nothing behind it, so the final
            // approval fails when it updates the order. The finally block puts the value back even
            // if the assert throws, because later tests share the database.
            Sql("update sdpz001 set pz00110='sp_missing' where pz00102='12015'");
            try { Assert.Equal("审批失败", (string)Get("url=oaflow.ashx&btntype=checks&keyid=" + flow[2] + "&userid=o3")); }
            finally { Sql("update sdpz001 set pz00110='sp_sdbs015_update' where pz00102='12015'"); }
            // The failed attempt must leave the task at 1 and the workflow's oa01108 at 0, so the
            // step can be answered again.
            Assert.Equal("1|0", Scalar("select pz04314||'|'||(select oa01108 from sdoa011 where oa01101='" + flow[0] + "') from sdpz043 where pz04301='" + flow[2] + "'"));
            Assert.Equal("审批完成", (string)Get("url=oaflow.ashx&btntype=checks&keyid=" + flow[2] + "&userid=o3"));
            // After the second approval the order shows bs01508 1 and approver o3, and the
            // workflow's oa01108 is 1.
            Assert.Equal("1|o3|1", Scalar("select bs01508||'|'||bs01509||'|'||(select oa01108 from sdoa011 where oa01101='" + flow[0] + "') from sdbs015 where bs01501='OA-1'"));
            Assert.Equal("审批流程已经完成，不需要再审批", (string)Get("url=oaflow.ashx&btntype=checks&keyid=" + flow[2] + "&userid=o3"));
            Assert.Contains(Get("url=oaflow.ashx&btntype=getlist&userid=o3&tfrom=&itype=2"), t => (string)t["pz04301"] == flow[2]);
            // o1's itype=3 list, from a start far in the past, holds both tasks of the workflow.
            // That makes exactly 2 rows with this pz04316.
            Assert.Equal(2, Get("url=oaflow.ashx&btntype=getlist&userid=o1&tfrom=2000-01-01&itype=3&index=0").Count(t => (string)t["pz04316"] == flow[0]));
        }

        [Fact]
        public void RefusedApprovalStopsTheWorkflow()
        {
            string[] flow = StartApproval("OA-2");
            // oa01108 is cleared first, so the 2 asserted below can only come from the refusal.
            Sql("update sdoa011 set oa01108=null where oa01101='" + flow[0] + "'");
            Assert.Equal("操作成功", (string)Get("url=oaflow.ashx&btntype=checkf&keyid=" + flow[1] + "&pz04316=&msgcontent=不行&username=员工乙"));
            Assert.Equal("3|2", Scalar("select pz04314||'|'||(select oa01108 from sdoa011 where oa01101='" + flow[0] + "') from sdpz043 where pz04301='" + flow[1] + "'"));
            // The refusal note in pz04311 contains the refusal text followed by a space.
            Assert.Contains("审批拒绝 ", Scalar("select pz04311 from sdpz043 where pz04301='" + flow[1] + "'"));
            Assert.Equal("审批流程已经停止，不需要再审批", (string)Get("url=oaflow.ashx&btntype=checks&keyid=" + flow[2] + "&userid=o3"));
            // An unknown key with pz04316=none is answered with the "no approval needed" failure.
            Assert.Equal("审批失败，当前审批流程的状态已经不需要审批", (string)Get("url=oaflow.ashx&btntype=checkf&keyid=x&pz04316=none&pz04312=&pz04313="));
        }

        [Fact]
        public void TaskIsReadFinishedRepliedAndDeleted()
        {
            string task = StartApproval("OA-3")[1];
            Sql("update sdpz043 set pz04308=1,pz04311=null where pz04301='" + task + "'");
            Assert.Equal("操作完成", (string)Get("url=oaflow.ashx&btntype=read&keyid=" + task));
            // finsh with sta=2 marks the task done. The notice then ends with the "已完成" status.
            Assert.Equal("操作完成", (string)Get("url=oaflow.ashx&btntype=finsh&keyid=" + task + "&sta=2&userid=o2&remsg=好了"));
            Assert.EndsWith("状态更新为:已完成", Notice(task));
            Assert.Equal("1", (string)Get("url=oaflow.ashx&btntype=sendmsg&keyid=" + task + "&username=员工乙&msgcontent=收到"));
            string messages = (string)Get("url=oaflow.ashx&btntype=getmsg&keyid=" + task);
            // getmsg returns a single string that holds both the status change, with the user's
            // name, and the bracketed reply.
            Assert.Contains("任务变更成：已完成(员工乙)", messages);
            Assert.Contains("[收到]", messages);
            JToken detail = Get("url=oaflow.ashx&btntype=detail&keyid=" + task);
            Assert.Equal("员工乙", (string)detail["data"][0]["st00602a"]);
            Assert.Equal(2, detail["list"].Count());
            Assert.Equal("1", (string)Get("url=oaflow.ashx&btntype=delthis&keyid=" + task));
            // After delthis the task is gone, so read reports the permission failure.
            Assert.Equal("操作失败，请检查有无权限", (string)Get("url=oaflow.ashx&btntype=read&keyid=" + task));
        }

        [Fact]
        public void TaskListIsPagedByTen()
        {
            // Twelve tasks P01 to P12 for user p9, with times that rise by one minute each.
            for (int i = 1; i <= 12; i++)
                Sql("insert into sdpz043 (pz04301,pz04309,pz04310) values ('P" + i.ToString("00") + "','p9','2026-01-01 00:" + i.ToString("00") + "')");
            string list = "url=oaflow.ashx&btntype=getlist&userid=p9&tfrom=&itype=3&index=";
            // The list is newest first in pages of ten. Page 0 holds P12 to P03.
            Assert.Equal("P12", (string)Get(list + "0")[0]["pz04301"]);
            // Page 1 holds only the remaining two, P02 then P01.
            Assert.Equal(new[] { "P02", "P01" }, Get(list + "1").Select(t => (string)t["pz04301"]));
        }

        [Fact]
        public void MailIsSentReceivedAndRead()
        {
            Assert.Equal("发送成功", (string)Get("url=maillist.ashx&type=add&userid=o1&recives=o2&msgtitle=周报&msgcontent=请查收"));
            JToken inbox = Get("url=maillist.ashx&type=recive&userid=o2");
            // Inbox rows are arrays: [0] id, [1] title, [2] sender's name.
            string id = (string)inbox.Single(m => (string)m[1] == "周报")[0];
            Assert.Equal("员工甲", (string)inbox.Single(m => (string)m[1] == "周报")[2]);
            // In the sent list, [2] is the recipient's name instead.
            Assert.Contains(Get("url=maillist.ashx&type=send&userid=o1"), m => (string)m[0] == id && (string)m[2] == "员工乙");
            // An extra types parameter must not change the sent list.
            Assert.Contains(Get("types=x&url=maillist.ashx&type=send&userid=o1"), m => (string)m[0] == id);
            JToken mail = Get("url=maillist.ashx&type=detail&keyid=" + id)[0];
            Assert.Equal("请查收|员工甲|员工乙", mail["pz02905"] + "|" + mail["senduser"] + "|" + mail["reuser"]);
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            // A range that ends long before the mail was sent must come back empty.
            Assert.Empty(Get("url=maillist.ashx&type=recive&userid=o2&stime=2000-01-01&etime=2000-01-02"));
            // A range that ends today must include the mail just sent.
            Assert.NotEmpty(Get("url=maillist.ashx&type=recive&userid=o2&stime=2000-01-01&etime=" + day));
        }

        [Fact]
        public void PhoneBindingAndSignIn()
        {
            // Before binding, getstatue reports type 0 for the pair.
            Assert.Equal(0, (int)Get("url=OaRequestHandler.ashx&type=getstatue&userid=o1&phoneid=PH1")["type"]);
            Assert.Equal("绑定成功", (string)Get("url=OaRequestHandler.ashx&type=bangd&userid=o1&phoneid=PH1")["msg"]);
            // Binding the same user and phone again reports "yes".
            Assert.Equal("yes", (string)Get("url=OaRequestHandler.ashx&type=bangd&userid=o1&phoneid=PH1")["statue"]);
            // A phone already bound to another user is refused with "phone".
            Assert.Equal("phone", (string)Get("url=OaRequestHandler.ashx&type=bangd&userid=o2&phoneid=PH1")["statue"]);
            // A user already bound to another phone is refused with "user".
            Assert.Equal("user", (string)Get("url=OaRequestHandler.ashx&type=bangd&userid=o1&phoneid=PH2")["statue"]);
            // Sign-in from PH2, which is not o1's bound phone, reports type 1.
            Assert.Equal(1, (int)Get("url=OaRequestHandler.ashx&type=qiandao&userid=o1&phoneid=PH2")["type"]);
            // A row for today is inserted for PH1 and o1, and getstatue must echo its time as the
            // first detail cell.
            Sql("insert into sdoa060 values ('Q1','PH1','08:30','" + DateTime.Now.ToString("yyyy-MM-dd") + "','L','1','','o1')");
            JToken state = Get("url=OaRequestHandler.ashx&type=getstatue&userid=o1&phoneid=PH1");
            Assert.Equal("1|08:30", state["data"] + "|" + state["detail"][0][0]);
            string first = (string)Get("url=OaRequestHandler.ashx&type=qiandaogx&userId=o1&phoneid=PH1&loaction=L&beizhu=b");
            string second = (string)Get("url=OaRequestHandler.ashx&type=qiandaogx&userId=o1&phoneid=PH1&loaction=L&beizhu=b");
            string today = DateTime.Now.ToString("yyyyMMdd");
            // Sign-in numbers are today's yyyyMMdd plus a three-digit counter. The first call gets
            // 001 and the second 002.
            Assert.Equal(today + "002", Scalar("select st05002 from sdst050 where st05001='" + second + "'"));
            Assert.Equal(today + "001", Scalar("select st05002 from sdst050 where st05001='" + first + "'"));
            Assert.Equal(new[] { "M1" }, Get("url=OaRequestHandler.ashx&type=getoamb").Select(t => (string)t[0]));
        }

        [Fact]
        public void HomePageCountsAndUserInfo()
        {
            string soon = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd");
            // Reads the count for form 12015 in the home page list of items due within day=3 days.
            Func<int> due = () => (int)Get("url=warnming.ashx&btntype=index&userid=o1&day=3")["datali"].Single(r => (string)r["formid"] == "12015")["inum"];
            int before = due();
            // H1 falls due in two days and H2 far outside the window, so the count must rise by
            // exactly one.
            Sql("insert into sdbs015 (bs01501,bs01502,bs01508,bs01513,bs01512) values ('H1','H1',1,0,'" + soon + "'),('H2','H2',1,0,'2099-01-01')");
            JToken home = Get("url=warnming.ashx&btntype=index&userid=o1&day=3");
            Assert.Equal(before + 1, due());
            // Info joins the user's name with the department name, here 员工甲|办公室.
            Assert.Equal("员工甲|办公室", home["info"][0]["st00602"] + "|" + home["info"][0]["st00402"]);
            // iserp=1 adds form 02510 to the list.
            Assert.Contains(Get("url=warnming.ashx&btntype=index&userid=o1&iserp=1")["datali"], r => (string)r["formid"] == "02510");
        }

        [Fact]
        public void FileIsUploadedInChunksRecordedAndDownloaded()
        {
            // Two three-byte UTF-8 characters follow 7000 ASCII bytes, 7006 bytes in all. The
            // upload below sends bytes 0–3999 and then the remaining 3006.
            byte[] content = Encoding.UTF8.GetBytes(new string('x', 7000) + "结束");
            string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "files", "up1.txt");
            // The file is removed first, so the byte comparison proves what this upload wrote.
            File.Delete(path);
            // The query part comes before "@newpage@" and the Base64 chunk after it. index counts
            // chunks from 1 up to total.
            string head = "fname=up1.txt&total=2&tname=sdbs015&username=o1&keyid=OA-F&userid=o1&htm=up.html&fun=done&index=";
            Assert.Equal("success", (string)JObject.Parse(new appserver.json.common().getdata(head + "1@newpage@" + Convert.ToBase64String(content, 0, 4000)))["data"]["statue"]);
            // The last chunk is answered with "end" instead of "success".
            Assert.Equal("end", (string)JObject.Parse(new appserver.json.common().getdata(head + "2@newpage@" + Convert.ToBase64String(content, 4000, content.Length - 4000)))["data"]["statue"]);
            Assert.Equal(content, File.ReadAllBytes(path));
            Assert.Equal("up1.txt", (string)Get("url=fujian.ashx&keyid=OA-F").Single()["oa00105"]);
            JToken first = Get("url=down.ashx&fname=up1.txt&index=1");
            Assert.Equal("2", (string)first["total"]);
            // encod from the first download answer must be passed back with the later chunks.
            JToken second = Get("url=down.ashx&fname=up1.txt&index=2&total=2&encod=" + first["encod"]);
            Assert.Equal(content, Convert.FromBase64String((string)first["writedata"]).Concat(Convert.FromBase64String((string)second["writedata"])).ToArray());
            // A name that climbs out of the folder with "../" is refused, and no second attachment
            // row is recorded for OA-F.
            Assert.Equal("fail", (string)JObject.Parse(new appserver.json.common().getdata("fname=../up2.txt&total=1&index=1&tname=t&keyid=OA-F&userid=o1@newpage@" + Convert.ToBase64String(content)))["data"]["statue"]);
            Assert.Single(Get("url=fujian.ashx&keyid=OA-F"));
            // With fid instead of keyid the upload is recorded in sdpz027 (name in pz02705,
            // uploader in pz02707), and fujian lists it by fid.
            Assert.Equal("end", (string)JObject.Parse(new appserver.json.common().getdata("fname=f1.txt&total=1&index=1&tname=t&fid=F1&wend=0&username=o1@newpage@" + Convert.ToBase64String(content)))["data"]["statue"]);
            Assert.Equal("f1.txt|o1", (string)Get("url=fujian.ashx&fid=F1").Select(f => f["pz02705"] + "|" + f["pz02707"]).Single());
            // A one-chunk upload under the same name replaces up1.txt, so the file then holds only
            // the new text.
            new appserver.json.common().getdata("fname=up1.txt&total=1&tname=t&username=o1&keyid=OA-G@newpage@" + Convert.ToBase64String(Encoding.UTF8.GetBytes("新")));
            Assert.Equal("新", File.ReadAllText(path));
            // 6000 three-byte characters make 18000 bytes, which needs more than one download
            // chunk.
            File.WriteAllText(path, new string('字', 6000));
            JToken part = JObject.Parse(new appserver.json.common().downfile1("fname=up1.txt&index=1"));
            string text = "";
            // Each chunk is decoded to text on its own and then joined. This matches the file only
            // if no chunk ends inside a three-byte character.
            for (int i = 1; i <= (int)part["total"]; i++)
                text += Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(new appserver.json.common().downfile1("fname=up1.txt&index=" + i + "&total=" + part["total"] + "&encod=" + part["encod"]))["writedata"]));
            Assert.Equal(new string('字', 6000), text);
        }

        [Fact]
        public void EmployeesAndProjectsToChooseFrom()
        {
            Assert.Contains(Get("url=userlist.ashx"), u => (string)u["st00601"] == "o2" && (string)u["st00602"] == "员工乙");
            JToken project = Get("url=baseinfo.ashx").Single();
            // The project comes from the projects.xml that StandIn writes.
            Assert.Equal("1|001|test", project["ID"] + "|" + project["number"] + "|" + project["name"]);
            // connStr must be left out of the answer.
            Assert.Null(project["connStr"]);
        }
    }
}
