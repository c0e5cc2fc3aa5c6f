/*
 * Measures write and read throughput at a file location and checks that the data survives the
 * round trip. Subclasses set FilePath, FileCount, ChunkSize, MaxWriteChunkCount, TestName and
 * ResultsSummary, then call the parameterless Execute. Writing fills files named FilePath plus an
 * index with chunks of seeded random bytes until a time budget is used up. Reading then fetches
 * the same files back chunk by chunk, and the two chunk lists are compared after the files are
 * deleted. Only file and stream calls are timed, not buffer filling or comparison.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WDNetAnalyzer.DeviceTests
{
  public abstract class FileWriteReadTestBase : BaseTest
  {
    public string TestName { get; set; }

    public int FileCount { get; set; }

    public int ChunkSize { get; set; }

    public int WriteFileCount { get; protected set; }

    public double WriteSpeed { get; protected set; }

    public double ReadSpeed { get; protected set; }

    public long WriteTimeMilliseconds { get; protected set; }

    public long ReadTimeMilliseconds { get; protected set; }

    public void Execute()
    {
      Logger.Log("FileWriteReadTestBase.Execute", "FilePath=" + FilePath);
      // A fixed seed makes every run write the same byte sequence.
      RandomNumberGenerator = new Random(1234);

      try
      {
        WriteSpeed = WriteFile();
        LogResults("Write", WriteSpeed);
        ReadSpeed = ReadFile();
        LogResults("Read", ReadSpeed);
      }
      catch
      {
        // On any write or read failure, the files are removed with errors ignored and the original
        // exception is rethrown.
        DeleteFilesWithoutFailing();
        throw;
      }

      // Files are deleted before the comparison, so a data mismatch still leaves no files behind.
      // Summarize runs only when the data matched.
      DeleteFiles();
      CompareData();
      Summarize();
    }

    protected WDNetAnalyzer.DeviceTests.Results.FileWriteRead ResultsSummary { get; set; }

    protected string FilePath { get; set; }

    protected List<byte[]> WriteData { get; set; }

    protected List<byte[]> ReadData { get; set; }

    protected int MaxWriteChunkCount { get; set; }

    protected int WriteChunkCount { get; set; }

    protected long WriteByteCount { get; set; }

    protected Random RandomNumberGenerator { get; set; }

    protected Stopwatch Stopwatch { get; set; }

    protected double WriteFile()
    {
      WriteData = new List<byte[]>();
      Stopwatch = new Stopwatch();
      PerformWrites();
      WriteTimeMilliseconds = Stopwatch.ElapsedMilliseconds;
      // The rate is in MB/s, from chunks written over timed milliseconds. For example, 100 chunks
      // of 65,536 bytes in 2,000 ms give 6,553,600 × 1000 / 2000 = 3,276,800 bytes/s, or 3.125
      // MB/s.
      WriteByteCount = (long)WriteData.Count * ChunkSize;
      double writeRate = ((WriteByteCount * 1000f) / WriteTimeMilliseconds) / 1024f / 1024f;
      return writeRate;
    }

    protected void PerformWrites()
    {
      WriteFileCount = 0;
      for (int fileCount = 0; fileCount < FileCount; fileCount++)
      {
        string filePath = FilePath + fileCount;
        Stopwatch.Start();
        Stream stream = CreateFile(filePath);
        Stopwatch.Stop();
        using (stream)
        {
          try
          {
            for (int chunkCount = 0; chunkCount < MaxWriteChunkCount; chunkCount++)
            {
              byte[] buffer = new byte[ChunkSize];
              for (int i = 0; i < buffer.Length; i++)
              {
                // Next(255) yields values 0 to 254.
                buffer[i] = (byte)RandomNumberGenerator.Next(255);
              }
              Stopwatch.Start();
              // Each Write call flushes, so a chunk is not left in the stream's buffer when the
              // stopwatch stops.
              Write(stream, buffer, 0, ChunkSize);
              Stopwatch.Stop();
              WriteData.Add(buffer);
              WriteChunkCount++;
              // The stopwatch is shared across files, so PerformanceCopyMilliseconds budgets all
              // files together. Once the budget is reached, writing stops at once, and the finally
              // block still closes the file and counts it.
              if (Stopwatch.ElapsedMilliseconds >= this.TestInformation.PerformanceCopyMilliseconds)
              {
                return;
              }
            }
          }
          finally
          {
            Stopwatch.Start();
            CloseWriteStream(stream);
            Stopwatch.Stop();
            // Counts only files actually created, so reads and deletes never touch files that were
            // never made.
            WriteFileCount++;
          }
        }
      }
    }

    protected double ReadFile()
    {
      ReadData = new List<byte[]>();
      Stopwatch = new Stopwatch();
      PerformReads();
      ReadTimeMilliseconds = Stopwatch.ElapsedMilliseconds;
      long readByteCount = (long)ReadData.Count * ChunkSize;
      double readRate = ((readByteCount * 1000f) / ReadTimeMilliseconds) / 1024f / 1024f;
      return readRate;
    }

    protected void PerformReads()
    {
      for (int fileCount = 0; fileCount < WriteFileCount; fileCount++)
      {
        string filePath = FilePath + fileCount;
        Stopwatch.Start();
        Stream stream = OpenReadFile(filePath);
        Stopwatch.Stop();
        using (stream)
        {
          for (int chunkCount = 0; chunkCount < MaxWriteChunkCount; chunkCount++)
          {
            byte[] buffer = new byte[ChunkSize];
            Stopwatch.Start();
            // One Read call may return fewer than ChunkSize bytes, so reading goes on until the
            // chunk is full or the file ends.
            int readLength = 0;
            int length;
            // With ChunkSize 65,536, reads of 40,000 and then 25,536 bytes fill one chunk. A read
            // of 0 ends the loop at the end of the file.
            while (readLength < ChunkSize && (length = Read(stream, buffer, readLength, ChunkSize - readLength)) > 0)
            {
              readLength += length;
            }
            Stopwatch.Stop();
            // A chunk with no bytes marks the end of the file and is not added to ReadData.
            if (readLength == 0)
            {
              break;
            }
            ReadData.Add(buffer);
          }
          Stopwatch.Start();
          CloseReadStream(stream);
          Stopwatch.Stop();
        }
      }
    }

    protected void DeleteFiles()
    {
      for (int fileNumber = 0; fileNumber < WriteFileCount; fileNumber++)
      {
        DeleteFile(fileNumber);
      }
    }

    protected void DeleteFilesWithoutFailing()
    {
      for (int fileNumber = 0; fileNumber < WriteFileCount; fileNumber++)
      {
        try
        {
          DeleteFile(fileNumber);
        }
        catch (Exception)
        {
        }
      }
    }

    protected void DeleteFile(int fileNumber)
    {
      string filePath = FilePath + fileNumber;
      DeleteFile(filePath);
    }

    protected void CompareData()
    {
      bool compared = CompareWriteReadData();
      if (!compared)
      {
        LogErrorAndThrow("LargeFileWriteReadTest file verification error");
      }
    }

    protected bool CompareWriteReadData()
    {
      // Unequal chunk counts fail the check at once. Otherwise each written chunk must match the
      // read chunk at the same position.
      if (WriteData.Count == ReadData.Count)
      {
        for (int count = 0; count < WriteData.Count; count++)
        {
          bool equal = WriteData[count].SequenceEqual(ReadData[count]);
          if (!equal)
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    protected void LogResults(string writeRead, double results)
    {
      string message = String.Format("{0} File {1} test results: {2:f2} MB/s", TestName, writeRead, results);
      LogInformation(message);
    }

    protected void Summarize()
    {
      ResultsSummary.FilePath = FilePath;
      ResultsSummary.FileCount = FileCount;
      ResultsSummary.ChunkSize = ChunkSize;
      ResultsSummary.ChunkCount = WriteChunkCount;
      ResultsSummary.WriteMilliseconds = WriteTimeMilliseconds;
      ResultsSummary.WriteSpeed = Math.Round(WriteSpeed, 2);
      ResultsSummary.ReadMilliseconds = ReadTimeMilliseconds;
      ResultsSummary.ReadSpeed = Math.Round(ReadSpeed, 2);
    }

    protected virtual Stream CreateFile(string filePath)
    {
      // Uses a 1,024-byte buffer and FileOptions.WriteThrough, and replaces any existing file of
      // that name.
      return File.Create(filePath, 1024, FileOptions.WriteThrough);
    }

    protected virtual void CloseWriteStream(Stream stream)
    {
      stream.Close();
    }

    protected virtual Stream OpenReadFile(string filePath)
    {
      return File.OpenRead(filePath);
    }

    protected virtual void Write(Stream stream, byte[] buffer, int offset, int length)
    {
      stream.Write(buffer, offset, length);
      stream.Flush();
    }

    protected virtual int Read(Stream stream, byte[] buffer, int offset, int length)
    {
      return stream.Read(buffer, offset, length);
    }

    protected virtual void CloseReadStream(Stream stream)
    {
      stream.Close();
    }

    protected virtual void DeleteFile(string filePath)
    {
      File.Delete(filePath);
    }
  }
}
