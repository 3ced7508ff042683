/*
 * Covers sign-in, refused sign-in and repeated connects on one group, using a Session created with
 * signIn false so that each test calls Connect itself. A successful Connect is expected to give
 * Connect_OK, then Authenticate_OK with login and timezone data, then MediaInfo_OK. Sign-ins and
 * sign-outs are also checked through the recorder's text reports, read by Report.
 */
using System.Linq;

using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Structs;
using Xunit;

namespace TelvoDex.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectSignsInBothSessionsAndDisconnectSignsOut()
        {
            using (Session session = new Session(signIn: false))
            {
                session.Connect("admin", "admin1234");

                session.Response(ResponseCode.Connect_OK);
                // Authenticate_OK carries an object array: the login result first, then the
                // timezone info, whose timezone is 540 here.
                object[] login = (object[])session.Response(ResponseCode.Authenticate_OK).Data;
                Assert.Equal("admin", ((VNP_RES_LOGIN)login[0]).id);
                Assert.Equal(540, ((VNP_RES_TIMEZONE_INFO)login[1]).timezone);
                VNP_MEDIA_INFO media = (VNP_MEDIA_INFO)session.Response(ResponseCode.MediaInfo_OK).Data;
                // The media port is expected to be two above the session port.
                Assert.Equal(session.Port + 2, (int)media.port);
                session.Report("media channel for session");

                session.LoadObjects();
                Assert.Equal("1.0.0", session.Dex.GetVersion(Session.Group));
                Assert.Equal(9u, session.Dex.GetNVR(Session.Group).uid);

                session.Dex.Disconnect(Session.Group);
                session.Report("master logout admin");
                // Disconnect signs out of both the master and the storage sessions, and each
                // reports its own logout.
                session.Report("storage logout admin");
                // Once disconnected, the version lookup for the group gives null.
                Assert.Null(session.Dex.GetVersion(Session.Group));
            }
        }

        [Theory]
        [InlineData("admin", "wrong", Description.PasswordInvalid)]
        [InlineData("nobody", "admin1234", Description.UserNotFound)]
        public void RefusedSignInIsReportedAndClosesTheSession(string user, string password, Description description)
        {
            using (Session session = new Session(signIn: false))
            {
                session.Connect(user, password);

                DeviceEventArgs refusal = session.Response(ResponseCode.Authenticate_Failed);
                Assert.Equal(description, refusal.Description);
                // A refused sign-in still ends with a master logout report, and this one names no
                // user.
                session.Report("master logout");
            }
        }

        [Fact]
        public void ConnectingAgainWithTheSameIdKeepsTheGroupWorking()
        {
            using (Session session = new Session(signIn: false))
            {
                // Disconnected, then replaced, while still connecting: neither stays signed in.
                session.Connect("admin", "admin1234");
                session.Dex.Disconnect(Session.Group);
                session.Connect("admin", "admin1234");
                // Only one Authenticate_OK and MediaInfo_OK are taken for these three connects.
                session.Connect("admin", "admin1234");
                session.Response(ResponseCode.Authenticate_OK);
                session.Response(ResponseCode.MediaInfo_OK);

                // Connecting again while signed in makes the recorder log the previous admin out
                // before the new sign-in succeeds.
                session.Connect("admin", "admin1234");
                session.Report("master logout admin");
                session.Response(ResponseCode.Authenticate_OK);
                session.Response(ResponseCode.MediaInfo_OK);

                session.LoadObjects();
                Assert.Equal(2, session.Dex.GetAllCameras(Session.Group).Count);

                // Every master session that signed in ends once the last group disconnects.
                session.Dex.Disconnect(Session.Group);
                // Counts every master login reported so far and expects one connection-closed
                // report for each.
                int logins = session.Reports.All().Count(line => line.StartsWith("master login"));
                for (int i = 0; i < logins; i++)
                    session.Report("master connection closed");
            }
        }
    }
}
