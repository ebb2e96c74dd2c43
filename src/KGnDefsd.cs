/*
 * Exposes a remote service to COM callers. Each public method converts the COM variants it
 * receives into the arrays the service contract expects, forwards the call over the channel held
 * in com, and turns failures into COMException. Set_Appserver must run first, because it records
 * the server and port and creates the channel. ProgramLogin then records its input. After some
 * communication errors, InicializaServer uses those recorded values to build a new channel and log
 * in again, and the call is sent once more. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using KactusDiscovery;
using KGnDefsdBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnDefsdBD
{
	[Guid("7389B061-9353-4A78-A2E3-AB776A59DBB7"), ProgId("KGnDefsdBD.KGnDefsd"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
	public class KGnDefsd : IKGnDefsd, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Null until Set_Appserver runs; a call made earlier throws NullReferenceException, which
		/// the catch-all handlers rethrow as COMException.
		/// </summary>
		private IKGnDefsdWCF com;
		/// <summary>
		/// The login input, kept so InicializaServer can repeat the login; g_data_out and
		/// g_Txterror receive that repeated login's outputs.
		/// </summary>
		private Object g_data_in;
		private Object g_data_out;
		private String g_Txterror;
		/// <summary>
		/// Recorded by Set_Appserver so a reconnect targets the same endpoint.
		/// </summary>
		private string g_servidor;
		private string g_puerto;

		/// <summary>
		/// Appended to the exception type name on timeouts and, in some methods, on lost
		/// connections; the AS_ methods join the two with no separator, the others with two spaces.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		#region METODOS APP SERVER
		/// <summary>
		/// The delta is resent after one reconnect on communication errors. If the retry fails too,
		/// that exception escapes uncaught and not as a COMException. A timeout is not resent.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{

				object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

				// A null result is returned as DBNull.Value, which COM interop passes to the
				// caller as a null variant rather than an empty one.
				if  (retorno == null)
				{
					return DBNull.Value;
				}
				return retorno;
			}
			catch (FaultException ex)
			{
				// FaultException derives from CommunicationException, so a fault reported by the
				// service is caught here first, is never retried, and passes on only its message.
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// If the repeated login returns 1, InicializaServer throws a COMException with the
				// server's error text, and the delta is not resent.
				InicializaServer();
				object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (retorno == null)
				{
					return DBNull.Value;
				}
				return retorno;
			}
			catch (TimeoutException e)
			{
				// The server may have applied the delta before the reply was lost, so it is not resent.
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                // Any other failure keeps its exception type name, joined directly to its message.
                throw new COMException(e.GetType().FullName + e.Message);
			}

		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// A null CommandText is sent as an empty string.
			if (CommandText == null)
			{
				CommandText = "";
			}
			// A DBNull Params becomes "" and, not being an array, is wrapped below, so the service
			// receives { "" }.
			if (Params is DBNull)
			{
				Params = "";
			}

			Object[] pParams;
			// The contract takes object[]: an array passes as it is, and a single value is
			// wrapped, so Params = 5 is sent as { 5 }.
			if (Params is Object[])
			{
				pParams = (Object[])Params;
			}
			else
			{
				pParams = new Object[1];
				pParams[0] = Params;
			}

			try
			{

				object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
				// Params is reset to "" on return, so values the service writes back into pParams
				// never reach the caller.
				Params = "";
				return retorno;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
				Params = "";
				return retorno;
			}
			catch (TimeoutException)
			{
				// Unlike AS_ApplyUpdates, a timeout here also reconnects and reads again.
				InicializaServer();
				object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
				Params = "";
				return retorno;
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			Object[] pData;

			// The cast sits outside the try, so a Data that is not an object[] reaches the caller
			// as an unwrapped InvalidCastException; a null Data is not DBNull and is sent as a
			// null array.
			if (!(Data is DBNull))
			{
				pData = (Object[])Data;
			}

			else
			{
				pData = new Object[1];
				pData[0] = "";
			}


			try
			{
				return com.AS_DataRequest(ProviderName, pData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				// The request is resent once after reconnecting; a timeout is not resent.
				return com.AS_DataRequest(ProviderName, pData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}

		}

		public object AS_GetProviderNames()
		{
			try
			{
				// Same pattern: one reconnect and retry on a communication error, and none on a
				// timeout.
				return com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				// Row and OwnerData go to the service unchanged, with no DBNull substitution as in
				// AS_GetRecords.
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// AS_Execute does not reconnect; a communication error only becomes a
				// COMException, and com keeps the broken channel until another method reconnects
				// or Set_Appserver replaces it.
				throw new COMException(ex.Message);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		#endregion

		/// <summary>
		/// Replaces the channel with a new one to the recorded server and port, then repeats
		/// ProgramLogin with the stored input.
		/// </summary>
		private void InicializaServer()
		{
			this.Set_Appserver(g_servidor, g_puerto);

			// Only a result of 1 counts as a failed login. ProgramLogin returns 0 on communication
			// and timeout errors, so those do not raise here.
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
			{
				throw new COMException(g_Txterror);
			}
		}

		#region METODOS


		public void Set_Appserver(string servidor, string puerto)
		{
			this.g_servidor = servidor;
			this.g_puerto = puerto;

			// Any channel that existed before is aborted before it is replaced.
			if (com != null)
			{
				((IClientChannel)com).Abort();
			}
			// The new channel is assigned only after the old one is aborted, so com never points
			// at a channel that was abandoned without being aborted.
			com = new ServiceWrapper<IKGnDefsdWCF>(servidor, puerto).Channel;
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Stored before the call, so the input stays available for reconnects even if this
				// login fails.
				g_data_in = p_data_in;
				Object[] pOutDataOut;
				// The cast is inside the try, so a non-array input becomes a COMException carrying
				// only the cast's message.
				int pintRespuesta = com.ProgramLogin((Object[])p_data_in, out pOutDataOut, out p_txtError);
				p_data_out = pOutDataOut;
				return pintRespuesta;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Connection and timeout errors do not throw: the method returns 0, with the
				// output set to a boxed 0 and the error text in p_txtError.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (Exception e)
			{
				throw new COMException(e.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			Object[] pInDataIN;

			// A DBNull input is sent as { "" }; other values are cast outside the try, so a
			// non-array raises an unwrapped InvalidCastException.
			if (pDataIN is DBNull)
			{

				pInDataIN = new Object[1];
				pInDataIN[0] = "";
			}
			else
			{
				pInDataIN = (Object[])pDataIN;
			}
			try
			{
				Object[] pOutDataOut;
				int pintRespuesta = com.Generic(pInDataIN, out pOutDataOut);
				pDataOUT = pOutDataOut;
				return pintRespuesta;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
                // Generic neither reconnects nor retries; a lost connection is reported with the
                // inactivity text.
                throw new COMException(e.GetType().FullName + Message);
			}
			catch (TimeoutException e)
			{
                throw new COMException(e.GetType().FullName + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}

		}

		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
                // From here on, the methods join the type name and text with two spaces, and none
                // of them reconnects or retries.
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
		{
			try
			{
				Object[] pOutDataOut;

				// The out array from the service is handed back as a single COM variant.
				com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pOutDataOut);
				pDataOUT = pOutDataOut;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public int GenerarRMT(Object pDataIN)
		{
			try
			{
				// The service's integer result is returned unchanged; the cast is inside the try,
				// so bad input becomes a COMException.
				return com.GenerarRMT((Object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void AsignaEmpresa(Object pDataIN)
		{
			try
			{
				// Any failure, including a bad cast, reaches the caller as a COMException.
				com.AsignaEmpresa((Object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException e)
			{
                throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}


		public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
		{
			Object[] pDataOUT2;

			try
			{
				// The cast is inside the try, so a non-array input is reported through the
				// catch-all handler.
				int pinResponse = com.EjecutarSQL((Object[])pDataIN, out pDataOUT2, out pStError);
				pDataOUT = pDataOUT2;

				return pinResponse;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Reconnect and retry once.
				InicializaServer();

				Object[] pDataOUT3;

				// The retry sends the same pDataIN on the new channel; if the repeated login
				// fails, InicializaServer's COMException escapes instead.
				int pinResponse2 = com.EjecutarSQL((Object[])pDataIN, out pDataOUT3, out pStError);
				pDataOUT = pDataOUT3;

				return pinResponse2;
			}
			catch (TimeoutException e)
			{
				// The server may have run the statement before the reply was lost, so it is not run again.
				throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + "  " + e.Message);
			}

		}
		#endregion

		/// <summary>
		/// Has no body, and nothing subscribes it to the channel.
		/// </summary>
		private void OnChannelFaulted(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// A faulted channel is aborted, because Close on a faulted channel throws; otherwise Close
		/// is tried first.
		/// </summary>
		public void Dispose()
		{
			if (com != null)
			{
				if (((IClientChannel)com).State == CommunicationState.Faulted)
				{
					((IClientChannel)com).Abort();
				}
				else
				{
					try
					{
						((IClientChannel)com).Close();
					}
					catch (CommunicationException)
					{
						// A dropped session can leave the channel Opened; Close then fails, so it is aborted too.
						((IClientChannel)com).Abort();
					}
				}

			}
		}
	}
}
