/*
 * Feeds MapShareTest scripted mapping answers to pin down which codes end the run, which retry the
 * same letter as another user, and which move on to the next letter. It also runs the enumerate,
 * copy and cleanup jobs against a missing folder, a corrupted read and failing deletes.
 * ScriptedMapShareTest only logs each mapping call and decides which drive roots exist. The other
 * doubles each override one file operation of the real job. Each test reads the outcome from the
 * TestInformation that MakeInformation fills and keeps in Info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using WDNetAnalyzer.DeviceTests;
using Xunit;
using Codes = WDUtilities.NetworkAPI.ErrorCodes;

namespace Tests.Shares
{
    /// <summary>
    /// MapShareTest's retry rules and the share jobs' failure paths.
    /// </summary>
    public class ShareFailureTests : ShareFolders
    {
        #region MapShareTest retry rules

        [Fact]
        public void BadNetworkPathAbortsWithoutTryingAnotherLetter()
        {
            ScriptedMapShareTest test = new ScriptedMapShareTest(Codes.ERROR_BAD_NETPATH);

            Exception ex = Assert.Throws<Exception>(() => test.Execute(MakeInformation()));

            Assert.Contains("ERROR_BAD_NETPATH", ex.Message);
            // One attempt only: a bad network path is not retried, neither on Z: nor on Y:.
            Assert.Equal(new[] { "Z:" }, test.Attempts);
            Assert.False(Info.ShareWasMapped);
        }

        [Fact]
        public void DriveInUseMovesToTheNextFreeLetter()
        {
            ScriptedMapShareTest test = new ScriptedMapShareTest(Codes.ERROR_DEVICE_ALREADY_REMEMBERED, Codes.NO_ERROR);
            // Z: already has a root, so the first attempt goes to Y:. Its in-use answer then moves
            // the next attempt on to X:.
            test.Roots.Add("Z:\\");

            test.Execute(MakeInformation());

            Assert.Equal(new[] { "Y:", "X:" }, test.Attempts);
            Assert.Equal("X:", Info.ResultsSummary.MapShare.MappedDrive);
            Assert.True(Info.ResultsSummary.MapShare.Passed);
        }

        [Fact]
        public void UnknownCodeRetriesAsNobodyOnTheSameLetterThenMovesOn()
        {
            ScriptedMapShareTest test = new ScriptedMapShareTest(
                Codes.ERROR_ACCESS_DENIED, Codes.ERROR_ACCESS_DENIED, Codes.ERROR_EXTENDED_ERROR, Codes.NO_ERROR);

            test.Execute(MakeInformation());

            // Trace: Z: is denied, and Z: as "nobody" with an empty password is denied too. Then
            // Y: gets ERROR_EXTENDED_ERROR, and Y: as "nobody" succeeds. "/0" is the password's
            // length.
            Assert.Equal(new[] { "Z:", "Z: nobody/0", "Y:", "Y: nobody/0" }, test.Attempts);
            Assert.Equal("Y:", Info.MappedDrive);
            Assert.True(Info.ShareWasMapped);
        }

        [Fact]
        public void GivesUpAfterFiveAttempts()
        {
            Codes inUse = Codes.ERROR_SESSION_CREDENTIAL_CONFLICT;
            // Six answers, but at most five attempts, Z: down to V:, so the sixth answer is never
            // used.
            ScriptedMapShareTest test = new ScriptedMapShareTest(inUse, inUse, inUse, inUse, inUse, inUse);

            Exception ex = Assert.Throws<Exception>(() => test.Execute(MakeInformation()));

            Assert.Contains("Tried 5 times", ex.Message);
            Assert.Equal(new[] { "Z:", "Y:", "X:", "W:", "V:" }, test.Attempts);
            Assert.False(Info.ResultsSummary.MapShare.Passed);
        }

        [Fact]
        public void MappedDriveWhoseRootCannotBeOpenedFails()
        {
            // The mapping reports success, but Z:\ is never added to Roots, so the mapped root
            // looks missing.
            ScriptedMapShareTest test = new ScriptedMapShareTest(Codes.NO_ERROR) { RootOpens = false };

            Exception ex = Assert.Throws<Exception>(() => test.Execute(MakeInformation()));

            Assert.Contains("Z:\\ is not accessible", ex.Message);
            Assert.False(Info.ResultsSummary.MapShare.Passed);
        }

        #endregion

        #region Share job failures

        [Fact]
        public void EnumerateSharesFailsForAServerWithoutShares()
        {
            TestInformation information = MakeInformation();
            information.IpAddress = "127.0.0.5";

            Exception ex = Assert.Throws<Exception>(() => new EnumerateSharesTest().Execute(information));

            Assert.Contains("error = ERROR_BAD_NETPATH", ex.Message);
            Assert.False(information.ResultsSummary.EnumerateShares.Passed);
        }

        [Fact]
        public void FileCopyFailsWhenTheShareCannotBeReachedOrMapped()
        {
            TestInformation information = MakeInformation();
            // Points at a folder that is never created, so mapping the share fails.
            information.PublicShareDirectory = Path.Combine(ServerFolder, "Missing");

            Exception ex = Assert.Throws<Exception>(() => new FileCopyTest().Execute(information));

            Assert.Contains("Could not map public share", ex.Message);
            Assert.Contains("ERROR_BAD_NETPATH", ex.Message);
            Assert.Null(information.DestinationFilepath);
        }

        [Fact]
        public void FileCopyFailsWhenTheCopyDiffersFromTheSample()
        {
            TestInformation information = MakeInformation();

            Exception ex = Assert.Throws<Exception>(() => new CorruptingFileCopyTest().Execute(information));

            Assert.Contains("File copying to share test failed. File compare", ex.Message);
            Assert.False(information.ResultsSummary.FileCopy.ToDetails.Compared);
            // Once the compare fails, the copy back to the client is not made.
            Assert.Null(information.DestinationFilepath2);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CleanupLogsAFailedDeleteAndStillRemovesTheDrive(bool locked)
        {
            TestInformation information = MakeInformation();
            // Maps the drive and makes both copies first, so cleanup has two files to delete and a
            // drive to remove.
            new MapShareTest().Execute(information);
            new FileCopyTest().Execute(information);
            StubbornCleanup cleanup = new StubbornCleanup { Locked = locked };

            cleanup.Execute(information);

            // One error per copy that could not be deleted, whether the delete threw or quietly
            // left the file in place.
            Assert.Equal(2, cleanup.Errors.Count);
            Assert.All(cleanup.Errors, error => Assert.StartsWith("Failed: cannot delete", error));
            Assert.True(Directory.Exists(PublicFolder));
            // The drive is removed even after the failed deletes.
            Assert.False(Directory.Exists(information.MappedDrive + "\\"));
        }

        #endregion

        #region Test doubles

        /// <summary>
        /// MapShareTest answering the given codes in turn. Records each attempt as "drive" or
        /// "drive user/password length"; Roots are the drive roots that exist.
        /// </summary>
        private class ScriptedMapShareTest : MapShareTest
        {
            /// <summary>
            /// Used in order. Dequeue throws InvalidOperationException if there are more attempts
            /// than scripted answers.
            /// </summary>
            private readonly Queue<Codes> _Answers;

            public ScriptedMapShareTest(params Codes[] answers)
            {
                _Answers = new Queue<Codes>(answers);
            }

            public List<string> Attempts { get; } = new List<string>();

            public HashSet<string> Roots { get; } = new HashSet<string>();

            public bool RootOpens { get; set; } = true;

            protected override Codes MapNetworkDrive(string UncPath, string drive, string user = null, SecureString password = null)
            {
                // Example: drive "Z:" with user "nobody" and an empty password is logged as "Z:
                // nobody/0".
                Attempts.Add(user == null ? drive : drive + " " + user + "/" + password.Length);
                Codes answer = _Answers.Dequeue();
                // Only a success with RootOpens set makes the drive's root exist for
                // DirectoryExists.
                if (answer == Codes.NO_ERROR && RootOpens)
                {
                    Roots.Add(drive + "\\");
                }
                return answer;
            }

            protected override DriveInfo[] GetDrives()
            {
                // No drives are reported, so a drive root exists only if it is in Roots.
                return new DriveInfo[0];
            }

            protected override bool DirectoryExists(string directoryPath)
            {
                return Roots.Contains(directoryPath);
            }
        }

        /// <summary>
        /// FileCopyTest that reads the copy on the share back with its first byte changed.
        /// </summary>
        private class CorruptingFileCopyTest : FileCopyTest
        {
            protected override byte[] FileReadAllBytes(string filename)
            {
                byte[] content = base.FileReadAllBytes(filename);
                if (filename == TestInformation.DestinationFilepath)
                {
                    // Turns the sample's first byte from 0 into 1, only when reading the copy on
                    // the share, so the compare fails.
                    content[0]++;
                }
                return content;
            }
        }

        /// <summary>
        /// Cleanup whose deletes leave the files in place, or throw as for a locked file, keeping
        /// the errors it logs.
        /// </summary>
        private class StubbornCleanup : ShareJobTests.RecordingCleanup
        {
            public bool Locked { get; set; }

            protected override void FileDelete(string filePath)
            {
                // When Locked is false the delete does nothing, so the file stays. Either way the
                // delete fails, and cleanup logs an error.
                if (Locked)
                {
                    throw new IOException("The file is in use");
                }
            }
        }

        #endregion
    }
}
