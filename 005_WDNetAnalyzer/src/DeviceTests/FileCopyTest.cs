/*
 * Checks that a file can be copied to the public share and back intact. It first confirms the
 * sample video exists and the share is reachable, mapping the share as user nobody with an empty
 * password if needed. It then copies the sample to the share under a random name, and copies that
 * copy back into the sample's own folder. Each leg checks that the destination exists and compares
 * it byte for byte with its source, recording the result in the to or from details; any failure
 * throws. Both destination paths are kept on TestInformation for Cleanup.
 */
using System;
using System.Linq;
using System.IO;
using WDUtilities;
using WDNetAnalyzer.DeviceTests.Results;

namespace WDNetAnalyzer.DeviceTests
{
  public class FileCopyTest : BaseTest
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;
      this.TestInformation.ResultsSummary.FileCopy = new Results.FileCopy();

      VerifySourceFileExists();
      EnsureAccessToPublicShare();

      string extension = Path.GetExtension(this.TestInformation.SampleVideoFilepath);
      // The random name keeps the sample's extension, so k3x9q2m1.abc becomes k3x9q2m1.mp4 for an
      // .mp4 sample.
      this.TestInformation.DestinationFilename = MakeRandomFilePath(extension);
      this.TestInformation.DestinationFilepath = Path.Combine(this.TestInformation.PublicShareDirectory, this.TestInformation.DestinationFilename);
      CopyFile(this.TestInformation.SampleVideoFilepath, this.TestInformation.DestinationFilepath, "to", this.TestInformation.ResultsSummary.FileCopy.ToDetails);

      string destinationFolder = Path.GetDirectoryName(this.TestInformation.SampleVideoFilepath);
      string filename = Path.GetFileName(this.TestInformation.DestinationFilepath);
      // Uses the same random name in the sample's folder, so the sample file itself is not the
      // copy target.
      this.TestInformation.DestinationFilepath2 = Path.Combine(destinationFolder, filename);
      CopyFile(this.TestInformation.DestinationFilepath, this.TestInformation.DestinationFilepath2, "from", this.TestInformation.ResultsSummary.FileCopy.FromDetails);
    }

    /// <summary>
    /// Order matters here: existence is checked before the byte comparison, which reads the
    /// destination file.
    /// </summary>
    protected void CopyFile(string sourcePath, string destinationPath, string direction, Results.FileCopy.Details details)
    {
      FileCopy(sourcePath, destinationPath);
      VerifyDestinationFileExists(sourcePath, destinationPath, direction, details);
      CompareFiles(sourcePath, destinationPath, direction, details);
    }

    protected string MakeRandomFilePath(string extension)
    {
      string preExtensionFilePath = GetRandomFilename();
      string filePath = Path.GetFileNameWithoutExtension(preExtensionFilePath) + extension;
      return filePath;
    }

    protected void EnsureAccessToPublicShare()
    {
      // A share the current user cannot see triggers one mapping attempt. If that attempt fails,
      // the test stops before any copy.
      bool publicShareExists = DirectoryExists(this.TestInformation.PublicShareDirectory);
      if (!publicShareExists)
      {
        string message = "Cannot access public share using current user credentials: " + this.TestInformation.PublicShareDirectory;
        LogInformation(message);

        string username = "nobody";
        string password = String.Empty;
        NetworkAPI.ErrorCodes status = MapNetworkPath(this.TestInformation.PublicShareDirectory, username, password);
        if (status == NetworkAPI.ErrorCodes.NO_ERROR)
        {
          message = "Mapped public share: " + this.TestInformation.PublicShareDirectory;
          LogInformation(message);
        }
        else
        {
          message = String.Format("Could not map public share: {0}, error code = {1}", this.TestInformation.PublicShareDirectory, status);
          LogErrorAndThrow(message);
        }
      }
    }

    protected void VerifySourceFileExists()
    {
      bool fileExists = FileExists(this.TestInformation.SampleVideoFilepath);
      if (!fileExists)
      {
        string message = String.Format("Could not find sample video file: {0}", this.TestInformation.SampleVideoFilepath);
        LogErrorAndThrow(message);
      }
    }

    protected void VerifyDestinationFileExists(string sourceFilepath, string destinationFilepath, string direction, Results.FileCopy.Details details)
    {
      bool fileExists = FileExists(destinationFilepath);
      if (fileExists)
      {
        string message = String.Format("File copying {0} share test succeeded. Copied {1} to {2}", direction, sourceFilepath, destinationFilepath);
        LogInformation(message);
      }
      else
      {
        string message = String.Format("File copying {0} share test failed. Cannot copy {1} to {2}", direction, sourceFilepath, destinationFilepath);
        LogErrorAndThrow(message);
      }
      // Reached only when the file exists, because the failure branch throws, so Passed is always
      // true here.
      details.Source = sourceFilepath;
      details.Destination = destinationFilepath;
      details.Passed = fileExists;
    }

    protected void CompareFiles(string filename1, string filename2, string direction, Results.FileCopy.Details details)
    {
      // Both files are read fully into memory, so memory use is twice the file size.
      byte[] content1 = FileReadAllBytes(filename1);
      byte[] content2 = FileReadAllBytes(filename2);
      bool filesAreEqual = content1.SequenceEqual(content2);
      if (!filesAreEqual)
      {
        string message = String.Format("File copying {0} share test failed. File compare of {1} and {2} failed.", direction, filename1, filename2);
        LogErrorAndThrow(message);
      }
      details.Compared = filesAreEqual;
    }

    protected virtual void FileCopy(string sourceFilename, string destinationFilename)
    {
      // File.Copy without overwrite throws if the destination already exists, which the random
      // name makes unlikely.
      File.Copy(sourceFilename, destinationFilename);
    }

    protected virtual bool FileExists(string filename)
    {
      return File.Exists(filename);
    }

    protected virtual byte[] FileReadAllBytes(string filename)
    {
      return File.ReadAllBytes(filename);
    }

    protected virtual string GetRandomFilename()
    {
      return Path.GetRandomFileName();
    }

    protected virtual bool DirectoryExists(string directoryName)
    {
      return Directory.Exists(directoryName);
    }

    protected virtual NetworkAPI.ErrorCodes MapNetworkPath(string path, string username, string password)
    {
      return NetworkAPI.MapNetworkPath(path, username, password, null);
    }
  }
}
