using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DLNAInterface;
using System.Windows;
using System.Windows.Media;
using WDNetAnalyzer.DeviceTests.Results;

namespace WDNetAnalyzer.DeviceTests
{
    /// <summary>
    /// Finds the device's media server and plays a sample video from it. Server discovery starts
    /// early in RunPrerequisite.
    /// </summary>
    public class StreamDlnaVideoTest : BaseTest
    {
        public delegate void GetMediaServersDelegate();
        /// <summary>
        /// This static event fires on the discovery task's thread, not on the UI thread.
        /// </summary>
        public static event GetMediaServersDelegate GetMediaServersEvent;

        public StreamDlnaVideoTest() { }
        public Task FindMediaServersTask { get; protected set; }
        public string Path { get; set; }

        public override void Execute(ITestInformation testInformation)
        {
            this.TestInformation = testInformation as TestInformation;

            this.TestInformation.ResultsSummary.StreamDlnaVideo = new WDNetAnalyzer.DeviceTests.Results.StreamDlnaVideo();

            MediaServer mediaServer = GetMediaServer(this.TestInformation.IpAddress);
            if (mediaServer == null)
            {
                string errorMessage = "Failed to find matching media server, looking for: " + this.TestInformation.IpAddress;
                LogErrorAndThrow(errorMessage);
            }

            if (mediaServer != null)
            {
                // Record keeping for log file and warning message
                this.TestInformation.ResultsSummary.StreamDlnaVideo.MediaServer.Title = ((ITreeNode)mediaServer).Title;
                this.TestInformation.ResultsSummary.StreamDlnaVideo.MediaServer.IpAddress = mediaServer.IpAddress;

                string message = string.Format("Found matching media server device: {0} ({1})", ((ITreeNode)mediaServer).Title, mediaServer.IpAddress);
                LogInformation(message);

                // Play a sample media file - throws but does not do much error checking
                bool played = PlaySampleMediaFile(mediaServer);
                if (played) 
                {
                    LogInformation("DLNA playback test passed.");
                    this.TestInformation.ResultsSummary.StreamDlnaVideo.Passed = true;
                }
                else
                {
                    LogErrorAndThrow("DLNA playback test failed.");
                }
            }
        }

        /// <summary>
        /// Must run before Execute, because GetMediaServer waits on FindMediaServersTask.
        /// </summary>
        public override void RunPrerequisite(ITestInformation testInformation)
        {
            FindMediaServersTask = Task.Factory.StartNew(() => FindMediaServers());
        }

        protected List<MediaServer> MediaServers { get; set; }

        /// <summary>
        /// Tries the first folder layout, then falls back to the second one. Returns false if
        /// neither yields a playable URI or the playback stops before its end.
        /// </summary>
        protected bool PlaySampleMediaFile(MediaServer mediaServer)
        {
            // Attempt Twonky Media Server layout
            Uri uri = GetMediaFileUri(mediaServer, this.TestInformation.TwonkyDlnaFolder1, this.TestInformation.TwonkyDlnaFolder2, "Twonky");
            if (uri == null)
            {
                // Fallback to Access Media Server layout
                uri = GetMediaFileUri(mediaServer, this.TestInformation.AccessDlnaFolder1, this.TestInformation.AccessDlnaFolder2, "Access");
                if (uri == null)
                {
                    return false;
                }
            }

            LogInformation("Testing DLNA playback of " + this.TestInformation.DestinationFilename);

            string message = string.Format("Path={0}", Path);
            LogInformation(message);

            LogInformation("URI=" + uri.OriginalString);

            bool played = PlaySampleVideoUri(uri);

            return played;
        }

        /// <summary>
        /// Polls the server's content tree about once a second, up to MediaServerIndexerTimeout
        /// times, while the server indexes the video.
        /// </summary>
        protected Uri GetMediaFileUri(MediaServer mediaServer, string dlnaFolder1, string dlnaFolder2, string mediaServerType)
        {
            // Path is set before searching, so log lines show the last layout tried even if it
            // fails.
            Path = string.Format("[{0}]\\{1}\\{2}\\{3}", this.TestInformation.IpAddress, dlnaFolder1, dlnaFolder2, this.TestInformation.SampleVideoTitle);

            for (int count = 0; count < this.TestInformation.MediaServerIndexerTimeout; count++)
            {
                // first folder depth would typically be Music/Photos/Videos
                ITreeNode directory1 = FindSubdirectory(mediaServer.ContentDirectory, dlnaFolder1);
                if (directory1 != null)
                {
                    // second folder depth would typically be our Public share
                    ITreeNode directory2 = FindSubdirectory(directory1, dlnaFolder2);
                    if (directory2 != null)
                    {
                        // Do we have our video file here?
                        MediaItem mediaItem = directory2.MediaItems.Find(item => string.Compare(item.Title, this.TestInformation.SampleVideoTitle, true) == 0) as MediaItem;
                        if (mediaItem != null)
                        {
                            Uri uri = null;
                            string uriString = GetPlayUri(mediaItem);
                            // A play URI that is not absolute counts as not found, and polling
                            // continues.
                            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
                            {
                                return uri;
                            }
                        }
                    }
                }
                Thread.Sleep(1000);
            }
            
            string message = string.Format("Could not find DLNA URI to sample video file. Looked in {0} Media Server path: {1}", mediaServerType, Path);
            LogWarning(message);
            return null;
        }

        /// <summary>
        /// Given a titleOrIpAddress, either looks up media server by IpAddress or a case-insensitive Title
        /// Waits a fixed amount of time for search to complete
        /// </summary>
        /// <param name="titleOrIpAddress"></param>
        /// <returns></returns>
        protected MediaServer GetMediaServer(string TitleOrIpAddress)
        {
            // Wait for enumeration to complete
            bool completed = FindMediaServersTask.Wait(this.TestInformation.MediaServerFinderTimeout);
            if (!completed)
            {
                LogErrorAndThrow("Timed out waiting for media server search");
            }

            // The search logged its error and left no list when it threw.
            if (MediaServers == null)
            {
                LogErrorAndThrow("Media server search failed");
            }

            // Either match by IP address or by title
            MediaServer result = MediaServers.Find(m => m.IpAddress == TitleOrIpAddress || 
                string.Compare(((ITreeNode)m).Title, TitleOrIpAddress, true) == 0);

            return result;
        }

        protected ITreeNode FindSubdirectory(ITreeNode parentDirectory, string subdirectoryTitle)
        {
            ITreeNode result = parentDirectory.Subdirectories.Find(directory => string.Compare(directory.Title, subdirectoryTitle, true) == 0);
            return result;
        }

        /// <summary>
        /// Finds and stores media servers found using the most recent search
        /// Previously we would search when a test was run, but using TaskFactory and an Initialize step, we can 
        /// run the initial fast tests while searching for media servers in parallel. This way tests can proceed
        /// as search completes, before, if needed, this method uses Task.Wait to block, but give the search a chance
        /// to complete.
        /// </summary>
        protected void FindMediaServers()
        {
            try
            {
                MediaServers = GetMediaServers();

                // If anyone is interested, they can now inspect the results
                if (GetMediaServersEvent != null)
                {
                    GetMediaServersEvent();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("StreamDlnaVideoTest", "Exception enumerating Media Servers", e);
            }
        }

        protected virtual List<MediaServer> GetMediaServers()
        {
            return MediaServer.EnumerateAll();
        }

        protected virtual string GetPlayUri(MediaItem mediaItem)
        {
            return mediaItem.PlayURI;
        }

        /// <summary>
        /// Attempts to play media
        /// Throws errors -- play failed?, wrapped around in Test Runner
        /// </summary>
        /// <param name="uri"></param>
        protected virtual bool PlaySampleVideoUri(Uri uri)
        {
            MediaPlayer mediaPlayer = new MediaPlayer();

            // Remember original value and set volume to 0 for testing
            double volume = mediaPlayer.Volume;

            try
            {
                mediaPlayer.Volume = 0;
                mediaPlayer.Open(uri);

                Duration duration = new Duration(TimeSpan.Zero);
                // 50 checks 100 ms apart give the media up to about 5 seconds to report its
                // length.
                int attempts = 50;

                // Wait a limited time for the media to report its length
                for (int count = 0; count < attempts && !mediaPlayer.NaturalDuration.HasTimeSpan; count++)
                {
                    Thread.Sleep(100);
                }

                if (mediaPlayer.NaturalDuration.HasTimeSpan)
                {
                    duration = mediaPlayer.NaturalDuration;
                    mediaPlayer.Play();

                    // Wait for length of sample video to complete, plus as long as the wait for its
                    // length; a stream that stalls or stops before its end fails the playback.
                    DateTime playTimeout = DateTime.Now + duration.TimeSpan + TimeSpan.FromMilliseconds(attempts * 100);
                    do
                    {
                        Thread.Sleep(100);
                    } while (mediaPlayer.Position < duration.TimeSpan && DateTime.Now < playTimeout);

                    if (mediaPlayer.Position < duration.TimeSpan)
                    {
                        return false;
                    }
                }
                else
                {
                    // TimeSpan unknown, play briefly
                    mediaPlayer.Play();
                    Thread.Sleep(2000);
                }
            }
            finally
            {
                // The original volume is restored and the player closed in finally, even if
                // playback throws.
                mediaPlayer.Volume = volume;
                mediaPlayer.Close();
            }
            return true;
        }
    }
}
