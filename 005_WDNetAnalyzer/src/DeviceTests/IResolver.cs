/*
 * Declares one parameterless Resolve action, which a test exposes through ITest.Resolver.
 */
namespace WDNetAnalyzer.DeviceTests
{
	public interface IResolver
	{
		void Resolve();
	}
}
