using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests.Dlna
{
    /// <summary>
    /// A media server at http://127.0.0.14/ that answers SSDP searches at the SsdpAddress setting
    /// and serves its description and ContentDirectory Browse over the items added to it (object
    /// IDs "0", "0/folder1", "0/folder1/folder2").
    /// </summary>
    public sealed class FakeMediaServer : IDisposable
    {
        const string Host = "127.0.0.14";
        readonly string _name;
        readonly List<string[]> _items = new List<string[]>();
        readonly UdpClient _udp;
        readonly HttpListener _http = new HttpListener();

        public FakeMediaServer(string name)
        {
            _name = name;
            // The setting must be exactly host:port, because ssdp[1] is parsed as the port.
            string[] ssdp = ConfigurationManager.AppSettings["SsdpAddress"].Split(':');
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ssdp[0]), int.Parse(ssdp[1])));
            _http.Prefixes.Add("http://" + Host + ":80/");
            _http.Start();
            // The threads are not kept; Dispose ends them by closing the sockets, which makes
            // their blocking calls throw.
            new Thread(Answer) { IsBackground = true }.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Add(string folder1, string folder2, string title)
        {
            lock (_items)
            {
                _items.Add(new[] { folder1, folder2, title });
            }
        }

        public void Dispose()
        {
            _udp.Close();
            _http.Close();
        }

        void Answer()
        {
            try
            {
                while (true)
                {
                    IPEndPoint remote = null;
                    // The reply is matched by substring on the raw datagram, so searches for other
                    // types get no answer.
                    if (Encoding.ASCII.GetString(_udp.Receive(ref remote)).Contains("ST: urn:schemas-upnp-org:device:MediaServer:1"))
                    {
                        // The Location has no port, so HTTP port 80 is used, which is where the
                        // listener is.
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nST: urn:schemas-upnp-org:device:MediaServer:1\r\nLocation: http://" + Host + "/upnp/desc.xml\r\n\r\n");
                        _udp.Send(answer, answer.Length, remote);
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
                    HttpListenerContext context = _http.GetContext();
                    // A non-GET body without an ObjectID gives an empty id. Split then yields one
                    // element and depth 0, so the folder1 names are returned, with ids such as
                    // "/A".
                    string body = context.Request.HttpMethod == "GET" ? Description() :
                        Browse(Regex.Match(new StreamReader(context.Request.InputStream).ReadToEnd(), "<ObjectID>(.*)</ObjectID>").Groups[1].Value);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // closed by Dispose
            }
        }

        /// <summary>
        /// Served for every GET, whatever the path.
        /// </summary>
        string Description()
        {
            // The control URL is relative, resolved against the description's URL.
            return "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device>" +
                "<deviceType>urn:schemas-upnp-org:device:MediaServer:1</deviceType><friendlyName>" + _name + "</friendlyName>" +
                "<serviceList><service><serviceType>urn:schemas-upnp-org:service:ContentDirectory:1</serviceType>" +
                "<controlURL>cd/control</controlURL></service></serviceList></device></root>";
        }

        string Browse(string objectId)
        {
            string[] path = objectId.Split('/');
            int depth = path.Length - 1;
            List<string> children;
            lock (_items)
            {
                // path.Skip(1) drops the leading "0" and is compared with the item's first depth
                // fields. For id "0/A", depth is 1, so items whose folder1 is A match and their
                // distinct folder2 names are returned. Distinct also merges identical titles into
                // one item.
                children = _items.Where(i => path.Skip(1).SequenceEqual(i.Take(depth))).Select(i => i[depth]).Distinct().ToList();
            }
            // Below depth 2 each child is a container whose id extends the current one. At depth 2
            // children are items: id and media file use n, the child's index in the distinct list,
            // so "0/A/B" gives "0/A/B/0" and /media/0.mp4.
            string didl = "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                string.Concat(children.Select((c, n) => depth < 2 ?
                    "<container id=\"" + objectId + "/" + c + "\"><dc:title>" + c + "</dc:title></container>" :
                    "<item id=\"" + objectId + "/" + n + "\"><dc:title>" + c + "</dc:title><res>http://" + Host + "/media/" + n + ".mp4</res></item>")) +
                "</DIDL-Lite>";
            // The DIDL is XML-escaped into Result. Browse reads only ObjectID, so NumberReturned
            // and TotalMatches both equal the full child count.
            return "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<u:BrowseResponse xmlns:u=\"urn:schemas-upnp-org:service:ContentDirectory:1\"><Result>" + SecurityElement.Escape(didl) +
                "</Result><NumberReturned>" + children.Count + "</NumberReturned><TotalMatches>" + children.Count +
                "</TotalMatches></u:BrowseResponse></s:Body></s:Envelope>";
        }
    }
}
