using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens a channel of contract T to net.tcp://{servidor}:{puerto}/{servicio}, where servicio is the
	/// contract's name without its leading I (KGnDefsdWCF for IKGnDefsdWCF).
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string servidor, string puerto)
		{
			string servicio = typeof(T).Name.Substring(1);
			EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + servicio);
			Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
		}
	}
}
