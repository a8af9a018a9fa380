/*
 * Tests the backup manager directly. The theory checks that each task type produces the matching
 * files: .bak files in the configured path, .zip files under Respaldos Zips, and one
 * successful-copy log entry per file produced. The failure test shows that a missing database is
 * logged as a failed copy, and that the run still returns true when another database succeeded but
 * false when none did. The cleanup test calls the private static size and delete helpers through
 * reflection. The last test checks which server databases are listed and that a wrong password
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup;
using Xunit;

namespace MiBackup.Tests {
    public class RespaldoTests : clsPruebaBase {
        [Theory]
        [InlineData(eTipoDeRespaldo.Archivo, 1, 0)]
        [InlineData(eTipoDeRespaldo.CompresorZip, 0, 1)]
        [InlineData(eTipoDeRespaldo.RespaldarAmbos, 1, 1)]
        public async Task ElRespaldoDesatendidoHaceLosArchivosDelTipoDeLaTarea(eTipoDeRespaldo valTipo, int valBak, int valZip) {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            string vRuta = CrearConfiguracion();
            CrearTarea(valTipo, "mbk_nomina");

            Assert.True(await clsBackupManager.ExecuteUnattendedBackup(new[] { "mbk_nomina" }));

            Assert.Equal(valBak, Directory.GetFiles(vRuta, "mbk_nomina_*.bak").Length);
            // The zip folder may be absent when the task makes no zip, so its absence counts as
            // zero files.
            Assert.Equal(valZip, Directory.Exists(Path.Combine(vRuta, "Respaldos Zips")) ? Directory.GetFiles(Path.Combine(vRuta, "Respaldos Zips"), "mbk_nomina_*.zip").Length : 0);
            var vBitacora = new clsBitacoraNav().Search();
            // For RespaldarAmbos this expects two successful-copy entries, one for the .bak and
            // one for the .zip.
            Assert.Equal(valBak + valZip, vBitacora.Count(b => b.ResultadoAsEnum == eResultado.ExitoEnCopiaDeSeguridad && b.BaseDeDatos == "mbk_nomina"));
        }

        [Fact]
        public async Task UnaBaseDeDatosQueFallaSeRegistraYSinNingunRespaldoElResultadoEsFalso() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            string vRuta = CrearConfiguracion();
            CrearTarea(eTipoDeRespaldo.Archivo, "mbk_nomina", "mbk_no_existe");

            // The run is true because mbk_nomina succeeded even though the other database failed;
            // the next run, with only the missing database, has nothing that succeeds.
            Assert.True(await clsBackupManager.ExecuteUnattendedBackup(new[] { "mbk_nomina", "mbk_no_existe" }));
            Assert.False(await clsBackupManager.ExecuteUnattendedBackup(new[] { "mbk_no_existe" }));

            // Across both runs only mbk_nomina produced a file.
            Assert.Single(Directory.GetFiles(vRuta, "*.bak"));
            var vFallos = new clsBitacoraNav().Search().Where(b => b.ResultadoAsEnum == eResultado.FalloEnCopiaDeSeguridad).ToList();
            // One failure comes from each run, and both name the missing database.
            Assert.Equal(2, vFallos.Count);
            Assert.All(vFallos, b => Assert.Equal("mbk_no_existe", b.BaseDeDatos));
        }

        /// <summary>
        /// Old backups of a database in BackedUp: all but the three most recently used count as
        /// releasable and are the ones deleted; the files of another database, even one whose name
        /// starts with this one's, stay.
        /// </summary>
        [Fact]
        public void SoloSeLiberanLosRespaldosViejosDeLaBaseDeDatos() {
            string vRuta = CrearConfiguracion(true);
            string vBackedUp = Directory.CreateDirectory(Path.Combine(vRuta, "BackedUp")).FullName;
            for (int i = 0; i < 5; i++) {
                string vArchivo = Path.Combine(vBackedUp, "nomina_2026010" + i + "120000.bak");
                File.WriteAllBytes(vArchivo, new byte[1024]);
                // Access times run from 10 days ago for i = 0 to 6 days ago for i = 4, so i = 2, 3
                // and 4 are the three kept and i = 0 and 1 are releasable.
                File.SetLastAccessTime(vArchivo, DateTime.Now.AddDays(i - 10));
            }
            // This file shares the "nomina_" prefix and is older than all the others, yet it must
            // survive because it belongs to a different database.
            string vOtra = Path.Combine(vBackedUp, "nomina_sucursal_20260101120000.bak");
            File.WriteAllBytes(vOtra, new byte[1024]);
            File.SetLastAccessTime(vOtra, DateTime.Now.AddDays(-20));
            Type vManager = typeof(clsBackupManager);
            MethodInfo vLiberable = vManager.GetMethod("GetTotalReleasableSpace", BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo vBorrar = vManager.GetMethod("DeleteOldFiles", BindingFlags.NonPublic | BindingFlags.Static);

            // Both helpers take the configured path, the database name and the number of files to
            // keep, here 3.
            double vGb = (double)vLiberable.Invoke(null, new object[] { vRuta, "nomina", 3 });
            vBorrar.Invoke(null, new object[] { vRuta, "nomina", 3 });

            // Two releasable files of 1024 bytes make 2048 bytes, divided by 1073741824 bytes per
            // GB.
            Assert.Equal(2048 / 1073741824d, vGb);
            Assert.Equal(new[] { "nomina_20260102120000.bak", "nomina_20260103120000.bak", "nomina_20260104120000.bak", "nomina_sucursal_20260101120000.bak" },
                Directory.GetFiles(vBackedUp).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void LasBasesDeDatosDelServidorSonLasDeLosProgramasYUnaClaveErradaFalla() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            IMiBackupSttsPdn vPdn = new clsMiBackupSttsNav();

            Assert.Contains("mbk_nomina", vPdn.GetBasesDeDatosDelServidor(Servidor, true, "mibackup", "mibackup"));
            // Called with false and null credentials, the listing must still leave out
            // mibackup_test, which is not one of the program's databases.
            Assert.DoesNotContain("mibackup_test", vPdn.GetBasesDeDatosDelServidor(Servidor, false, null, null));
            // Same server and user as the first call, but a wrong password, so the lookup is
            // expected to throw.
            Assert.ThrowsAny<Exception>(() => vPdn.GetBasesDeDatosDelServidor(Servidor, true, "mibackup", "errada"));
        }
    }
}
