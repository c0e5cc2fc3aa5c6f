// The stand-in device's REST API (/api/1.0/rest/): files and folders from its share folders on disk;
// users, shares, share access and device users held in memory; settings that a PUT or POST sets and
// a GET reads back; computed or fixed replies for what a device measures itself; reply files from
// data/ for the rest. Each reply has the form that Orion.cs, OrionMBL.cs and MiveTro.Serializable
// parse.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn
{
    public partial class StandInDevice
    {
        #region REST constants

        private const string Success = "<status>success</status>";
        private const string AdminPassword = "";
        private const string DeviceId = "1001";
        private const long Capacity = 2000000000000;

        /// <summary>
        /// The device activation code of every DAC reply: the stand-in central server's default
        /// ActivationCode.
        /// </summary>
        private const string Dac = "ABCD1234";

        private static readonly DateTime _Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly Encoding _Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// The settings: endpoint, name, value at start.
        /// </summary>
        private static readonly string[][] _Settings = new string[][]
        {
            new string[] { "firmware_update_configuration", "auto_install", "disable" },
            new string[] { "firmware_update_configuration", "auto_install_day", "0" },
            new string[] { "firmware_update_configuration", "auto_install_hour", "3" },
            new string[] { "device", "remote_access", "true" },
            new string[] { "raid_configuration", "raid_mode", "1" },
        };

        #endregion

        #region REST state

        private readonly Dictionary<string, string> _settings = _Settings.ToDictionary(s => s[1], s => s[2]);
        private readonly List<User> _users = new List<User> { new User { Id = "1", Name = "admin", FullName = "Admin", IsAdmin = true } };
        private readonly List<Share> _shares = new List<Share> { new Share { Name = "Public", PublicAccess = true, RemoteAccess = true, Access = { { "1", "RW" } } } };
        private readonly List<DeviceUser> _deviceUsers = new List<DeviceUser>();
        private int _lastId = 1;

        /// <summary>
        /// A local user; every user's password is empty.
        /// </summary>
        private class User
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string FullName { get; set; }
            public bool IsAdmin { get; set; }
        }

        /// <summary>
        /// A share (the folder shareRoot/ip/name) with its grants, user id to RW or RO.
        /// </summary>
        private class Share
        {
            public string Name { get; set; }
            public bool PublicAccess { get; set; }
            public bool RemoteAccess { get; set; }
            public Dictionary<string, string> Access { get; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// A device user (a client of a local user) with the fields that SetDeviceUser sets.
        /// </summary>
        private class DeviceUser
        {
            public string Id { get; set; }
            public string AuthCode { get; set; }
            public string UserId { get; set; }
            public string Email { get; set; }
            public long RegistrationTime { get; set; }
            public string Type { get; set; }
            public string Name { get; set; }
            public string Application { get; set; }
        }

        #endregion

        #region REST

        /// <summary>
        /// The REST API. The method is the rest_method parameter when given (as HttpHelper sends it),
        /// else the HTTP method; the parameters are the query's and a form body's.
        /// </summary>
        private void ServeRest(HttpListenerRequest request, HttpListenerResponse response, string action, byte[] body)
        {
            int slash = action.IndexOf('/');
            string endpoint = slash < 0 ? action : action.Substring(0, slash);
            string name = slash < 0 ? null : action.Substring(slash + 1);
            string method = (request.QueryString["rest_method"] ?? request.HttpMethod).ToUpperInvariant();
            NameValueCollection query = Parameters(request, body);
            bool served = true;
            lock (_syncRoot)
            {
                switch (endpoint)
                {
                    case "file":
                    case "dir":
                    case "file_contents":
                    case "metadb_info":
                        served = ServeDisk(request, response, endpoint, method, name ?? string.Empty, query, body);
                        break;
                    case "users":
                        served = ServeUsers(response, method, name, query);
                        break;
                    case "shares":
                    case "share_names":
                    case "share_access":
                        served = ServeShares(response, endpoint, method, name, query);
                        break;
                    case "device_user":
                        served = ServeDeviceUsers(response, method, name, query);
                        break;
                    case "device":
                    case "firmware_update_configuration":
                    case "raid_configuration":
                        served = ServeSettings(response, endpoint, method, query);
                        break;
                    case "system_information" when method == "GET":
                        Write(response, 200, "text/xml", SystemInformation());
                        break;
                    case "internet_access" when method == "GET":
                        Xml(response, 200, endpoint, Element("connectivity", "true"));
                        break;
                    case "device_description" when method == "GET":
                        Xml(response, 200, endpoint, Element("machine_name", HostName) + Element("machine_desc", MachineDescription));
                        break;
                    case "device_description" when method == "PUT":
                        Rename(query["machine_name"], query["machine_desc"]);
                        Xml(response, 200, endpoint, Success);
                        break;
                    case "local_login" when method == "GET":
                        bool admin = _users.Any(u => u.IsAdmin && u.Name == query["username"]) && (query["password"] ?? string.Empty) == AdminPassword;
                        Xml(response, 200, endpoint, Element("status", admin ? "success" : "failed"));
                        break;
                    case "port_test" when method == "GET":
                        Xml(response, 200, endpoint, Element("deviceid", DeviceId));
                        break;
                    case "storage_usage" when method == "GET":
                        Xml(response, 200, endpoint, StorageUsage());
                        break;
                    case "raid_drives_status" when method == "GET":
                        Xml(response, 200, endpoint, RaidDrivesStatus());
                        break;
                    default:
                        ServeData(request, response, endpoint, method);
                        break;
                }
            }
            if (!served)
            {
                Error(response, 405, endpoint, "Method not allowed");
            }
        }

        /// <summary>
        /// The other endpoints: a GET from data/endpoint.xml (endpoint.json with format=json), else
        /// success.
        /// </summary>
        private void ServeData(HttpListenerRequest request, HttpListenerResponse response, string endpoint, string method)
        {
            bool json = request.QueryString["format"] == "json";
            string file = Path.Combine(_dataFolder, endpoint + (json ? ".json" : ".xml"));
            if (method != "GET")
            {
                Xml(response, 200, endpoint, Success);
            }
            else if (File.Exists(file))
            {
                Write(response, 200, json ? "application/json" : "text/xml", File.ReadAllText(file));
            }
            else
            {
                Error(response, 404, endpoint, "Not found");
            }
        }

        /// <summary>
        /// The query's parameters and, over them, those of a form body (OrionMBL's PUTs).
        /// </summary>
        private static NameValueCollection Parameters(HttpListenerRequest request, byte[] body)
        {
            NameValueCollection parameters = new NameValueCollection(request.QueryString);
            if ((request.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded"))
            {
                foreach (string pair in Encoding.UTF8.GetString(body).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(new char[] { '=' }, 2);
                    parameters[WebUtility.UrlDecode(parts[0])] = parts.Length == 2 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
                }
            }
            return parameters;
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// file, dir, file_contents and metadb_info of a path share/folder/name, on the share folders.
        /// </summary>
        private bool ServeDisk(HttpListenerRequest request, HttpListenerResponse response, string endpoint, string method, string name, NameValueCollection query, byte[] body)
        {
            string path = DiskPath(name);
            FileSystemInfo info = Info(path);
            string restPath = "/" + name.Trim('/');
            bool item = endpoint == "file" || endpoint == "dir";
            try
            {
                if (path == null)
                {
                    Error(response, 404, endpoint, "Not found");
                }
                else if (endpoint == "dir" && method == "POST")
                {
                    if (info != null)
                    {
                        Error(response, 403, endpoint, "Already exists");
                    }
                    else
                    {
                        Xml(response, 201, endpoint, Success + Element("mtime", UnixTime(Directory.CreateDirectory(path).LastWriteTimeUtc)));
                    }
                }
                else if (endpoint == "file_contents" && method == "PUT" && !(info is DirectoryInfo))
                {
                    WriteRange(request, response, path, query, body);
                }
                else if (info == null || (info is DirectoryInfo) != (endpoint == "dir" || endpoint == "metadb_info"))
                {
                    Error(response, 404, endpoint, "Not found");
                }
                else if (method == "GET")
                {
                    ReadDisk(request, response, endpoint, info, restPath, query);
                }
                else if (method == "DELETE" && item)
                {
                    Delete(info, query["recursive"] == "true");
                    Xml(response, 200, endpoint, Success);
                }
                else if (method == "PUT" && item)
                {
                    Change(response, endpoint, info, query);
                }
                else
                {
                    return false;
                }
            }
            catch (IOException exception) when (exception is FileNotFoundException || exception is DirectoryNotFoundException)
            {
                Error(response, 404, endpoint, "Not found");
            }
            return true;
        }

        /// <summary>
        /// A GET of a file's information or contents, a folder's listing or its own entry
        /// (single_dir), or a folder's metadb_info.
        /// </summary>
        private static void ReadDisk(HttpListenerRequest request, HttpListenerResponse response, string endpoint, FileSystemInfo info, string restPath, NameValueCollection query)
        {
            DirectoryInfo directory = info as DirectoryInfo;
            if (endpoint == "file")
            {
                Xml(response, 200, endpoint, EntryFields(info, restPath.Substring(0, restPath.LastIndexOf('/'))));
            }
            else if (endpoint == "file_contents")
            {
                ServeRange(request, response, (FileInfo)info);
            }
            else if (endpoint == "metadb_info")
            {
                SearchOption option = query["recursive"] == "true" ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                long updated = directory.EnumerateFileSystemInfos("*", option).Select(i => UnixTime(i.LastWriteTimeUtc)).Concat(new long[] { UnixTime(directory.LastWriteTimeUtc) }).Max();
                Write(response, 200, "application/json", "{\"metadb_info\":{\"generateTime\":" + UnixTime(DateTime.UtcNow) + ",\"lastDBUpdateTime\":" + updated + ",\"lastPurgeTime\":-1}}");
            }
            else if (query["single_dir"] == "true")
            {
                Xml(response, 200, endpoint, "<entry>" + Element("is_dir", "true") + Element("path", restPath) + Element("mtime", UnixTime(directory.LastWriteTimeUtc)) + "</entry>");
            }
            else
            {
                Xml(response, 200, endpoint, string.Concat(directory.EnumerateFileSystemInfos()
                    .Where(i => query["include_hidden"] == "true" || !i.Name.StartsWith("."))
                    .OrderBy(i => i.Name, StringComparer.Ordinal)
                    .Select(i => "<entry>" + Element("is_dir", Bool(i is DirectoryInfo)) + EntryFields(i, restPath) + "</entry>")));
            }
        }

        /// <summary>
        /// A PUT of a file or folder: move or copy to new_path (overwrite=true to replace), then
        /// mtime; the reply carries the resulting mtime.
        /// </summary>
        private void Change(HttpListenerResponse response, string endpoint, FileSystemInfo info, NameValueCollection query)
        {
            string target = query["new_path"] == null ? info.FullName : DiskPath(query["new_path"]);
            uint mtime = 0;
            if (target == null)
            {
                Error(response, 404, endpoint, "Not found");
            }
            else if ((query["mtime"] != null && !uint.TryParse(query["mtime"], out mtime)) || target.StartsWith(info.FullName + "/"))
            {
                Error(response, 400, endpoint, "Bad request");
            }
            else if (target != info.FullName && Info(target) != null && query["overwrite"] != "true")
            {
                Error(response, 403, endpoint, "Already exists");
            }
            else
            {
                if (target != info.FullName)
                {
                    Transfer(info, target, query["copy"] == "true");
                    info = Info(target);
                }
                if (query["mtime"] != null)
                {
                    info.LastWriteTimeUtc = _Epoch.AddSeconds(mtime);
                    info.Refresh();
                }
                Xml(response, 200, endpoint, Success + Element("mtime", UnixTime(info.LastWriteTimeUtc)));
            }
        }

        /// <summary>
        /// Moves (renames, when the target is free) or copies a file or folder tree onto target.
        /// </summary>
        private static void Transfer(FileSystemInfo source, string target, bool copy)
        {
            DirectoryInfo directory = source as DirectoryInfo;
            if (!copy && Info(target) == null)
            {
                Directory.Move(source.FullName, target);
                return;
            }
            if (directory == null)
            {
                ((FileInfo)source).CopyTo(target, true);
            }
            else
            {
                Directory.CreateDirectory(target);
                foreach (FileSystemInfo entry in directory.GetFileSystemInfos())
                {
                    Transfer(entry, Path.Combine(target, entry.Name), true);
                }
            }
            if (!copy)
            {
                Delete(source, true);
            }
        }

        private static void Delete(FileSystemInfo info, bool recursive)
        {
            if (info is DirectoryInfo directory)
            {
                directory.Delete(recursive);
            }
            else
            {
                info.Delete();
            }
        }

        /// <summary>
        /// Sends the bytes of the Range header's bytes=start-end (206), or the whole file (200).
        /// </summary>
        private static void ServeRange(HttpListenerRequest request, HttpListenerResponse response, FileInfo file)
        {
            Match range = Regex.Match(request.Headers["Range"] ?? string.Empty, @"^bytes=(\d+)-(\d*)$");
            long start = range.Success ? long.Parse(range.Groups[1].Value) : 0;
            long end = range.Success && range.Groups[2].Length > 0 ? Math.Min(long.Parse(range.Groups[2].Value), file.Length - 1) : file.Length - 1;
            if (range.Success && start > end)
            {
                response.AddHeader("Content-Range", "bytes */" + file.Length);
                Error(response, 416, "file_contents", "Requested range not satisfiable");
                return;
            }
            byte[] bytes = new byte[end - start + 1];
            using (FileStream stream = file.OpenRead())
            {
                stream.Seek(start, SeekOrigin.Begin);
                stream.Read(bytes, 0, bytes.Length);
            }
            if (range.Success)
            {
                response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, file.Length));
            }
            Write(response, range.Success ? 206 : 200, "application/octet-stream", bytes);
        }

        /// <summary>
        /// Writes the file part of a multipart body at the start of http_range (start-end), creating
        /// the file when missing, then sets mtime when given.
        /// </summary>
        private static void WriteRange(HttpListenerRequest request, HttpListenerResponse response, string file, NameValueCollection query, byte[] body)
        {
            string text = _Latin1.GetString(body);
            string boundary = "--" + Regex.Match(request.ContentType ?? string.Empty, "boundary=(.+)$").Groups[1].Value.Trim('"');
            Match range = Regex.Match(query["http_range"] ?? string.Empty, @"^(\d+)-\d+$");
            int part = text.IndexOf(boundary + "\r\n", StringComparison.Ordinal);
            int start = part < 0 ? -1 : text.IndexOf("\r\n\r\n", part, StringComparison.Ordinal) + 4;
            int end = start < 4 ? -1 : text.IndexOf("\r\n" + boundary, start, StringComparison.Ordinal);
            uint mtime = 0;
            if (boundary == "--" || end < 0 || !range.Success || (query["mtime"] != null && !uint.TryParse(query["mtime"], out mtime)))
            {
                Error(response, 400, "file_contents", "Bad request");
                return;
            }
            using (FileStream stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write))
            {
                stream.Seek(long.Parse(range.Groups[1].Value), SeekOrigin.Begin);
                stream.Write(body, start, end - start);
            }
            if (query["mtime"] != null)
            {
                File.SetLastWriteTimeUtc(file, _Epoch.AddSeconds(mtime));
            }
            Xml(response, 200, "file_contents", Success);
        }

        /// <summary>
        /// The full disk path of a REST path share/folder/name; null for an unknown share.
        /// </summary>
        private string DiskPath(string restPath)
        {
            string[] parts = (restPath ?? string.Empty).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !_shares.Any(s => s.Name == parts[0]))
            {
                return null;
            }
            return Path.GetFullPath(Path.Combine(ShareRoot, Path.Combine(parts)));
        }

        /// <summary>
        /// The file or folder at path; null when there is none.
        /// </summary>
        private static FileSystemInfo Info(string path)
        {
            if (path != null && Directory.Exists(path))
            {
                return new DirectoryInfo(path);
            }
            return path != null && File.Exists(path) ? new FileInfo(path) : null;
        }

        /// <summary>
        /// size, path (the REST folder it is in), name, mtime and ctime of a file or folder.
        /// </summary>
        private static string EntryFields(FileSystemInfo info, string restFolder)
        {
            FileInfo file = info as FileInfo;
            return Element("size", file == null ? 0 : file.Length) + Element("path", restFolder) + Element("name", info.Name) +
                Element("mtime", UnixTime(info.LastWriteTimeUtc)) + Element("ctime", UnixTime(info.CreationTimeUtc));
        }

        /// <summary>
        /// The folder that holds the share folders (shareRoot/ip).
        /// </summary>
        private string ShareRoot
        {
            get { return Path.GetDirectoryName(PublicShareFolder); }
        }

        #endregion

        #region Users and shares

        /// <summary>
        /// users (list; POST creates), users/name (the user or none; PUT renames or sets fullname).
        /// </summary>
        private bool ServeUsers(HttpListenerResponse response, string method, string name, NameValueCollection query)
        {
            User user = name == null ? null : FindUser(name);
            string userName = query["username"];
            if (method == "GET")
            {
                Xml(response, 200, "users", string.Concat(_users.Where(u => name == null || u == user).Select(u => "<user>" + Element("user_id", u.Id) +
                    Element("username", u.Name) + Element("fullname", u.FullName) + Element("is_admin", Bool(u.IsAdmin)) + Element("is_password", "false") + "</user>")));
            }
            else if (method == "POST" && name == null)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    Error(response, 400, "users", "A user name is needed");
                }
                else if (_users.Any(u => u.Name == userName))
                {
                    Error(response, 403, "users", "User " + userName + " already exists");
                }
                else
                {
                    user = new User { Id = (++_lastId).ToString(), Name = userName, FullName = query["fullname"] ?? string.Empty };
                    _users.Add(user);
                    Xml(response, 201, "users", Success + Element("user_id", user.Id));
                }
            }
            else if (method == "PUT" && user == null)
            {
                Error(response, 404, "users", "Unknown user");
            }
            else if (method == "PUT" && !string.IsNullOrEmpty(userName) && _users.Any(u => u != user && u.Name == userName))
            {
                Error(response, 400, "users", "User " + userName + " already exists");
            }
            else if (method == "PUT")
            {
                user.Name = string.IsNullOrEmpty(userName) ? user.Name : userName;
                user.FullName = query["fullname"] ?? user.FullName;
                Xml(response, 200, "users", Success);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A user by name, else by id; null when there is none.
        /// </summary>
        private User FindUser(string key)
        {
            return _users.FirstOrDefault(u => u.Name == key) ?? _users.FirstOrDefault(u => u.Id == key);
        }

        /// <summary>
        /// share_names, shares (JSON list), shares/name (JSON; POST creates the share and its
        /// folder, DELETE removes both), share_access/name (JSON grants; POST share_access grants).
        /// </summary>
        private bool ServeShares(HttpListenerResponse response, string endpoint, string method, string name, NameValueCollection query)
        {
            Share share = _shares.FirstOrDefault(s => s.Name == (name ?? query["share_name"]));
            if (endpoint == "share_names" || (endpoint == "shares" && name == null))
            {
                if (method != "GET")
                {
                    return false;
                }
                if (endpoint == "share_names")
                {
                    Xml(response, 200, endpoint, string.Concat(_shares.Select(s => "<share>" + Element("share_name", s.Name) + "</share>")));
                }
                else
                {
                    Write(response, 200, "application/json", "{\"shares\":{\"share\":[" + string.Join(",", _shares.Select(ShareJson)) + "]}}");
                }
            }
            else if (endpoint == "shares" && method == "POST")
            {
                if (share != null)
                {
                    Error(response, 403, endpoint, "Share " + name + " already exists");
                }
                else
                {
                    Directory.CreateDirectory(Path.Combine(ShareRoot, name));
                    _shares.Add(new Share { Name = name, PublicAccess = query["public_access"] == "true", RemoteAccess = query["remote_access"] == "true" });
                    Xml(response, 201, endpoint, Success);
                }
            }
            else if (share == null)
            {
                Error(response, 404, endpoint, "Unknown share");
            }
            else if (endpoint == "shares" && method == "GET")
            {
                Write(response, 200, "application/json", "{\"shares\":{\"share\":[" + ShareJson(share) + "]}}");
            }
            else if (endpoint == "shares" && method == "DELETE")
            {
                _shares.Remove(share);
                if (Directory.Exists(Path.Combine(ShareRoot, share.Name)))
                {
                    Directory.Delete(Path.Combine(ShareRoot, share.Name), true);
                }
                Xml(response, 200, endpoint, Success);
            }
            else if (endpoint == "share_access" && method == "GET")
            {
                Write(response, 200, "application/json", "{\"share_access_list\":{\"share_access\":[" + string.Join(",", share.Access.Select(GrantJson)) + "]}}");
            }
            else if (endpoint == "share_access" && method == "POST")
            {
                User user = FindUser(query["user_id"]);
                if (user == null)
                {
                    Error(response, 404, endpoint, "Unknown user");
                }
                else if (query["access"] != "RW" && query["access"] != "RO")
                {
                    Error(response, 400, endpoint, "Invalid access");
                }
                else
                {
                    share.Access[user.Id] = query["access"];
                    Xml(response, 200, endpoint, Success);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A share in JSON, with its first grant as share_access.
        /// </summary>
        private string ShareJson(Share share)
        {
            return "{\"share_name\":" + Json(share.Name) + ",\"public_access\":" + Bool(share.PublicAccess) + ",\"remote_access\":" + Bool(share.RemoteAccess) +
                (share.Access.Count > 0 ? ",\"share_access\":" + GrantJson(share.Access.First()) : string.Empty) + "}";
        }

        private string GrantJson(KeyValuePair<string, string> grant)
        {
            return "{\"user_id\":" + Json(grant.Key) + ",\"username\":" + Json(_users.First(u => u.Id == grant.Key).Name) + ",\"access\":" + Json(grant.Value) + "}";
        }

        #endregion

        #region Device users

        /// <summary>
        /// device_user: GET lists (username filters); POST with email creates one (201, or 403 when
        /// the email has one); POST without email gives the DAC of the caller's device user, made
        /// for the admin when there is none; device_user/id: GET reads it, PUT sets type, name and
        /// application.
        /// </summary>
        private bool ServeDeviceUsers(HttpListenerResponse response, string method, string name, NameValueCollection query)
        {
            DeviceUser deviceUser = _deviceUsers.FirstOrDefault(d => d.Id == (name ?? query["device_user_id"]));
            string email = query["email"];
            if (method == "GET" && name == null)
            {
                Xml(response, 200, "device_users", string.Concat(_deviceUsers.Where(d => query["username"] == null || UserName(d) == query["username"])
                    .Select(d => "<device_user>" + DeviceUserFields(d, "username") + "</device_user>")));
            }
            else if (method == "POST" && name == null && string.IsNullOrEmpty(email))
            {
                deviceUser = deviceUser ?? _deviceUsers.FirstOrDefault(d => d.Email == string.Empty) ?? AddDeviceUser(string.Empty, _users.First(u => u.IsAdmin));
                Xml(response, 200, "device_user", Element("device_user_id", deviceUser.Id) + Element("device_user_auth", deviceUser.AuthCode) +
                    Element("dac", Dac) + Element("dac_expiration", UnixTime(DateTime.UtcNow) + 86400));
            }
            else if (method == "POST" && name == null)
            {
                User user = string.IsNullOrEmpty(query["user_id"]) ? _users.First(u => u.IsAdmin) : FindUser(query["user_id"]);
                if (_deviceUsers.Any(d => d.Email == email))
                {
                    Error(response, 403, "device_user", "Device user " + email + " already exists");
                }
                else if (user == null)
                {
                    Error(response, 404, "device_user", "Unknown user");
                }
                else
                {
                    deviceUser = AddDeviceUser(email, user);
                    Xml(response, 201, "device_user", Success + Element("device_user_id", deviceUser.Id) + Element("device_user_auth", deviceUser.AuthCode));
                }
            }
            else if ((method == "GET" || method == "PUT") && deviceUser == null)
            {
                Error(response, 404, "device_user", "Unknown device user");
            }
            else if (method == "GET")
            {
                Xml(response, 200, "device_user", DeviceUserFields(deviceUser, "user_name"));
            }
            else if (method == "PUT")
            {
                deviceUser.Type = query["type"] ?? deviceUser.Type;
                deviceUser.Name = query["name"] ?? deviceUser.Name;
                deviceUser.Application = query["application"] ?? deviceUser.Application;
                Xml(response, 200, "device_user", Success);
            }
            else
            {
                return false;
            }
            return true;
        }

        private DeviceUser AddDeviceUser(string email, User user)
        {
            DeviceUser deviceUser = new DeviceUser { Id = (++_lastId).ToString(), AuthCode = Guid.NewGuid().ToString("N"), UserId = user.Id, Email = email, RegistrationTime = UnixTime(DateTime.UtcNow) };
            _deviceUsers.Add(deviceUser);
            return deviceUser;
        }

        private string UserName(DeviceUser deviceUser)
        {
            return _users.First(u => u.Id == deviceUser.UserId).Name;
        }

        /// <summary>
        /// The fields of a device user in DeviceUserInfo's order; its user's name under
        /// userNameElement (GetDeviceUsers reads username, GetDeviceUserInfo user_name).
        /// </summary>
        private string DeviceUserFields(DeviceUser deviceUser, string userNameElement)
        {
            return Element("device_user_id", deviceUser.Id) + Element("device_user_auth_code", deviceUser.AuthCode) + Element(userNameElement, UserName(deviceUser)) +
                Element("device_reg_date", deviceUser.RegistrationTime) + Element("type", deviceUser.Type) + Element("name", deviceUser.Name) + Element("active", "true") +
                Element("email", deviceUser.Email) + Element("application", deviceUser.Application) + Element("user_id", deviceUser.UserId);
        }

        #endregion

        #region Settings and measures

        /// <summary>
        /// device, firmware_update_configuration and raid_configuration: GET reads the settings of
        /// the endpoint, PUT or POST sets those given.
        /// </summary>
        private bool ServeSettings(HttpListenerResponse response, string endpoint, string method, NameValueCollection query)
        {
            string[][] settings = _Settings.Where(s => s[0] == endpoint).ToArray();
            if (method == "GET" && endpoint == "device")
            {
                Xml(response, 200, endpoint, Element("device_id", DeviceId) + Element("device_type", "nas") + Element("communication_status", "online") +
                    Element("remote_access", _settings["remote_access"]) + Element("local_ip", IpAddress) + Element("default_ports_only", "true") +
                    Element("manual_port_forward", "false") + Element("manual_external_http_port", 80) + Element("manual_external_https_port", 443) +
                    Element("internal_port", 80) + Element("internal_ssl_port", 443));
            }
            else if (method == "GET")
            {
                Xml(response, 200, endpoint, string.Concat(settings.Select(s => Element(s[1], _settings[s[1]]))));
            }
            else if (method != "PUT" && method != "POST")
            {
                return false;
            }
            else
            {
                foreach (string[] setting in settings.Where(s => query[s[1]] != null))
                {
                    _settings[setting[1]] = query[setting[1]];
                }
                Xml(response, 200, endpoint, Success);
            }
            return true;
        }

        /// <summary>
        /// storage_usage: the capacity, and the bytes in each share folder (all counted as other).
        /// </summary>
        private string StorageUsage()
        {
            long[] usages = _shares.Select(s => new DirectoryInfo(Path.Combine(ShareRoot, s.Name)))
                .Select(d => d.Exists ? d.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0).ToArray();
            return Element("size", Capacity) + Element("usage", usages.Sum()) + Element("video", 0) + Element("photos", 0) + Element("music", 0) + Element("other", usages.Sum()) +
                "<shares>" + string.Concat(_shares.Select((s, i) => "<share>" + Element("share_name", s.Name) + Element("usage", usages[i]) + "</share>")) + "</shares>";
        }

        /// <summary>
        /// raid_drives_status: all good, one drive (two on a Duo, four on an EX4) in the RAID mode set.
        /// </summary>
        private string RaidDrivesStatus()
        {
            int drives = ModelName.EndsWith("Duo") ? 2 : ModelName.EndsWith("EX4") ? 4 : 1;
            return Element("status", "good") + Element("status_desc", "All drives are good") + "<busy_drive_location/><drives>" +
                Element("partition_uuid", MakeGuid(IpAddress + "/partition").ToString()) + string.Concat(Enumerable.Range(1, drives).Select(i => "<drive>" +
                Element("location", i) + Element("model", "CD20") + Element("serial_number", SerialNumber + i) + Element("drive_size", Capacity) +
                Element("valid_drive_list", "true") + Element("smart_status", "good") + Element("raid_mode", _settings["raid_mode"]) + Element("removable", "false") + "</drive>")) +
                "</drives>";
        }

        #endregion

        #region Reply helpers

        private static void Xml(HttpListenerResponse response, int status, string root, string content)
        {
            Write(response, status, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + root + ">" + content + "</" + root + ">");
        }

        private static void Error(HttpListenerResponse response, int status, string root, string message)
        {
            Xml(response, status, root, Element("error_code", status) + Element("error_message", message));
        }

        private static string Element(string name, long value)
        {
            return Element(name, value.ToString());
        }

        private static string Bool(bool value)
        {
            return value ? "true" : "false";
        }

        private static string Json(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static long UnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - _Epoch).TotalSeconds;
        }

        #endregion
    }
}
