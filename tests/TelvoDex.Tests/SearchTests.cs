using TelvoDex.EventArgs;
using TelvoDex.Structs;
using TelvoDex.Utility;
using Xunit;

namespace TelvoDex.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchFindsTheMasterServer()
        {
            using (Session session = new Session(signIn: false, searchPort: Session.SearchPort))
            {
                // The handler is attached before the scan is sent, so the reply cannot arrive
                // unlogged.
                Log<DeviceEventArgs> found = new Log<DeviceEventArgs>();
                session.Dex.AutoScanEvent += (group, e) => found.Add(e);

                session.Dex.RequestMasterServerAutoScan(1);

                VNP_DEVICE_AUTOSCAN_EVENT server = (VNP_DEVICE_AUTOSCAN_EVENT)found.Wait(e => true, "master server").Data;
                Assert.Equal("127.0.0.1", ObjectByteArrayConverter.ByteArrayToString(server.ip_addr));
                Assert.Equal(session.Port, server.port);
                Assert.Equal("Stand-in NVR", ObjectByteArrayConverter.ByteArrayToString(server.device_name));
            }
        }
    }
}
