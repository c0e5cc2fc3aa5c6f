/*
 * Represents a scan step's outcome as a string-backed value with NotUsed, Failed and Success
 * instances, each registered in stateMap by its constructor.
 */
using System.Collections.Generic;

namespace WDNetAnalyzer.Scan
{
	public struct ServiceState
	{
		private string state;

		private static Dictionary<string, ServiceState> stateMap = new Dictionary<string, ServiceState>();

		public static ServiceState	NotUsed		= new ServiceState("Not Used");
		public static ServiceState	Failed		= new ServiceState("Failed");
		public static ServiceState	Success		= new ServiceState("Success");

		public ServiceState(string state)
		{
			this.state = state;
			stateMap[state] = this;
		}

		public static implicit operator string(ServiceState serviceState)
		{
			return serviceState.state;
		}

		public static implicit operator ServiceState(string state)
		{
			// Only an exact match works: "Success" gives Success. "success", empty or unregistered
			// text throws KeyNotFoundException, and null throws ArgumentNullException.
			return stateMap[state];
		}

		public override string ToString()
		{
			return state;
		}
	}
}
