using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace KGnDefsdBD.Tests
{
	/// <summary>
	/// Runs the stand-in of stubs/AppServer with mono on a free local port and keeps the lines it writes.
	/// </summary>
	public sealed class Servidor : IDisposable
	{
		public readonly string Puerto;
		private readonly List<string> lineas = new List<string>();
		private Process proceso;

		public Servidor()
		{
			Puerto = PuertoLibre();
			Iniciar();
		}

		public static string PuertoLibre()
		{
			TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
			escucha.Start();
			int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
			escucha.Stop();
			return puerto.ToString();
		}

		private void Iniciar()
		{
			DirectoryInfo salida = new DirectoryInfo(AppContext.BaseDirectory);
			string exe = Path.Combine(salida.FullName, "../../../../stubs/AppServer/bin", salida.Parent.Name, "net48/AppServer.exe");
			proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
			TaskCompletionSource listo = new TaskCompletionSource();
			proceso.OutputDataReceived += (emisor, linea) =>
			{
				lock (lineas)
				{
					lineas.Add(linea.Data);
				}
				if (linea.Data != null && linea.Data.StartsWith("Escuchando"))
				{
					listo.TrySetResult();
				}
			};
			proceso.BeginOutputReadLine();
			Assert.True(listo.Task.Wait(30000), "El servidor de prueba no arrancó");
		}

		/// <summary>Kills the process and starts it again on the same port: the connections drop.</summary>
		public void Reiniciar()
		{
			Dispose();
			Iniciar();
		}

		public int Escribio(string linea)
		{
			lock (lineas)
			{
				return lineas.Count(escrita => escrita == linea);
			}
		}

		public KGnDefsd Conectar(string puerto = null)
		{
			KGnDefsd cliente = new KGnDefsd();
			cliente.Set_Appserver("localhost", puerto ?? Puerto);
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
			return cliente;
		}

		public void Dispose()
		{
			proceso.Kill();
			proceso.WaitForExit();
		}
	}

	/// <summary>
	/// Passes local connections on to a port. After Retener, what the server answers on the
	/// connections opened until then is dropped: the server runs the call, the reply is lost.
	/// </summary>
	public sealed class Rele
	{
		public readonly string Puerto;
		private int generacion;

		public Rele(string destino)
		{
			TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
			escucha.Start();
			Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient cliente = await escucha.AcceptTcpClientAsync();
					TcpClient servidor = new TcpClient("localhost", int.Parse(destino));
					_ = cliente.GetStream().CopyToAsync(servidor.GetStream());
					_ = Devolver(servidor.GetStream(), cliente.GetStream(), generacion);
				}
			});
		}

		public void Retener()
		{
			generacion++;
		}

		private async Task Devolver(Stream desde, Stream hacia, int suya)
		{
			byte[] bufer = new byte[4096];
			int leidos;
			while ((leidos = await desde.ReadAsync(bufer)) > 0)
			{
				if (suya == generacion)
				{
					await hacia.WriteAsync(bufer, 0, leidos);
				}
			}
		}
	}
}
