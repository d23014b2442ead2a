// Stand-in for the maker's update and upload server, which cannot be had here:
// only the requests that FindNewUpdate, ManualUpdate and AddNew send, written from that code.
// Usage: UpdateServer.exe PORT FOLDER
// FOLDER holds stand_db.sdf and stand_net_db.sdf, and shared.txt (the shared entries,
// first line "ver=N", written by this program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UpdateServer
{
    class Program
    {
        static string m_strFolder;
        static string m_strStore;
        static List<string> m_Lines;

        static void Main(string[] args)
        {
            m_strFolder = args[1];
            m_strStore = Path.Combine(m_strFolder, "shared.txt");
            m_Lines = File.Exists(m_strStore) ? new List<string>(File.ReadAllLines(m_strStore)) : new List<string> { "ver=1" };

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Answer(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ctx.Response.Abort();
                }
            }
        }

        static void Answer(HttpListenerContext ctx)
        {
            string strPath = ctx.Request.Url.AbsolutePath;
            Dictionary<string, string> query = ParseQuery(ctx.Request.RawUrl);
            Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl);

            if (ctx.Request.HttpMethod == "POST")
            {
                // AddNew: WebClient.UploadString(uploadurl + "?" + head, "Function=Code\r\n..."), body in the client's Encoding.Default
                string strBody = new StreamReader(ctx.Request.InputStream, Encoding.Default).ReadToEnd();
                string strHead = "Device=" + query["Device"] + "&Brand=" + query["Brand"] + "&Model=" + query["Model"]
                    + "&ControlType=" + query["ControlType"] + "&SerialConf=" + query["SerialConf"];
                int nAdded = 0;
                foreach (string strLine in strBody.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int n = strLine.IndexOf('=');
                    m_Lines.Add(strHead + "&Function=" + strLine.Substring(0, n) + "&Code=" + strLine.Substring(n + 1)
                        + "&UploadIp=" + ctx.Request.RemoteEndPoint.Address + "&UploadInfo=" + query["UploadInfo"] + "&Authentication=0");
                    nAdded++;
                }
                m_Lines[0] = "ver=" + (int.Parse(m_Lines[0].Substring(4)) + 1);
                File.WriteAllLines(m_strStore, m_Lines);
                Send(ctx, Encoding.UTF8.GetBytes(nAdded.ToString()), "text/plain; charset=utf-8");
            }
            else if (strPath.EndsWith("/version.ini"))
            {
                // ManualUpdate: updateurl + "/version.ini"
                Send(ctx, Encoding.UTF8.GetBytes("[ver]\r\nversion=" + m_Lines[0].Substring(4) + "\r\n"), "text/plain; charset=utf-8");
            }
            else if (strPath.EndsWith(".sdf"))
            {
                // updateurl + "/dat/stand_db.sdf" or "/dat/stand_net_db.sdf"
                string strFile = Path.Combine(m_strFolder, Path.GetFileName(strPath));
                if (File.Exists(strFile))
                {
                    Send(ctx, File.ReadAllBytes(strFile), "application/octet-stream");
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            }
            else
            {
                // FindNewUpdate.CheckNew: updateurl + "?ver=" + version
                string strVer;
                query.TryGetValue("ver", out strVer);
                string strAnswer = strVer == m_Lines[0].Substring(4) ? "UpToDate" : string.Join("\r\n", m_Lines);
                Send(ctx, Encoding.UTF8.GetBytes(strAnswer), "text/plain; charset=utf-8");
            }
        }

        // The client escapes each value (Uri.EscapeDataString), so split the raw query
        // and unescape each value, without turning '+' into a space.
        static Dictionary<string, string> ParseQuery(string strRawUrl)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            int nStart = strRawUrl.IndexOf('?');
            if (nStart >= 0)
            {
                foreach (string strPair in strRawUrl.Substring(nStart + 1).Split('&'))
                {
                    int n = strPair.IndexOf('=');
                    if (n > 0)
                    {
                        query[strPair.Substring(0, n)] = Uri.UnescapeDataString(strPair.Substring(n + 1));
                    }
                }
            }
            return query;
        }

        static void Send(HttpListenerContext ctx, byte[] data, string strType)
        {
            ctx.Response.ContentType = strType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }
    }
}
