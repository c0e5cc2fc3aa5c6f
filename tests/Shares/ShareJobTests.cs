/*
 * Runs each share job through the program's test runner, built by MakeRunner, against the folders
 * ShareFolders creates. It then checks the results summary, the files on both sides, and that the
 * runner reported no failures. The cleanup test runs MapShareTest and FileCopyTest first in the
 * same runner, so cleanup finds their drive and their copies.
 */
using System.Collections.Generic;
using System.IO;
using WDNetAnalyzer.DeviceTests;
using Xunit;

namespace Tests.Shares
{
    /// <summary>
    /// The share jobs run by the program's test runner through NetworkAPI against a folder that
    /// stands in for the device's Public share.
    /// </summary>
    public class ShareJobTests : ShareFolders
    {
        [Fact]
        public void EnumerateSharesListsTheDeviceShares()
        {
            // A second folder under the server folder becomes a second share. The shares are
            // expected in this order.
            Directory.CreateDirectory(Path.Combine(ServerFolder, "SmartWare"));

            MakeRunner(new EnumerateSharesTest()).Execute();

            Assert.Empty(Failures);
            Assert.True(Info.ResultsSummary.EnumerateShares.Passed);
            Assert.Equal(new[] { "Public", "SmartWare" }, Info.ResultsSummary.EnumerateShares.Shares);
        }

        [Fact]
        public void MapShareMapsTheHighestFreeDriveToTheShare()
        {
            // A file placed in Public must show up through the mapped drive, which proves the
            // drive points at that folder.
            File.WriteAllText(Path.Combine(PublicFolder, "on-share.txt"), "x");

            MakeRunner(new MapShareTest()).Execute();

            Assert.Empty(Failures);
            Assert.True(Info.ResultsSummary.MapShare.Passed);
            // At the start no drive roots exist, so the highest letter, Z:, is taken.
            Assert.Equal("Z:", Info.ResultsSummary.MapShare.MappedDrive);
            Assert.True(File.Exists(Path.Combine(Info.MappedDrive + "\\", "on-share.txt")));
        }

        [Fact]
        public void FileCopyCopiesTheSampleToTheShareAndBack()
        {
            MakeRunner(new FileCopyTest()).Execute();

            Assert.Empty(Failures);
            // DestinationFilepath is the copy on the share. DestinationFilepath2 is the copy read
            // back into the client folder, which is the current directory.
            Assert.Equal(PublicFolder, Path.GetDirectoryName(Info.DestinationFilepath));
            Assert.Equal(SampleBytes, File.ReadAllBytes(Info.DestinationFilepath));
            Assert.Equal(ClientFolder, Path.GetDirectoryName(Info.DestinationFilepath2));
            Assert.Equal(SampleBytes, File.ReadAllBytes(Info.DestinationFilepath2));
            Assert.True(Info.ResultsSummary.FileCopy.FromDetails.Compared);
        }

        [Fact]
        public void CleanupDeletesTheCopiesAndRemovesTheDrive()
        {
            RecordingCleanup cleanup = new RecordingCleanup();

            MakeRunner(new MapShareTest(), new FileCopyTest(), cleanup).Execute();

            Assert.Empty(Failures);
            Assert.Empty(cleanup.Errors);
            Assert.False(File.Exists(Info.DestinationFilepath));
            Assert.False(File.Exists(Info.DestinationFilepath2));
            Assert.False(Directory.Exists(Info.MappedDrive + "\\"));
            // Cleanup deletes only the copies, not the sample they were made from.
            Assert.True(File.Exists(SampleFile));
        }

        /// <summary>
        /// Cleanup that keeps the errors it logs, since it logs them instead of throwing.
        /// </summary>
        internal class RecordingCleanup : Cleanup
        {
            public List<string> Errors { get; } = new List<string>();

            protected override void LogError(string message)
            {
                Errors.Add(message);
            }
        }
    }
}
