/*
 * Tests the central-server client and the device client against servers started inside the test
 * run. xUnit builds one CentralServerFixture for all of OrionCentralServerTests and disposes it
 * after the last test. Each test reads the account, device user and codes from that server instead
 * of hard-coding them. DeviceRenameTests starts its own device for each case, in a fresh temp
 * folder, and removes both afterwards.
 */
using System;
using System.IO;
using System.Net;
using MiveTro;
using MiveTro.Serializable;
using StandIn;
using Xunit;

namespace Tests.StandIn
{
    /// <summary>
    /// Starts the stand-in central server (https://localhost:443, the OrionServer setting of
    /// Tests.dll.config); its Start() runs trust.sh, so mono trusts its certificate.
    /// </summary>
    public class CentralServerFixture : IDisposable
    {
        public CentralServerFixture()
        {
            Server = new StandInCentralServer("localhost");
            Server.Start();
        }

        public StandInCentralServer Server { get; private set; }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// OrionCentralServer's calls, over https with HttpHelper's certificate check, answered by the
    /// stand-in central server.
    /// </summary>
    public class OrionCentralServerTests : IClassFixture<CentralServerFixture>
    {
        readonly StandInCentralServer _server;

        public OrionCentralServerTests(CentralServerFixture fixture)
        {
            _server = fixture.Server;
        }

        [Fact]
        public void ActivateDevice_ReturnsTheDeviceUserOfTheCode()
        {
            DeviceUserActivation activation = new OrionCentralServer().ActivateDevice(_server.ActivationCode);

            Assert.Equal("success", activation.Status);
            // The activation code is expected to yield the server's own device user id and auth
            // code.
            Assert.Equal(_server.DeviceUserId, activation.DeviceUserId);
            Assert.Equal(_server.DeviceUserAuthCode, activation.DeviceUserAuth);
        }

        [Fact]
        public void DeviceUser_ReturnsTheDeviceAddress()
        {
            DeviceUser user = new OrionCentralServer().DeviceUser(_server.DeviceUserId, _server.DeviceUserAuthCode);

            Assert.Equal(_server.DeviceUserId, user.DeviceUserId);
            Assert.Equal(_server.DeviceName, user.Device.Name);
            Assert.Equal(443u, user.Device.HttpsPort);
        }

        [Fact]
        public void GetWD2goDeviceUsers_ReturnsTheAccountsDeviceUsers()
        {
            // The password is padded with spaces, and the call is still expected to succeed.
            WD2GoDeviceUser[] users = new OrionCentralServer().GetWD2goDeviceUsers(_server.Email, " " + _server.Password + " ");

            Assert.Single(users);
            Assert.Equal(_server.DeviceUserAuthCode, users[0].DeviceUserAuthCode);
        }

        [Fact]
        public void AuthenticateWD2goAccount_PassesForTheAccount_AndThrowsForAWrongPassword()
        {
            OrionCentralServer central = new OrionCentralServer();
            central.AuthenticateWD2goAccount(_server.Email, _server.Password);

            WebException exception = Assert.Throws<WebException>(() => central.AuthenticateWD2goAccount(_server.Email, "wrong"));
            // A wrong password comes back as a WebException whose response carries 401.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)exception.Response).StatusCode);
        }

        [Fact]
        public void GetDownloadURL_PointsAtTheDeviceTheCentralServerNames()
        {
            // The URL result does not use the URI given here. It points at the address the central
            // server names for this device user.
            Orion orion = new Orion(new Uri("http://127.0.0.17:80/"), _server.DeviceUserId, _server.DeviceUserAuthCode);

            string url = orion.GetDownloadURL("/Public/a b.txt", false);

            // The space in the path is escaped as %20. Only the prefix is compared, because the
            // auth code ends the URL.
            Assert.StartsWith("https://mycloud.user.localhost:443/api/1.0/rest/file_contents/Public/a%20b.txt?rest_method=GET&device_user_id=2002&request_auth_code=", url);
        }
    }

    /// <summary>
    /// Orion's rename of the stand-in device (own loopback IP 127.0.0.17).
    /// </summary>
    public class DeviceRenameTests
    {
        [Theory]
        [InlineData("WDMyCloud")]
        [InlineData("MyBookLive")]
        public void RenameHostname_ChangesTheNameTheDeviceReports(string model)
        {
            // A fresh folder per case, so the two models never share files.
            string shareRoot = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            // The using block stops the device before its folder is deleted.
            using (StandInDevice device = new StandInDevice("127.0.0.17", 19017, shareRoot, "data", model, "MyCloud"))
            {
                device.Start();
                Orion orion = Orion.Create("127.0.0.17");
                DeviceDescription before = orion.GetDeviceDescription("admin", "");

                // The description read before is passed back along with the new name.
                orion.RenameHostname("admin", "", "MyCloud2", before.MachineDescription);

                Assert.Equal("MyCloud", before.MachineName);
                Assert.Equal("MyCloud2", orion.GetDeviceDescription("admin", "").MachineName);
                // The new name must show both in the device description and in the system
                // information.
                Assert.Equal("MyCloud2", orion.GetSystemInformation().HostName);
            }
            Directory.Delete(shareRoot, true);
        }
    }
}
