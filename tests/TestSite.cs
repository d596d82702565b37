/*
 * Runs the test web host as a child mono process and lets tests request its pages. The constructor
 * copies the build output's assemblies into the site's bin folder, picks a free loopback port,
 * starts the host and waits for its first line. Get and Body then serve each request, and Dispose
 * kills the process. All requests share one cookie container, so a session begun by one request
 * continues in the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// The test site (site/jobs.ashx) served by the host in stubs/WebHost on a free port of 127.0.0.1.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        private readonly Process process;
        public readonly int Port;
        public readonly string Folder;
        public readonly CookieContainer Cookies = new CookieContainer();

        public TestSite()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(output, "site");
            string bin = Path.Combine(Folder, "bin");
            Directory.CreateDirectory(bin);
            // Copies every DLL plus WebHost.exe, except the xunit and test assemblies, overwriting
            // copies left from an earlier run.
            foreach (string file in Directory.GetFiles(output, "*.dll").Concat(new[] { Path.Combine(output, "WebHost.exe") })
                .Where(f => !Path.GetFileName(f).StartsWith("xunit") && !Path.GetFileName(f).StartsWith("CoreClassLibrary.Tests")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            // Binding to port 0 lets the OS choose a free port, which is read and released before
            // the host binds it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "WebHost.exe") + "\" \"" + Folder + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the host prints its first line, which must start with Serving, so no
            // request is sent before it is ready.
            Assert.StartsWith("Serving", process.StandardOutput.ReadLine());
        }

        public HttpWebResponse Get(string query, string page = "jobs.ashx")
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/" + page + "?" + query);
            request.CookieContainer = Cookies;
            request.Timeout = 60000;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        public static byte[] Body(HttpWebResponse response)
        {
            // Disposes the response once the body has been copied out, so callers need not dispose
            // it.
            using (response)
            using (MemoryStream body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
