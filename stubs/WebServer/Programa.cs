// Stand-in for the vendor's web portal and the OneDrive / Google Drive sign-in and storage services,
// which cannot be reached from this machine: the command line that runs ServidorWeb.
//   MiBackup.WebServer.exe [--carpeta <dir>] [--prefijo <url>] [--cuota <bytes>]
// Defaults: ./datos-servidor, http://127.0.0.1:18765/, 5 GiB. Runs until Enter, Ctrl+C or SIGTERM.
// Accounts are made by putting <carpeta>/<svc>/cuentas/<usuario>.txt holding the password.
using System;
using System.Threading;

namespace MiBackup.Stubs.WebServer {
    public static class Programa {
        private const string Uso = "Uso: MiBackup.WebServer.exe [--carpeta <dir>] [--prefijo http://127.0.0.1:<puerto>/] [--cuota <bytes>]";

        public static int Main(string[] valArgumentos) {
            string vCarpeta = "./datos-servidor";
            string vPrefijo = "http://127.0.0.1:18765/";
            long vCuota = ServidorWeb.CuotaPorDefecto;
            for (int vI = 0; vI < valArgumentos.Length; vI++) {
                string vValor = vI + 1 < valArgumentos.Length ? valArgumentos[vI + 1] : null;
                if (vValor == null) return MostrarUso();
                switch (valArgumentos[vI]) {
                    case "--carpeta": vCarpeta = vValor; break;
                    case "--prefijo": vPrefijo = vValor; break;
                    case "--cuota":
                        if (!long.TryParse(vValor, out vCuota) || vCuota < 0) return MostrarUso();
                        break;
                    default: return MostrarUso();
                }
                vI++;
            }

            ServidorWeb vServidor;
            try {
                vServidor = new ServidorWeb(vCarpeta, vPrefijo, vCuota);
                vServidor.Iniciar();
            } catch (Exception vEx) {
                Console.Error.WriteLine("No se pudo iniciar el servidor: " + vEx.Message);
                return 1;
            }
            Console.WriteLine($"Sirviendo {vServidor.Carpeta} en {vServidor.Prefijo} (Enter o Ctrl+C para terminar)");

            var vFin = new ManualResetEvent(false);
            Console.CancelKeyPress += (vOrigen, vEvento) => { vEvento.Cancel = true; vFin.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (vOrigen, vEvento) => vServidor.Detener();
            // Enter ends it; when the input is closed (run in the background) it waits for a signal.
            new Thread(() => { if (Console.In.ReadLine() != null) vFin.Set(); }) { IsBackground = true }.Start();
            vFin.WaitOne();
            vServidor.Detener();
            Console.WriteLine("Servidor detenido");
            return 0;
        }

        private static int MostrarUso() {
            Console.Error.WriteLine(Uso);
            return 2;
        }
    }
}
