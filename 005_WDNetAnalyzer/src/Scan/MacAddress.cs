/*
 * Wraps MAC address text unchanged, without parsing. Unlike IpAddress it has no ToString override,
 * so ToString returns the type name rather than the address.
 */
namespace WDNetAnalyzer.Scan
{
	public struct MacAddress
	{
		private string address;

		public MacAddress(string address)
		{
			this.address = address;
		}

		public static implicit operator string(MacAddress macAddress)
		{
			return macAddress.address;
		}

		public static implicit operator MacAddress(string address)
		{
			return new MacAddress(address);
		}
	}
}
