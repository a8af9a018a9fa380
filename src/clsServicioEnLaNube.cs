/*
 * Each call builds its own HttpClient on the service address and reads JSON replies with
 * Newtonsoft. Every call except ObtenerToken signs its requests with the destination's KeyHash as
 * bearer token; ObtenerToken signs in with email and password instead. Apart from a refused
 * sign-in, an unsuccessful status surfaces as an exception from EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Cnf;
using Newtonsoft.Json.Linq;

namespace Cyretra.Backup.Uil.MiBackup {
	/// <summary>
	/// Client of the OneDrive and Google Drive services: sign-in by password grant, and the
	/// account's files, usage and shares. The address of each service is the appSetting
	/// "OneDriveUrl" or "GoogleDriveUrl".
	/// </summary>
	public static class clsServicioEnLaNube {
		/// <summary>
		/// 4 MiB, that is 4,194,304 bytes per PUT.
		/// </summary>
		const int TamanoDelBloque = 4 * 1024 * 1024;

		public static bool EsServicioEnLaNube(eTipoDestinoDeRespaldo valTipo) {
			return valTipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive || valTipo == eTipoDestinoDeRespaldo.GoogleDrive;
		}

		static Uri UrlDelServicio(eTipoDestinoDeRespaldo valTipo) {
			// Every type other than GoogleDrive, not only OneDrive, gets the OneDriveUrl address.
			string vUrl = LibAppSettings.ReadAppSettingsKey(valTipo == eTipoDestinoDeRespaldo.GoogleDrive ? "GoogleDriveUrl" : "OneDriveUrl");
			// The trailing slash makes relative paths such as "token" extend the base path rather
			// than replace its last segment.
			return new Uri(vUrl.EndsWith("/") ? vUrl : vUrl + "/");
		}

		/// <summary>
		/// The account's token, or null when the service refuses the email and password.
		/// </summary>
		public static async Task<string> ObtenerToken(eTipoDestinoDeRespaldo valTipo, string valEmail, string valClave) {
			// A form-encoded password grant posted to token, with the client ID and secret of the
			// chosen service.
			bool vEsGoogle = valTipo == eTipoDestinoDeRespaldo.GoogleDrive;
			var vCampos = new Dictionary<string, string>() {
				{ AppConstants.Authentication.GrantTypeKeyName, AppConstants.Authentication.PasswordGrantTypeKeyName },
				{ AppConstants.Authentication.UserNameKeyName, valEmail },
				{ AppConstants.Authentication.PasswordKeyName, valClave },
				{ AppConstants.Authentication.ClientIdKeyName, vEsGoogle ? AppConstants.GoogleDriveClientId : AppConstants.OneDriveClientId },
				{ AppConstants.Authentication.ClientSecretKeyName, vEsGoogle ? AppConstants.GoogleDriveClientSecret : AppConstants.OneDriveClientSecret }
			};
			using (var vClient = new HttpClient() { BaseAddress = UrlDelServicio(valTipo) }) {
				HttpResponseMessage vResponse = await vClient.PostAsync("token", new FormUrlEncodedContent(vCampos));
				// Any unsuccessful status, not only refused credentials, gives null.
				if (!vResponse.IsSuccessStatusCode) {
					return null;
				}
				return (string)JObject.Parse(await vResponse.Content.ReadAsStringAsync())[AppConstants.Authentication.AccessTokenKeyName];
			}
		}

		static HttpClient Cliente(DestinoDeRespaldo valDestino) {
			var vClient = new HttpClient() { BaseAddress = UrlDelServicio(valDestino.TipoAsEnum) };
			// The caller owns and disposes the client.
			vClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.Headers.Bearer, valDestino.KeyHash);
			return vClient;
		}

		/// <summary>
		/// Uploads the file in blocks, each with its Content-Range; returns the time it took, in
		/// ticks.
		/// </summary>
		public static async Task<long> Subir(DestinoDeRespaldo valDestino, string valArchivo) {
			Stopwatch vReloj = Stopwatch.StartNew();
			using (HttpClient vClient = Cliente(valDestino))
			using (FileStream vArchivo = File.OpenRead(valArchivo)) {
				string vNombre = Uri.EscapeDataString(Path.GetFileName(valArchivo));
				var vBloque = new byte[TamanoDelBloque];
				long vInicio = 0;
				// A do-while, so at least one PUT is sent. For a 10,485,760-byte file the ranges
				// are 0-4194303, 4194304-8388607 and 8388608-10485759, each over 10485760, all
				// sent to the same files/ name.
				do {
					int vLeidos = await vArchivo.ReadAsync(vBloque, 0, vBloque.Length);
					var vContenido = new ByteArrayContent(vBloque, 0, vLeidos);
					vContenido.Headers.ContentType = new MediaTypeHeaderValue(AppConstants.Headers.OctetStreamContentType);
					vContenido.Headers.Add(AppConstants.Headers.ContentRange, string.Format("bytes {0}-{1}/{2}", vInicio, vInicio + vLeidos - 1, vArchivo.Length));
					(await vClient.PutAsync("files/" + vNombre, vContenido)).EnsureSuccessStatusCode();
					vInicio += vLeidos;
				} while (vInicio < vArchivo.Length);
			}
			// Elapsed.Ticks counts 100 ns units, and the time covers reading the file as well as
			// sending it. A failed block throws before this line is reached.
			return vReloj.Elapsed.Ticks;
		}

		public static async Task Descargar(DestinoDeRespaldo valDestino, string valNombreDelRespaldo, string valArchivo) {
			using (HttpClient vClient = Cliente(valDestino))
			using (HttpResponseMessage vResponse = await vClient.GetAsync("files/" + Uri.EscapeDataString(valNombreDelRespaldo))) {
				// The status is checked before File.Create, so a failed request leaves no file
				// behind; an existing file at valArchivo is overwritten.
				vResponse.EnsureSuccessStatusCode();
				using (FileStream vArchivo = File.Create(valArchivo)) {
					await vResponse.Content.CopyToAsync(vArchivo);
				}
			}
		}

		/// <summary>
		/// TotalRespaldos and EspacioDisponible of the account, as the destination's usage reply
		/// gives them.
		/// </summary>
		public static async Task<XElement> ObtenerUso(DestinoDeRespaldo valDestino) {
			using (HttpClient vClient = Cliente(valDestino)) {
				HttpResponseMessage vResponse = await vClient.GetAsync("usage");
				vResponse.EnsureSuccessStatusCode();
				JObject vUso = JObject.Parse(await vResponse.Content.ReadAsStringAsync());
				// The reply's field names have to match the view model's property names.
				return new XElement("Uso", new XElement(DestinoDeRespaldoViewModel.TotalRespaldosPropertyName, (long)vUso[DestinoDeRespaldoViewModel.TotalRespaldosPropertyName]),
					new XElement(DestinoDeRespaldoViewModel.EspacioDisponiblePropertyName, (long)vUso[DestinoDeRespaldoViewModel.EspacioDisponiblePropertyName]));
			}
		}

		/// <summary>
		/// A link through which the file can be downloaded.
		/// </summary>
		public static async Task<string> Compartir(DestinoDeRespaldo valDestino, string valNombreDelRespaldo) {
			using (HttpClient vClient = Cliente(valDestino)) {
				// Posts an empty body and reads the download link from the reply's link field.
				HttpResponseMessage vResponse = await vClient.PostAsync("share/" + Uri.EscapeDataString(valNombreDelRespaldo), new StringContent(string.Empty));
				vResponse.EnsureSuccessStatusCode();
				return (string)JObject.Parse(await vResponse.Content.ReadAsStringAsync())["link"];
			}
		}
	}
}
