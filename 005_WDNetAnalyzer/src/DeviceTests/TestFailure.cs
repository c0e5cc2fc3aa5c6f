/*
 * Pairs a test with the exception that ended it; both are set once in the constructor and have
 * only protected setters.
 */
using System;
using WDNetAnalyzer.DeviceTests;

namespace WDNetAnalyzer.DeviceTests
{
    class TestFailure : ITestFailure
    {
        public TestFailure(ITest test, Exception exception)
        {
            Test = test;
            Exception = exception;
        }

        public ITest Test { get; protected set; }

        public Exception Exception { get; protected set; }
    }
}
