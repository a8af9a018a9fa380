using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Brl;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using LibCyretra.Aos.UtilGen;
using Newtonsoft.Json;

namespace Cyretra.Backup.Uil.MiBackup {
	/// <summary>
	/// The business processes that the screens call by name through LibBusinessProcess.
	/// </summary>
	public static class clsProcesosDeNegocio {
		public const string RespaldosSubidosConExito = "Respaldos subidos a la nube con éxito.";

		public static void Registrar() {
			LibBusinessProcess.Register("AutorizarServicioEnLaNube", AutorizarServicioEnLaNube);
			LibBusinessProcess.Register("ObtenerInformacionDelServicioEnLaNube", ObtenerInformacionDelServicioEnLaNube);
			LibBusinessProcess.Register("DescargarRespaldoDesdeLaNube", DescargarRespaldoDesdeLaNube);
			LibBusinessProcess.Register("CompartirRespaldo", CompartirRespaldo);
			LibBusinessProcess.Register("EjecutarTareaProgramada", EjecutarTareaProgramada);
		}

		/// <summary>
		/// Sends the customer that the settings screen saved to the portal; when the portal cannot
		/// be reached, the next save sends it again.
		/// </summary>
		public static async void ActualizarOInsertarCliente(Cliente valCliente) {
			try {
				using (var vClient = new HttpClient() { BaseAddress = new Uri(DashboardViewModel.GetServerUrl()) }) {
					await vClient.PostAsync("api/clientes", new StringContent(JsonConvert.SerializeObject(valCliente), Encoding.UTF8, "application/json"));
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Calls the message's Callback once valProceso is done, with its result or null when it
		/// failed. The process runs off the caller's thread, so that waiting for it on the window's
		/// thread does not block its continuations.
		/// </summary>
		static void Completar(LibBusinessProcessMessage valMessage, Func<Task<object>> valProceso) {
			object vResult = null;
			try {
				vResult = Task.Run(valProceso).GetAwaiter().GetResult();
			} catch (AccessViolationException) {
				throw;
			} catch (Exception) {
			}
			valMessage.Result = vResult;
			valMessage.Callback?.Invoke();
		}

		/// <summary>
		/// A token for the destination's account: by the password grant with its Clave or, without
		/// one, from whoever answers CloudServiceAuthorizationRequestMessage (the program's window).
		/// </summary>
		static void AutorizarServicioEnLaNube(LibBusinessProcessMessage valMessage) {
			DestinoDeRespaldo vDestino = ((RequestDestinoDeRespaldoInfoMessage)valMessage.Content).Destino;
			if (LibString.IsNullOrEmpty(vDestino.Clave)) {
				LibMessages.Notification.Send(new CloudServiceAuthorizationRequestMessage(valMessage, "Autorizar", vDestino.Locacion, vDestino.TipoAsEnum.GetDescription(), vToken => {
					valMessage.Result = vToken;
					valMessage.Callback?.Invoke();
				}));
			} else {
				Completar(valMessage, async () => await clsServicioEnLaNube.ObtenerToken(vDestino.TipoAsEnum, vDestino.Locacion, vDestino.Clave));
			}
		}

		/// <summary>
		/// TotalRespaldos and EspacioDisponible: from the service for the cloud, from the folder
		/// and its drive for a folder.
		/// </summary>
		static void ObtenerInformacionDelServicioEnLaNube(LibBusinessProcessMessage valMessage) {
			DestinoDeRespaldo vDestino = ((RequestDestinoDeRespaldoInfoMessage)valMessage.Content).Destino;
			Completar(valMessage, async () => {
				if (clsServicioEnLaNube.EsServicioEnLaNube(vDestino.TipoAsEnum)) {
					return LibString.IsNullOrEmpty(vDestino.KeyHash) ? null : await clsServicioEnLaNube.ObtenerUso(vDestino);
				}
				return new XElement("Uso", new XElement("TotalRespaldos", Directory.GetFiles(vDestino.Locacion).Count(f => f.EndsWith(".bak") || f.EndsWith(".zip"))),
					new XElement("EspacioDisponible", new DriveInfo(Directory.GetDirectoryRoot(vDestino.Locacion)).AvailableFreeSpace));
			});
		}

		/// <summary>
		/// Downloads the backup into the restore screen's download folder; the result is its path.
		/// </summary>
		static void DescargarRespaldoDesdeLaNube(LibBusinessProcessMessage valMessage) {
			var vRequest = (RequestRespaldoMessage)valMessage.Content;
			Completar(valMessage, async () => {
				string vCarpeta = Path.Combine(clsBackupManager.GetRutaLocalDeRespaldo(), "Downloads");
				LibIO.CreateDir(vCarpeta);
				string vArchivo = Path.Combine(vCarpeta, vRequest.NombreDelRespaldo);
				await clsServicioEnLaNube.Descargar(vRequest.Destino, vRequest.NombreDelRespaldo, vArchivo);
				return vArchivo;
			});
		}

		/// <summary>
		/// A link to the backup in its cloud destination, as a LibResponse; the backup is marked
		/// as shared.
		/// </summary>
		static void CompartirRespaldo(LibBusinessProcessMessage valMessage) {
			var vRespaldo = (Respaldo)valMessage.Content;
			Completar(valMessage, async () => {
				DestinoDeRespaldo vDestino = new clsDestinoDeRespaldoNav().GetByConsecutivo(vRespaldo.ConsecutivoDestinoDeRespaldo);
				string vEnlace = await clsServicioEnLaNube.Compartir(vDestino, vRespaldo.NombreDelRespaldo);
				vRespaldo.CompartidoConCyretraAsBool = true;
				new clsRespaldoNav().DoAction(new List<Respaldo>() { vRespaldo }, eAccionSR.Modificar);
				return new LibResponse(true, vEnlace);
			});
		}

		#region EjecutarTareaProgramada
		/// <summary>
		/// In the background: backs up the task's databases, copies every file not yet sent to
		/// every destination of the task, then reports completion and calls the Callback.
		/// </summary>
		static void EjecutarTareaProgramada(LibBusinessProcessMessage valMessage) {
			var vTarea = (TareaProgramada)valMessage.Content;
			Task.Run(async () => {
				string vResult;
				try {
					vResult = await RespaldarYSubir(vTarea);
				} catch (AccessViolationException) {
					throw;
				} catch (Exception vEx) {
					vResult = vEx.Message;
				}
				valMessage.Result = vResult;
				LibMessages.BackgroundWorker.ReportProgressCompleted(vResult);
				valMessage.Callback?.Invoke();
			});
		}

		static async Task<string> RespaldarYSubir(TareaProgramada valTarea) {
			LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesAdd("TareaProgramada", "IDTareaProgramada", valTarea.ID);
			string[] vBasesDeDatos = valTarea.DetailTareaProgramadaDetBaseDeDatos.Select(d => d.Nombre).ToArray();
			bool vExito = await clsBackupManager.ExecuteUnattendedBackup(vBasesDeDatos);
			string vRuta = clsBackupManager.GetRutaLocalDeRespaldo();
			string vRutaZips = Path.Combine(vRuta, "Respaldos Zips");
			var vArchivos = new List<string>();
			foreach (string vBaseDeDatos in vBasesDeDatos) {
				vArchivos.AddRange(Directory.GetFiles(vRuta, vBaseDeDatos + "_*.bak"));
				if (Directory.Exists(vRutaZips)) {
					vArchivos.AddRange(Directory.GetFiles(vRutaZips, vBaseDeDatos + "_*.zip"));
				}
			}
			var vNav = new clsDestinoDeRespaldoNav();
			List<DestinoDeRespaldo> vDestinos = valTarea.DetailTareaProgramadaDetDestinoDeRespaldo.Select(d => vNav.GetByConsecutivo(d.ConsecutivoDestinoDeRespaldo)).Where(d => d != null).ToList();
			vExito &= vDestinos.Count > 0;
			string vBackedUp = Path.Combine(vRuta, "BackedUp");
			LibIO.CreateDir(vBackedUp);
			int vPaso = 0;
			foreach (string vArchivo in vArchivos) {
				string vBaseDeDatos = vBasesDeDatos.Where(b => Path.GetFileName(vArchivo).StartsWith(b + "_")).OrderByDescending(b => b.Length).First();
				foreach (DestinoDeRespaldo vDestino in vDestinos) {
					LibMessages.BackgroundWorker.ReportProgress(100 * vPaso++ / (vArchivos.Count * vDestinos.Count), "Subiendo " + Path.GetFileName(vArchivo) + " a " + vDestino.TipoAsEnum.GetDescription(), vDestino.Locacion, false, true);
					vExito &= await Subir(valTarea, vBaseDeDatos, vArchivo, vDestino);
				}
				File.Move(vArchivo, Path.Combine(vBackedUp, Path.GetFileName(vArchivo)));
			}
			return vExito ? RespaldosSubidosConExito : "No se pudieron subir todos los respaldos. Revise la bitácora.";
		}

		/// <summary>
		/// Uploads (cloud) or copies (folder) one file, and records the Respaldo row and the log
		/// entry of the upload.
		/// </summary>
		static async Task<bool> Subir(TareaProgramada valTarea, string valBaseDeDatos, string valArchivo, DestinoDeRespaldo valDestino) {
			string vNombre = Path.GetFileName(valArchivo);
			bool vEnLaNube = clsServicioEnLaNube.EsServicioEnLaNube(valDestino.TipoAsEnum);
			string[] vPrograma = new clsMiBackupSttsNav().ObtenerProgramaSegunBaseDeDatos(valBaseDeDatos);
			string vVersionDeMiBackup = typeof(clsProcesosDeNegocio).Assembly.GetName().Version.ToString();
			var vBitacora = new Bitacora() { Fecha = DateTime.Now, Equipo = Environment.MachineName, BaseDeDatos = valBaseDeDatos, TipoDeEventoAsEnum = eTipoDeEvento.SubidaALaNube,
				TamanoDelRespaldo = new FileInfo(valArchivo).Length, SubidoA = valDestino.TipoAsEnum.GetDescription() + ": " + valDestino.Locacion, SiglasDelPrograma = vPrograma[0],
				VersionDelPrograma = vPrograma[1], VersionDeBaseDeDatos = vPrograma[2], NombreDelRespaldo = vNombre, VersionDeMiBackup = vVersionDeMiBackup, NombreOperador = Environment.UserName };
			try {
				string vLocacion = valDestino.Locacion;
				if (vEnLaNube) {
					vBitacora.TiempoDeSubida = await clsServicioEnLaNube.Subir(valDestino, valArchivo);
				} else {
					var vReloj = System.Diagnostics.Stopwatch.StartNew();
					vLocacion = Path.Combine(valDestino.Locacion, vNombre);
					File.Copy(valArchivo, vLocacion, true);
					vBitacora.TiempoDeSubida = vReloj.Elapsed.Ticks;
				}
				new clsRespaldoNav().DoAction(new List<Respaldo>() { new Respaldo() { IDTareaProgramada = valTarea.ID, Fecha = DateTime.Now, BaseDeDatos = valBaseDeDatos,
					ServidorDeOrigen = new clsTareaProgramadaNav().ObtenerNombreDelServidor(valTarea.ID, valBaseDeDatos),
					TipoDeRespaldoAsEnum = vNombre.EndsWith(".zip") ? eTipoDeRespaldo.CompresorZip : eTipoDeRespaldo.Archivo, TamanoDelRespaldo = vBitacora.TamanoDelRespaldo,
					TiempoDeSubida = vBitacora.TiempoDeSubida, ConsecutivoDestinoDeRespaldo = valDestino.Consecutivo, DestinoAsEnum = valDestino.TipoAsEnum, NombreDelRespaldo = vNombre,
					Locacion = vLocacion, VersionDelPrograma = vPrograma[1], VersionDeBaseDeDatos = vPrograma[2], VersionDeMiBackup = vVersionDeMiBackup, AlojadoEnLaNubeAsBool = vEnLaNube } }, eAccionSR.Insertar);
				vBitacora.ResultadoAsEnum = eResultado.Exito;
				vBitacora.Detalle = "Respaldo subido con éxito a: " + vBitacora.SubidoA;
			} catch (AccessViolationException) {
				throw;
			} catch (Exception vEx) {
				vBitacora.ResultadoAsEnum = eResultado.Fallido;
				vBitacora.Detalle = "No se pudo subir el respaldo a: " + vBitacora.SubidoA + "\nError: " + vEx.Message;
			}
			new clsBitacoraNav().InsertarBitacora(vBitacora);
			return vBitacora.ResultadoAsEnum == eResultado.Exito;
		}
		#endregion //EjecutarTareaProgramada
	}
}
