namespace Cyretra.Backup.Brl.MiBackup {
    public interface IMiBackupSttsPdn {
        /// <summary>
        /// Loads the settings row (Secuencial 1) into the global values of group "MiBackupStts";
        /// false when there is no row.
        /// </summary>
        bool ChooseCurrent();
        /// <summary>
        /// Inserts the settings row (Secuencial 1, blank values) when missing; true when the row
        /// exists afterwards.
        /// </summary>
        bool InsertDefaultRecord();
        string GetSiglasDelProgramaSegunBaseDeDatos(string valBaseDeDatos);
        string[] ObtenerProgramaSegunBaseDeDatos(string valBaseDeDatos);
        string[] GetBasesDeDatosDelServidor(string valServidor, bool valUseSqlAuthentication, string valUsuario, string valClave);
    }
}
