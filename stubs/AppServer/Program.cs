// A plain stand-in for the application server, not the real one: it hosts the contract with
// Mono's ServiceHost and computes each answer from what it received, so KGnDefsd's calls can run.
// Usage: mono AppServer.exe PORT (runs until it is stopped).
using KGnDefsdBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	public class KGnDefsdWCF : IKGnDefsdWCF
	{
		/// <summary>Providers: named lists of text rows, seen by all sessions.</summary>
		private static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
		private string usuario;
		private string empresa = "";

		/// <summary>Writes the call's line and refuses it in a session with no login.</summary>
		private void Atender(string operacion)
		{
			Console.WriteLine(operacion);
			if (usuario == null)
			{
				throw new FaultException("No hay sesión iniciada: ejecute ProgramLogin antes de " + operacion.Split(' ')[0]);
			}
		}

		private static List<string> Filas(string proveedor)
		{
			List<string> filas;
			if (!proveedores.TryGetValue(proveedor, out filas))
			{
				throw new FaultException("Proveedor desconocido: " + proveedor);
			}
			return filas;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Console.WriteLine("ProgramLogin");
			pDataOUT = null;
			pStError = "";
			if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
			{
				pStError = "Usuario y contraseña son obligatorios";
				return 1;
			}
			usuario = (string)pDataIN[0];
			pDataOUT = new object[] { usuario };
			return 0;
		}

		public DateTime BuscarFechaServidor()
		{
			Atender("BuscarFechaServidor");
			return DateTime.Now;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Atender("AsignaEmpresa " + pDataIN[0]);
			empresa = Convert.ToString(pDataIN[0]);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Atender("EjecutarSQL");
			string sql = Convert.ToString(pDataIN[0]);
			pDataOUT = null;
			pStError = "";
			if (sql == "")
			{
				pStError = "La sentencia SQL está vacía";
				return 1;
			}
			pDataOUT = new object[] { sql, empresa };
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Atender("Generic");
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Atender("GenerarRMT");
			return pDataIN.Length;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			// The line written for the call is the record of the program's exit.
			Atender("ActualizarSalidas " + pStCodProg);
			if (string.IsNullOrEmpty(pStCodProg))
			{
				throw new FaultException("Código de programa vacío");
			}
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Atender("BuscarPathProgramaArreglo");
			pDataOUT = pArrPrograma.Select(codigo => (object)(codigo + ".exe")).ToArray();
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Atender("AS_ApplyUpdates " + ProviderName);
			string texto = Delta is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(Delta);
			string[] filas = texto.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (filas.Length == 0)
			{
				ErrorCount = 1;
				return "Delta vacío: no hay filas que aplicar";
			}
			lock (proveedores)
			{
				if (!proveedores.ContainsKey(ProviderName))
				{
					proveedores[ProviderName] = new List<string>();
				}
				proveedores[ProviderName].AddRange(filas);
			}
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Atender("AS_GetRecords " + ProviderName);
			lock (proveedores)
			{
				List<string> filas = Filas(ProviderName);
				List<string> leidas = Count < 0 ? filas : filas.Take(Count).ToList();
				RecsOut = leidas.Count;
				Params = new object[] { RecsOut };
				return Encoding.UTF8.GetBytes(string.Join("\n", leidas));
			}
		}

		public object AS_GetProviderNames()
		{
			Atender("AS_GetProviderNames");
			lock (proveedores)
			{
				return string.Join(",", proveedores.Keys);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Atender("AS_GetParams " + ProviderName);
			lock (proveedores)
			{
				return Filas(ProviderName).Count;
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Atender("AS_RowRequest " + ProviderName);
			return Row;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Atender("AS_DataRequest " + ProviderName);
			return string.Join(",", Data);
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Atender("AS_Execute " + ProviderName);
			lock (proveedores)
			{
				Params = Filas(ProviderName).RemoveAll(fila => fila == CommandText);
			}
		}
	}

	/// <summary>
	/// Builds the fault message itself, as Mono's host needs, so that a FaultException reaches the
	/// client with its text. The endpoints take messages sent to any address, so that a client can
	/// also reach the host through a relay on another port.
	/// </summary>
	public class ManejadorErrores : IErrorHandler, IServiceBehavior
	{
		public bool HandleError(Exception error)
		{
			return true;
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			MessageFault falla = new FaultException(new FaultReason(error.Message), FaultCode.CreateSenderFaultCode(null)).CreateMessageFault();
			fault = Message.CreateMessage(version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
			fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher despachador in serviceHostBase.ChannelDispatchers)
			{
				despachador.ErrorHandlers.Add(this);
				foreach (EndpointDispatcher extremo in despachador.Endpoints)
				{
					extremo.AddressFilter = new MatchAllMessageFilter();
				}
			}
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			string direccion = "net.tcp://localhost:" + args[0] + "/KGnDefsdWCF";
			ServiceHost host = new ServiceHost(typeof(KGnDefsdWCF), new Uri(direccion));
			host.AddServiceEndpoint(typeof(IKGnDefsdWCF), new NetTcpBinding(SecurityMode.None), "");
			host.Description.Behaviors.Add(new ManejadorErrores());
			host.Open();
			Console.WriteLine("Escuchando en " + direccion);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
