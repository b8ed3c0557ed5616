using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

// Starts GameLoader as the Player does, on a copy of the built package, against the update server
// stand-in serving a folder that the test writes.
public abstract class UpdateTest : HostTest
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "updatetest-" + Guid.NewGuid().ToString("N"));
    protected readonly int Port;
    readonly HttpListener m_Server;

    protected UpdateTest()
    {
        Global.Dic.Clear();
        Port = FreePort();
        var from = Path.Combine(AppContext.BaseDirectory, "package");
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            Write("package" + file.Substring(from.Length), File.ReadAllBytes(file));
        Write("package/assets/VersionInfo/GameDefine.txt", Read("package/assets/VersionInfo/GameDefine.txt").Replace("8765", Port.ToString()));
        Directory.CreateDirectory(Path.Combine(Root, "server"));
        m_Server = UpdateServer.Start(Port, Path.Combine(Root, "server"));
    }

    protected string Url => "http://127.0.0.1:" + Port + "/";

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected void Write(string path, byte[] bytes)
    {
        path = Path.Combine(Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    protected void Write(string path, string text) => Write(path, Encoding.UTF8.GetBytes(text));

    protected string Read(string path) => File.ReadAllText(Path.Combine(Root, path));

    protected bool Exists(string path) => File.Exists(Path.Combine(Root, path));

    // Version.txt and VersionCheckDic.txt (which must hold a line) of the server.
    protected void Serve(string version, string more = "", string check = "0.0.0=0.0.0")
    {
        Write("server/Version.txt", "Version=" + version + "\nBigVersion=1\nSmallVersion=0\n" + more);
        Write("server/VersionCheckDic.txt", check);
    }

    // A version folder on the server: its FileList and FileSize, and the files. size 0 = the real size.
    protected void ServeFiles(string version, int size, params (string path, byte[] bytes)[] files)
    {
        var list = new StringBuilder();
        var sizes = new StringBuilder();
        foreach (var (path, bytes) in files)
        {
            Write("server/" + version + "/" + path, bytes);
            list.Append(path + "=" + Crc(bytes) + "\n");
            sizes.Append(path + "=" + (size > 0 ? size : bytes.Length) + "\n");
        }
        Write("server/" + version + "/VersionInfo/FileList.txt", list.ToString());
        Write("server/" + version + "/VersionInfo/FileSize.txt", sizes.ToString());
    }

    protected static string Crc(byte[] bytes)
    {
        uint crc = 0xffffffff;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
        }
        return (~crc).ToString("X");
    }

    protected GameObject Start()
    {
        return Player.Start(Path.Combine(Root, "sd"), Path.Combine(Root, "package"));
    }

    // Steps frames of 20 ms until the condition holds; false after the frame limit.
    protected static bool RunUntil(Func<bool> condition, int frames = 5000)
    {
        for (int i = 0; i < frames; i++)
        {
            StandIn.Step(0.02f);
            if (condition())
                return true;
            Thread.Sleep(2);
        }
        return false;
    }

    protected bool Logged(string text) => Output.Contains(text);

    protected static bool Driver() => GameObject.Find("Driver") != null;

    public override void Dispose()
    {
        m_Server.Stop();
        base.Dispose();
        Directory.Delete(Root, true);
    }
}
