using System.Collections.Generic;
using System.IO;
using TelroRel;
using WDNetAnalyzer.DeviceTests;
using Xunit;
using Runner = WDNetAnalyzer.DeviceTests.Tests;

namespace Tests.Dlna
{
    /// <summary>
    /// Runs the program's StreamDlnaVideoTest as Tests does (RunPrerequisites starts the media
    /// server search, Execute looks the server up and polls its content tree) against a
    /// FakeMediaServer, with the Twonky layout Videos/Public and the Access layout Video/Public.
    /// Playback needs WPF's MediaPlayer, which mono lacks, so a run that finds the video fails
    /// only there.
    /// </summary>
    public class StreamDlnaVideoTests
    {
        const string Title = "Sample Video";

        ITestFailure _failure;

        static string PathTried
        {
            get { return ((StreamDlnaVideoTest)Runner.StreamDlnaVideoTest).Path; }
        }

        TestInformation Run(string titleOrIpAddress)
        {
            ITest test = Runner.StreamDlnaVideoTest;
            test.IsEnabled = true;
            Runner runner = new Runner(new List<ITest> { test });
            TestInformation info = (TestInformation)runner.TestInformation;
            info.IpAddress = titleOrIpAddress;
            info.TwonkyDlnaFolder1 = "Videos";
            info.TwonkyDlnaFolder2 = "Public";
            info.AccessDlnaFolder1 = "Video";
            info.AccessDlnaFolder2 = "Public";
            info.SampleVideoTitle = Title;
            info.MediaServerFinderTimeout = 10000;
            info.MediaServerIndexerTimeout = 2;
            info.Logger = new Logger(LogType.NULL);
            runner.TestFailedEvent += failure => _failure = failure;
            runner.RunPrerequisites();
            runner.Execute();
            return info;
        }

        /// <summary>
        /// Server, folders and item were found and the play URI was absolute: the run failed in
        /// PlaySampleVideoUri, where mono cannot load PresentationCore.
        /// </summary>
        void AssertFailedAtPlayback()
        {
            FileNotFoundException exception = Assert.IsType<FileNotFoundException>(_failure.Exception);
            Assert.StartsWith("PresentationCore", exception.FileName);
        }

        [Fact]
        public void FindsServerByIpAndVideoIndexedAfterSearchInTwonkyLayout()
        {
            using (FakeMediaServer server = new FakeMediaServer("Fake NAS"))
            {
                // Fires once the search has returned, before Execute polls the tree.
                StreamDlnaVideoTest.GetMediaServersDelegate indexed = () => server.Add("Videos", "Public", Title);
                StreamDlnaVideoTest.GetMediaServersEvent += indexed;
                TestInformation info;
                try
                {
                    info = Run("127.0.0.14");
                }
                finally
                {
                    StreamDlnaVideoTest.GetMediaServersEvent -= indexed;
                }
                Assert.Equal("Fake NAS", info.ResultsSummary.StreamDlnaVideo.MediaServer.Title);
                Assert.Equal(@"[127.0.0.14]\Videos\Public\Sample Video", PathTried);
                AssertFailedAtPlayback();
            }
        }

        [Fact]
        public void FallsBackToAccessLayoutAndFindsServerByTitle()
        {
            using (FakeMediaServer server = new FakeMediaServer("Fake NAS"))
            {
                server.Add("Videos", "Public", "Other Video");
                server.Add("Video", "Public", Title);
                TestInformation info = Run("fake nas");
                Assert.Equal("127.0.0.14", info.ResultsSummary.StreamDlnaVideo.MediaServer.IpAddress);
                Assert.Equal(@"[fake nas]\Video\Public\Sample Video", PathTried);
                AssertFailedAtPlayback();
            }
        }

        [Fact]
        public void FailsWhenNeitherLayoutHoldsTheVideo()
        {
            using (FakeMediaServer server = new FakeMediaServer("Fake NAS"))
            {
                server.Add("Videos", "Public", "Other Video");
                Run("127.0.0.14");
                Assert.Equal("DLNA playback test failed.", _failure.Exception.Message);
                Assert.Equal(@"[127.0.0.14]\Video\Public\Sample Video", PathTried);
            }
        }

        [Fact]
        public void FailsWhenNoServerHasTheIpOrTitle()
        {
            using (new FakeMediaServer("Fake NAS"))
            {
                Run("127.0.0.15");
                Assert.Equal("Failed to find matching media server, looking for: 127.0.0.15", _failure.Exception.Message);
            }
        }
    }
}
