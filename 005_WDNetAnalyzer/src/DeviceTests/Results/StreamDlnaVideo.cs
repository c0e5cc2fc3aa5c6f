/*
 * DLNA playback outcome; MediaServer is pre-created so the test can set the title and IP address
 * of the server it matched.
 */
namespace WDNetAnalyzer.DeviceTests.Results
{
    public class StreamDlnaVideo
    {
        public StreamDlnaVideo()
        {
            MediaServer = new Server();
        }
        public bool Passed { get; set; }

        public Server MediaServer { get; set; }

        public class Server
        {
            public string Title { get; set; }
            public string IpAddress { get; set; }
        }
    }
}
