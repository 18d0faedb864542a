using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Starts the SQL Server stand-in with a new database from appserver/db and points projects.xml at it.</summary>
    public class StandIn : IDisposable
    {
        public static string Con;
        readonly Process server;

        public StandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Enterprise.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            int port;
            // Binding to port 0 lets the system pick a free port. The listener is stopped so the
            // server process can take that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string db = Path.Combine(Path.GetTempPath(), "erp-test-" + port + ".db");
            string scripts = string.Join(" ", Directory.GetFiles(Path.Combine(root, "appserver", "db"), "*.sql").OrderBy(f => f).Select(f => "\"" + f + "\""));
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(root, "stubs/sqlserver/bin/Debug/net10.0/SqlServerStandIn.dll") + "\" \"" + db + "\" " + port + " " + scripts)
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the server's first output line waits until the server is ready, so no test
            // connects earlier.
            Assert.StartsWith("SQL Server stand-in", server.StandardOutput.ReadLine());
            Con = "Data Source=127.0.0.1," + port + ";Initial Catalog=erp;User ID=sa;Password=standin;";
            File.WriteAllText(Path.Combine(System.Windows.Forms.Application.StartupPath, "projects.xml"),
                "<projects><NewPage><ID>1</ID><number>001</number><name>test</name><connStr>" + Con + "</connStr><onlinetype>0</onlinetype><hostname>127.0.0.1</hostname></NewPage></projects>");
        }

        public void Dispose()
        {
            server.Kill();
        }

        /// <summary>The app server's answer to a request, as the program hands it on.</summary>
        public static JToken Get(string request)
        {
            // Every handler answer is wrapped in a "data" field, which Get removes.
            return JObject.Parse(new appserver.json.common().getdata(request))["data"];
        }

        public static int Sql(string sql)
        {
            using (var c = new SqlConnection(Con))
            {
                c.Open();
                return new SqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        public static string Scalar(string sql)
        {
            using (var c = new SqlConnection(Con))
            {
                c.Open();
                // Convert.ToString turns a missing row (null) or DBNull into "".
                return Convert.ToString(new SqlCommand(sql, c).ExecuteScalar());
            }
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<StandIn> { }
}
