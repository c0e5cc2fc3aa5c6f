using System;
using System.Collections.Specialized;
using TelroRel;
using Xunit;

namespace Tests.TelroRel
{
    public class LoggerTests
    {
        [Fact]
        public void BadLogTypeFailsTheConstructor()
        {
            var settings = new NameValueCollection { { "LogType", "PAPER" } };
            Assert.ThrowsAny<ArgumentException>(() => new Logger(settings));
        }
    }
}
