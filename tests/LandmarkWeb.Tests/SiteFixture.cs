/*
 * Starts the site by running start.sh under setsid on a randomly chosen loopback port, and the
 * constructor blocks until nginx stops answering 502 Bad Gateway. The fixture then hands out a
 * shared cookie-keeping client, fresh clients for other visitors, and the decoded text of mail the
 * site drops into its pickup folder. The constructor picks the ports before starting the process,
 * and builds the shared client before it waits. Dispose stops the whole process group with TERM
 * and then KILL. SiteCollection binds one instance to the "Site" collection, so every class in
 * that collection shares one running site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// Runs the site with start.sh (fastcgi-mono-server4 behind nginx) on a free loopback port for the tests
    /// of the "Site" collection, and hands out an HttpClient that keeps cookies as a browser does.
    /// The site must be built already (start.sh runs with SKIP_BUILD=1).
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// Serves both as the startup wait budget and as each client's request timeout, so one slow
        /// request may take as long as the whole startup.
        /// </summary>
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(120);

        /// <summary>
        /// The setsid child; its Id doubles as the process group id that Signal targets.
        /// </summary>
        private readonly Process process;

        public SiteFixture()
        {
            RepoRoot = FindRepoRoot();
            SiteFolder = Environment.GetEnvironmentVariable("SITE") ?? Path.Combine(RepoRoot, "src");
            Port = FreePort();
            BaseAddress = new Uri("http://127.0.0.1:" + Port + "/");
            // The port is part of the name, so runs on different ports write separate logs; the
            // .scratch folder is created when missing.
            LogFile = Path.Combine(RepoRoot, ".scratch", "site-" + Port + ".log");
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));

            // setsid makes start.sh the leader of its own process group, so that Dispose can stop it
            // together with the servers it started.
            var info = new ProcessStartInfo("setsid")
            {
                Arguments = "bash -c 'exec ./start.sh > \"$SITE_LOG\" 2>&1'",
                WorkingDirectory = RepoRoot,
                UseShellExecute = false
            };
            info.EnvironmentVariables["PORT"] = Port.ToString();
            info.EnvironmentVariables["SKIP_BUILD"] = "1";
            // The single quotes in Arguments keep $SITE_LOG for the inner bash to expand, which
            // sends both of start.sh's streams to this file; exec lets start.sh take the place of
            // bash.
            info.EnvironmentVariables["SITE_LOG"] = LogFile;
            // Returns as soon as the process starts; readiness is checked separately below.
            process = Process.Start(info);

            Cookies = new CookieContainer();
            Client = NewClient(Cookies);
            // Throws if start.sh exits first or if the site stays silent past StartTimeout.
            WaitUntilAnswering();
        }

        public string RepoRoot { get; }

        /// <summary>The folder of the site that start.sh serves: SITE when set, else src.</summary>
        public string SiteFolder { get; }

        public int Port { get; }

        public Uri BaseAddress { get; }

        public string LogFile { get; }

        public CookieContainer Cookies { get; }

        /// <summary>Follows redirects and keeps the session cookie, as a browser does.</summary>
        public HttpClient Client { get; }

        /// <summary>A client with its own cookies: a second visitor.</summary>
        public HttpClient NewClient()
        {
            return NewClient(new CookieContainer());
        }

        /// <summary>
        /// The decoded text of the newest mail to the address whose subject holds the given text, from the
        /// site's mail pickup folder.
        /// </summary>
        public string Mail(string to, string subject)
        {
            string folder = Path.Combine(SiteFolder, "App_Data", "mail");
            // Newest first, so the first file whose header matches is the newest mail.
            foreach (string file in Directory.GetFiles(folder, "*.eml").OrderByDescending(File.GetLastWriteTimeUtc))
            {
                // Dropping CR lets CRLF files split on a plain blank line.
                string text = File.ReadAllText(file).Replace("\r", "");
                int split = text.IndexOf("\n\n", StringComparison.Ordinal);
                // The header is everything before the first blank line; the body is everything
                // after it.
                string head = text.Substring(0, split), body = text.Substring(split + 2);
                // Both tests are case-insensitive substring searches over the whole header block,
                // not over a single header field.
                if (head.IndexOf(to, StringComparison.OrdinalIgnoreCase) < 0 || head.IndexOf(subject, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                // If "base64" appears anywhere in the header, the body's line breaks are removed
                // and it is decoded as UTF-8; otherwise the body is returned as it is.
                return head + "\n" + (head.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", ""))) : body);
            }
            throw new InvalidOperationException("No mail to " + to + " about '" + subject + "' in " + folder);
        }

        public void Dispose()
        {
            Client.Dispose();
            // When start.sh has already ended, no signal is sent and only the handle is released.
            if (!process.HasExited)
            {
                Signal("TERM");
                // TERM gets 15 seconds; after that KILL gets 5 more.
                if (!process.WaitForExit(15000))
                {
                    Signal("KILL");
                    process.WaitForExit(5000);
                }
            }
            process.Dispose();
        }

        private HttpClient NewClient(CookieContainer cookies)
        {
            var handler = new HttpClientHandler
            {
                CookieContainer = cookies,
                UseCookies = true,
                AllowAutoRedirect = true
            };
            // Each client has its own handler, so clients built on different containers never
            // share cookies, while relative paths resolve against BaseAddress.
            return new HttpClient(handler) { BaseAddress = BaseAddress, Timeout = StartTimeout };
        }

        private void WaitUntilAnswering()
        {
            var watch = Stopwatch.StartNew();
            using (var probe = new HttpClient { BaseAddress = BaseAddress, Timeout = StartTimeout })
            {
                while (true)
                {
                    // Checked before each probe, so a start.sh that failed is reported at once
                    // with its log instead of after the full timeout.
                    if (process.HasExited)
                    {
                        throw new InvalidOperationException("start.sh ended (exit code " + process.ExitCode + ") before the site answered:\n" + ReadLog());
                    }
                    try
                    {
                        using (var response = probe.GetAsync("").Result)
                        {
                            // nginx answers 502 until the FastCGI server listens.
                            if (response.StatusCode != HttpStatusCode.BadGateway)
                            {
                                return;
                            }
                        }
                    }
                    catch (AggregateException)
                    {
                        // Not listening yet.
                    }
                    if (watch.Elapsed > StartTimeout)
                    {
                        // The constructor is about to throw, so nothing else would stop the
                        // processes it started.
                        Dispose();
                        throw new TimeoutException("The site did not answer on " + BaseAddress + " within " + StartTimeout + ":\n" + ReadLog());
                    }
                    Thread.Sleep(500);
                }
            }
        }

        private string ReadLog()
        {
            return File.Exists(LogFile) ? File.ReadAllText(LogFile) : "(no log)";
        }

        private void Signal(string signal)
        {
            // The negative id addresses the whole process group, and "--" keeps it from being read
            // as an option; this reaches nginx and the FastCGI server along with start.sh.
            using (var kill = Process.Start(new ProcessStartInfo("kill", "-" + signal + " -- -" + process.Id) { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
        }

        /// <summary>
        /// Tries up to 100 random ports in 20000 to 39999; for 23456, port 24456 must also be free.
        /// </summary>
        private static int FreePort()
        {
            // The FastCGI server takes PORT+1000, so both must be free.
            var random = new Random();
            for (int i = 0; i < 100; i++)
            {
                int port = random.Next(20000, 40000);
                if (IsFree(port) && IsFree(port + 1000))
                {
                    return port;
                }
            }
            throw new InvalidOperationException("No free loopback port found.");
        }

        private static bool IsFree(int port)
        {
            // Binding briefly is the test; Stop in finally releases the port whether or not Start
            // succeeded.
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }

        private static string FindRepoRoot()
        {
            // Walks up from the test binaries' folder to the first folder holding start.sh.
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (folder != null)
            {
                if (File.Exists(Path.Combine(folder.FullName, "start.sh")))
                {
                    return folder.FullName;
                }
                folder = folder.Parent;
            }
            throw new InvalidOperationException("No start.sh above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }

    /// <summary>
    /// The name matches [Collection("Site")], so xUnit builds one SiteFixture for all classes in
    /// that collection and disposes it after their tests.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
