using System;

namespace Brareza.NS.AgentManagement
{
	// An internet gateway a CEM agent package connects through: host name and port.
	[Serializable]
	public class InternetGatewayDetails
	{
		public InternetGatewayDetails()
		{
			Name = string.Empty;
		}

		public InternetGatewayDetails(string name, int port)
		{
			Name = name ?? string.Empty;
			Port = port;
		}

		public string Name { get; set; }

		public int Port { get; set; }

		public override string ToString()
		{
			return Port > 0 ? Name + ":" + Port : Name;
		}
	}
}
