/*
 * Tests the Orion client's storage calls for files, directories, metadata, users, shares and RAID
 * against a local RestStub that returns canned replies keyed by HTTP method and path. Each test
 * registers replies with chained On calls, calls Orion methods, then checks both the parsed
 * results and the last request the stub recorded for a path (its query, Range header, body or
 * method). Calling On again for the same method and path replaces the earlier reply, so failure
 * and edge cases are staged partway through a test, after the success path. The using blocks
 * dispose the stub and client at the end of each test.
 */
using System;
using System.Text;
using MiveTro;
using MiveTro.Concrete;
using MiveTro.Serializable;
using Xunit;

namespace Tests.MiveTro
{
    /// <summary>
    /// Storage jobs of Orion (files, directories, users, shares, RAID) against RestStub.
    /// </summary>
    public class OrionStorageTests
    {
        /// <summary>
        /// The success replies carry mtime 201 and 301, which differ from the times the tests send
        /// (200 and 300), so the assertions can show the returned time is read from the reply.
        /// </summary>
        private const string FileOk = "<file><status>success</status><mtime>201</mtime></file>";
        private const string DirOk = "<dir><status>success</status><mtime>301</mtime></dir>";

        [Fact]
        public void FileJobs()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // The GET reply fills size, name and the times; the call below passes a leading
                // slash and still reads this entry under "file/Public/a.txt".
                stub.On("GET", "file/Public/a.txt", 200, "<file><size>5</size><path>/Public</path><name>a.txt</name><mtime>100</mtime><ctime>90</ctime></file>")
                    .On("PUT", "file/Public/a.txt", 200, FileOk)
                    .On("DELETE", "file/Public/a.txt", 200, FileOk);

                MetaFileInfo info = orion.GetFileInfo("/Public/a.txt");
                Assert.Equal(5, info.Size);
                Assert.Equal("a.txt", info.Name);
                Assert.Equal(100u, info.ModifiedTime);
                // No reply is registered for missing.txt, and GetFileInfo must return null here
                // rather than throw.
                Assert.Null(orion.GetFileInfo("Public/missing.txt"));

                // The server's mtime is returned, not the one sent.
                Assert.Equal(201u, orion.UpdateFileModifiedTime("Public/a.txt", 200));
                // The requested time travels as the mtime query parameter, while the return value
                // above is 201, taken from FileOk.
                Assert.Contains("mtime=200", stub.Last("file/Public/a.txt").Query);
                orion.MoveFile("Public/a.txt", "Public/b.txt");
                // MoveFile is given no overwrite argument, yet the query carries overwrite=true,
                // so a move overwrites by default.
                Assert.Contains("new_path=Public/b.txt&overwrite=true", stub.Last("file/Public/a.txt").Query);
                orion.CopyFile("Public/a.txt", "Public/c.txt", false);
                // A copy is the same PUT on the source path as a move; only copy=true tells them
                // apart, and the false flag reaches the query as overwrite=false.
                Assert.Contains("new_path=Public/c.txt&copy=true&overwrite=false", stub.Last("file/Public/a.txt").Query);
                orion.DeleteFile("Public/a.txt");
                // Delete uses the DELETE verb on the same file route, which the recorded Method
                // confirms.
                Assert.Equal("DELETE", stub.Last("file/Public/a.txt").Method);

                // 404 is ignored on delete, but the null reply then fails the status check.
                Assert.Throws<Exception>(() => orion.DeleteFile("Public/missing.txt"));
                // The HTTP status stays 200 but the body says failed, so Orion checks the status
                // element, not just the HTTP code, and throws.
                stub.On("PUT", "file/Public/a.txt", 200, "<file><status>failed</status></file>");
                Assert.Throws<Exception>(() => orion.MoveFile("Public/a.txt", "Public/b.txt"));
            }
        }

        [Fact]
        public void FileRangesAreReadAndWritten()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // A 206 Partial Content reply whose body is exactly the five requested bytes.
                stub.On("GET", "file_contents/Public/a.txt", 206, "hello")
                    .On("POST", "file_contents/Public/a.txt", 200, "<file_contents><status>success</status></file_contents>");

                byte[] chunk = new byte[5];
                // Offset 10 and count 5 fill the five-byte buffer; the return value is the number
                // of bytes read.
                Assert.Equal(5, orion.GetRange("Public/a.txt", 10, chunk, 5));
                Assert.Equal("hello", Encoding.UTF8.GetString(chunk));
                // The Range header is inclusive: offset 10 plus count 5 minus 1 gives an end of
                // 14.
                Assert.Equal("bytes=10-14", stub.Last("file_contents/Public/a.txt").Range);
                // 416 Range Not Satisfiable with an empty body must yield zero bytes read instead
                // of an exception.
                stub.On("GET", "file_contents/Public/a.txt", 416, "");
                Assert.Equal(0, orion.GetRange("Public/a.txt", 10, chunk, 5));

                // Six bytes are supplied but count is 5, so only "world" is written; offset 0 and
                // count 5 appear as http_range=0-5, and 77 is sent as mtime.
                orion.PutRange("Public/a.txt", 0, Encoding.UTF8.GetBytes("world!"), 5, 77);
                RestStub.Seen seen = stub.Last("file_contents/Public/a.txt");
                // The write goes out as a POST with rest_method=PUT in the query, and
                // overwrite=true is added without being passed.
                Assert.Contains("http_range=0-5&overwrite=true&rest_method=PUT&mtime=77", seen.Query);
                // Multipart needs CRLF line ends whatever the platform's newline is.
                Assert.Contains("filename=\"a.txt\"\r\nContent-Type: application/octet-stream\r\n\r\nworld\r\n--", seen.Body);

                // A failed status in the POST reply makes PutRange throw, like the file moves
                // above.
                stub.On("POST", "file_contents/Public/a.txt", 200, "<file_contents><status>failed</status></file_contents>");
                Assert.Throws<Exception>(() => orion.PutRange("Public/a.txt", 0, new byte[1], 1));
            }
        }

        [Fact]
        public void DirectoryJobs()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // Each directory verb is given its own reply, and two GET listings are set up: a
                // two-entry listing for Public and a single entry for Public/d.
                stub.On("POST", "dir/Public/d", 200, DirOk)
                    .On("PUT", "dir/Public/d", 200, DirOk)
                    .On("DELETE", "dir/Public/d", 200, DirOk)
                    .On("GET", "dir/Public", 200, "<dir><entry><is_dir>true</is_dir><size>0</size><path>/Public</path><name>d</name><mtime>1</mtime><ctime>1</ctime></entry>"
                        + "<entry><is_dir>false</is_dir><size>5</size><path>/Public</path><name>a.txt</name><mtime>2</mtime><ctime>2</ctime></entry></dir>")
                    .On("GET", "dir/Public/d", 200, "<dir><entry><is_dir>true</is_dir><path>/Public/d</path><mtime>7</mtime></entry></dir>");

                // Called with slashes at both ends; the later checks read requests recorded under
                // "dir/Public/d".
                orion.CreateDirectory("/Public/d/");
                orion.MoveDirectory("Public/d", "Public/e");
                // Directory moves also send overwrite=true by default, matching MoveFile.
                Assert.Contains("new_path=Public/e&overwrite=true", stub.Last("dir/Public/d").Query);
                orion.CopyDirectory("Public/d", "Public/f");
                // Copying a directory adds recursive=true, so its contents are copied too.
                Assert.Contains("copy=true&recursive=true", stub.Last("dir/Public/d").Query);
                // As with files, the returned time 301 comes from DirOk, not the 300 that was
                // sent.
                Assert.Equal(301u, orion.UpdateDirectoryModifiedTime("Public/d", 300));
                orion.DeleteDirectory("Public/d");
                // Deletes are recursive as well, so a directory that is not empty is removed.
                Assert.Contains("recursive=true", stub.Last("dir/Public/d").Query);

                // The true flag becomes include_hidden=true, and the entries are split by is_dir
                // into Directories and Files.
                DirListing listing = orion.GetDirListing("Public", true);
                Assert.Contains("include_hidden=true", stub.Last("dir/Public").Query);
                Assert.Equal("d", Assert.Single(listing.Directories).Name);
                FileComponent file = Assert.Single(listing.Files);
                Assert.Equal("a.txt", file.Name);
                Assert.Equal(5, file.Size);

                // GetDirInfo asks for single_dir=true and splits the entry path "/Public/d" into
                // the name "d" and the parent "/Public".
                MetaDirectoryInfo dirInfo = orion.GetDirInfo("Public/d");
                Assert.Contains("single_dir=true", stub.Last("dir/Public/d").Query);
                Assert.Equal("d", dirInfo.Name);
                Assert.Equal("/Public", dirInfo.Path);
                Assert.Equal(7u, dirInfo.ModifiedTime);

                // Ignored codes: 403 on create and 404 on delete give a null reply, which passes.
                stub.On("POST", "dir/Public/d", 403, "<dir><status>exists</status></dir>")
                    .On("DELETE", "dir/Public/d", 404, "")
                    .On("PUT", "dir/Public/d", 200, "<dir><status>failed</status></dir>");
                orion.CreateDirectory("Public/d");
                orion.DeleteDirectory("Public/d");
                // A failed status in the PUT reply makes CopyDirectory throw.
                Assert.Throws<Exception>(() => orion.CopyDirectory("Public/d", "Public/f"));
                // No reply is registered for Public/none, and the listing comes back as null.
                Assert.Null(orion.GetDirListing("Public/none"));
            }
        }

        [Fact]
        public void MetaDbInfoIsReadFromJson()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // This endpoint answers in JSON, with times nested under metadb_info.
                stub.On("GET", "metadb_info/Public", 200, "{\"metadb_info\":{\"generateTime\":1700,\"lastDBUpdateTime\":1600,\"lastPurgeTime\":5}}");
                MetaDbInfo info = orion.GetInfo("Public", true);
                Assert.Equal(1700, info.GeneratedTime);
                Assert.Equal(1600, info.LastDbUpdateTime);
                Assert.Equal(5, info.LastPurgeTime);
                // LastPollTime is set from generateTime, 1700, as an unsigned value.
                Assert.Equal(1700u, orion.LastPollTime);
                // The true flag is sent as single_dir=true, and format=json is always appended.
                Assert.Contains("single_dir=true&format=json", stub.Last("metadb_info/Public").Query);

                // -1 times become 0 and a missing lastDBUpdateTime takes generateTime.
                stub.On("GET", "metadb_info/Public", 200, "{\"metadb_info\":{\"generateTime\":-1,\"lastPurgeTime\":-1}}");
                // With the first flag cleared, the second set and a start time of 1700, the query
                // below replaces single_dir=true.
                info = orion.GetInfo("Public", false, true, 1700);
                Assert.Equal(0, info.GeneratedTime);
                Assert.Equal(0, info.LastDbUpdateTime);
                Assert.Equal(0, info.LastPurgeTime);
                Assert.Contains("include_hidden=true&recursive=true&start_time=1700&format=json", stub.Last("metadb_info/Public").Query);
            }
        }

        [Fact]
        public void UserJobs()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                const string users = "<users><user><user_id>1</user_id><username>bob</username><fullname>Bob B</fullname><is_admin>true</is_admin><is_password>false</is_password></user></users>";
                // CreateUser is sent as a GET on "users" with rest_method=POST in the query, and a
                // 201 reply still counts as Successful.
                stub.On("GET", "users", 201, users)
                    .On("GET", "users/bob", 200, users)
                    .On("GET", "users/nobody", 200, "<users/>")
                    .On("PUT", "users/bob", 200, "<users><status>success</status></users>");

                Assert.Equal(Orion.CreateOrRenameUserResult.Successful, orion.CreateUser("bob", "Bob B"));
                Assert.Contains("username=bob&fullname=Bob B&rest_method=POST", stub.Last("users").Query);
                // UpdateUser puts to the old name's route, bob, and sends the new name and full
                // name as query parameters.
                Assert.Equal(Orion.CreateOrRenameUserResult.Successful, orion.UpdateUser("bob", "rob", "Rob B"));
                Assert.Contains("username=rob&fullname=Rob B", stub.Last("users/bob").Query);

                // The reply is swapped to a 200 so GetUsers can parse the same user list.
                stub.On("GET", "users", 200, users);
                User user = Assert.Single(orion.GetUsers());
                Assert.Equal("Bob B", user.FullName);
                Assert.True(user.IsAdmin);
                Assert.False(user.IsPassword);
                // user_id is kept as the string "1", not parsed into a number.
                Assert.Equal("1", orion.GetUserInfo("bob").UserId);
                // An empty users element means the user does not exist, so null is returned.
                Assert.Null(orion.GetUserInfo("nobody"));

                // A name clash is 403 on create and 400 on update.
                stub.On("GET", "users", 403, "<users><error_message>User bob already exists</error_message></users>")
                    .On("PUT", "users/bob", 400, "<users><error_message>User rob already exists</error_message></users>");
                Assert.Equal(Orion.CreateOrRenameUserResult.FailedBecauseUsernameAlreadyExists, orion.CreateUser("bob", "Bob B"));
                Assert.Equal(Orion.CreateOrRenameUserResult.FailedBecauseUsernameAlreadyExists, orion.UpdateUser("bob", "rob", "Rob B"));
                // Any other failure code, here 500, maps to FailedBecauseUnknownError.
                stub.On("PUT", "users/bob", 500, "<users><error_message>busy</error_message></users>");
                Assert.Equal(Orion.CreateOrRenameUserResult.FailedBecauseUnknownError, orion.UpdateUser("bob", "rob", "Rob B"));
            }
        }

        /// <summary>
        /// HttpHelper allows ten connections to a host; each call must close its response.
        /// </summary>
        [Fact]
        public void UpdateUserAndMyBookLiveAutoUpdateCloseTheirResponses()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            using (var mbl = new OrionMBL(RestStub.Ip))
            {
                stub.On("PUT", "users/bob", 200, "<users><status>success</status></users>")
                    .On("PUT", "firmware_update_configuration", 200, "<firmware_update_configuration><status>success</status></firmware_update_configuration>");
                // Twelve rounds of two calls exceed the ten-connection limit, so a call that left
                // its response open would use up the limit before the loop ends.
                for (int i = 0; i < 12; i++)
                {
                    // The new username is null, so only the full name changes, and it differs on
                    // every round.
                    Assert.Equal(Orion.CreateOrRenameUserResult.Successful, orion.UpdateUser("bob", null, "Bob " + i));
                    mbl.SetAutoUpdateFirmware(true, "admin", "admin", "1", "4");
                }
            }
        }

        [Fact]
        public void ShareJobs()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // Share names come as XML, while shares and share access come as JSON.
                stub.On("GET", "share_names", 200, "<share_names><share><share_name>Public</share_name></share><share><share_name>Private</share_name></share></share_names>")
                    .On("GET", "shares", 200, "{\"shares\":{\"share\":[{\"share_name\":\"Public\",\"public_access\":true,\"remote_access\":true}]}}")
                    .On("GET", "shares/Mine", 200, "{\"shares\":{\"share\":[{\"share_name\":\"Mine\",\"public_access\":false,\"remote_access\":true,"
                        + "\"share_access\":{\"user_id\":\"1\",\"username\":\"bob\",\"access\":\"RW\"}}]}}")
                    .On("GET", "share_access/Mine", 200, "{\"share_access_list\":{\"share_access\":[{\"user_id\":\"1\",\"username\":\"bob\",\"access\":\"RO\"}]}}")
                    .On("POST", "share_access", 200, "<share_access><status>success</status></share_access>")
                    .On("DELETE", "shares/Mine", 200, "<shares><status>success</status></shares>");

                ShareNamesShare[] names = orion.GetShareNames();
                // The names keep the order of the reply: Public, then Private.
                Assert.Equal(new[] { "Public", "Private" }, Array.ConvertAll(names, n => n.ShareName));
                Share share = Assert.Single(orion.GetShares());
                Assert.True(share.PublicAccess);
                share = orion.GetShare("Mine");
                Assert.False(share.PublicAccess);
                // In this reply share_access is a single JSON object, not an array, and it still
                // parses into ShareAccess.
                Assert.Equal("RW", share.ShareAccess.Access);
                // Nothing is registered for None, so GetShare returns null.
                Assert.Null(orion.GetShare("None"));

                ShareAccess access = Assert.Single(orion.GetShareAccess("Mine").ShareAccesses);
                Assert.Equal("bob", access.UserName);
                // An RO grant is posted over; an RW grant is kept.
                orion.SetShareAccess("Mine", "bob", "rw");
                Assert.Contains("share_name=Mine&user_id=bob&access=RW", stub.Last("share_access").Query);
                // Clearing the recorded requests lets Last return null if no new post is made.
                stub.Requests.Clear();
                stub.On("GET", "share_access/Mine", 200, "{\"share_access_list\":{\"share_access\":[{\"user_id\":\"1\",\"username\":\"bob\",\"access\":\"RW\"}]}}");
                // The stored grant is now RW and the call asks for RO, yet nothing is posted, as
                // the next assertion checks.
                orion.SetShareAccess("Mine", "1", "RO");
                Assert.Null(stub.Last("share_access"));
                Assert.Null(orion.GetShareAccess("None"));

                orion.DeleteShare("Mine");
                // Deleting an unregistered share does not throw.
                orion.DeleteShare("None");
                stub.On("DELETE", "shares/Mine", 200, "<shares><status>failed</status></shares>");
                // A failed status in the DELETE reply makes DeleteShare throw.
                Assert.Throws<Exception>(() => orion.DeleteShare("Mine"));
            }
        }

        [Fact]
        public void CreateShareMakesThePrivateShareAndGrantsTheUser()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                // No GET is registered for shares/New, so that share is treated as missing and
                // created.
                stub.On("POST", "shares/New", 200, "<shares><status>success</status></shares>")
                    .On("GET", "users/bob", 200, "<users><user><user_id>1</user_id><username>bob</username></user></users>")
                    .On("POST", "share_access", 200, "<share_access><status>success</status></share_access>")
                    .On("GET", "shares/Mine", 200, "{\"shares\":{\"share\":[{\"share_name\":\"Mine\",\"public_access\":false,\"remote_access\":true,"
                        + "\"share_access\":{\"user_id\":\"1\",\"username\":\"bob\",\"access\":\"RW\"}}]}}");

                // The arguments are name, user, public access off, description "docs" and access
                // "RO".
                orion.CreateShare("New", "bob", false, "docs", "RO");
                // remote_access=true and media_serving=none are in the query even though no
                // argument sets them.
                Assert.Contains("description=docs&public_access=false&remote_access=true&media_serving=none", stub.Last("shares/New").Query);
                // The username is resolved through users/bob, and its user_id 1 is the value
                // posted.
                Assert.Contains("share_name=New&user_id=1&access=RO", stub.Last("share_access").Query);

                // An existing share the user cannot reach (RO grant) is not recreated; only the access is set.
                stub.On("GET", "shares/Old", 200, "{\"shares\":{\"share\":[{\"share_name\":\"Old\",\"public_access\":false,\"remote_access\":true,"
                    + "\"share_access\":{\"user_id\":\"1\",\"username\":\"bob\",\"access\":\"RO\"}}]}}");
                // The description is null and "rw" is uppercased to RW in the posted grant.
                orion.CreateShare("Old", "bob", false, null, "rw");
                Assert.DoesNotContain(stub.Requests, r => r.Method == "POST" && r.Path == "shares/Old");
                Assert.Contains("share_name=Old&user_id=1&access=RW", stub.Last("share_access").Query);

                // A share the user can already reach is left alone.
                stub.Requests.Clear();
                // Default arguments; bob already holds RW on Mine.
                orion.CreateShare("Mine", "bob");
                // Only one request is recorded in total.
                Assert.Single(stub.Requests);
            }
        }

        [Fact]
        public void RaidJobs()
        {
            using (var stub = new RestStub())
            using (var orion = new Orion(RestStub.Ip))
            {
                stub.On("GET", "raid_configuration", 200, "<raid_configuration><raid_mode>1</raid_mode></raid_configuration>")
                    .On("POST", "raid_configuration", 200, "<raid_configuration><status>success</status></raid_configuration>")
                    .On("GET", "user_raid_status", 200, "<user_raid_status><status>ok</status></user_raid_status>")
                    .On("GET", "raid_drives_status", 200, "<raid_drives_status><status>ok</status><status_desc>fine</status_desc>"
                        + "<busy_drive_location><location>A</location><location>B</location></busy_drive_location>"
                        + "<drives><partition_uuid>u1</partition_uuid><drive><location>A</location><model>M1</model><serial_number>S1</serial_number><raid_mode>1</raid_mode></drive>"
                        + "<drive><location>B</location></drive></drives></raid_drives_status>");

                // RaidMode is read as the string "1".
                Assert.Equal("1", orion.GetRaidConfiguration().RaidMode);
                Assert.True(orion.SetRaidConfiguration(1));
                // Mode 1 is sent as raid_mode=1, and the success status returns true.
                Assert.Contains("raid_mode=1", stub.Last("raid_configuration").Query);
                // With mode 9 the POST is still made and returns true, but raid_mode is left out
                // of the query.
                Assert.True(orion.SetRaidConfiguration(9));
                Assert.DoesNotContain("raid_mode", stub.Last("raid_configuration").Query);
                Assert.Equal("ok", orion.GetUserRaidStatus().Status);

                RaidDrivesStatus status = orion.GetRaidDrivesStatus();
                Assert.Equal("fine", status.StatusDescription);
                // Each location element under busy_drive_location becomes one string, kept in
                // order.
                Assert.Equal(new[] { "A", "B" }, status.BusyDriveLocation);
                // partition_uuid is read from inside the drives element.
                Assert.Equal("u1", status.PartitionUuid);
                Assert.Equal(2, status.Drives.Count);
                Assert.Equal("S1", status.Drives[0].SerialNumber);
                // The second drive has no model element, and its Model reads as an empty string
                // rather than null.
                Assert.Equal("", status.Drives[1].Model);

                stub.On("POST", "raid_configuration", 200, "<raid_configuration><status>failed</status></raid_configuration>");
                // Unlike the file and share calls, a failed status here returns false instead of
                // throwing.
                Assert.False(orion.SetRaidConfiguration(1));
            }
        }
    }
}
