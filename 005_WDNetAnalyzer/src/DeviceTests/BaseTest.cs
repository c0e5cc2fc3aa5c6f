/*
 * Shared base for the device tests. It holds the enable and show-if-failed flags, an optional
 * resolver, and the per-run TestInformation that subclasses assign from their Execute argument.
 * Scan results load lazily from the newest Scan_*.xml file in a logs folder under ScanXmlPath,
 * after waiting for such a file to appear, and are cached on TestInformation for later tests to
 * reuse. Logging goes through the TestInformation logger, and LogErrorAndThrow logs an error and
 * then raises an exception that fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using WDNetAnalyzer.Scan;

namespace WDNetAnalyzer.DeviceTests
{
  public abstract class BaseTest : IExecutableTest
  {
    public bool IsEnabled { get; set; }

    public bool IsShowIfFailed { get; set; }

    public IResolver Resolver { get; set; }

    public virtual void RunPrerequisite(ITestInformation testInformation)
    {
    }

    public abstract void Execute(ITestInformation testInformation);
    
    protected TestInformation TestInformation { get; set; }

    /// <summary>
    /// Reads through TestInformation, so it works only after a subclass has assigned that property.
    /// </summary>
    protected TelroRel.Logger Logger { get { return this.TestInformation.Logger; } }

    protected void GetScanResults()
    {
      // Loads only once per TestInformation, so every test sharing it sees the same parsed
      // results.
      if (this.TestInformation.ScanResults == null)
      {
        string scanFilePath = GetScanFilePath();
        LogInformation("Reading scan results from " + scanFilePath);
        this.TestInformation.ScanResults = Scan.Results.FromXmlFile(scanFilePath);
      }
    }

    protected IEnumerable<string> GetLogFiles()
    {
      string logFilePath = GetLogFilePath();
      // ScanFileTimeout is in seconds. The directory is rechecked every 250 ms, so a timeout of 10
      // gives about 40 checks.
      DateTime scanFileTimeout = DateTime.Now + TimeSpan.FromSeconds(TestInformation.ScanFileTimeout);
      while (DateTime.Now < scanFileTimeout)
      {
        IEnumerable<string> logFiles = Directory.EnumerateFiles(logFilePath, "Scan_*.xml", SearchOption.TopDirectoryOnly);
        if (logFiles.Any())
        {
          return logFiles;
        }
        Thread.Sleep(250);
      }
      LogErrorAndThrow("No xml scan files found in " + logFilePath);
      return null;
    }

    protected virtual string GetLogFilePath()
    {
      return Path.Combine(this.TestInformation.ScanXmlPath, "logs");
    }

    protected virtual string GetScanFilePath()
    {
      IEnumerable<string> logFiles = GetLogFiles();
      FileInfo fileInfo = null;
      foreach (string logFile in logFiles)
      {
        FileInfo oneFileInfo = new FileInfo(logFile);
        // The strict comparison keeps the first file found when two files share the newest write
        // time.
        if (fileInfo == null || oneFileInfo.LastWriteTime > fileInfo.LastWriteTime)
        {
          fileInfo = oneFileInfo;
        }
      }
      return fileInfo.FullName;
    }

    protected virtual void LogInformation(string message)
    {
      Logger.Log("", message, null, 3);
    }

    protected virtual void LogWarning(string message)
    {
      Logger.LogWarning("", message, null, 3);
    }

    protected virtual void LogError(string message)
    {
      Logger.LogError("", message, null, 3);
    }

    protected void LogErrorAndThrow(string message)
    {
      LogError(message);
      throw new Exception(message);
    }
  }
}
