using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a channel of contract T to net.tcp://{valueA}:{valueB}/{service}, where service is the
	/// contract's name without its leading I (KGnDefsdWCF for IKGnDefsdWCF).
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string valueA, string valueB)
		{
			string servicio = typeof(T).Name.Substring(1);
			EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + servicio);
			Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
		}
	}
}
