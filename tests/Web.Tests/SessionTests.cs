/*
 * Drives login, login-free mode and single sign-on through the web host's endpoints and reads each
 * outcome from the plain text they return. Each test writes its own user and systemconfig rows
 * straight into the database before calling. The session lives in the HttpClient's cookies, so a
 * check that must not see an earlier login uses a new client. Token builds the sso_token value
 * that both the SSO login tests and the verify tests post.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Web.Tests
{
    public class SessionTests
    {
        private const string Db = "inverteredge_v4_0_1";

        /// <summary>
        /// Deletes before inserting so a rerun leaves one row per user name, with password pw.
        /// </summary>
        private static void SeedUser(string name, string rights)
        {
            WebHost.Sql(Db, "DELETE FROM usermanagement WHERE username=@u", ("@u", name));
            WebHost.Sql(Db, "INSERT INTO usermanagement (username,password,userrights,realname,phone) VALUES (@u,'pw',@r,'Real','555')", ("@u", name), ("@r", rights));
        }

        /// <summary>
        /// Builds base64 of user_rToken_milliseconds, with the timestamp moved back by the given
        /// age. For example, an age of 400 gives a time 400000 ms in the past.
        /// </summary>
        private static string Token(string user, string rToken, double ageSeconds)
        {
            long ms = DateTimeOffset.UtcNow.AddSeconds(-ageSeconds).ToUnixTimeMilliseconds();
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user + "_" + rToken + "_" + ms));
        }

        private static Dictionary<string, string> Login(string user, string password)
        {
            return new Dictionary<string, string> { ["username"] = user, ["password"] = password, ["sysLan"] = "1" };
        }

        [Fact]
        public void UserLoginOpensSessionThatReadlkShowsAndLogoutEnds()
        {
            SeedUser("anna", "管理员");
            // An empty licence table puts login on the no-licence branch.
            WebHost.Sql(Db, "TRUNCATE TABLE licensekey");
            var client = WebHost.NewClient();
            Assert.Equal("HBOK", WebHost.Get(client, "/Login/HeartBeat"));
            // no licence from 003 yet: an administrator gets in to enter it ("2")
            Assert.Equal("2", WebHost.Post(client, "/Login/UserLogin", Login("anna", "pw")));
            Assert.Equal("anna;管理员;Real;555;distributor;/Default.html", WebHost.Get(client, "/Login/LoginValidation"));
            Assert.Equal("anna;pw;管理员;Real;555;distributor;/Default.html/Entrance_html", WebHost.Get(client, "/Overview/readlk"));
            // After logout, both session readers answer "0".
            Assert.Equal("/Default.html", WebHost.Get(client, "/Login/UserLogout"));
            Assert.Equal("0", WebHost.Get(client, "/Login/LoginValidation"));
            Assert.Equal("0", WebHost.Get(client, "/Overview/readlk"));
        }

        [Fact]
        public void UserLoginRefusesViewOnlyUserWithoutLicenceUnknownUserAndWrongPassword()
        {
            SeedUser("viewer", "仅查看");
            WebHost.Sql(Db, "TRUNCATE TABLE licensekey");
            var client = WebHost.NewClient();
            // The same empty licence table turns a view-only user away.
            Assert.Equal("Please log in with an administrator account and complete license and device configuration!", WebHost.Post(client, "/Login/UserLogin", Login("viewer", "pw")));
            Assert.Equal("The account does not exist!", WebHost.Post(WebHost.NewClient(), "/Login/UserLogin", Login("nobody", "pw")));
            var other = WebHost.NewClient();
            // A separate client shows that a wrong password leaves no session behind.
            Assert.Equal("Wrong password!", WebHost.Post(other, "/Login/UserLogin", Login("viewer", "bad")));
            Assert.Equal("0", WebHost.Get(other, "/Login/LoginValidation"));
        }

        [Fact]
        public void LoginFreeModeFollowsSystemconfig()
        {
            // Clears config rows beyond the first two, so rows left by the SSO tests are gone
            // before login-free mode is read.
            WebHost.Sql(Db, "DELETE FROM systemconfig WHERE id>2");
            var client = WebHost.NewClient();
            Assert.Equal("false", WebHost.Get(client, "/Login/checkLoginFree"));
            Assert.Equal("0", WebHost.Get(client, "/Login/LoginValidation"));
            WebHost.Sql(Db, "UPDATE systemconfig SET configvalue='true' WHERE configname='loginfree'");
            // a config row written after it (SSO's) leaves the setting as it is
            WebHost.Sql(Db, "INSERT INTO systemconfig (configname,configvalue,configtext) VALUES ('SSO白名单','PIS','')");
            try
            {
                Assert.Equal("true", WebHost.Get(client, "/Login/checkLoginFree"));
                Assert.Equal("admin;管理员;admin;-;distributor;/Default.html", WebHost.Get(client, "/Login/LoginValidation"));
            }
            finally
            {
                // Login-free mode is switched back off even when an assertion fails, so later
                // tests still need a real login.
                WebHost.Sql(Db, "UPDATE systemconfig SET configvalue='false' WHERE configname='loginfree'");
            }
        }

        [Fact]
        public void SsoLoginAsksTheConfiguredVerifierAndOpensSession()
        {
            SeedUser("ssouser", "管理员");
            WebHost.Sql(Db, "TRUNCATE TABLE licensekey");
            // Removing both SSO settings first keeps a single allow-list entry and a single
            // verifier URL.
            WebHost.Sql(Db, "DELETE FROM systemconfig WHERE configname IN ('SSO白名单','SSO验证URL')");
            // The verifier URL points at this app's own verify endpoint, so a fresh token for a
            // known user passes.
            WebHost.Sql(Db, "INSERT INTO systemconfig (configname,configvalue,configtext) VALUES ('SSO白名单','PIS',''), ('SSO验证URL',@url,'PIS')", ("@url", WebHost.BaseUrl + "/Login/verify"));
            var client = WebHost.NewClient();
            var form = new Dictionary<string, string> { ["sso_token"] = Token("ssouser", "PIS", 1) };
            Assert.Equal("2", WebHost.Post(client, "/Login/checkSSOLogin", form));
            Assert.Equal("ssouser;管理员;Real;555;distributor;/Default.html", WebHost.Get(client, "/Login/LoginValidation"));
        }

        [Fact]
        public void SsoLoginRefusesUnknownUserWrongOldOrUnverifiedToken()
        {
            SeedUser("ssouser", "管理员");
            WebHost.Sql(Db, "DELETE FROM systemconfig WHERE configname IN ('SSO白名单','SSO验证URL')");
            // Binding to port 0 lets the system pick a free port. The probe is then stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string denyUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using var verifier = new HttpListener();
            verifier.Prefixes.Add(denyUrl);
            verifier.Start();
            new Thread(() =>
            {
                while (verifier.IsListening)
                {
                    try
                    {
                        var ctx = verifier.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("{\"code\":\"401\",\"msg\":\"denied\"}");
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                    catch (HttpListenerException) { return; }
                }
            }) { IsBackground = true }.Start();
            // PIS and MES are both allowed, but only PIS has a verifier URL row.
            WebHost.Sql(Db, "INSERT INTO systemconfig (configname,configvalue,configtext) VALUES ('SSO白名单','PIS',''), ('SSO白名单','MES',''), ('SSO验证URL',@url,'PIS')", ("@url", denyUrl));

            string Sso(HttpClient client, string token) => WebHost.Post(client, "/Login/checkSSOLogin", new Dictionary<string, string> { ["sso_token"] = token });
            var c = WebHost.NewClient();
            // The expected codes, traced from the seeds: ghost is unknown (3), ERP is not on the
            // list (4), a token 400 s old is refused (5), MES has no verifier row (6), PIS reaches
            // the denying verifier (7), and a token without a timestamp gives 0.
            Assert.Equal("3", Sso(c, Token("ghost", "PIS", 1)));
            Assert.Equal("4", Sso(c, Token("ssouser", "ERP", 1)));
            Assert.Equal("5", Sso(c, Token("ssouser", "PIS", 400)));
            Assert.Equal("6", Sso(c, Token("ssouser", "MES", 1)));
            Assert.Equal("7", Sso(c, Token("ssouser", "PIS", 1)));
            Assert.Equal("0", Sso(c, Convert.ToBase64String(Encoding.UTF8.GetBytes("ssouser_PIS"))));
            // None of the refused attempts opened a session on this client.
            Assert.Equal("0", WebHost.Get(c, "/Login/LoginValidation"));
        }

        [Fact]
        public void VerifyChecksUserAndAgeOfTheToken()
        {
            SeedUser("ssouser", "管理员");
            var c = WebHost.NewClient();
            string Verify(string token) => WebHost.Get(c, "/Login/verify?sso_token=" + Uri.EscapeDataString(token));
            Assert.Equal("{\"code\":\"200\",\"msg\":\"login successfully\"}", Verify(Token("ssouser", "PIS", 1)));
            Assert.Contains("\"401\"", Verify(Token("ghost", "PIS", 1)));
            Assert.Contains("\"402\"", Verify(Token("ssouser", "PIS", 400)));
            // A token with only two parts is answered with 302, and no token at all with 301.
            Assert.Contains("\"302\"", Verify(Convert.ToBase64String(Encoding.UTF8.GetBytes("a_b"))));
            Assert.Contains("\"301\"", WebHost.Get(c, "/Login/verify"));
        }
    }
}
