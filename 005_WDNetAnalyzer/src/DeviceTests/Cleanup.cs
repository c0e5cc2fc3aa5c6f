/*
 * Removes what earlier tests left behind: the two copied files, the mapped public share and any
 * drive mapping. Each step logs an error on failure instead of throwing, so a failed step does not
 * stop the steps after it.
 */
using System;
using System.IO;
using WDUtilities;

namespace WDNetAnalyzer.DeviceTests
{
  public class Cleanup : BaseTest
  {
    public override void Execute(ITestInformation testInformation)
    {
      this.TestInformation = testInformation as TestInformation;

      // DeleteFile skips null or empty paths, so these calls do nothing when the copy test never
      // set the paths.
      DeleteFile(testInformation.DestinationFilepath);
      DeleteFile(testInformation.DestinationFilepath2);
      DeleteMappedSharePath(testInformation.PublicShareDirectory);
      DeleteMappedDriveConnection(testInformation.PublicShareDirectory, testInformation.MappedDrive);
    }

    /// <summary>
    /// Checks again after deleting, so a file that is still there is logged as an error. A file
    /// that is locked or denied is logged as an error too.
    /// </summary>
    protected void DeleteFile(string filePath)
    {
      if (!String.IsNullOrEmpty(filePath))
      {
        if (FileExists(filePath))
        {
          try
          {
            FileDelete(filePath);
          }
          catch (Exception ex)
          {
            LogError("Failed: cannot delete " + filePath + ", " + ex.Message);
            // Returns so the same failure is not logged a second time by the existence recheck
            // below.
            return;
          }
          if (!FileExists(filePath))
          {
            LogInformation("Deleted " + filePath);
          }
          else
          {
            LogError("Failed: cannot delete " + filePath);
          }
        }
      }
    }

    protected void DeleteMappedSharePath(string mappedSharePath)
    {
      // Unmaps only when ShareWasMapped is set. Otherwise nothing is done and nothing is logged.
      if (this.TestInformation.ShareWasMapped)
      {
        NetworkAPI.ErrorCodes status = DeleteMappedNetworkPath(mappedSharePath);
        if (status == NetworkAPI.ErrorCodes.NO_ERROR)
        {
          LogInformation("Unmapped public share: " + mappedSharePath);
        }
        else
        {
          // The error code is formatted by its enum name, or by its number when the code has no
          // name.
          string message = String.Format("Could not unmap public share: {0}, error code = {1}", mappedSharePath, status);
          LogError(message);
        }
      }
    }

    private void DeleteMappedDriveConnection(string publicSharePath, string mappedDrive)
    {
      // Skipped when MappedDrive is null or empty. The share path and drive are passed as the
      // server and connection name.
      if (!String.IsNullOrEmpty(mappedDrive))
      {
        NetworkAPI.ErrorCodes status = DeleteConnection(publicSharePath, mappedDrive);
        if (status == NetworkAPI.ErrorCodes.NO_ERROR)
        {
          string message = String.Format("Removed mapping of {0} to {1}", publicSharePath, mappedDrive);
          LogInformation(message);
        }
        else
        {
          string message = String.Format("Failed to remove mapping of {0} to {1}", publicSharePath, mappedDrive);
          LogError(message);
        }
      }
    }

    /// <summary>
    /// FileDelete, FileExists and the two network wrappers are virtual, so a subclass can replace
    /// the file system and network calls.
    /// </summary>
    protected virtual void FileDelete(string filePath)
    {
      File.Delete(filePath);
    }

    protected virtual bool FileExists(string filePath)
    {
      return File.Exists(filePath);
    }

    protected virtual NetworkAPI.ErrorCodes DeleteMappedNetworkPath(string path)
    {
      return NetworkAPI.DeleteMappedNetworkPath(path);
    }

    protected virtual NetworkAPI.ErrorCodes DeleteConnection(string uncServerName, string name)
    {
      return NetworkAPI.DeleteConnection(uncServerName, name);
    }
  }
}
