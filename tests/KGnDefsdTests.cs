using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KGnDefsdBD.Tests
{
	/// <summary>Tests of KGnDefsd's operations, against one stand-in shared by the class.</summary>
	public class KGnDefsdTests : IClassFixture<Servidor>
	{
		private readonly Servidor servidor;
		/// <summary>
		/// xUnit builds a new instance of the class for each test, so this is not carried from one
		/// test to the next.
		/// </summary>
		private object propietario = null;

		public KGnDefsdTests(Servidor servidor)
		{
			this.servidor = servidor;
		}

		private void Escribir(KGnDefsd cliente, string proveedor, string filas)
		{
			Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates(proveedor, filas, -1, out int errores, ref propietario));
			Assert.Equal(0, errores);
		}

		[Fact]
		public void Set_Appserver_apunta_el_canal_al_servidor()
		{
			using KGnDefsd cliente = new KGnDefsd();
			// Before Set_Appserver the client has no usable server, so the call fails, and it is
			// expected to fail as a COMException.
			Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
			cliente.Set_Appserver("localhost", servidor.Puerto);
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
		}

		[Fact]
		public void ProgramLogin_devuelve_codigo_datos_y_error()
		{
			using KGnDefsd cliente = new KGnDefsd();
			cliente.Set_Appserver("localhost", servidor.Puerto);
			Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
			Assert.Equal("Usuario y contraseña son obligatorios", error);
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out error));
			Assert.Equal(new object[] { "ana" }, datos);

			using KGnDefsd sinServidor = new KGnDefsd();
			// PuertoLibre gives a port that was just released, so nothing is expected to listen on
			// it.
			string puerto = Servidor.PuertoLibre();
			sinServidor.Set_Appserver("localhost", puerto);
			// With no server listening, ProgramLogin still returns 0; the failure shows only in
			// the error text, which carries the endpoint address.
			Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
			Assert.Contains("net.tcp://localhost:" + puerto, error);
		}

		[Fact]
		public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
		{
			using KGnDefsd cliente = servidor.Conectar();
			Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void EjecutarSQL_devuelve_codigo_datos_y_error()
		{
			using KGnDefsd cliente = servidor.Conectar();
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out string error));
			// The second element is the session's company, which is empty because this new session
			// never called AsignaEmpresa.
			Assert.Equal(new object[] { "SELECT 1", "" }, datos);
			Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datos, out error));
			Assert.Equal("La sentencia SQL está vacía", error);
		}

		[Fact]
		public void Generic_envia_los_datos_y_DBNull_como_cadena_vacia()
		{
			using KGnDefsd cliente = servidor.Conectar();
			Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out object datos));
			Assert.Equal(new object[] { "a", 7 }, datos);
			Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
			Assert.Equal(new object[] { "" }, datos);
		}

		[Fact]
		public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
		{
			using KGnDefsd cliente = servidor.Conectar();
			cliente.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "", "A", "ana", out object rutas);
			Assert.Equal(new object[] { "NOM.exe", "CON.exe" }, rutas);
		}

		[Fact]
		public void ActualizarSalidas_envia_el_codigo_del_programa()
		{
			using KGnDefsd cliente = servidor.Conectar();
			cliente.ActualizarSalidas("NOMINA");
			// Servidor reads the server's output asynchronously, so the line can arrive after the
			// call returns; the test polls for up to 5 seconds.
			Assert.True(SpinWait.SpinUntil(() => servidor.Escribio("ActualizarSalidas NOMINA") > 0, 5000));
		}

		[Fact]
		public void GenerarRMT_envia_los_datos()
		{
			using KGnDefsd cliente = servidor.Conectar();
			Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
		}

		[Fact]
		public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
		{
			using KGnDefsd cliente = servidor.Conectar();
			cliente.AsignaEmpresa(new object[] { "EMP1" });
			cliente.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out _);
			Assert.Equal("EMP1", ((object[])datos)[1]);
		}

		[Fact]
		public void AS_GetRecords_devuelve_las_filas_y_Params_vacio()
		{
			using KGnDefsd cliente = servidor.Conectar();
			Escribir(cliente, "Lectura", "a\nb\nc");
			object parametros = "escalar";
			object filas = cliente.AS_GetRecords("Lectura", 2, out int leidas, 0, null, ref parametros, ref propietario);
			Assert.Equal("a\nb", Encoding.UTF8.GetString((byte[])filas));
			Assert.Equal(2, leidas);
			Assert.Equal("", parametros);

			parametros = DBNull.Value;
			// A negative count returns every row.
			filas = cliente.AS_GetRecords("Lectura", -1, out leidas, 0, "", ref parametros, ref propietario);
			Assert.Equal("a\nb\nc", Encoding.UTF8.GetString((byte[])filas));
			Assert.Equal("", parametros);
		}

		[Fact]
		public void AS_ApplyUpdates_devuelve_DBNull_o_el_error()
		{
			using KGnDefsd cliente = servidor.Conectar();
			Escribir(cliente, "Escritura", "fila");
			Assert.Equal("Delta vacío: no hay filas que aplicar", cliente.AS_ApplyUpdates("Escritura", "", -1, out int errores, ref propietario));
			Assert.Equal(1, errores);
		}

		[Fact]
		public void Las_demas_peticiones_al_proveedor()
		{
			using KGnDefsd cliente = servidor.Conectar();
			// With rows x, y, x, AS_GetParams counts 3. AS_Execute then removes every row equal to
			// "x" and returns the number removed, 2, which leaves 1 row.
			Escribir(cliente, "Otros", "x\ny\nx");
			Assert.Contains("Otros", ((string)cliente.AS_GetProviderNames()).Split(','));
			Assert.Equal(3, cliente.AS_GetParams("Otros", ref propietario));
			Assert.Equal("fila", cliente.AS_RowRequest("Otros", "fila", 1, ref propietario));
			Assert.Equal("a,b", cliente.AS_DataRequest("Otros", new object[] { "a", "b" }));
			// DBNull.Value is expected to reach the server as a single empty element, which joins
			// to "".
			Assert.Equal("", cliente.AS_DataRequest("Otros", DBNull.Value));
			object parametros = null;
			cliente.AS_Execute("Otros", "x", ref parametros, ref propietario);
			Assert.Equal(2, parametros);
			Assert.Equal(1, cliente.AS_GetParams("Otros", ref propietario));
		}

		[Fact]
		public void Los_errores_del_servidor_llegan_como_COMException_con_su_texto()
		{
			using KGnDefsd cliente = new KGnDefsd();
			cliente.Set_Appserver("localhost", servidor.Puerto);
			COMException error = Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { "a" }));
			Assert.Contains("No hay sesión iniciada", error.Message);

			cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _);
			// After login the check on an empty program code fails, and its message is expected
			// word for word.
			error = Assert.Throws<COMException>(() => cliente.ActualizarSalidas(""));
			Assert.Equal("Código de programa vacío", error.Message);
		}

		[Fact]
		public void Dispose_cierra_el_canal()
		{
			KGnDefsd cliente = servidor.Conectar();
			cliente.Dispose();
			// After Dispose the channel is closed, so the next call fails as a COMException.
			Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
		}
	}

	/// <summary>Drops the connection by restarting the stand-in, which gets a class of its own.</summary>
	public class ReconexionTests
	{
		[Fact]
		public void Tras_una_conexion_caida_se_reconecta_y_repite_el_login()
		{
			using Servidor servidor = new Servidor();
			KGnDefsd cliente = servidor.Conectar();

			// The restart drops the connection and starts a process with no sessions. A successful
			// call here means the client reconnected and logged in again before running the SQL.
			servidor.Reiniciar();
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out _));
			Assert.Equal("SELECT 1", ((object[])datos)[0]);

			servidor.Reiniciar();
			object propietario = null;
			using (KGnDefsd otro = servidor.Conectar())
			{
				otro.AS_ApplyUpdates("Nuevo", "fila", -1, out _, ref propietario);
			}
			object parametros = DBNull.Value;
			object filas = cliente.AS_GetRecords("Nuevo", -1, out int leidas, 0, "", ref parametros, ref propietario);
			Assert.Equal("fila", Encoding.UTF8.GetString((byte[])filas));

			// After a third restart the call is expected to fail with a COMException carrying the
			// inactivity-timeout text.
			servidor.Reiniciar();
			COMException error = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out _));
			Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
			cliente.Dispose();
		}

		[Fact]
		public async Task Tras_un_tiempo_agotado_no_se_repiten_las_escrituras()
		{
			using Servidor servidor = new Servidor();
			// Both clients connect through the relay, so after Retener the server still runs their
			// calls but the replies on those connections are dropped.
			Rele rele = new Rele(servidor.Puerto);
			KGnDefsd escritor = servidor.Conectar(rele.Puerto);
			KGnDefsd consultor = servidor.Conectar(rele.Puerto);
			rele.Retener();

			object propietario = null;
			// The write runs on another thread while the SQL call waits. Both calls stay blocked
			// on lost replies until they time out.
			Task<COMException> escritura = Task.Run(() => Assert.Throws<COMException>(() => escritor.AS_ApplyUpdates("Una vez", "fila", -1, out _, ref propietario)));
			COMException error = Assert.Throws<COMException>(() => consultor.EjecutarSQL(new object[] { "INSERT" }, out _, out _));
			Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
			Assert.Contains("El tiempo de inactividad ha sido superado", (await escritura).Message);
			Assert.Equal(1, servidor.Escribio("EjecutarSQL"));
			using KGnDefsd lector = servidor.Conectar();
			// This client connects directly, bypassing the relay. One row under "Una vez" shows
			// the write was applied once and not repeated.
			Assert.Equal(1, lector.AS_GetParams("Una vez", ref propietario));
		}
	}
}
