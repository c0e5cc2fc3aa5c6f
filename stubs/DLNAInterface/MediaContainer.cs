// Stands in for the device maker's DLNAInterface library (outside code that cannot be had):
// a ContentDirectory container read through the UPnP Browse action, written from the calls in
// StreamDlnaVideoTest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace DLNAInterface
{
    /// <summary>
    /// A container of a media server's ContentDirectory. Its children are browsed again on every
    /// access, so items the server indexes later show up.
    /// </summary>
    internal class MediaContainer : ITreeNode
    {
        #region Fields

        private const string DidlNamespace = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";

        private const string DcNamespace = "http://purl.org/dc/elements/1.1/";

        /// <summary>
        /// Milliseconds a single Browse request may take.
        /// </summary>
        private const int BrowseTimeout = 10000;

        private readonly Uri _ControlUrl;

        private readonly string _ServiceType;

        private readonly string _ObjectId;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a container.
        /// </summary>
        /// <param name="controlUrl">The absolute control URL of the ContentDirectory service.</param>
        /// <param name="serviceType">The service type, e.g. urn:schemas-upnp-org:service:ContentDirectory:1.</param>
        /// <param name="objectId">The container's object ID ("0" for the root).</param>
        /// <param name="title">The container's title.</param>
        public MediaContainer(Uri controlUrl, string serviceType, string objectId, string title)
        {
            _ControlUrl = controlUrl;
            _ServiceType = serviceType;
            _ObjectId = objectId;
            Title = title;
        }

        #endregion

        #region ITreeNode

        public string Title { get; private set; }

        public List<ITreeNode> Subdirectories
        {
            get
            {
                List<ITreeNode> result = new List<ITreeNode>();
                foreach (XmlElement container in Browse("container"))
                {
                    result.Add(new MediaContainer(_ControlUrl, _ServiceType, container.GetAttribute("id"), GetText(container, DcNamespace, "title")));
                }
                return result;
            }
        }

        public List<MediaItem> MediaItems
        {
            get
            {
                List<MediaItem> result = new List<MediaItem>();
                foreach (XmlElement item in Browse("item"))
                {
                    result.Add(new MediaItem(GetText(item, DcNamespace, "title"), GetText(item, DidlNamespace, "res")));
                }
                return result;
            }
        }

        #endregion

        #region Browse

        /// <summary>
        /// Browses the direct children of this container, page by page, and returns the DIDL-Lite
        /// elements of the given kind ("container" or "item").
        /// </summary>
        private List<XmlElement> Browse(string kind)
        {
            List<XmlElement> result = new List<XmlElement>();
            int startingIndex = 0;
            while (true)
            {
                XmlDocument response = PostBrowse(startingIndex);
                string didl = GetText(response.DocumentElement, null, "Result");
                int numberReturned = ParseCount(GetText(response.DocumentElement, null, "NumberReturned"));
                int totalMatches = ParseCount(GetText(response.DocumentElement, null, "TotalMatches"));

                if (!string.IsNullOrEmpty(didl))
                {
                    XmlDocument didlDocument = new XmlDocument();
                    didlDocument.LoadXml(didl);
                    foreach (XmlElement element in didlDocument.GetElementsByTagName(kind, DidlNamespace))
                    {
                        result.Add(element);
                    }
                }

                startingIndex += numberReturned;
                if (numberReturned <= 0 || startingIndex >= totalMatches)
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// Sends one SOAP Browse (BrowseDirectChildren) request and returns the response envelope.
        /// </summary>
        private XmlDocument PostBrowse(int startingIndex)
        {
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                "<s:Body><u:Browse xmlns:u=\"" + SecurityElement.Escape(_ServiceType) + "\">" +
                "<ObjectID>" + SecurityElement.Escape(_ObjectId) + "</ObjectID>" +
                "<BrowseFlag>BrowseDirectChildren</BrowseFlag><Filter>*</Filter>" +
                "<StartingIndex>" + startingIndex + "</StartingIndex><RequestedCount>0</RequestedCount>" +
                "<SortCriteria></SortCriteria></u:Browse></s:Body></s:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(body);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_ControlUrl);
            request.Method = "POST";
            request.Timeout = BrowseTimeout;
            request.ContentType = "text/xml; charset=\"utf-8\"";
            request.Headers.Add("SOAPACTION", "\"" + _ServiceType + "#Browse\"");
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            XmlDocument response = new XmlDocument();
            using (WebResponse webResponse = request.GetResponse())
            using (Stream stream = webResponse.GetResponseStream())
            {
                response.Load(stream);
            }
            return response;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The trimmed text of the first descendant with this local name (in this namespace, or in
        /// any namespace when it is null), or null.
        /// </summary>
        private static string GetText(XmlElement parent, string namespaceUri, string localName)
        {
            XmlNodeList nodes = parent.GetElementsByTagName(localName, namespaceUri ?? "*");
            return nodes.Count == 0 ? null : nodes[0].InnerText.Trim();
        }

        private static int ParseCount(string text)
        {
            int count;
            return int.TryParse(text, out count) ? count : 0;
        }

        #endregion
    }
}
