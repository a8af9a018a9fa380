/*
 * Runs unattended database backups into a local folder one database at a time, reporting progress
 * through the background worker and logging each outcome. ExecuteUnattendedBackup resolves the
 * folder and the backup kind, checks disk space before each database, and then calls
 * BackupDatabase. BackupDatabase makes a .bak file, a .zip, or both, and records each one with
 * NotifyBackupResult. When a setting allows it, the disk check may delete older .bak files of the
 * same database, keeping the three most recently accessed. The two static progress fields are
 * shared: the caller sets the step, and BackupDatabase advances it between the .bak and .zip of a
 * combined backup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.DefGen;
using System.IO;
using System.Threading.Tasks;


namespace Cyretra.Backup.Uil.MiBackup
{
	public class clsBackupManager
	{
		/// <summary>
		/// Threshold in whole gigabytes, to match the GB values that the space helpers return.
		/// </summary>
		const double MinimumHDDFreeSpaceRequired = 20;
		/// <summary>
		/// Progress step per unit of work; ExecuteUnattendedBackup sets it before any
		/// BackupDatabase call reads it.
		/// </summary>
		static int _ProgressPercent;
		/// <summary>
		/// Running progress value; it is static so BackupDatabase can add a step for the .zip part
		/// of a combined backup.
		/// </summary>
		static int _ProgressValue;
    
		/// <summary>
		/// Cuando elige más de una opción, tiene que hacer un Backup para cada de las marcadas
		/// </summary>
		/// <param name="valDatabases"></param>
		public async static Task<bool> ExecuteUnattendedBackup(string[] valDatabases) {
			bool vResult = true;
			bool vRespaldoAlMenosUna = false;
			if (valDatabases == null || valDatabases.Length == 0) {
				vResult = false;
			} else {
				string vRutaLocalDeRespaldo = GetRutaLocalDeRespaldo();
				if (!LibIO.DirExists(vRutaLocalDeRespaldo)) {
					LibIO.CreateDir(vRutaLocalDeRespaldo);
				}
				eTipoDeRespaldo vTipoDeRespaldo = GetTipoDeRespaldo();
				// Integer division: with 3 databases and both file kinds, the step is 100 / 6 =
				// 16, so progress ends at 96 rather than 100.
				_ProgressPercent = 100 / valDatabases.Length;
				if (vTipoDeRespaldo == eTipoDeRespaldo.RespaldarAmbos) {
					_ProgressPercent = 100 / (valDatabases.Length * 2);
				}
				_ProgressValue = 0;
				foreach (string vDatabase in valDatabases) {
					// A database that could not be backed up stops the remaining ones.
					if (!vResult) {
						break;
					} else {
						_ProgressValue += _ProgressPercent;
						LibMessages.BackgroundWorker.ReportProgress(_ProgressValue, "Iniciando respaldo de la base de datos " + vDatabase);
						// A failed space check notifies the operator and then throws, so it ends
						// the whole run instead of returning false.
						if (!AssertHDDAvailableFreeSpace(vRutaLocalDeRespaldo, vDatabase)) {
							string vMsg = "No se cumple con las condiciones mínimas de espacio en disco. Asegúrese que posee al menos  "
													+ MinimumHDDFreeSpaceRequired + " GB libres en disco.";
							System.Text.StringBuilder vMensajeNotificacion = new System.Text.StringBuilder();
							vMensajeNotificacion.AppendLine("Mi Backúp: No pudo realizar el respaldo, su espacio en disco local es insuficiente");
							vMensajeNotificacion.AppendLine("Para solventar: Ingrese a la máquina donde está configurado el servicio Mi Backúp y asegúrese que tenga al menos " + MinimumHDDFreeSpaceRequired + " GB libres");
							InsertarNotificacionAOperador(vMensajeNotificacion.ToString(), vDatabase);
							throw new LibCyretra.Aos.Catching.CyretraAlertException(vMsg);
						}
						vResult = await BackupDatabase(vDatabase, vRutaLocalDeRespaldo, vTipoDeRespaldo);
						if (vResult) {
							vRespaldoAlMenosUna = true;
						}
					}
				}
			}
			// False for null or empty input, or when no database was backed up.
			return vResult || vRespaldoAlMenosUna;
		}

		static async Task<bool> BackupDatabase(string valDatabaseName, string valRutaLocalDeRespaldo, eTipoDeRespaldo valTipoDeRespaldo) {
			bool vResult = true;
			// A blank name is reported as a failure without contacting the server or writing to
			// the log.
			if (!LibString.IsNullOrEmpty(valDatabaseName, true)) {
				IBackupManagerPdn vPdn = new clsBackupManagerProcess();
				string vError = string.Empty;
				string vBackupFileName = string.Empty;

				// The server is looked up from the scheduled task ID held in global settings,
				// together with the database name.
				string vTareaProgramadaID = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("TareaProgramada", "IDTareaProgramada");
				ITareaProgramadaPdn vTareaProgramadaPdn = new clsTareaProgramadaNav();
				string vServidor = vTareaProgramadaPdn.ObtenerNombreDelServidor(vTareaProgramadaID,valDatabaseName);
				// The backup runs on a thread-pool task; vResult is assigned inside the lambda and
				// returned after the await.
				await Task.Run(() => {
					if (valTipoDeRespaldo == eTipoDeRespaldo.Archivo) {
						LibMessages.BackgroundWorker.ReportProgress(_ProgressValue, "Creando archivo .bak de " + valDatabaseName, string.Empty, false, true);
						vResult = vPdn.ExecuteCopiaDeSeguridad(vServidor, valDatabaseName, valRutaLocalDeRespaldo, ref vBackupFileName, ref vError);
						NotifyBackupResult(vResult, valDatabaseName, vBackupFileName, vError, eTipoDeRespaldo.Archivo);
					} else if (valTipoDeRespaldo == eTipoDeRespaldo.CompresorZip) {
						LibMessages.BackgroundWorker.ReportProgress(_ProgressValue, "Creando archivo .zip de " + valDatabaseName, string.Empty, false, true);
						// Zip backups go to a "Respaldos Zips" subfolder of the local backup path.
						vResult = vPdn.ExecuteRespaldoZip(vServidor, valDatabaseName, Path.Combine(valRutaLocalDeRespaldo, "Respaldos Zips"), ref vBackupFileName, ref vError);
						NotifyBackupResult(vResult, valDatabaseName, vBackupFileName, vError, eTipoDeRespaldo.CompresorZip);
					} else {
						LibMessages.BackgroundWorker.ReportProgress(_ProgressValue, "Creando archivo .bak de " + valDatabaseName, string.Empty, false, true);
						vResult = vPdn.ExecuteCopiaDeSeguridad(vServidor, valDatabaseName, valRutaLocalDeRespaldo, ref vBackupFileName, ref vError);
						NotifyBackupResult(vResult, valDatabaseName, vBackupFileName, vError, eTipoDeRespaldo.Archivo);
						// Adds a second step, which ExecuteUnattendedBackup reserved for this kind
						// by halving the step.
						_ProgressValue += _ProgressPercent;
						LibMessages.BackgroundWorker.ReportProgress(_ProgressValue, "Creando archivo .zip de " + valDatabaseName, string.Empty, false, true);
						bool vResultZip = vPdn.ExecuteRespaldoZip(vServidor, valDatabaseName, Path.Combine(valRutaLocalDeRespaldo, "Respaldos Zips"), ref vBackupFileName, ref vError);
						NotifyBackupResult(vResultZip, valDatabaseName, vBackupFileName, vError, eTipoDeRespaldo.CompresorZip);
						// The database counts as backed up only when both files were made.
						vResult = vResult && vResultZip;
					}
				});
			} else {
				vResult = false;
			}
			return vResult;
		}

		/// <summary>
		/// Writes one log entry per file kind attempted, stamped with the current time and this
		/// machine's name.
		/// </summary>
		static void NotifyBackupResult(bool valDatabaseBackupSuccess, string valDatabaseName, string valBackupFileName, string valError, eTipoDeRespaldo valTipoDeRespaldo) {
			IBitacoraPdn vNav = new clsBitacoraNav();
			Bitacora vBitacora = new Bitacora();
			vBitacora.Fecha = DateTime.Now;
			vBitacora.Equipo = Environment.MachineName;
			vBitacora.BaseDeDatos = valDatabaseName;
			vBitacora.TipoDeEventoAsEnum = eTipoDeEvento.Respaldo;
			vBitacora.ResultadoAsEnum = valDatabaseBackupSuccess ? eResultado.ExitoEnCopiaDeSeguridad : eResultado.FalloEnCopiaDeSeguridad;

			// Detalle is filled only for Archivo or CompresorZip; BackupDatabase always passes one
			// of these two.
			if (valTipoDeRespaldo == eTipoDeRespaldo.Archivo) {
				vBitacora.Detalle = valDatabaseBackupSuccess ? string.Format("Copia de seguridad realizada con éxito en: {0}", valBackupFileName) : string.Format("No se pudo realizar la copia de seguridad de la base de datos: {0}\nError: {1}", valDatabaseName, valError);
			} else if (valTipoDeRespaldo == eTipoDeRespaldo.CompresorZip) {
				vBitacora.Detalle = valDatabaseBackupSuccess ? string.Format("Respaldo .zip realizado con éxito en: {0}", valBackupFileName) : string.Format("No se pudo realizar el respaldo .zip de la base de datos: {0}\nError: {1}", valDatabaseName, valError);
			}
			vNav.InsertarBitacora(vBitacora);
		}

		/// <summary>
		/// Returns the configured local backup path when ChooseCurrent succeeds, otherwise a
		/// default; ExecuteUnattendedBackup creates the folder if it is missing.
		/// </summary>
		public static string GetRutaLocalDeRespaldo() {

			string vRutaLocalDeRespaldo;
			IMiBackupSttsPdn vPdn = new clsMiBackupSttsNav();
			if (vPdn.ChooseCurrent()) {
				vRutaLocalDeRespaldo = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("MiBackupStts", "RutaLocalDeRespaldo");
			} else {
				// Default is a folder on the root of the Program Files drive, e.g. C:\Cyretra
				// Software\<program>; used only when no current settings row is found.
				vRutaLocalDeRespaldo = Path.Combine(Directory.GetDirectoryRoot(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)), "Cyretra Software", LibDefGen.ProgramInfo.ProgramName);
			}
			return vRutaLocalDeRespaldo;
		}

		/// <summary>
		/// Returns false only when space stays under the threshold; any exception other than
		/// AccessViolationException is swallowed and the check passes.
		/// </summary>
		static bool AssertHDDAvailableFreeSpace(string valRutaLocalDeRespaldo, string valDatabase) {
			try {
				long vTotalHDDAvailableFreeSpace = GetTotalHDDAvailableFreeSpace(valRutaLocalDeRespaldo);
				// Because this uses <=, exactly 20 GB free still enters this branch, and so does a
				// -1 from an unmatched drive.
				if (vTotalHDDAvailableFreeSpace <= MinimumHDDFreeSpaceRequired) {
					var vBorrarArchivoViejo = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("MiBackupStts", "BorrarRespaldosViejos");
					// With the setting absent or false, no files are deleted and free space is
					// rechecked.
					if (!LibString.IsNullOrEmpty(vBorrarArchivoViejo, true)) {
						if (LibConvert.SNToBool(vBorrarArchivoViejo)) {
							// Example: 15 GB free plus 7.5 GB held by older backups gives 22.5,
							// which is enough, so those files are deleted and space is rechecked;
							// with only 3 GB releasable the sum is 18 and the check fails at once.
							double vReleasableSpace = GetTotalReleasableSpace(valRutaLocalDeRespaldo, valDatabase, 3);
							if (((vTotalHDDAvailableFreeSpace + vReleasableSpace) < MinimumHDDFreeSpaceRequired)) {
								return false;
							}
							DeleteOldFiles(valRutaLocalDeRespaldo, valDatabase, 3);
						} else {
							// With deletion turned off, exactly 20 GB counts as enough here.
							return vTotalHDDAvailableFreeSpace >= MinimumHDDFreeSpaceRequired;
						}
					}
					// Measured again so any space freed by DeleteOldFiles is counted.
					vTotalHDDAvailableFreeSpace = GetTotalHDDAvailableFreeSpace(valRutaLocalDeRespaldo);
					if (vTotalHDDAvailableFreeSpace < MinimumHDDFreeSpaceRequired) {
						return false;
					}
				}
			} catch (AccessViolationException) {
				throw;
			} catch (Exception) {
			}
			return true;
		}

		/// <summary>
		/// Whole gigabytes free on the ready drive whose name matches the path's root, truncated by
		/// integer division, so 19.9 GB gives 19; returns -1 when no ready drive matches.
		/// </summary>
		static long GetTotalHDDAvailableFreeSpace(string valRutaLocalDeRespaldo) {
			string vDirRoot = Directory.GetDirectoryRoot(valRutaLocalDeRespaldo);
			foreach (var vDrive in DriveInfo.GetDrives()) {
				if (vDrive.IsReady) {
					if (vDrive.Name == vDirRoot) {
						return vDrive.AvailableFreeSpace / 1073741824L;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Sums, in gigabytes, the sizes of the database's .bak files in the "BackedUp" subfolder
		/// beyond the newest valCountOfNewestItemsToKeep by last access time. With five files and a
		/// keep count of 3, the two least recently accessed are counted; an error partway returns
		/// what was summed so far.
		/// </summary>
		static double GetTotalReleasableSpace(string valRutaLocalDeRespaldo, string valDatabase, int valCountOfNewestItemsToKeep) {
			double vResult = 0;
			try {
				Dictionary<string, DateTime> vFiles = new Dictionary<string, DateTime>();
				// The database's own backups only: <database>_yyyyMMddHHmmss.bak.
				string vpattern = valDatabase + "_??????????????.bak";
				List<string> vMatchFiles = Directory.GetFiles(Path.Combine(valRutaLocalDeRespaldo, "BackedUp"), vpattern).ToList();
				if (vMatchFiles != null) {
					vMatchFiles.ForEach(i => vFiles.Add(i, File.GetLastAccessTime(i)));
					// Ordered newest first by last access time, so indexes from the keep count
					// onward are the older files.
					List<KeyValuePair<string, DateTime>> vFilesOrdered = vFiles.OrderByDescending(f => f.Value).ToList();
					for (int i = valCountOfNewestItemsToKeep; i < vFilesOrdered.Count; i++) {
						vResult += new System.IO.FileInfo(vFilesOrdered[i].Key).Length;
					}
				}
			} catch (AccessViolationException) {
				throw;
			} catch (Exception) {
			}
			vResult = vResult / 1073741824d;
			return vResult;
		}

		/// <summary>
		/// Deletes the same selection that GetTotalReleasableSpace counts, using the same pattern
		/// and ordering; an error silently stops the remaining deletions.
		/// </summary>
		static void DeleteOldFiles(string valRutaLocalDeRespaldo, string valDatabase, int valCountOfNewestItemsToKeep) {
			try {
				Dictionary<string, DateTime> vFiles = new Dictionary<string, DateTime>();
				string vpattern = valDatabase + "_??????????????.bak";
				List<string> vMatchFiles = Directory.GetFiles(Path.Combine(valRutaLocalDeRespaldo, "BackedUp"), vpattern).ToList();
				if (vMatchFiles != null) {
					vMatchFiles.ForEach(i => vFiles.Add(i, File.GetLastAccessTime(i)));
					List<KeyValuePair<string, DateTime>> vFilesOrdered = vFiles.OrderByDescending(f => f.Value).ToList();
					for (int i = valCountOfNewestItemsToKeep; i < vFilesOrdered.Count; i++) {
						new System.IO.FileInfo(vFilesOrdered[i].Key).Delete();
					}
				}
			} catch (AccessViolationException) {
				throw;
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Falls back to making both file kinds when reading the current kind throws.
		/// </summary>
		static eTipoDeRespaldo GetTipoDeRespaldo() {
			eTipoDeRespaldo vResult = eTipoDeRespaldo.RespaldarAmbos;
			try {
				vResult = new clsTareaProgramadaNav().GetTipoDeRespaldoActual();
			} catch (Exception) {
			}
			return vResult;
		}

		/// <summary>
		/// Sends a notification to the operator for the database's server; any failure is
		/// swallowed, so a failed notification never keeps ExecuteUnattendedBackup from throwing
		/// its alert.
		/// </summary>
		public static void InsertarNotificacionAOperador(string valMensaje,string valBaseDeDatos) {
			try {
        string vMesg;
				// Instanciar el PDN de TareaProgramada y pedir el servidor.
				string vTareaProgramadaID = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("TareaProgramada", "IDTareaProgramada");
				ITareaProgramadaPdn vPdn = new clsTareaProgramadaNav();
				string vServidor = vPdn.ObtenerNombreDelServidor(vTareaProgramadaID, valBaseDeDatos);
				INotificacionPdn vPdnNotif = new clsNotificacionProcess();
				vPdnNotif.EnviadaNotificacionAlOperador(vServidor, valBaseDeDatos, valMensaje, out vMesg);
			} catch (Exception) {
			}
		}
	}
}
