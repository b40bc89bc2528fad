/*
 * Checks that CheckLoginLevel accepts the seeded user's password and opens a session, which
 * LoginValidation reports on the same client. A wrong password on a new client answers 0 and
 * leaves that client without a session.
 */
using System.Collections.Generic;
using Xunit;

namespace Web.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginWithRightPasswordOpensSessionAndWrongOneIsRefused()
        {
            WebHost.Sql("inverteredge_v4_0_1", "DELETE FROM usermanagement WHERE username='tester'");
            WebHost.Sql("inverteredge_v4_0_1", "INSERT INTO usermanagement (username,password,userrights,realname,phone) VALUES ('tester','pw1','管理员','Test User','123')");

            var client = WebHost.NewClient();
            var form = new Dictionary<string, string> { ["username"] = "tester", ["password"] = "pw1", ["userrights"] = "", ["realname"] = "", ["phone"] = "", ["sc"] = "s", ["lk"] = "l" };
            string answer = WebHost.Post(client, "/Login/CheckLoginLevel", form);
            // A correct login answers 1 or 2, and the test accepts either.
            Assert.True(answer == "1" || answer == "2", answer);
            // The stored rights, real name and phone come back together with the posted sc and lk
            // values.
            Assert.Equal("tester;管理员;Test User;123;s;l", WebHost.Get(client, "/Login/LoginValidation"));

            var other = WebHost.NewClient();
            form["password"] = "wrong";
            Assert.Equal("0", WebHost.Post(other, "/Login/CheckLoginLevel", form));
            Assert.Equal("0", WebHost.Get(other, "/Login/LoginValidation"));
        }
    }
}
