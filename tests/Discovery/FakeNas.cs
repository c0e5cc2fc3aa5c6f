/*
 * Fakes a NAS on two background threads. One reads datagrams on the configured SSDP endpoint and
 * answers each M-SEARCH with two replies that differ only in LOCATION. The other serves HTTP on
 * port 80 at the first PingRest address, returning either of two UPnP descriptions or the REST
 * system_information XML. Every answer is built from the public constants, so tests can compare
 * against them, and any other path gets a 404 with an empty body. The constructor makes one
 * request before returning. Dispose closes both sockets, so each blocked receive throws and its
 * thread ends.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Discovery
{
    /// <summary>
    /// A small NAS on this machine for the discovery tests: answers SSDP M-SEARCH on the SsdpAddress
    /// setting, and serves its UPnP description and REST system_information over http port 80 at the
    /// first address of the PingRestAddresses setting. Each search is answered with two locations:
    /// the WdNAS device (a My Book Live) and a MediaServer that the discovery must leave out.
    /// </summary>
    sealed class FakeNas : IDisposable
    {
        /// <summary>
        /// Tests compare discovered devices against these values. Name and Serial appear in both
        /// the UPnP description and system_information; Mac appears only in system_information.
        /// </summary>
        public const string Udn = "uuid:fake-nas-0001";
        public const string Serial = "WX11A0000001";
        public const string Mac = "00:90:a9:00:00:12";
        public const string Name = "FakeNas";
        public const string UPnPType = "urn:schemas-upnp-org:device:WdNAS:1";

        public readonly string Ip;
        readonly UdpClient _Ssdp;
        readonly HttpListener _Http = new HttpListener();
        readonly Thread _SsdpThread, _HttpThread;

        public FakeNas()
        {
            // Only the first comma-separated entry is used, trimmed, so a setting of "A, B" gives
            // A; the engine's PingRest target and this listener then share an address.
            Ip = ConfigurationManager.AppSettings["PingRestAddresses"].Split(',')[0].Trim();
            string ssdp = ConfigurationManager.AppSettings["SsdpAddress"];
            // The host:port setting is split at its last colon, so the part after it must parse as
            // the port.
            int colon = ssdp.LastIndexOf(':');
            _Ssdp = new UdpClient(new IPEndPoint(IPAddress.Parse(ssdp.Substring(0, colon)), int.Parse(ssdp.Substring(colon + 1))));
            _Http.Prefixes.Add("http://" + Ip + ":80/");
            _Http.Start();
            // Background threads do not keep the test process alive if Dispose is never reached.
            _SsdpThread = new Thread(AnswerSearches) { IsBackground = true };
            _HttpThread = new Thread(Serve) { IsBackground = true };
            _SsdpThread.Start();
            _HttpThread.Start();
            // The first request to a new listener is slow under mono; make it before the engines'
            // short REST timeouts count.
            new WebClient().DownloadString("http://" + Ip + "/desc.xml");
        }

        public void Dispose()
        {
            // Closing first makes the blocked Receive and GetContext calls throw, which ends both
            // loops; each Join then waits at most two seconds.
            _Ssdp.Close();
            _Http.Close();
            _SsdpThread.Join(2000);
            _HttpThread.Join(2000);
        }

        void AnswerSearches()
        {
            try
            {
                while (true)
                {
                    // Receive overwrites this with the sender's endpoint, which the replies are
                    // sent back to.
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string request = Encoding.ASCII.GetString(_Ssdp.Receive(ref from));
                    // Any datagram that is not a search is ignored and gets no reply.
                    if (!request.StartsWith("M-SEARCH"))
                        continue;
                    // Each search gets both replies. Both carry the same USN with Udn and ST
                    // upnp:rootdevice, whatever ST was asked for, so only the fetched descriptions
                    // tell the two devices apart.
                    foreach (string path in new[] { "desc.xml", "media.xml" })
                    {
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\n" +
                            "LOCATION: http://" + Ip + ":80/" + path + "\r\nST: upnp:rootdevice\r\nUSN: " + Udn + "::upnp:rootdevice\r\n\r\n");
                        _Ssdp.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (Exception)
            {
                // closed by Dispose
            }
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = _Http.GetContext();
                    string path = ctx.Request.Url.AbsolutePath;
                    // Dispatch is on the exact path only, so a query string does not change which
                    // body is chosen.
                    string body = path == "/desc.xml" ? Description(UPnPType, Name, "MyBookLive", "AP1NC", Serial, Udn)
                        : path == "/media.xml" ? Description("urn:schemas-upnp-org:device:MediaServer:1", Name + " Twonky", "Twonky", "7", "", "uuid:fake-media")
                        : path == "/api/1.0/rest/system_information" ? SystemInformation()
                        : null;
                    // Unknown paths still get the text/xml content type, with an empty body and
                    // status 404.
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    ctx.Response.ContentType = "text/xml";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception)
            {
                // closed by Dispose
            }
        }

        /// <summary>
        /// presentationURL is the relative /UI/, and the UPnP test expects it to be reported
        /// unchanged; the MediaServer description passes an empty serial.
        /// </summary>
        static string Description(string type, string name, string modelName, string modelNumber, string serial, string udn)
        {
            return "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><specVersion><major>1</major><minor>0</minor></specVersion>" +
                "<device><deviceType>" + type + "</deviceType><friendlyName>" + name + "</friendlyName>" +
                "<manufacturer>Contoso Drives</manufacturer><manufacturerURL>http://vendor.example</manufacturerURL>" +
                "<modelDescription>Personal cloud storage</modelDescription><modelName>" + modelName + "</modelName>" +
                "<modelNumber>" + modelNumber + "</modelNumber><modelURL>http://vendor.example/model</modelURL>" +
                "<serialNumber>" + serial + "</serialNumber><UDN>" + udn + "</UDN>" +
                "<presentationURL>/UI/</presentationURL></device></root>";
        }

        /// <summary>
        /// The uuid element has no "uuid:" prefix, and the REST-only test expects the device's UDN
        /// to stay empty.
        /// </summary>
        static string SystemInformation()
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><system_information>" +
                "<manufacturer>Contoso Drives</manufacturer><manufacturer_url>http://vendor.example</manufacturer_url>" +
                "<model_description>Personal cloud storage</model_description><model_name>MyBookLive</model_name>" +
                "<model_url>http://vendor.example/model</model_url><model_number>AP1NC</model_number>" +
                "<host_name>" + Name + "</host_name><capacity>2TB</capacity><serial_number>" + Serial + "</serial_number>" +
                "<master_drive_serial_number>D1</master_drive_serial_number><mac_address>" + Mac + "</mac_address>" +
                "<uuid>fake-nas-0001</uuid><wd2go_server>none</wd2go_server><dlna_server>enabled</dlna_server>" +
                "</system_information>";
        }
    }
}
