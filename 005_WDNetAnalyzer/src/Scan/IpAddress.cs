using System;

namespace WDNetAnalyzer.Scan
{
	/// <summary>
	/// String wrapper that compares by address text, so equal strings give equal values.
	/// </summary>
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
			// The cast throws for a non-IpAddress argument, and the comparison throws when the
			// stored address is null.
			IpAddress idAddress = (IpAddress)obj;
			return address.Equals(idAddress.address);
		}

		public override int GetHashCode()
		{
			return address.GetHashCode();
		}
		
		public override string ToString()
		{
			return address;
		}
	}
}
