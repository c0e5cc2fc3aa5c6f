/*
 * Runs an ordered list of device tests against one shared TestInformation object and reports each
 * outcome through starting, passed and failed events. A caller builds it with a test list, sets
 * DeviceIpAddress, may call RunPrerequisites, then calls Execute. Execute runs each enabled test
 * in list order and turns a thrown exception into a failure event. After the run,
 * WritePerformanceSummary analyzes the collected information and serializes the results summary to
 * an XML file beside the log file.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer.DeviceTests
{
    public class Tests
    {
        /// <summary>
        /// Each of these static fields holds one instance per test type for the whole process. Any
        /// Tests object whose list reuses them gets the same objects, so state kept inside a test
        /// carries over between runs.
        /// </summary>
        public static ITest SystemInformationTest = new SystemInformationTest();

        public static ITest FileCopyTest = new FileCopyTest();

        public static ITest EnumerateSharesTest = new EnumerateSharesTest();

        public static ITest MapShareTest = new MapShareTest();

        public static ITest StreamDlnaVideoTest = new StreamDlnaVideoTest();

        public static ITest DuplicateNameTest = new DuplicateNameTest();

        public static ITest WD2GoAccessTest = new Wd2GoAccessTest();

        public static ITest LargeFileWriteReadTest = new LargeFileWriteReadTest();

        public static ITest SmallFileWriteReadTest = new SmallFileWriteReadTest();

        public static ITest LocalFileWriteReadTest = new LocalFileWriteReadTest();

        public static ITest PingTest = new PingTest();

        public static ITest ConnectionTest = new ConnectionTest();

        public static ITest Cleanup = new Cleanup();

        public delegate void TestStartingEventHandler(ITest test);

        public delegate void TestPassedEventHandler(ITest test);

        public delegate void TestFailedEventHandler(ITestFailure testFailure);

        /// <summary>
        /// These are the backing delegates for the three events and are null until the first
        /// handler is added; Execute reads them directly to raise the events.
        /// </summary>
        private TestStartingEventHandler testStartingEventHandler;

        private TestPassedEventHandler testPassedEventHandler;

        private TestFailedEventHandler testFailedEventHandler;

        /// <summary>
        /// Tests run in this list's order. Every element must implement IExecutableTest, because
        /// both foreach loops cast each element to it and throw InvalidCastException otherwise.
        /// </summary>
        public List<ITest> TestList { get; protected set; }

        /// <summary>
        /// This single object is passed to every prerequisite and test, so values one test stores
        /// there are visible to the tests after it. The constructor sets it to a concrete
        /// TestInformation, which the summary methods cast back to.
        /// </summary>
        public ITestInformation TestInformation { get; protected set; }

        /// <summary>
        /// Passes through to TestInformation.IpAddress; nothing is stored on Tests itself.
        /// </summary>
        public string DeviceIpAddress
        {
            get
            {
                return TestInformation.IpAddress;
            }
            set
            {
                TestInformation.IpAddress = value;
            }
        }

        public event TestStartingEventHandler TestStartingEvent
        {
            add
            {
                // Lock-free add: take a snapshot, combine the new handler into it, and store the
                // result only if the field still equals the snapshot. If another thread changed
                // the field meanwhile, CompareExchange returns that newer value and the loop
                // retries with it, so a concurrent add or remove is not lost.
                TestStartingEventHandler handler = testStartingEventHandler;
                TestStartingEventHandler comparedTo;
                do
                {
                    comparedTo = handler;
                    TestStartingEventHandler newValue = (TestStartingEventHandler)System.Delegate.Combine(comparedTo, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testStartingEventHandler, newValue, comparedTo);
                }
                while (handler != comparedTo);
            }
            remove
            {
                // Delegate.Remove drops the last occurrence of the handler. Removing a handler
                // that was never added leaves the field as it was, and removing the only handler
                // sets it back to null.
                TestStartingEventHandler handler = testStartingEventHandler;
                TestStartingEventHandler comparedTo;
                do
                {
                    comparedTo = handler;
                    TestStartingEventHandler newValue = (TestStartingEventHandler)System.Delegate.Remove(comparedTo, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testStartingEventHandler, newValue, comparedTo);
                }
                while (handler != comparedTo);
            }
        }

        public event TestPassedEventHandler TestPassedEvent
        {
            add
            {
                TestPassedEventHandler handler = testPassedEventHandler;
                TestPassedEventHandler comparedTo;
                do
                {
                    comparedTo = handler;
                    TestPassedEventHandler newValue = (TestPassedEventHandler)System.Delegate.Combine(comparedTo, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testPassedEventHandler, newValue, comparedTo);
                }
                while (handler != comparedTo);
            }
            remove
            {
                TestPassedEventHandler handler = testPassedEventHandler;
                TestPassedEventHandler comparedTo;
                do
                {
                    comparedTo = handler;
                    TestPassedEventHandler newValue = (TestPassedEventHandler)System.Delegate.Remove(comparedTo, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testPassedEventHandler, newValue, comparedTo);
                }
                while (handler != comparedTo);
            }
        }

        public event TestFailedEventHandler TestFailedEvent
        {
            add
            {
                TestFailedEventHandler handler = testFailedEventHandler;
                TestFailedEventHandler comparedTo;
                do
                {
                    comparedTo = handler;
                    TestFailedEventHandler newValue = (TestFailedEventHandler)System.Delegate.Combine(comparedTo, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testFailedEventHandler, newValue, comparedTo);
                }
                while (handler != comparedTo);
            }
            remove
            {
                TestFailedEventHandler handler = testFailedEventHandler;
                TestFailedEventHandler comparedTo;
                do
                {
                    comparedTo = handler;
                    TestFailedEventHandler newValue = (TestFailedEventHandler)System.Delegate.Remove(comparedTo, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testFailedEventHandler, newValue, comparedTo);
                }
                while (handler != comparedTo);
            }
        }

        public Tests(List<ITest> testList)
        {
            TestInformation = new TestInformation();
            TestList = testList;
        }

        /// <summary>
        /// Calls RunPrerequisite on every test in list order, including disabled ones; an exception
        /// from any of them propagates and skips the rest.
        /// </summary>
        public void RunPrerequisites()
        {
            foreach (IExecutableTest test in TestList)
            {
                test.RunPrerequisite(TestInformation);
            }
        }

        public void Execute()
        {
            // Points the logger reached through MiveTro.Orion at this run's logger before any test
            // starts, so code logging through it writes to the same log.
            MiveTro.Orion.Logger = TestInformation.Logger;

            foreach (IExecutableTest test in TestList)
            {
                if (test.IsEnabled)
                {
                    if (testStartingEventHandler != null)
                    {
                        testStartingEventHandler(test);
                    }

                    bool testPassed = false;

                    // An exception from one test is caught here and becomes a failure event, and
                    // the loop moves on to the next test. When no failed handler is subscribed,
                    // the exception is dropped without any report.
                    try
                    {
                        test.Execute(TestInformation);

                        testPassed = true;
                    }
                    catch (System.Exception ex)
                    {
                        if (testFailedEventHandler != null)
                        {
                            TestFailure testFailure = new TestFailure(test, ex);

                            testFailedEventHandler(testFailure);
                        }
                    }

                    // This runs outside the try, so it fires only when Execute returned normally.
                    // An exception thrown by a passed or starting handler is not caught and ends
                    // the whole run.
                    if (testPassed && testPassedEventHandler != null)
                    {
                        testPassedEventHandler(test);
                    }
                }
            }
        }

        public void WritePerformanceSummary()
        {
            PerformanceAnalyzer performanceAnalyzer = new PerformanceAnalyzer();

            performanceAnalyzer.Analyze(TestInformation as TestInformation);

            WriteSummary();
        }

        protected void WriteSummary()
        {
            // The name has the form Tests_<year>-<month>-<day>_<hour>-<minute>-<second>.xml in
            // local time, and the file goes in the same folder as the logger's log file.
            string filename = "Tests_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".xml";
            string folder = System.IO.Path.GetDirectoryName(TestInformation.Logger.LogFilePath);
            string filePath = System.IO.Path.Combine(folder, filename);

            // FileMode.Create overwrites an existing file, so if two summaries are written within
            // the same second, only the last one is kept.
            using (System.IO.Stream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                // This needs the concrete TestInformation type; for any other ITestInformation the
                // cast gives null and reading ResultsSummary throws NullReferenceException.
                TestInformation testInfo = TestInformation as TestInformation;

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Results.Summary));
                serializer.Serialize(fileStream, testInfo.ResultsSummary);
            }
        }
    }
}
