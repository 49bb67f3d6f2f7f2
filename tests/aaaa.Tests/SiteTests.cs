/*
 * Integration tests that run the web site as a separate process and drive it over HTTP on port
 * 8091. The Site fixture launches start.sh once for the whole "site" collection, polls the root
 * page until it answers 200, and on dispose ends the process group. Each test signs up users under
 * fresh random names, then checks redirect targets, rendered pages, rows in the SQLite database
 * read through the sqlite3 command, and picture files stored under src/aaaa/Images. Redirects are
 * not followed, so each test can assert the Location a response points to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace aaaa.Tests
{
    // Starts the site the way the README does (start.sh) and stops it after the tests.
    public class Site : IDisposable
    {
        public const int Port = 8091;
        /// <summary>
        /// Five folders above the test binaries' folder. The database and picture paths are built
        /// from this root.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string Db = Path.Combine(Root, "src/aaaa/App_Data/aaaa.db");
        private readonly Process process;

        public Site()
        {
            // setsid starts the script in a new session, so its process id is also the group id
            // that Dispose kills.
            process = Process.Start(new ProcessStartInfo("setsid", Path.Combine(Root, "start.sh") + " " + Port) { UseShellExecute = false });
            // Up to 600 tries, 500 ms apart, gives the site about five minutes to answer 200
            // before the constructor throws.
            for (int i = 0; i < 600; i++)
            {
                // Before the site listens, the connection failure surfaces from Result as an
                // AggregateException. It is swallowed so polling goes on.
                try
                {
                    if (new HttpClient().GetAsync("http://localhost:" + Port + "/").Result.StatusCode == HttpStatusCode.OK)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("the site did not start");
        }

        public void Dispose()
        {
            // "-- -id" sends TERM to the whole process group, which reaches the script's children
            // too. WaitForExit waits only for the kill command.
            Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
        }
    }

    /// <summary>
    /// The collection fixture means one Site is shared by every test in the "site" collection: it
    /// is built before the first test and disposed after the last.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    [Collection("site")]
    public class SiteTests
    {
        /// <summary>
        /// With redirects off, the 302 responses reach the caller, so Location can read their
        /// target.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://localhost:" + Site.Port) };

        /// <summary>
        /// Every sign-up uses the same first and last name, the password "secret" and room "2".
        /// Only the username and the picture's file name and bytes vary.
        /// </summary>
        private HttpResponseMessage SignUp(string username, string fileName, byte[] content)
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent("Ada"), "firstname");
            form.Add(new StringContent("Lovelace"), "lastname");
            form.Add(new StringContent(username), "username");
            form.Add(new StringContent("secret"), "password");
            form.Add(new StringContent("2"), "room");
            form.Add(new ByteArrayContent(content), "picture", fileName);
            return client.PostAsync("/Home/Add", form).Result;
        }

        private void SignUpWithoutKeepingThePicture(string username)
        {
            // Single fails unless exactly one stored file ends in "_" plus the upload's name, so
            // this user's picture must be the only match.
            SignUp(username, username + ".png", Png);
            File.Delete(Pictures(username + ".png").Single());
        }

        private static string[] Pictures(string fileName)
        {
            // Stored pictures carry a prefix and an underscore before the uploaded name, so the
            // pattern matches whatever that prefix is.
            return Directory.GetFiles(Path.Combine(Site.Root, "src/aaaa/Images"), "*_" + fileName);
        }

        /// <summary>
        /// Eight bytes uploaded as the image. The picture test compares stored file sizes against
        /// this length of 8.
        /// </summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        private static string NewName()
        {
            // "u" followed by the first 12 hex digits of a new GUID, so runs and tests do not
            // collide on usernames.
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private string Login(string username, string password)
        {
            // Returns the redirect target after a login post. Location asserts the 302 first.
            return Location(client.PostAsync("/Home/loogin", new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
            })).Result);
        }

        private static string Sql(string query)
        {
            // The query sits inside double quotes on the sqlite3 command line, so it must not
            // contain double quotes itself. The output is trimmed of its trailing newline.
            return Process.Start(new ProcessStartInfo("sqlite3", Site.Db + " \"" + query + "\"") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd().Trim();
        }

        private string CheckUser(string username)
        {
            // The body is compared with the literal text "true" or "false".
            return client.GetStringAsync("/Home/checkuser?username=" + username).Result;
        }

        private string Location(HttpResponseMessage response)
        {
            // Any status other than 302 Found fails the test before the header is read.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        [Fact]
        public void EveryPageRendersItsViewAndMemberPagesOnlyAfterLogin()
        {
            // Without a login, each member page redirects to a path starting with /Home/Login.
            string[] memberPages = { "/Home/options", "/Home/high_class", "/Home/medium_class", "/Home/low_class", "/Home/id" };
            foreach (string page in memberPages)
            {
                Assert.StartsWith("/Home/Login", Location(client.GetAsync(page).Result));
            }
            string name = NewName();
            SignUpWithoutKeepingThePicture(name);
            Login(name, "secret");
            // After one login, both the public pages and the member pages must answer 200 with an
            // h1 in the body.
            foreach (string page in new[] { "/", "/Home/Index", "/Home/Login", "/Home/signup", "/Home/last", "/Home/unsuccessful", "/Home/info" }.Concat(memberPages))
            {
                var response = client.GetAsync(page).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<h1>", response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void SignUpWithAnImageStoresTheUserAndThePicture()
        {
            string name = NewName(), other = NewName();
            Assert.Equal("/", Location(SignUp(name, name + ".png", Png)));
            // A second user uploads under the same file name with one extra byte. Stored sizes of
            // 8 and 9 show that both files were kept and neither overwrote the other.
            Assert.Equal("/", Location(SignUp(other, name + ".png", Png.Concat(new byte[] { 1 }).ToArray())));
            string[] pictures = Pictures(name + ".png");
            Assert.Equal(new[] { 8, 9 }, pictures.Select(p => File.ReadAllBytes(p).Length).OrderBy(n => n));
            Array.ForEach(pictures, File.Delete);
            Assert.Equal("true", CheckUser(name));
        }

        [Fact]
        public void SignUpWithAFileThatIsNoImageStoresNothing()
        {
            string name = NewName();
            // A one-byte .txt upload redirects to /Home/unsuccessful, leaves no file and stores no
            // user.
            Assert.Equal("/Home/unsuccessful", Location(SignUp(name, name + ".txt", new byte[] { 65 })));
            Assert.Empty(Pictures(name + ".txt"));
            Assert.Equal("false", CheckUser(name));
        }

        [Fact]
        public void LoginGoesToOptionsOnlyWithTheStoredPassword()
        {
            string name = NewName();
            SignUpWithoutKeepingThePicture(name);
            // ORDER BY Id DESC LIMIT 1 reads the newest row, taken to be this sign-up. Its stored
            // password must differ from the plain "secret".
            Assert.NotEqual("secret", Sql("SELECT password FROM customs ORDER BY Id DESC LIMIT 1"));
            Assert.Equal("/Home/options", Login(name, "secret"));
            // A wrong password redirects to the root page instead of the options page.
            Assert.Equal("/", Login(name, "wrong"));
        }

        [Fact]
        public void CheckUserAnswersFalseForAnUnknownUser()
        {
            Assert.Equal("false", CheckUser(NewName()));
        }

        [Fact]
        public void DeleteShowsTheUserAndAnswers404ForAnUnknownId()
        {
            string name = NewName();
            SignUpWithoutKeepingThePicture(name);
            // max(Id) is taken to be the row just signed up. The sqlite3 output is that id as
            // text.
            string id = Sql("SELECT max(Id) FROM customs");
            string page = client.GetStringAsync("/Home/delete/" + id).Result;
            Assert.Contains("Username: " + name, page);
            Assert.Contains("Room: 2", page);
            // An id of 999999 is assumed not to exist, and the site must answer 404 for it.
            Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("/Home/delete/999999").Result.StatusCode);
        }
    }
}
