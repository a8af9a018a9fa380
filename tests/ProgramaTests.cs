/*
 * Runs the program entry point unattended, with the task and backup arguments a scheduled run
 * passes. A task covering two program databases is given one local destination. Main returns 0 for
 * the existing task ID and 2 for an unknown one. Only the named database is backed up: its single
 * .bak in BackedUp is copied to the destination, recorded as one Respaldo with that location and
 * origin server, and logged as a successful copy followed by an overall success.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.MiBackup;
using LibCyretra.Aos.Base;
using Xunit;

namespace MiBackup.Tests {
    public class ProgramaTests : clsPruebaBase {
        [Fact]
        public void ElInicioDesatendidoEjecutaLaTareaComoLaLlamaElProgramador() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            CrearBaseDeDatosDelPrograma("mbk_contable");
            string vRuta = CrearConfiguracion();
            string vCarpeta = Directory.CreateDirectory(Path.Combine(vRuta, "Destino")).FullName;
            var vDestino = new DestinoDeRespaldo() { TipoAsEnum = eTipoDestinoDeRespaldo.Local, Locacion = vCarpeta };
            // Inserting the destination gives it the Consecutivo that the task detail below refers
            // to.
            new clsDestinoDeRespaldoNav().DoAction(new List<DestinoDeRespaldo>() { vDestino }, eAccionSR.Insertar);
            TareaProgramada vTarea = CrearTarea(eTipoDeRespaldo.Archivo, "mbk_nomina", "mbk_contable");
            vTarea.DetailTareaProgramadaDetDestinoDeRespaldo.Add(new TareaProgramadaDetDestinoDeRespaldo() { ConsecutivoDestinoDeRespaldo = vDestino.Consecutivo });
            new clsTareaProgramadaNav().DoAction(new List<TareaProgramada>() { vTarea }, eAccionSR.Modificar);

            Assert.Equal(0, Programa.Main(new[] { "task=" + vTarea.ID, "backup=mbk_nomina" }));
            // This run finds no task, so it adds no file, Respaldo or log entry, which keeps the
            // Single checks below valid.
            Assert.Equal(2, Programa.Main(new[] { "task=no-existe", "backup=mbk_nomina" }));

            string vArchivo = Path.GetFileName(Directory.GetFiles(Path.Combine(vRuta, "BackedUp"), "mbk_nomina_*.bak").Single());
            Assert.Equal(new[] { vArchivo }, Directory.GetFiles(vCarpeta).Select(Path.GetFileName));
            Respaldo vRespaldo = new clsRespaldoNav().Search().Single();
            Assert.Equal(Path.Combine(vCarpeta, vArchivo), vRespaldo.Locacion);
            Assert.Equal(Servidor, vRespaldo.ServidorDeOrigen);
            // Ordering by Consecutivo follows insertion order, so the copy result is logged before
            // the run's overall result.
            Assert.Equal(new[] { eResultado.ExitoEnCopiaDeSeguridad, eResultado.Exito }, new clsBitacoraNav().Search().OrderBy(b => b.Consecutivo).Select(b => b.ResultadoAsEnum).ToArray());
        }
    }
}
