using System;
using System.Linq;
using System.Threading;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Brl;
using LibCyretra.Aos.UI.Mvvm.Messaging;

namespace Cyretra.Backup.MiBackup {
	/// <summary>
	/// MiBackup.exe. With task=&lt;ID&gt; backup=&lt;db1&gt;,&lt;db2&gt;, as the scheduled task calls it, it runs
	/// that task with no window; otherwise it opens the program's window. The unattended path
	/// names no WPF type, so it also runs where WPF cannot.
	/// </summary>
	public static class Programa {
		[STAThread]
		public static int Main(string[] args) {
			string vTarea = Argumento(args, "task=");
			string vBasesDeDatos = Argumento(args, "backup=");
			if (vTarea != null && vBasesDeDatos != null) {
				return EjecutarDesatendido(vTarea, vBasesDeDatos.Split(','));
			}
			return clsVentanas.Abrir();
		}

		static string Argumento(string[] valArgs, string valNombre) {
			string vArgumento = valArgs.FirstOrDefault(a => a.StartsWith(valNombre, StringComparison.OrdinalIgnoreCase));
			return vArgumento == null ? null : vArgumento.Substring(valNombre.Length);
		}

		/// <summary>
		/// Backs up the named databases of the task and copies them to its destinations. The exit
		/// code is 0 when every backup went up, 1 otherwise and 2 when the task does not exist.
		/// </summary>
		static int EjecutarDesatendido(string valIDTareaProgramada, string[] valBasesDeDatos) {
			clsProcesosDeNegocio.Registrar();
			LibGpParams vParams = new LibGpParams();
			vParams.AddInString("ID", valIDTareaProgramada, 50);
			TareaProgramada vTarea = new clsTareaProgramadaNav().GetData(eProcessMessageType.SpName, "TareaProgramadaGET", vParams.Get(), true).FirstOrDefault();
			if (vTarea == null) {
				Console.Error.WriteLine("No existe la tarea programada " + valIDTareaProgramada + ".");
				return 2;
			}
			LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesAdd("TareaProgramada", "IDTareaProgramada", vTarea.ID);
			foreach (TareaProgramadaDetBaseDeDatos vDetalle in vTarea.DetailTareaProgramadaDetBaseDeDatos.Where(d => !valBasesDeDatos.Contains(d.Nombre)).ToList()) {
				vTarea.DetailTareaProgramadaDetBaseDeDatos.Remove(vDetalle);
			}
			using (var vTerminado = new ManualResetEventSlim()) {
				var vMensaje = new LibBusinessProcessMessage() { Content = vTarea, Callback = vTerminado.Set };
				LibMessages.BackgroundWorker.RegisterReportProgress(vTerminado, a => Console.WriteLine(a.PrimaryMessage));
				LibBusinessProcess.Call("EjecutarTareaProgramada", vMensaje);
				vTerminado.Wait();
				LibMessages.BackgroundWorker.Unregister(vTerminado);
				Console.WriteLine(vMensaje.Result);
				return LibString.S1IsEqualToS2(vMensaje.Result as string, clsProcesosDeNegocio.RespaldosSubidosConExito) ? 0 : 1;
			}
		}
	}
}
