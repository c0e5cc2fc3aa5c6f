/*
 * Pairs a test with an exception, so that one object describes a single test failure.
 */
using System;

namespace WDNetAnalyzer.DeviceTests
{
	public interface ITestFailure
	{
		ITest Test { get; }
		Exception Exception { get; }
	}
}
