// Stand-in for the vendor's web portal (news, vault update, customer products by tax id, sharing)
// and for the OneDrive and Google Drive sign-in and storage services, which cannot be reached from
// this machine. It keeps what it is sent in a folder and answers from that folder: nothing canned.
// The folder (<svc> is the first path segment of a cloud call, e.g. onedrive or googledrive):
//   portal/news.json                   put there by an operator: [{"Titulo","Mensaje","Fecha"}, ...]
//   portal/clientes/<idFiscal>.json    put there by an operator: ["product name", ...]
//   portal/boveda/<correo>.json        written by POST api/account/updateboveda
//   portal/clientes/datos/<idFiscal>.json  written by POST api/clientes
//   portal/compartidos/<guid>.json     written by POST api/mibackup/share
//   <svc>/cuentas/<usuario>.txt        an account: an operator puts a file there whose whole content
//                                      is the password (a trailing newline is ignored)
//   <svc>/tokens/<token>.txt           written by POST <svc>/token, holds the user name
//   <svc>/archivos/<usuario>/<nombre>  written by PUT <svc>/files/<nombre>
//   <svc>/compartidos/<guid>.txt       written by POST <svc>/share/<nombre>: user and name, one a line
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiBackup.Stubs.WebServer {
    public class ServidorWeb {
        /// <summary>
        /// The space reported by the usage route is this fixed quota less the bytes the user has
        /// stored, floored at 0. It is not a quota read from the account, as the real OneDrive and
        /// Google Drive services report.
        /// </summary>
        public const long CuotaPorDefecto = 5L * 1024 * 1024 * 1024;

        private readonly string mCarpeta;
        private readonly string mPrefijo;
        private readonly string mRutaBase;
        private readonly long mCuota;
        private HttpListener mEscucha;

        public ServidorWeb(string valCarpeta, string valPrefijo) : this(valCarpeta, valPrefijo, CuotaPorDefecto) { }

        public ServidorWeb(string valCarpeta, string valPrefijo, long valCuota) {
            if (!valPrefijo.EndsWith("/")) valPrefijo += "/";
            var vUri = new Uri(valPrefijo);
            if (vUri.Scheme != "http" || vUri.Host != "127.0.0.1")
                throw new ArgumentException("El prefijo debe ser http://127.0.0.1:<puerto>/", nameof(valPrefijo));
            mCarpeta = Path.GetFullPath(valCarpeta);
            mPrefijo = valPrefijo;
            mRutaBase = vUri.AbsolutePath;
            mCuota = valCuota;
        }

        public string Carpeta => mCarpeta;
        public string Prefijo => mPrefijo;

        public void Iniciar() {
            Directory.CreateDirectory(mCarpeta);
            var vEscucha = new HttpListener();
            vEscucha.Prefixes.Add(mPrefijo);
            vEscucha.Start();
            mEscucha = vEscucha;
            new Thread(() => Escuchar(vEscucha)) { IsBackground = true, Name = "ServidorWeb" }.Start();
        }

        public void Detener() {
            var vEscucha = Interlocked.Exchange(ref mEscucha, null);
            if (vEscucha == null) return;
            try { vEscucha.Stop(); vEscucha.Close(); } catch (ObjectDisposedException) { }
        }

        private void Escuchar(HttpListener valEscucha) {
            while (valEscucha.IsListening) {
                HttpListenerContext vContexto;
                try {
                    vContexto = valEscucha.GetContext();
                } catch (Exception) {
                    if (!valEscucha.IsListening) break;
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Atender(vContexto));
            }
        }

        private void Atender(HttpListenerContext valContexto) {
            Respuesta vRespuesta;
            try {
                vRespuesta = Enrutar(valContexto.Request);
            } catch (Exception vEx) {
                vRespuesta = Error(500, vEx.Message);
            }
            try {
                Enviar(valContexto.Response, vRespuesta);
            } catch (Exception) {
                // The client went away; nothing to do.
            }
        }

        private Respuesta Enrutar(HttpListenerRequest valPeticion) {
            // The raw path, so that an escaped "/" or backslash stays inside its segment and is refused.
            string vRuta = valPeticion.RawUrl.Split('?')[0];
            if (!vRuta.StartsWith(mRutaBase, StringComparison.Ordinal)) return NoEncontrado();
            string[] vPartes = vRuta.Substring(mRutaBase.Length).TrimEnd('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (vPartes[0].Equals("api", StringComparison.OrdinalIgnoreCase)) return EnrutarPortal(valPeticion, vPartes);
            if (vPartes.Length >= 2) return EnrutarServicio(valPeticion, vPartes);
            return NoEncontrado();
        }

        // ---- Portal ----

        private Respuesta EnrutarPortal(HttpListenerRequest valPeticion, string[] valPartes) {
            string vMetodo = valPeticion.HttpMethod;
            string vPortal = Path.Combine(mCarpeta, "portal");
            if (vMetodo == "GET" && Es(valPartes, "api", "mibackup", "news"))
                return ArchivoJsonOLista(Path.Combine(vPortal, "news.json"));
            if (vMetodo == "GET" && Es(valPartes, "api", "clientes", "*", "productos")) {
                if (!NombreValido(valPartes[2])) return Error(400, "Identificador fiscal no válido");
                return ArchivoJsonOLista(Path.Combine(vPortal, "clientes", valPartes[2] + ".json"));
            }
            if (vMetodo == "POST" && Es(valPartes, "api", "account", "updateboveda")) {
                JObject vObjeto = LeerObjeto(valPeticion);
                if (vObjeto == null) return Error(400, "Se esperaba un objeto JSON");
                string vCorreo = (vObjeto.GetValue("correo", StringComparison.OrdinalIgnoreCase) as JValue)?.Value?.ToString();
                if (string.IsNullOrWhiteSpace(vCorreo)) return Error(400, "Falta el correo");
                if (!NombreValido(vCorreo)) return Error(400, "Correo no válido");
                Guardar(Path.Combine(vPortal, "boveda", vCorreo + ".json"), vObjeto.ToString());
                return Json(200, new { ok = true });
            }
            if (vMetodo == "POST" && Es(valPartes, "api", "clientes")) {
                JObject vObjeto = LeerObjeto(valPeticion);
                string vIdFiscal = (vObjeto?.GetValue("IdFiscal", StringComparison.OrdinalIgnoreCase) as JValue)?.Value?.ToString();
                if (string.IsNullOrWhiteSpace(vIdFiscal) || !NombreValido(vIdFiscal)) return Error(400, "Falta el identificador fiscal");
                Guardar(Path.Combine(vPortal, "clientes", "datos", vIdFiscal + ".json"), vObjeto.ToString());
                return Json(200, new { ok = true });
            }
            if (vMetodo == "POST" && Es(valPartes, "api", "mibackup", "share")) {
                JObject vObjeto = LeerObjeto(valPeticion);
                if (vObjeto == null) return Error(400, "Se esperaba un objeto JSON");
                Guardar(Path.Combine(vPortal, "compartidos", Guid.NewGuid().ToString("N") + ".json"), vObjeto.ToString());
                return Json(200, new { ok = true });
            }
            return NoEncontrado();
        }

        // ---- Cloud storage services (<svc>/...) ----

        private Respuesta EnrutarServicio(HttpListenerRequest valPeticion, string[] valPartes) {
            string vMetodo = valPeticion.HttpMethod;
            string vServicio = valPartes[0];
            if (!NombreValido(vServicio)) return NoEncontrado();
            string vDir = Path.Combine(mCarpeta, vServicio);
            if (vMetodo == "POST" && Es(valPartes, "*", "token")) return EmitirToken(vDir, valPeticion);
            if (vMetodo == "GET" && Es(valPartes, "*", "shared", "*")) return EntregarCompartido(vDir, valPartes[2]);

            string vCuenta = Autenticar(vDir, valPeticion);
            if (vCuenta == null) return Error(401, "Falta el token o no es válido");
            string vArchivos = Path.Combine(vDir, "archivos", vCuenta);
            if (vMetodo == "PUT" && Es(valPartes, "*", "files", "*")) return Subir(vArchivos, valPartes[2], valPeticion);
            if (vMetodo == "GET" && Es(valPartes, "*", "files", "*")) {
                if (!NombreValido(valPartes[2])) return Error(400, "Nombre de archivo no válido");
                string vArchivo = Path.Combine(vArchivos, valPartes[2]);
                return File.Exists(vArchivo) ? Binario(vArchivo) : NoEncontrado();
            }
            if (vMetodo == "GET" && Es(valPartes, "*", "usage")) {
                var vLista = Directory.Exists(vArchivos) ? new DirectoryInfo(vArchivos).GetFiles() : new FileInfo[0];
                long vUsado = vLista.Sum(vF => vF.Length);
                return Json(200, new { TotalRespaldos = vLista.Length, EspacioDisponible = Math.Max(0, mCuota - vUsado) });
            }
            if (vMetodo == "POST" && Es(valPartes, "*", "share", "*")) {
                string vNombre = valPartes[2];
                if (!NombreValido(vNombre)) return Error(400, "Nombre de archivo no válido");
                if (!File.Exists(Path.Combine(vArchivos, vNombre))) return NoEncontrado();
                string vId = Guid.NewGuid().ToString("N");
                Guardar(Path.Combine(vDir, "compartidos", vId + ".txt"), vCuenta + "\n" + vNombre + "\n");
                return Json(200, new { link = mPrefijo + Uri.EscapeDataString(vServicio) + "/shared/" + vId });
            }
            return NoEncontrado();
        }

        /// <summary>
        /// A token is issued for a password grant with any non-empty client_id and is checked only
        /// against the cuentas file. Unlike access tokens from Microsoft or Google sign-in, the
        /// answer has no expires_in, and the token stays valid as long as its file exists.
        /// </summary>
        private Respuesta EmitirToken(string valDir, HttpListenerRequest valPeticion) {
            Dictionary<string, string> vFormulario = LeerFormulario(valPeticion);
            vFormulario.TryGetValue("grant_type", out string vTipo);
            vFormulario.TryGetValue("client_id", out string vCliente);
            vFormulario.TryGetValue("username", out string vUsuario);
            vFormulario.TryGetValue("password", out string vClave);
            bool vValido = vTipo == "password" && !string.IsNullOrEmpty(vCliente) && NombreValido(vUsuario);
            string vCuenta = vValido ? Path.Combine(valDir, "cuentas", vUsuario + ".txt") : null;
            if (!vValido || !File.Exists(vCuenta) || File.ReadAllText(vCuenta).TrimEnd('\r', '\n') != vClave)
                return Json(400, new { error = "invalid_grant" });
            string vToken = Guid.NewGuid().ToString("N");
            Guardar(Path.Combine(valDir, "tokens", vToken + ".txt"), vUsuario);
            return Json(200, new { access_token = vToken, token_type = "Bearer" });
        }

        private static string Autenticar(string valDir, HttpListenerRequest valPeticion) {
            string vCabecera = valPeticion.Headers["Authorization"];
            if (vCabecera == null || !vCabecera.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            string vToken = vCabecera.Substring(7).Trim();
            if (!NombreValido(vToken)) return null;
            string vArchivo = Path.Combine(valDir, "tokens", vToken + ".txt");
            if (!File.Exists(vArchivo)) return null;
            string vCuenta = File.ReadAllText(vArchivo).Trim();
            return NombreValido(vCuenta) ? vCuenta : null;
        }

        // Content-Range: bytes <first>-<last>/<total> writes the body at <first>; the chunk at 0
        // (or a PUT without the header) creates or truncates the file.
        private static Respuesta Subir(string valCarpeta, string valNombre, HttpListenerRequest valPeticion) {
            if (!NombreValido(valNombre)) return Error(400, "Nombre de archivo no válido");
            string vArchivo = Path.Combine(valCarpeta, valNombre);
            long vInicio = 0;
            string vRango = valPeticion.Headers["Content-Range"];
            if (vRango != null) {
                Match vPartes = Regex.Match(vRango.Trim(), @"^bytes (\d+)-(\d+)/(\d+|\*)$");
                if (!vPartes.Success) return Error(400, "Content-Range no válido: " + vRango);
                vInicio = long.Parse(vPartes.Groups[1].Value);
                long vFin = long.Parse(vPartes.Groups[2].Value);
                if (vFin < vInicio) return Error(400, "Content-Range no válido: " + vRango);
                if (valPeticion.ContentLength64 >= 0 && valPeticion.ContentLength64 != vFin - vInicio + 1)
                    return Error(400, "El cuerpo no mide lo que dice Content-Range: " + vRango);
                long vActual = File.Exists(vArchivo) ? new FileInfo(vArchivo).Length : 0;
                if (vInicio > vActual) return Error(400, $"Falta un trozo: el archivo mide {vActual} bytes y el trozo empieza en {vInicio}");
            }
            Directory.CreateDirectory(valCarpeta);
            using (var vFlujo = new FileStream(vArchivo, vInicio == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write, FileShare.None)) {
                vFlujo.Seek(vInicio, SeekOrigin.Begin);
                valPeticion.InputStream.CopyTo(vFlujo);
            }
            // Every accepted chunk, last or not, gets 200 with the file's current size, and the
            // total in Content-Range is never checked. Real OneDrive upload sessions answer an
            // unfinished upload with 202, and Google Drive resumable uploads answer it with 308.
            return Json(200, new { name = valNombre, size = new FileInfo(vArchivo).Length });
        }

        private static Respuesta EntregarCompartido(string valDir, string valId) {
            if (!NombreValido(valId)) return NoEncontrado();
            string vRegistro = Path.Combine(valDir, "compartidos", valId + ".txt");
            if (!File.Exists(vRegistro)) return NoEncontrado();
            string[] vLineas = File.ReadAllLines(vRegistro);
            if (vLineas.Length < 2 || !NombreValido(vLineas[0]) || !NombreValido(vLineas[1])) return NoEncontrado();
            string vArchivo = Path.Combine(valDir, "archivos", vLineas[0], vLineas[1]);
            return File.Exists(vArchivo) ? Binario(vArchivo) : NoEncontrado();
        }

        // ---- Helpers ----

        // Names (files, emails, tokens, tax ids) become file names: no separators, no "..".
        private static bool NombreValido(string valNombre) {
            return !string.IsNullOrWhiteSpace(valNombre) && valNombre.IndexOfAny(new[] { '/', '\\', '\0' }) < 0 && !valNombre.Contains("..");
        }

        // Matches the path segments against a pattern; "*" is any segment, the rest ignores case.
        private static bool Es(string[] valPartes, params string[] valPatron) {
            if (valPartes.Length != valPatron.Length) return false;
            for (int vI = 0; vI < valPatron.Length; vI++) {
                if (valPatron[vI] != "*" && !valPatron[vI].Equals(valPartes[vI], StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        private static string LeerTexto(HttpListenerRequest valPeticion) {
            using (var vLector = new StreamReader(valPeticion.InputStream, Encoding.UTF8)) return vLector.ReadToEnd();
        }

        private static JObject LeerObjeto(HttpListenerRequest valPeticion) {
            try {
                return JToken.Parse(LeerTexto(valPeticion)) as JObject;
            } catch (JsonReaderException) {
                return null;
            }
        }

        private static Dictionary<string, string> LeerFormulario(HttpListenerRequest valPeticion) {
            var vValores = new Dictionary<string, string>();
            foreach (string vPar in LeerTexto(valPeticion).Split('&')) {
                if (vPar.Length == 0) continue;
                int vIgual = vPar.IndexOf('=');
                string vClave = vIgual < 0 ? vPar : vPar.Substring(0, vIgual);
                string vValor = vIgual < 0 ? "" : vPar.Substring(vIgual + 1);
                vValores[Decodificar(vClave)] = Decodificar(vValor);
            }
            return vValores;
        }

        private static string Decodificar(string valTexto) {
            return Uri.UnescapeDataString(valTexto.Replace('+', ' '));
        }

        private static void Guardar(string valArchivo, string valTexto) {
            Directory.CreateDirectory(Path.GetDirectoryName(valArchivo));
            File.WriteAllText(valArchivo, valTexto, new UTF8Encoding(false));
        }

        private static Respuesta ArchivoJsonOLista(string valArchivo) {
            if (!File.Exists(valArchivo)) return new Respuesta { Codigo = 200, Tipo = "application/json", Bytes = Encoding.UTF8.GetBytes("[]") };
            return new Respuesta { Codigo = 200, Tipo = "application/json", Archivo = valArchivo };
        }

        private static Respuesta Binario(string valArchivo) {
            return new Respuesta { Codigo = 200, Tipo = "application/octet-stream", Archivo = valArchivo };
        }

        private static Respuesta Json(int valCodigo, object valObjeto) {
            return new Respuesta { Codigo = valCodigo, Tipo = "application/json", Bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(valObjeto)) };
        }

        private static Respuesta Error(int valCodigo, string valMensaje) {
            return Json(valCodigo, new { error = valMensaje });
        }

        private static Respuesta NoEncontrado() {
            return Error(404, "No encontrado");
        }

        private static void Enviar(HttpListenerResponse valRespuesta, Respuesta valDatos) {
            valRespuesta.StatusCode = valDatos.Codigo;
            valRespuesta.ContentType = valDatos.Tipo;
            if (valDatos.Archivo != null) {
                using (var vFlujo = new FileStream(valDatos.Archivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    valRespuesta.ContentLength64 = vFlujo.Length;
                    vFlujo.CopyTo(valRespuesta.OutputStream);
                }
            } else {
                valRespuesta.ContentLength64 = valDatos.Bytes.Length;
                valRespuesta.OutputStream.Write(valDatos.Bytes, 0, valDatos.Bytes.Length);
            }
            valRespuesta.OutputStream.Close();
            valRespuesta.Close();
        }

        private class Respuesta {
            public int Codigo;
            public string Tipo;
            public byte[] Bytes;
            public string Archivo;
        }
    }
}
