// Does a caller's part through KGnDefsd: dotnet run --project example -- HOST PORT USER PASSWORD
using KGnDefsdBD;
using System;
using System.Text;

KGnDefsd servidor = new KGnDefsd();
// args[0] is the server's host and args[1] its port.
servidor.Set_Appserver(args[0], args[1]);

int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + (datos is object[] usuario ? string.Join(",", usuario) : "") + " " + error);
// A nonzero code means the login was refused, so the program exits with 1 and makes no further
// calls.
if (login != 0)
{
	return 1;
}

Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());

object propietario = null;
// The two lines of the delta text are sent as two rows for provider "Clientes".
object resultado = servidor.AS_ApplyUpdates("Clientes", "fila 1\nfila 2", -1, out int errores, ref propietario);
Console.WriteLine("AS_ApplyUpdates: errores " + errores + ", resultado " + resultado);

object parametros = DBNull.Value;
// A count of -1 asks for every row, and the result is read as UTF-8 bytes.
object filas = servidor.AS_GetRecords("Clientes", -1, out int leidas, 0, null, ref parametros, ref propietario);
Console.WriteLine("AS_GetRecords: " + leidas + " filas\n" + Encoding.UTF8.GetString((byte[])filas));

int sql = servidor.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out error);
Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(",", (object[])salida) + " " + error);

servidor.Dispose();
return 0;
