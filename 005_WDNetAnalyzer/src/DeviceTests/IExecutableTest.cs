/*
 * Declares a test contract that can run a prerequisite and execute using shared test information.
 */
namespace WDNetAnalyzer.DeviceTests
{
	public interface IExecutableTest : ITest
	{
		void Execute(ITestInformation testInformation);
		void RunPrerequisite(ITestInformation testInformation);
	}
}
