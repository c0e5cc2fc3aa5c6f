/*
 * Checks the Orion REST client and its OrionMBL subclass against RestStub. RestStub answers
 * registered method-and-path pairs with a status and an XML body, and Last returns the query and
 * body a path last received. Each test registers replies with chained On calls, runs an Orion job,
 * and checks either the parsed result or what was sent. Registering the same method and path again
 * replaces the reply, which is how tests switch a job from success to failure. Where Orion puts
 * settings in the query string, OrionMBL sends them as a form body.
 */
using System;
using MiveTro;
using MiveTro.Serializable;
using Xunit;

namespace Tests.MiveTro
{
    /// <summary>
    /// Device jobs of Orion (information, firmware, EULA, registration, remote access, cloud
    /// device users, description, login) and instance creation, against RestStub.
    /// </summary>
    public class OrionDeviceTests
    {
        /// <summary>
        /// The model name goes in {0}. The template has no serial_number element, and the model
        /// name decides which class Orion.Create returns.
        /// </summary>
        private const string SysInfo = "<system_information><manufacturer>Globex</manufacturer><model_name>{0}</model_name><model_number>sq</model_number><host_name>nas</host_name></system_information>";

        /// <summary>
        /// The device user id and auth code passed here appear as device_user_id and
        /// device_user_auth_code on calls that send authentication.
        /// </summary>
        private static Orion WithCredentials()
        {
            return new Orion(new Uri("http://" + RestStub.Ip + "/"), "du1", "code1");
        }

        [Fact]
        public void DeviceInformationIsRead()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // Each registered path is the segment after the REST base that the matching Orion
                // job requests.
                stub.On("GET", "system_information", 200, string.Format(SysInfo, "MyCloud"))
                    .On("GET", "system_state", 200, "<system_state><status>ready</status><temperature>good</temperature></system_state>")
                    .On("GET", "version", 200, "<version><firmware>04.01.02-417</firmware></version>")
                    .On("GET", "storage_usage", 200, "<storage_usage><size>4000</size><usage>1000</usage><video>1</video><photos>2</photos><music>3</music><other>4</other>"
                        + "<shares><share><share_name>Public</share_name><usage>10</usage></share></shares></storage_usage>")
                    .On("GET", "owner_configuration", 200, "<owner_configuration><owner_name>admin</owner_name><fullname>Ann</fullname></owner_configuration>")
                    .On("GET", "internet_access/wd2go", 200, "<internet_access><connectivity>true</connectivity></internet_access>")
                    .On("GET", "device_registration", 200, "<device_registration><registered>yes</registered></device_registration>");

                SystemInformation info = orion.GetSystemInformation();
                Assert.Equal("Globex", info.Manufacturer);
                Assert.Equal("MyCloud", info.ModelName);
                // An element missing from the reply reads as an empty string rather than null.
                Assert.Equal("", info.SerialNumber);
                Assert.Equal("ready", orion.GetSystemState().Status);
                Assert.Equal(new Version(4, 1, 2, 417), orion.GetFirmwareVersion());
                StorageUsage usage = orion.GetStorageUsage();
                Assert.Equal(4000UL, usage.Size);
                Assert.Equal(4UL, usage.Other);
                Assert.Equal("Public", usage.Shares[0].ShareName);
                Assert.Equal(10UL, usage.Shares[0].Usage);
                Assert.Equal("admin", orion.GetOwnerConfiguration().OwnerName);
                // The "true"/"false" connectivity text and the "yes"/"no" registration text become
                // booleans.
                Assert.True(orion.GetInternetAccess("wd2go"));
                Assert.True(orion.IsDeviceRegistered());

                // Re-registering the same three paths swaps in the negative replies and a firmware
                // string with no dash.
                stub.On("GET", "internet_access/wd2go", 200, "<internet_access><connectivity>false</connectivity></internet_access>")
                    .On("GET", "device_registration", 200, "<device_registration><registered>no</registered></device_registration>")
                    .On("GET", "version", 200, "<version><firmware>2.31.149</firmware></version>");
                Assert.False(orion.GetInternetAccess("wd2go"));
                Assert.False(orion.IsDeviceRegistered());
                // A firmware string with only three parts gets revision 0.
                Assert.Equal(new Version(2, 31, 149, 0), orion.GetFirmwareVersion());
            }
        }

        [Fact]
        public void FirmwareUpdateJobs()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                stub.On("GET", "firmware_info", 200, "<firmware_info><current_firmware><package><name>MyCloud</name><version>04.01.02-417</version></package></current_firmware>"
                        + "<firmware_update_available><available>true</available></firmware_update_available></firmware_info>")
                    .On("PUT", "firmware_info", 200, "<firmware_info><status>success</status></firmware_info>")
                    .On("PUT", "firmware_update", 200, "<firmware_update><status>success</status></firmware_update>")
                    .On("GET", "firmware_update", 200, "<firmware_update><status>downloading</status><completion_percent>40</completion_percent></firmware_update>")
                    .On("GET", "firmware_update_configuration", 200, "<firmware_update_configuration><auto_install>enable</auto_install><auto_install_day>3</auto_install_day><auto_install_hour>2</auto_install_hour></firmware_update_configuration>")
                    .On("PUT", "firmware_update_configuration", 200, "<firmware_update_configuration><status>success</status></firmware_update_configuration>");

                FirmwareUpdateInformation info = orion.GetCachedFirmwareUpdateInformation();
                Assert.Equal("04.01.02-417", info.CurrentFirmware.Package.Version);
                // Available stays the raw text "true" rather than a boolean.
                Assert.Equal("true", info.FirmwareUpdateAvailable.Available);
                // A PUT to firmware_info answered with status success reports true.
                Assert.True(orion.RetrieveFirmwareUpdateInformationFromUpdateServer());
                Assert.True(orion.StartFirmwareUpdate("http://127.0.0.1/fw.deb"));
                // The firmware image URL travels in the query as image=.
                Assert.Contains("image=http://127.0.0.1/fw.deb", stub.Last("firmware_update").Query);
                Assert.Equal("40", orion.GetFirmwareUpdateProgress().CompletionPercent);
                FirmwareUpdateConfig config = orion.GetAutoUpdateFirmware();
                // Day and hour are parsed as unsigned numbers.
                Assert.Equal(3UL, config.AutoInstallDay);
                orion.SetAutoUpdateFirmware(true, "admin", "pw", "3", "2");
                // The boolean true is sent as auto_install=enable, and day and hour are sent as
                // given.
                Assert.Contains("auto_install=enable&auto_install_day=3&auto_install_hour=2", stub.Last("firmware_update_configuration").Query);

                stub.On("PUT", "firmware_update_configuration", 200, "<firmware_update_configuration><status>failed</status></firmware_update_configuration>")
                    .On("PUT", "firmware_update", 200, "<firmware_update><status>failed</status></firmware_update>");
                // A failed status makes SetAutoUpdateFirmware throw a plain Exception, whereas
                // StartFirmwareUpdate reports the same status by returning false.
                Assert.Throws<Exception>(() => orion.SetAutoUpdateFirmware(false, "admin", "pw", "3", "2"));
                Assert.False(orion.StartFirmwareUpdate("http://127.0.0.1/fw.deb"));
            }
        }

        [Fact]
        public void MyBookLiveSetsAutoUpdateInTheBodyAndNeedsStatusOk()
        {
            using (var stub = new RestStub())
            using (var orion = new OrionMBL(RestStub.Ip))
            {
                stub.On("PUT", "firmware_update_configuration", 200, "<firmware_update_configuration><status>success</status></firmware_update_configuration>");
                orion.SetAutoUpdateFirmware(true, "admin", "admin", "1", "4");
                RestStub.Seen seen = stub.Last("firmware_update_configuration");
                // Owner and encoded password stay in the query, while the settings move into the
                // body.
                Assert.Contains("owner=admin&pw=YWRtaW4=", seen.Query);
                Assert.Equal("auto_install=enable&auto_install_day=1&auto_install_hour=4", seen.Body);

                // The same success body with HTTP 202 throws, so OrionMBL accepts only status 200
                // here.
                stub.On("PUT", "firmware_update_configuration", 202, "<firmware_update_configuration><status>success</status></firmware_update_configuration>");
                Assert.Throws<Exception>(() => orion.SetAutoUpdateFirmware(true, "admin", "admin", "1", "4"));
            }
        }

        [Fact]
        public void EulaRemoteAccessAndRegistration()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // 404 (device not configured) is ignored and counts as not accepted.
                Assert.False(orion.IsEULAAccepted());
                // Replies for the EULA check and for accepting it.
                stub.On("GET", "eula_acceptance", 200, "<eula_acceptance><accepted>no</accepted></eula_acceptance>")
                    .On("POST", "eula_acceptance", 200, "<eula_acceptance><status>success</status></eula_acceptance>");
                // Orion sends accepted=yes as a query parameter on a POST, unlike OrionMBL's body
                // in the next test.
                orion.AcceptEULA();
                Assert.Contains("accepted=yes", stub.Last("eula_acceptance").Query);
                Assert.True(orion.IsEULAAccepted());

                stub.On("GET", "device", 200, "<device><device_id>9</device_id><device_type>1</device_type><communication_status>ok</communication_status><remote_access>false</remote_access></device>")
                    .On("PUT", "device", 200, "<device><status>success</status></device>");
                // remote_access false in the device reply reads as disabled. Enabling sends
                // remote_access=true, and a failed status on the PUT throws.
                Assert.False(orion.IsRemoteAccessEnabled());
                orion.SetRemoteAccess(true);
                Assert.Contains("remote_access=true", stub.Last("device").Query);
                stub.On("PUT", "device", 200, "<device><status>failed</status></device>");
                Assert.Throws<Exception>(() => orion.SetRemoteAccess(false));

                // The items are taken in order as country, language, first name, last name, email
                // and option, as the query check below shows.
                var registration = new System.Collections.Generic.List<string> { "US", "en", "Ann", "Lee", "ann@example.com", "2" };
                stub.On("POST", "device_registration", 200, "<device_registration><status>success</status></device_registration>");
                orion.RegisterDevice(registration);
                Assert.Contains("country=US&lang=en&first=Ann&last=Lee&email=ann@example.com&option=2", stub.Last("device_registration").Query);
                // A device that is already registered answers with an error status and message.
                stub.On("POST", "device_registration", 400, "<device_registration><error_message>Device already registered</error_message></device_registration>");
                // No exception: this error message on a 400 counts as an already-completed
                // registration.
                orion.RegisterDevice(registration);
                // The same with Orion's logging on, as the program's settings have it.
                global::TelroRel.Logger logger = Orion.Logger;
                // Orion.Logger and IsLogging are static, so the finally block puts the previous
                // logger back and turns logging off for other tests.
                Orion.Logger = new global::TelroRel.Logger(global::TelroRel.LogType.TXT, "Co", "App", "orion.txt", System.IO.Path.GetTempPath());
                Orion.IsLogging = true;
                try
                {
                    orion.RegisterDevice(registration);
                }
                finally
                {
                    Orion.IsLogging = false;
                    Orion.Logger = logger;
                }
                stub.On("POST", "device_registration", 400, "<device_registration><error_message>Bad email</error_message></device_registration>");
                // Any other error message on the 400 makes RegisterDevice throw.
                Assert.Throws<Exception>(() => orion.RegisterDevice(registration));
            }
        }

        [Fact]
        public void MyBookLiveAcceptsEulaInTheBody()
        {
            using (var stub = new RestStub())
            using (var orion = new OrionMBL(RestStub.Ip))
            {
                stub.On("POST", "eula_acceptance", 200, "<eula_acceptance><status>success</status></eula_acceptance>");
                orion.AcceptEULA();
                // OrionMBL puts the acceptance in the POST body rather than the query.
                Assert.Equal("accepted=yes", stub.Last("eula_acceptance").Body);
            }
        }

        [Fact]
        public void CloudDeviceUsers()
        {
            using (var stub = new RestStub())
            using (var orion = WithCredentials())
            {
                // Replies cover the EULA and device checks, creating a device user (201), listing
                // users, and reading and updating the object's own user du1.
                stub.On("GET", "eula_acceptance", 200, "<eula_acceptance><accepted>yes</accepted></eula_acceptance>")
                    .On("GET", "device", 200, "<device><device_id>9</device_id><device_type>1</device_type><communication_status>ok</communication_status><remote_access>true</remote_access></device>")
                    .On("POST", "device_user", 201, "<device_user><device_user_id>7</device_user_id><device_user_auth>abc</device_user_auth><dac>123456</dac><dac_expiration>99</dac_expiration></device_user>")
                    .On("GET", "device_user", 200, "<device_users><device_user><device_user_id>7</device_user_id><username>bob</username><email>bob@example.com</email></device_user></device_users>")
                    .On("GET", "device_user/du1", 200, "<device_user><device_user_id>du1</device_user_id><device_user_auth_code>code1</device_user_auth_code><email>ann@example.com</email></device_user>")
                    .On("PUT", "device_user/du1", 200, "<device_user><status>success</status></device_user>");

                // The DAC and the device user auth are read from the 201 reply to the device_user
                // POST.
                DeviceUserDAC dac = orion.GetDAC();
                Assert.Equal("123456", dac.Dac);
                Assert.Equal("abc", dac.DeviceUserAuth);
                // A 201 from the POST maps to NewAccountCreated. The query carries email and
                // user_id followed by the object's stored du1 and code1 credentials.
                Assert.Equal(Orion.CreateRemoteUserAccountResult.NewAccountCreated, orion.CreateWD2goDeviceUser("ann@example.com", "admin"));
                Assert.Contains("email=ann@example.com&user_id=admin&device_user_id=du1&device_user_auth_code=code1", stub.Last("device_user").Query);

                DeviceUsers users = orion.GetDeviceUsers();
                Assert.Single(users);
                Assert.Equal("bob", users[0].UserName);
                // The listed user has no dac element, so DAC reads as empty.
                Assert.Equal("", users[0].DAC);
                // User info is read from device_user/ followed by the object's own device user id.
                Assert.Equal("ann@example.com", orion.GetDeviceUserInfo().Email);

                // Updates the object's own device user with type, name and application in the
                // query.
                orion.SetDeviceUser(2, "Ann's PC", "wd2go");
                string query = stub.Last("device_user/du1").Query;
                Assert.Contains("type=2&name=Ann's PC&application=wd2go", query);
                // IndexOf equals LastIndexOf only when device_user_id occurs at most once, so the
                // credentials are not appended twice.
                Assert.Equal(query.IndexOf("device_user_id"), query.LastIndexOf("device_user_id"));
            }
        }

        [Theory]
        [InlineData(201, Orion.CreateRemoteUserAccountResult.NewAccountCreated)]
        [InlineData(403, Orion.CreateRemoteUserAccountResult.AccountAlreadyExists)]
        [InlineData(200, Orion.CreateRemoteUserAccountResult.AccountCreationFailed)]
        public void MyBookLiveCreateDeviceUserResults(int status, Orion.CreateRemoteUserAccountResult expected)
        {
            using (var stub = new RestStub())
            using (var orion = new OrionMBL(new Uri("http://" + RestStub.Ip + "/"), "du1", "code1"))
            {
                stub.On("POST", "device_user", status, "<device_user><device_user_id>7</device_user_id></device_user>");
                Assert.Equal(expected, orion.CreateWD2goDeviceUser("ann@example.com"));
            }
        }

        [Fact]
        public void DescriptionAndRename()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            using (var mbl = new OrionMBL(RestStub.Ip))
            {
                stub.On("GET", "device_description", 200, "<device_description><machine_name>nas</machine_name><machine_desc>Shelf</machine_desc></device_description>")
                    .On("PUT", "device_description", 200, "<device_description><status>success</status></device_description>");
                // The password with surrounding spaces is sent as the same pw value as the
                // unpadded "admin" in the MyBookLive auto-update test.
                DeviceDescription description = orion.GetDeviceDescription("admin", " admin ");
                Assert.Equal("nas", description.MachineName);
                Assert.Equal("Shelf", description.MachineDescription);
                Assert.Contains("owner=admin&pw=YWRtaW4=", stub.Last("device_description").Query);

                // Orion sends the new name and description in the query; OrionMBL sends them in
                // the body.
                orion.RenameHostname("admin", "admin", "nas2", "Shelf");
                Assert.Contains("machine_name=nas2&machine_desc=Shelf", stub.Last("device_description").Query);
                mbl.RenameHostname("admin", "admin", "nas3", "Shelf");
                Assert.Equal("machine_name=nas3&machine_desc=Shelf", stub.Last("device_description").Body);
                mbl.RenameHostname("admin", "admin", "R&D=1", "100%");
                // Body values are percent-encoded: & becomes %26, = becomes %3D and % becomes %25.
                Assert.Equal("machine_name=R%26D%3D1&machine_desc=100%25", stub.Last("device_description").Body);
            }
        }

        [Fact]
        public void LoginLogoutAndAuthParams()
        {
            using (var stub = new RestStub())
            using (var orion = WithCredentials())
            {
                stub.On("GET", "local_login", 200, "<local_login><status>success</status></local_login>")
                    .On("GET", "login", 200, "<login><status>success</status><user_id>admin</user_id></login>")
                    .On("GET", "logout", 200, "<logout><status>success</status></logout>");

                // The username is trimmed before it is sent and stored. Local login sends only
                // username and password, never the device user credentials.
                orion.LocalLogin(" admin ", "pw");
                Assert.Equal("admin", orion.LocalUsername);
                Assert.Contains("username=admin&password=pw", stub.Last("local_login").Query);
                Assert.DoesNotContain("device_user_id", stub.Last("local_login").Query);

                // Login returns the user_id from the reply, sets LoginSuccess and authenticates
                // with the device user credentials. Logout sends the same id and clears
                // LoginSuccess.
                Assert.Equal("admin", orion.Login());
                Assert.True(orion.LoginSuccess);
                Assert.Contains("device_user_id=du1&device_user_auth_code=code1", stub.Last("login").Query);
                orion.Logout();
                Assert.False(orion.LoginSuccess);
                Assert.Contains("device_user_id=du1", stub.Last("logout").Query);

                // With cookies the first call logs in, and calls that do not force auth then carry no auth params.
                orion.UseCookies = true;
                // With cookies on, the first call logs in, so LoginSuccess is true afterwards.
                // That call's own query then carries no device user credentials.
                stub.On("GET", "storage_usage", 200, "<storage_usage><size>1</size></storage_usage>");
                Assert.Equal(1UL, orion.GetStorageUsage().Size);
                Assert.True(orion.LoginSuccess);
                Assert.DoesNotContain("device_user_id", stub.Last("storage_usage").Query);
                orion.UseCookies = false;

                stub.On("GET", "local_login", 200, "<local_login><status>failed</status></local_login>")
                    .On("GET", "login", 200, "<login><status>failed</status></login>");
                // A failed local login throws, while a failed Login returns an empty string
                // instead.
                Assert.Throws<Exception>(() => orion.LocalLogin("admin", "bad"));
                Assert.Equal("", orion.Login());
            }
        }

        [Fact]
        public void InstanceCreation()
        {
            using (var stub = new RestStub())
            {
                stub.On("GET", "system_information", 200, string.Format(SysInfo, "MyBookLive"));
                // Create reads system_information first: model names MyBookLive and MyBookLiveDuo
                // give an OrionMBL, and MyCloud gives a plain Orion.
                using (Orion orion = Orion.Create(RestStub.Ip))
                {
                    Assert.IsType<OrionMBL>(orion);
                }
                stub.On("GET", "system_information", 200, string.Format(SysInfo, "MyBookLiveDuo"));
                using (Orion orion = Orion.Create(RestStub.Ip))
                {
                    Assert.IsType<OrionMBL>(orion);
                }
                stub.On("GET", "system_information", 200, string.Format(SysInfo, "MyCloud"));
                using (Orion orion = Orion.Create(RestStub.Ip))
                {
                    Assert.IsType<Orion>(orion);
                }

                var url = new Uri("http://" + RestStub.Ip + "/");
                // The WdNAS and WdNAS-AP2NC device types give OrionMBL, with its REST base at
                // /api/1.0/rest/ on the device, and other types give Orion.
                Orion byId = Orion.CreateInstanceById("urn:schemas-upnp-org:device:WdNAS:1", RestStub.Ip);
                Assert.IsType<OrionMBL>(byId);
                Assert.Equal(new Uri(url, "/api/1.0/rest/"), byId.URLToUse);
                Assert.IsType<OrionMBL>(Orion.CreateInstanceById("urn:schemas-upnp-org:device:WdNAS-AP2NC:1", url));
                Assert.IsType<Orion>(Orion.CreateInstanceById("default", url));
                Assert.IsType<Orion>(Orion.CreateInstanceById("other", url));

                Assert.IsType<Orion>(new OrionFactory().Create(RestStub.Ip));
                // RestCallTimeout is passed through as the instance's Timeout. On a 500 this
                // instance's GetSystemInformation returns null instead of throwing.
                IOrion lite = new OrionLiteFactory { RestCallTimeout = 5000 }.Create(RestStub.Ip);
                Assert.Equal(5000, lite.Timeout);
                Assert.Equal("MyCloud", lite.GetSystemInformation().ModelName);
                stub.On("GET", "system_information", 500, "<error/>");
                Assert.Null(lite.GetSystemInformation());
            }
        }
    }
}
