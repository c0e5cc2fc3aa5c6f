using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using TelroRel;
using WDNetAnalyzer.DeviceTests;
using WDUtilities;
using Runner = WDNetAnalyzer.DeviceTests.Tests;

namespace Tests.Shares
{
    /// <summary>
    /// Folders for one share test: the Public share of a device at 127.0.0.4 as a folder under
    /// ShareRoot, and a client folder holding the sample video and serving as current directory,
    /// so drive roots such as "Z:\" are made there. All of it is removed after each test.
    /// </summary>
    public abstract class ShareFolders : IDisposable
    {
        protected const string Server = "127.0.0.4";

        protected static readonly byte[] SampleBytes = { 0, 1, 2, 3, 250, 251, 252 };

        private readonly string _OldDirectory = Environment.CurrentDirectory;

        protected ShareFolders()
        {
            string shareRoot = ConfigurationManager.AppSettings["ShareRoot"];
            ServerFolder = Path.Combine(shareRoot, Server);
            PublicFolder = Path.Combine(ServerFolder, "Public");
            ClientFolder = Path.Combine(Path.GetDirectoryName(shareRoot), "client-" + Server);
            SampleFile = Path.Combine(ClientFolder, "sample.mp4");
            Directory.CreateDirectory(PublicFolder);
            Directory.CreateDirectory(ClientFolder);
            File.WriteAllBytes(SampleFile, SampleBytes);
            Environment.CurrentDirectory = ClientFolder;
        }

        protected string ServerFolder { get; private set; }

        protected string PublicFolder { get; private set; }

        protected string ClientFolder { get; private set; }

        protected string SampleFile { get; private set; }

        protected TestInformation Info { get; private set; }

        /// <summary>
        /// Failures the runner reported, as "TestClass: message".
        /// </summary>
        protected List<string> Failures { get; } = new List<string>();

        /// <summary>
        /// A runner for the given tests, as the program builds it, aimed at the device's share.
        /// </summary>
        protected Runner MakeRunner(params BaseTest[] tests)
        {
            foreach (BaseTest test in tests)
            {
                test.IsEnabled = true;
            }
            Runner runner = new Runner(new List<ITest>(tests));
            Info = (TestInformation)runner.TestInformation;
            Fill(Info);
            runner.TestFailedEvent += failure => Failures.Add(failure.Test.GetType().Name + ": " + failure.Exception.Message);
            return runner;
        }

        /// <summary>
        /// Test information for running tests one by one.
        /// </summary>
        protected TestInformation MakeInformation()
        {
            Info = new TestInformation();
            Fill(Info);
            return Info;
        }

        public void Dispose()
        {
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                NetworkAPI.DeleteConnection(null, letter + ":");
            }
            Environment.CurrentDirectory = _OldDirectory;
            Directory.Delete(ServerFolder, true);
            Directory.Delete(ClientFolder, true);
        }

        private void Fill(TestInformation information)
        {
            information.Logger = new Logger(LogType.NULL);
            information.IpAddress = Server;
            information.PublicShareDirectory = PublicFolder;
            information.SampleVideoFilepath = SampleFile;
        }
    }
}
