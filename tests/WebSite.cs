/*
 * Builds a fresh site folder in the temp directory from tests/web and the built GridX.dll, and
 * fills the placeholders in the nginx.conf template. It then starts fastcgi-mono-server4 and nginx
 * and waits until Grid.aspx answers; Dispose stops both servers. WebPage keeps one HttpClient with
 * a cookie container and holds the HTML of the last response. Each Post rebuilds the form from
 * that HTML, so the request carries the page's hidden fields and the Session cookie. Any status
 * other than OK becomes an exception that carries the response body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;

namespace GridX.Tests
{
    /// <summary>
    /// Serves tests/web with GridX.dll in its bin, on fastcgi-mono-server4 behind nginx (example/web/nginx.conf), as example/web/run does.
    /// </summary>
    public sealed class WebSite : IDisposable
    {
        /// <summary>
        /// Four folders up from the test binaries; tests build the example and tests/web paths from
        /// it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public readonly string Url = "http://127.0.0.1:18080/";
        /// <summary>
        /// Deleted and rebuilt in the constructor, so nothing from an earlier run is left behind.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "gridx-tests-web");
        private readonly List<Process> servers = new List<Process>();

        public WebSite()
        {
            string site = Path.Combine(temp, "site");
            if (Directory.Exists(temp)) Directory.Delete(temp, true);
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            foreach (string page in Directory.GetFiles(Path.Combine(Root, "tests", "web")))
                File.Copy(page, Path.Combine(site, Path.GetFileName(page)));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GridX.dll"), Path.Combine(site, "bin", "GridX.dll"));
            // The HTTP port 18080 matches Url, and the FastCGI port 18081 matches the socket given
            // to the mono server below.
            string conf = File.ReadAllText(Path.Combine(Root, "example", "web", "nginx.conf"))
                .Replace("@ROOT@", site).Replace("@PORT@", "18080").Replace("@FCGI_PORT@", "18081").Replace("@TEMP@", temp);
            File.WriteAllText(Path.Combine(temp, "nginx.conf"), conf);
            // Both processes go into servers so that Dispose can stop them.
            servers.Add(Start("fastcgi-mono-server4", "/applications=/:" + site + " /socket=tcp:127.0.0.1:18081"));
            servers.Add(Start("nginx", "-c " + Path.Combine(temp, "nginx.conf")));
            // The constructor blocks until the first request, which compiles the page, gets an
            // answer.
            WaitFor(Url + "Grid.aspx");
        }

        public static Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        /// <summary>Asks for the page until the server answers (the first request compiles it).</summary>
        public static void WaitFor(string url)
        {
            // Tries 121 times, for i from 0 to 120, sleeping one second after each failure except
            // the last. That is about two minutes before the last exception is rethrown.
            for (int i = 0; ; i++)
            {
                try
                {
                    new WebPage(url);
                    return;
                }
                catch (Exception)
                {
                    if (i == 120) throw;
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            foreach (Process server in servers) Stop(server);
        }

        /// <summary>Ends a server as Ctrl-C would, so that nginx takes its workers along.</summary>
        public static void Stop(Process server)
        {
            // Sends SIGINT through the kill command, then waits for the server process itself to
            // exit.
            Process.Start("kill", "-INT " + server.Id).WaitForExit();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// A page as a browser holds it: GET, then postbacks with its hidden fields, inputs and Session cookie.
    /// </summary>
    public sealed class WebPage
    {
        /// <summary>
        /// The cookie container keeps the Session cookie for this page across all its posts.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly string url;
        /// <summary>
        /// Replaced by the response of each Post.
        /// </summary>
        public string Html;

        public WebPage(string url)
        {
            this.url = url;
            Html = Answer(client.GetAsync(url).Result);
        }

        /// <summary>What the page's handlers wrote before the page.</summary>
        public string Events { get { return Html.Substring(0, Html.IndexOf("<html")); } }

        /// <summary>The postback targets of the links whose text is text, in page order.</summary>
        public List<string> Links(string text)
        {
            List<string> targets = new List<string>();
            // Matches WebForms __doPostBack links with HTML-encoded quotes and an empty argument.
            // The link text is decoded before comparing, so ">" matches &gt;.
            foreach (Match m in Regex.Matches(Html, @"__doPostBack\(&#39;([^&]+)&#39;,&#39;&#39;\)""[^>]*>([^<]*)<"))
                if (WebUtility.HtmlDecode(m.Groups[2].Value) == text) targets.Add(m.Groups[1].Value);
            return targets;
        }

        /// <summary>The name of the form field whose name ends with $suffix.</summary>
        public string Field(string suffix)
        {
            // Takes the first name attribute ending in $suffix. A failed match gives an empty
            // string.
            return Regex.Match(Html, @"name=""([^""]*\$" + Regex.Escape(suffix) + @")""").Groups[1].Value;
        }

        /// <summary>Posts the form back as a click on target would, with the given field values over the page's own.</summary>
        public WebPage Post(string target, params string[] nameValues)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Reads only self-closing inputs. A checkbox is sent as "on" only when checked, as a
            // browser does.
            foreach (Match m in Regex.Matches(Html, @"<input ([^>]*)/>"))
            {
                string name = Attribute(m.Value, "name");
                if (Attribute(m.Value, "type") != "checkbox") form[name] = Attribute(m.Value, "value");
                else if (m.Value.Contains("checked")) form[name] = "on";
            }
            foreach (Match m in Regex.Matches(Html, @"<textarea [^>]*name=""([^""]+)""[^>]*>\s*([^<]*)</textarea>"))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            foreach (Match m in Regex.Matches(Html, @"<select name=""([^""]+)""(.*?)</select>", RegexOptions.Singleline))
            {
                // A select posts its selected option, or its first option when none is marked.
                Match option = Regex.Match(m.Groups[2].Value, @"<option selected=""selected"" value=""([^""]*)""");
                if (!option.Success) option = Regex.Match(m.Groups[2].Value, @"<option value=""([^""]*)""");
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value);
            }
            // The event target is set as a link click would set it, with an empty argument to
            // match the link pattern.
            form["__EVENTTARGET"] = target;
            form["__EVENTARGUMENT"] = "";
            // nameValues are name and value pairs: a null value removes the field, and any other
            // value overrides it. An odd count throws IndexOutOfRangeException.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] == null) form.Remove(nameValues[i]);
                else form[nameValues[i]] = nameValues[i + 1];
            }
            Html = Answer(client.PostAsync(url, new FormUrlEncodedContent(form)).Result);
            return this;
        }

        private static string Attribute(string tag, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(tag, name + @"=""([^""]*)""").Groups[1].Value);
        }

        private static string Answer(HttpResponseMessage response)
        {
            string html = response.Content.ReadAsStringAsync().Result;
            // The message is the status code and the body, for example "500: " followed by the
            // error page.
            if (response.StatusCode != HttpStatusCode.OK) throw new HttpRequestException((int)response.StatusCode + ": " + html);
            return html;
        }
    }
}
