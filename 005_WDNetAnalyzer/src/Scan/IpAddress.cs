/*
 * Wraps an address string with no parsing or validation, so any text, including null, converts in
 * and out unchanged. Equality compares the strings ordinally.
 */
using System;

namespace WDNetAnalyzer.Scan
{
	public struct IpAddress
	{
		private string address;

		public IpAddress(string address)
		{
			this.address = address;
		}

		public static implicit operator string(IpAddress ipAddress)
		{
			return ipAddress.address;
		}

		public static implicit operator IpAddress(string address)
		{
			return new IpAddress(address);
		}

		public override bool Equals(object obj)
		{
			// A non-IpAddress argument is not equal, and two null addresses are.
			return obj is IpAddress && String.Equals(address, ((IpAddress)obj).address);
		}

		public override int GetHashCode()
		{
			// Matches Equals: equal strings give equal hashes, and every null-backed value hashes
			// to 0.
			return (address == null) ? 0 : address.GetHashCode();
		}
		
		public override string ToString()
		{
			return address;
		}
	}
}
