/*
 * Maps the NAS public share to a free local drive letter and confirms the drive root can be
 * reached, recording the outcome in ResultsSummary.MapShare. Execute walks drive letters downward
 * from Z through GetFreeDrive and tries each letter with the current user's credentials. When the
 * error is unclassified, it retries the same letter as "nobody" with an empty password.
 * AttemptToMapNetworkDrive turns the network error code into one of four outcomes that decide
 * whether the loop stops, throws or moves on. The OS calls sit behind virtual methods, and the
 * chosen letter is left in TestInformation.MappedDrive and ShareWasMapped.
 */
using System;
using System.Linq;
using System.IO;
using System.Security;
using WDNetAnalyzer.DeviceTests.Results;

namespace WDNetAnalyzer.DeviceTests
{
    public class MapShareTest : BaseTest
    {
        public override void Execute(ITestInformation testInformation)
        {
            // The argument must be a TestInformation: the as-cast yields null for any other type,
            // and the next line then throws NullReferenceException.
            this.TestInformation = testInformation as TestInformation;
            this.TestInformation.ResultsSummary.MapShare = new WDNetAnalyzer.DeviceTests.Results.MapShare();
            this.TestInformation.ResultsSummary.MapShare.ShareFolder = this.TestInformation.PublicShareDirectory;

            char driveLetter = 'Z';
            // Cleared first so the loop runs even if an earlier run left it true.
            TestInformation.ShareWasMapped = false;

            // Tracks the number of times we've tried to map a drive - bail out after a finite number
            int mapAttemptCount = 0;

            while (!TestInformation.ShareWasMapped)
            {
                // Returns a form like "X:" for the highest free letter at or below driveLetter, or
                // null once no letter down to A is free.
                TestInformation.MappedDrive = GetFreeDrive(driveLetter);
                if (string.IsNullOrEmpty(TestInformation.MappedDrive))
                {
                    LogWarning("Skipping map public share test: no free drive letter available");
                    return;
                }

                driveLetter = TestInformation.MappedDrive[0];
                // The next search starts one letter below the one just picked. Example: if Z and Y
                // are taken, the first pass picks "X:" and the next search starts at W. After A is
                // picked the start becomes '@', GetFreeDrive's loop does not run, and the test is
                // skipped.
                driveLetter--;

                mapAttemptCount++;

                // Counted after a letter is found, so at most five passes attempt a mapping; on
                // the sixth pass the count is 6 and LogErrorAndThrow is reached.
                if (mapAttemptCount > 5)
                {
                    string errorMessage = string.Format("Could not map {0}. Tried 5 times and gave up.",
                        testInformation.PublicShareDirectory);
                    LogErrorAndThrow(errorMessage);
                }

                // Try to map with various username/password combinations

                string message = "";
                WDUtilities.NetworkAPI.ErrorCodes result;

                // Null username and password request a mapping with the current user's
                // credentials.
                AttemptedMapResult mapResult = AttemptToMapNetworkDrive(testInformation.PublicShareDirectory, TestInformation.MappedDrive, null, null, out result);

                if (mapResult == AttemptedMapResult.Succeeded)
                {
                    TestInformation.ShareWasMapped = true;

                    message = "Mapped drive letter " + this.TestInformation.MappedDrive + " to " + testInformation.PublicShareDirectory;
                    LogInformation(message);
                }
                else if (mapResult == AttemptedMapResult.FailedAndAbort)
                {
                    message = "Could not map drive letter " + this.TestInformation.MappedDrive + " to " + testInformation.PublicShareDirectory + ", returned " + result;
                    LogErrorAndThrow(message);
                }
                else if (mapResult == AttemptedMapResult.FailedAndTryNextDriveLetter)
                {
                    message = "Could not map drive letter " + this.TestInformation.MappedDrive + "because it is being used, returned " + result.ToString() +
                        ". Will try next drive letter.";
                    LogWarning(message);
                }
                else if (mapResult == AttemptedMapResult.FailedAndUnknown)
                {
                    message = "Could not map drive letter " + this.TestInformation.MappedDrive + " to " + testInformation.PublicShareDirectory +
                            " with current user's credentials, returned " + result.ToString() + ". Will now try nobody username.";
                    LogWarning(message);

                    // An empty SecureString is the password for the "nobody" retry.
                    var password = new SecureString();

                    mapResult = AttemptToMapNetworkDrive(testInformation.PublicShareDirectory, TestInformation.MappedDrive, "nobody", password, out result);
                    if (mapResult == AttemptedMapResult.Succeeded)
                    {
                        TestInformation.ShareWasMapped = true;

                        message = "Mapped drive letter " + this.TestInformation.MappedDrive + " to " + testInformation.PublicShareDirectory;
                        LogInformation(message);
                    }
                    else
                    {
                        // Any failure of the retry, including a bad network path, just moves on to
                        // the next letter.
                        message = "Could not map drive letter " + this.TestInformation.MappedDrive + " to " + testInformation.PublicShareDirectory +
                            ", returned " + result.ToString() + ". Will try next drive letter.";
                        LogWarning(message);
                    }
                }
            }

            // Verify mapped drive

            string mappedPath = TestInformation.MappedDrive + "\\";
            // A successful mapping call is not enough: the root of the new drive, for example
            // "X:\", must also exist as a directory.
            if (!DirectoryExists(mappedPath))
            {
                string errorMessage = string.Format("Map public share test failed. Folder {0} is not accessible.", mappedPath);
                LogErrorAndThrow(errorMessage);
            }

            // {1} appears twice, giving text such as "... to X: and folder X:\ is accessible".
            string successMessage = string.Format("Map public share succeeded. Mapped {0} to {1} and folder {1}\\ is accessible", 
                testInformation.PublicShareDirectory, TestInformation.MappedDrive);
            LogInformation(successMessage);
            TestInformation.ResultsSummary.MapShare.Passed = true;
            TestInformation.ResultsSummary.MapShare.MappedDrive = TestInformation.MappedDrive;
        }

        /// <summary>
        /// Walks down from startDrive to A and returns the first letter, as "X:", that DriveInfo
        /// does not list and whose root is not an existing directory. Returns null if no letter
        /// qualifies or startDrive is below A.
        /// </summary>
        protected string GetFreeDrive(char startDrive)
        {
            string mappedDrive = null;

            DriveInfo[] drives = GetDrives();
            var driveNames = from drive in drives select drive.Name;

            // Loop backwards from the start drive
            for (char driveLetter = startDrive; driveLetter >= 'A'; driveLetter--)
            {
                // Formatted as "X:\" to match DriveInfo.Name, e.g. "C:\".
                string driveName = string.Format("{0}:\\", driveLetter);

                // Is drive taken in our search list
                if (driveNames.Contains(driveName)) continue;

                // Does drive have a folder, is something there (network drive, flash drive)
                if (DirectoryExists(driveName)) continue;

                // Finally good drive to use
                mappedDrive = driveLetter + ":";
                break;
            }

            return mappedDrive;
        }

        protected enum AttemptedMapResult
        {
            Succeeded,
            FailedAndAbort,
            FailedAndTryNextDriveLetter,
            FailedAndUnknown
        };

        /// <summary>
        /// Performs one mapping call and classifies its error code for the loop in Execute; the raw
        /// code is also returned through result for the log messages.
        /// </summary>
        protected AttemptedMapResult AttemptToMapNetworkDrive(string networkPath, string driveLetter, string username, 
            SecureString password, out WDUtilities.NetworkAPI.ErrorCodes result)
        {
            result = MapNetworkDrive(networkPath, driveLetter, username, password);

            switch (result)
            {
                case WDUtilities.NetworkAPI.ErrorCodes.NO_ERROR:
                    // Mapped drive correctly, done!
                    return AttemptedMapResult.Succeeded;

                case WDUtilities.NetworkAPI.ErrorCodes.ERROR_BAD_NETPATH:
                    // Network path not found, other drive letters will not help
                    return AttemptedMapResult.FailedAndAbort;

                case WDUtilities.NetworkAPI.ErrorCodes.ERROR_DEVICE_ALREADY_REMEMBERED:
                case WDUtilities.NetworkAPI.ErrorCodes.ERROR_SESSION_CREDENTIAL_CONFLICT:
                case WDUtilities.NetworkAPI.ErrorCodes.ERROR_DUPLICATE_SHARE:
                    // Drive letter or connection in use - try next drive letter
                    return AttemptedMapResult.FailedAndTryNextDriveLetter;

                // Any other code yields FailedAndUnknown, which makes Execute retry the same
                // letter as "nobody".
                default:
                    // Not going to handle remaining cases with more info, just skip out (who knows, maybe just this username)
                    return AttemptedMapResult.FailedAndUnknown;
            }
        }

        protected virtual WDUtilities.NetworkAPI.ErrorCodes MapNetworkDrive(string UncPath, string drive, string user = null, SecureString password = null)
        {
            return WDUtilities.NetworkAPI.MapNetworkDrive(UncPath, drive, user, password, false, false);
        }

        protected virtual DriveInfo[] GetDrives()
        {
            return DriveInfo.GetDrives();
        }

        protected virtual bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }
    }
}
