/*
 * Test harness that runs the site through run.sh and drives it over HTTP. AppFixture starts the
 * application, blocks until /About answers 200 and stops it on Dispose. The app collection shares
 * that one instance among its test classes. Sql reads the site's SQLite files directly, and each
 * Browser is a cookie-keeping client whose redirects tests follow by hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Ecommerce.Tests
{
    /// <summary>
    /// Starts the application the way run.sh does (fresh databases from database/*.sql) on its own
    /// port, and stops it after the tests.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public const int Port = 8090;
        public static readonly string Root = FindRoot();
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public AppFixture()
        {
            RunScript("start", new Dictionary<string, string> { { "PORT", Port.ToString() }, { "RESET_DATA", "1" } });
            var deadline = DateTime.UtcNow.AddSeconds(120);
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
            {
                while (true)
                {
                    try
                    {
                        // Each probe may wait up to 60 s; a connection error is swallowed only
                        // before the deadline, and any non-200 status just loops.
                        if (client.GetAsync(BaseUrl + "/About").Result.StatusCode == HttpStatusCode.OK)
                        {
                            return;
                        }
                    }
                    catch (Exception) when (DateTime.UtcNow < deadline)
                    {
                    }
                    // Polling ends about 120 s after the start: an exception past the deadline
                    // escapes the filter, and otherwise this throws TimeoutException.
                    if (DateTime.UtcNow > deadline)
                    {
                        throw new TimeoutException("The application did not start.");
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            RunScript("stop", new Dictionary<string, string> { { "PORT", Port.ToString() } });
        }

        public Browser NewBrowser() => new Browser(BaseUrl);

        /// <summary>Runs a query with sqlite3 on one of the site's databases (StoreA, StoreB, ShopC).</summary>
        public static string Sql(string banco, string consulta)
        {
            // Opens src/App_Data/{banco}.sqlite under the root, so banco "StoreA" gives
            // StoreA.sqlite.
            var psi = new ProcessStartInfo("sqlite3", "\"" + Path.Combine(Root, "src", "App_Data", banco + ".sqlite") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                // Waits up to 5000 ms on a locked database, which the running site may hold.
                p.StandardInput.WriteLine(".timeout 5000");
                p.StandardInput.WriteLine(consulta);
                // Closing input ends the sqlite3 session, so ReadToEnd can return.
                p.StandardInput.Close();
                string saida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return saida.Trim();
            }
        }

        private static void RunScript(string command, Dictionary<string, string> env)
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(Root, "run.sh") + " " + command)
            {
                UseShellExecute = false,
                WorkingDirectory = Root
            };
            foreach (var e in env)
            {
                psi.EnvironmentVariables[e.Key] = e.Value;
            }
            using (var p = Process.Start(psi))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception("run.sh " + command + " failed with " + p.ExitCode);
                }
            }
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder to the first folder holding run.sh.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "run.sh")))
            {
                dir = dir.Parent;
            }
            return dir?.FullName ?? throw new DirectoryNotFoundException("run.sh not found");
        }
    }

    /// <summary>
    /// Test classes marked with this collection share one AppFixture, so the app starts once for
    /// all of them and they do not run in parallel.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// One visitor: its own cookies, redirects not followed so each answer can be checked.
    /// </summary>
    public class Browser
    {
        private readonly HttpClient client;
        public readonly CookieContainer Cookies = new CookieContainer();

        public Browser(string baseUrl)
        {
            // Redirects are not followed, so a test sees each 3xx and its Location; the
            // CookieContainer keeps the session between calls.
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(60)
            };
            client.DefaultRequestHeaders.Referrer = new Uri(baseUrl + "/Product");
        }

        public HttpResponseMessage Get(string url) => client.GetAsync(url).Result;

        public HttpResponseMessage Post(string url, params string[] campos)
        {
            var pares = new List<KeyValuePair<string, string>>();
            // Reads campos as name, value pairs; an odd last name is dropped, so ("a","1","b")
            // posts only a=1.
            for (int i = 0; i + 1 < campos.Length; i += 2)
            {
                pares.Add(new KeyValuePair<string, string>(campos[i], campos[i + 1]));
            }
            return client.PostAsync(url, new FormUrlEncodedContent(pares)).Result;
        }

        public HttpResponseMessage Send(HttpRequestMessage request) => client.SendAsync(request).Result;

        /// <summary>GET that follows redirects and answers the final page's HTML.</summary>
        public string Page(string url)
        {
            var r = Get(url);
            // Follows at most 10 redirects, then requires 200, so an eleventh redirect or an error
            // page fails the test.
            for (int i = 0; i < 10 && (int)r.StatusCode >= 300 && (int)r.StatusCode < 400; i++)
            {
                r = Get(Location(r));
            }
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            return WebUtility.HtmlDecode(r.Content.ReadAsStringAsync().Result);
        }

        public string Follow(HttpResponseMessage r)
        {
            // Unlike Page, no status is checked; the final response's body is returned whatever it
            // is.
            for (int i = 0; i < 10 && (int)r.StatusCode >= 300 && (int)r.StatusCode < 400; i++)
            {
                r = Get(Location(r));
            }
            return WebUtility.HtmlDecode(r.Content.ReadAsStringAsync().Result);
        }

        public static string Location(HttpResponseMessage r)
        {
            var uri = r.Headers.Location;
            // An absolute Location is cut to path and query so the next request goes back through
            // BaseAddress; an absolute URL ending in /Cart?x=1 becomes /Cart?x=1.
            return uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString;
        }

        public static string Text(HttpResponseMessage r) => WebUtility.HtmlDecode(r.Content.ReadAsStringAsync().Result);

        public static string Json(HttpResponseMessage r) => Regex.Unescape(Text(r));
    }
}
