/*
 * Declares one Evaluate step that is applied to a single scanned Device at a time.
 */
using WDNetAnalyzer.Scan;

namespace WDNetAnalyzer
{
	interface IEvaluator
	{
		void Evaluate(Device device);
	}
}
