/*
 * Declares the COM-visible set of calls that KGnDefsd forwards to a remote service. Set_Appserver
 * has to run before any other call, because it builds the channel the others use.
 */
using System;
using System.Runtime.InteropServices;

namespace KGnDefsdBD
{
	[Guid("0AD7D219-AA69-4E14-B431-73573C234EFE"), ComVisible(true)]
	public interface IKGnDefsd
	{
		void Set_Appserver(string servidor, string puerto);
		int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(String pStCodProg);
		void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
		int GenerarRMT(Object pDataIN);
		void AsignaEmpresa(Object pDataIN);
		int EjecutarSQL(Object pDataIN, out object pDataOUT, out String pStError);
	}
}
