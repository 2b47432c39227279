// A stand-in for SQL Server, for running Back end where SQL Server can't run. It listens on
// 127.0.0.1, speaks as much of SQL Server's wire protocol (TDS 7.4, MS-TDS) as
// System.Data.SqlClient needs for the library's calls, and runs the SQL it receives, as it is
// sent, on one in-memory SQLite database with the schema dbo attached. Sign-in is not rebuilt:
// every login is accepted. Start: dotnet run --project stubs/SqlServer -- PORT FILE.sql ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

public class SqlServer
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
    readonly TcpListener listener;

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// Runs the .sql files on a new database, then serves each connection on the port (0: any
    /// free port, see Port).
    /// </summary>
    public SqlServer(int port, params string[] sqlFiles)
    {
        db.Open();
        using (var cmd = new SqliteCommand("ATTACH DATABASE ':memory:' AS dbo", db)) cmd.ExecuteNonQuery();
        foreach (string file in sqlFiles)
            using (var cmd = new SqliteCommand(File.ReadAllText(file), db)) cmd.ExecuteNonQuery();
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    static void Main(string[] args)
    {
        var server = new SqlServer(int.Parse(args[0]), args.Skip(1).ToArray());
        Console.WriteLine("Listening on 127.0.0.1," + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    void Serve(TcpClient client)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            try
            {
                while (true)
                {
                    var (type, message) = Receive(stream);
                    var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    if (type == 0x12) // PRELOGIN: version 16.0, encryption not supported
                        reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                    else if (type == 0x10) // LOGIN7
                        Login(reply);
                    else if (type == 0x01) // SQL batch, after ALL_HEADERS
                    {
                        int headers = BitConverter.ToInt32(message, 0);
                        Execute(reply, Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<(string, string)>());
                    }
                    else if (type == 0x03) // RPC
                        Rpc(reply, message);
                    else
                        continue;
                    Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }
    }

    /// <summary>Joins the packets of one request up to the one with the end-of-message bit.</summary>
    static (byte, byte[]) Receive(Stream stream)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(data);
            body.Write(data);
        } while ((header[1] & 0x01) == 0);
        return (header[0], body.ToArray());
    }

    static void Send(Stream stream, byte[] data)
    {
        for (int at = 0; ; at += PacketSize - 8)
        {
            int n = Math.Min(PacketSize - 8, data.Length - at);
            bool last = at + n == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
            stream.Write(data, at, n);
            if (last) return;
        }
    }

    static void Login(BinaryWriter w)
    {
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); // ENVCHANGE: SQL collation
        w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
        w.Write((byte)0xAD); w.Write((ushort)18); w.Write((byte)1); // LOGINACK, TDS 7.4
        w.Write(new byte[] { 0x74, 0, 0, 4 });
        w.Write((byte)4); w.Write("stub".ToCharArray()); w.Write(new byte[] { 16, 0, 0, 0 });
        Done(w, 0, 0, 0);
    }

    /// <summary>
    /// sp_executesql, sent by id, with NVARCHAR parameters: @stmt, @params, then the values.
    /// </summary>
    void Rpc(BinaryWriter w, byte[] message)
    {
        var r = new BinaryReader(new MemoryStream(message));
        r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
        r.ReadBytes(6); // 0xFFFF, procedure id 10, option flags
        var parameters = new List<(string, string)>();
        while (r.BaseStream.Position < message.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadBytes(9); // status flags, type 0xE7, max length, collation
            int length = r.ReadUInt16();
            parameters.Add((name, length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length))));
        }
        Execute(w, parameters[0].Item2, parameters.Skip(2));
    }

    /// <summary>
    /// Sends each result set as NVARCHAR columns, then DONE with the row count; an SQLite error
    /// goes back as an ERROR token.
    /// </summary>
    void Execute(BinaryWriter w, string sql, IEnumerable<(string, string)> parameters)
    {
        lock (db)
        {
            try
            {
                using var cmd = new SqliteCommand(sql, db);
                foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, (object)value ?? DBNull.Value);
                using SqliteDataReader reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount == 0) continue;
                    w.Write((byte)0x81); w.Write((ushort)reader.FieldCount); // COLMETADATA
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        w.Write(0); w.Write((ushort)1); // user type, nullable
                        w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation);
                        w.Write((byte)reader.GetName(i).Length); w.Write(reader.GetName(i).ToCharArray());
                    }
                    long rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        w.Write((byte)0xD1); // ROW
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string text = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                            w.Write((ushort)(text == null ? 0xFFFF : text.Length * 2));
                            w.Write((text ?? "").ToCharArray());
                        }
                    }
                    Done(w, 0x11, 0xC1, rows);
                } while (reader.NextResult());
                Done(w, reader.RecordsAffected < 0 ? 0 : 0x10, 0, Math.Max(reader.RecordsAffected, 0));
            }
            catch (SqliteException e)
            {
                w.Write((byte)0xAA); w.Write((ushort)(14 + e.Message.Length * 2)); // ERROR
                w.Write(50000); w.Write((byte)1); w.Write((byte)16);
                w.Write((ushort)e.Message.Length); w.Write(e.Message.ToCharArray());
                w.Write((byte)0); w.Write((byte)0); w.Write(1);
                Done(w, 0x02, 0, 0);
            }
        }
    }

    static void Done(BinaryWriter w, int status, int command, long rows)
    {
        w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)command); w.Write(rows);
    }
}
