using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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

		public bool Escribio(string linea)
		{
			lock (lineas)
			{
				return lineas.Contains(linea);
			}
		}

		public KGnDefsd Conectar()
		{
			KGnDefsd cliente = new KGnDefsd();
			cliente.Set_Appserver("localhost", Puerto);
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
			return cliente;
		}

		public void Dispose()
		{
			proceso.Kill();
			proceso.WaitForExit();
		}
	}
}
