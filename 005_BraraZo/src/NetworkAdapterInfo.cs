using System;
using System.Net.NetworkInformation;
using System.Net;
using BraraZo;

namespace BraraZo
{
	public class NetworkAdapterInfo
	{
		public String AdapterName;
		public String AdapterDescription;
		public String MAC_Address;
		public String IP_Address
		{
			get
			{
				if (IPAddress == null)
					return null;
        		return IPAddress.ToString();
			}
		}
		public IPAddress IPAddress;
		public NetworkInterfaceType NetworkInterfaceType;
		public OperationalStatus OperationalStatus;
	}
}
