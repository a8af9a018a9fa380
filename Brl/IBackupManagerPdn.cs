/*
 * Contract for backup work on a server: copy or zip a database into a folder, check that a
 * database exists, and restore a backup file. Each call returns success as a bool, with the file
 * name and error passed back through ref.
 */
namespace Cyretra.Backup.Brl.MiBackup {
    public interface IBackupManagerPdn {
        bool ExecuteCopiaDeSeguridad(string valServidor, string valBaseDeDatos, string valRuta, ref string refBackupFileName, ref string refError);
        bool ExecuteRespaldoZip(string valServidor, string valBaseDeDatos, string valRuta, ref string refBackupFileName, ref string refError);
        bool ExisteBaseDeDatos(string valServidor, string valBaseDeDatos);
        bool ExecuteRestaurarRespaldo(string valRutaDelRespaldo, string valServidor, string valBaseDeDatosOriginal, string valNombreParaRestaurar, bool valMismoNombre, ref string refError);
    }
}
