// SQL Server stand-in (not SQL Server): a small TDS 7.4 server on 127.0.0.1 for the app server's
// System.Data.SqlClient. It hands the SQL work on to SQLite, translating the T-SQL forms the project sends
// (TSql.cs). Usage: dotnet SqlServerStandIn.dll <database file> <port> [T-SQL script files for a new database]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Program
{
    public static string DbPath;

    public static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        DbPath = Path.GetFullPath(args[0]);
        int port = int.Parse(args[1]);
        if (args.Length > 2)
        {
            if (File.Exists(DbPath)) File.Delete(DbPath);
            using var db = Open();
            foreach (string script in args.Skip(2)) RunScript(db, File.ReadAllText(script));
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, database {1}", port, DbPath);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    public static SqliteConnection Open()
    {
        var db = new SqliteConnection("Data Source=" + DbPath + ";Default Timeout=30");
        db.Open();
        TSql.Register(db);
        using var cmd = db.CreateCommand();
        cmd.CommandText = "pragma journal_mode=wal; pragma busy_timeout=30000; create table if not exists __procs(name text primary key collate nocase, body text)";
        cmd.ExecuteNonQuery();
        return db;
    }

    /// <summary>Runs a T-SQL script split at GO lines; CREATE PROCEDURE keeps the body for RPC calls.</summary>
    public static void RunScript(SqliteConnection db, string script)
    {
        foreach (string chunk in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            string text = Regex.Replace(chunk, @"^\s*--.*$", "", RegexOptions.Multiline);
            if (text.Trim() == "") continue;
            var proc = Regex.Match(text, @"^\s*create\s+proc(?:edure)?\s+(?:dbo\.)?\[?(\w+)\]?(.*?)\bas\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            using var cmd = db.CreateCommand();
            if (proc.Success)
            {
                cmd.CommandText = "insert or replace into __procs values(@n,@b)";
                cmd.Parameters.AddWithValue("@n", proc.Groups[1].Value);
                cmd.Parameters.AddWithValue("@b", proc.Groups[3].Value);
                cmd.ExecuteNonQuery();
                continue;
            }
            foreach (string sql in TSql.Statements(text))
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
