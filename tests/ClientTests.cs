/*
 * Calls GetWebServiceData directly, without any page, against the server started by AppDriver or
 * against a port nothing listens on. Replies come back as object arrays or strings, and the tests
 * check their slots and prefixes.
 */
using System.Linq;
using RenveTra.Droid;
using Xunit;

namespace RenveTra.Tests
{
    /// <summary>GetWebServiceData, the app's client of the back office.</summary>
    public class ClientTests
    {
        [Fact]
        public void LoginFlagAcceptsTheRightPasswordAndRefusesAWrongOne()
        {
            using (var app = new AppDriver())
            {
                var client = new GetWebServiceData();
                // LoginFlag answers with three slots; the third carries the message, empty on
                // success.
                var right = (object[])client.LoginFlag(app.Login());
                Assert.Equal(new object[] { true, true, "" }, right);
                var wrong = (object[])client.LoginFlag(app.Login(password: "9999"));
                // A wrong password gives false in the first slot while the second stays true.
                Assert.False((bool)wrong[0]);
                Assert.True((bool)wrong[1]);
                Assert.Contains("wrong DB name, account or password", (string)wrong[2]);
            }
        }

        [Fact]
        public void GetXmlDataGivesAnErrorAfterItsRetriesWhenNothingListens()
        {
            FuncInterface client = new GetWebServiceData();
            // FreePort gives a port with no listener, so every attempt fails to connect.
            var nowhere = new wbsLoginItem { Url = "http://127.0.0.1:" + AppDriver.FreePort(), DBName = AppDriver.DB, Account = "staff", Password = "1234" };
            // The failure comes back as text starting with " Error! " rather than as an exception.
            Assert.StartsWith(" Error! ", client.GetXmlData(nowhere, "GetCanOrderAppEx", new object[0]));
        }

        [Fact]
        public void AFailedCallReachesTheServerLog()
        {
            using (var app = new AppDriver())
            {
                FuncInterface client = new GetWebServiceData();
                string reply = client.GetXmlData(app.Login(), "NoSuchFunction", new object[0]);
                Assert.StartsWith(" Error! ", reply);
                // The failing call is written to the server log under the account and app name.
                Assert.Contains(app.State.Log, line => line.StartsWith("staff RenveTra: ") && line.Contains("NoSuchFunction"));
            }
        }

        [Fact]
        public void ChangePasswordTakesTheOldAndNewPasswordFromItsParameters()
        {
            using (var app = new AppDriver())
            {
                var client = new GetWebServiceData();
                // The login holds a stale password, showing that ChangePassword takes the old one
                // from the parameter array, not from login.
                var login = app.Login(password: "stale");
                // Reply {1, ""} is success; the first parameter is the old password, the second
                // the new one.
                Assert.Equal(new object[] { 1, "" }, (object[])client.ChangePassword(login, new object[] { "1234", "5678" }));
                Assert.True((bool)((object[])client.LoginFlag(app.Login(password: "5678")))[0]);
                // The old password is now 5678, so "1234" is refused with 0 and the message.
                var refused = (object[])client.ChangePassword(login, new object[] { "1234", "9999" });
                Assert.Equal(0, refused[0]);
                Assert.Equal("The old password is wrong.", refused[1]);
            }
        }
    }
}
