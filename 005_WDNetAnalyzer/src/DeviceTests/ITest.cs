/*
 * Declares the settable enabled and show-if-failed flags and the resolver that every test carries.
 */
namespace WDNetAnalyzer.DeviceTests
{
	public interface ITest
	{
		bool IsEnabled { get; set; }
		bool IsShowIfFailed { get; set; }
		IResolver Resolver { get; }
	}
}
