// Stand-in for SQL Server: a TDS server (as Mono's SqlClient speaks it) that hands each statement
// on to PostgreSQL. Usage: SqlServer [--port 1433] [--pg "Host=...;Database=branevex"] [--schema schema.sql]
// The PostgreSQL connection string may also come from the SQLSTUB_PG environment variable.
using System.Net;
using System.Net.Sockets;
using Npgsql;

static class Program
{
    static int Main(string[] args)
    {
        int port = 1433;
        string pg = Environment.GetEnvironmentVariable("SQLSTUB_PG")
                    ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=branevex";
        string schema = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--pg": pg = args[i + 1]; break;
                case "--schema": schema = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
            }
        // SQL Server reads '04/30/2015' as month/day/year; so must PostgreSQL, for every session.
        // Each session holds its own PostgreSQL connection, closed when the session ends.
        var csb = new NpgsqlConnectionStringBuilder(pg) { Options = "-c DateStyle=ISO,MDY", Pooling = false };
        Session.PgConnectionString = csb.ConnectionString;

        for (int tries = 0; ; tries++)
            try { LoadSchema(schema); break; }
            catch (NpgsqlException e) when (tries < 30 && e is not PostgresException)
            {
                Console.WriteLine("waiting for PostgreSQL: " + e.Message);
                Thread.Sleep(1000);
            }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, PostgreSQL database {csb.Database}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    // Loads the T-SQL schema file, translated, when the database has no table yet.
    static void LoadSchema(string path)
    {
        using var conn = new NpgsqlConnection(Session.PgConnectionString);
        conn.Open();
        using var count = new NpgsqlCommand(
            "SELECT count(*) FROM information_schema.tables WHERE table_schema = current_schema()", conn);
        if (path == null || (long)count.ExecuteScalar() > 0) return;
        foreach (PgStatement st in TSql.Translate(File.ReadAllText(path)))
        {
            using var cmd = new NpgsqlCommand(st.Sql, conn);
            cmd.ExecuteNonQuery();
        }
        Console.WriteLine("loaded schema " + path);
    }
}
