/*
 * Enums of the backup program; each Description text is what the user sees for its value.
 */
using System.ComponentModel;

namespace Cyretra.Backup.Ccl.MiBackup {
    public enum eTipoDestinoDeRespaldo {
        [Description("OneDrive")] MicrosoftOneDrive = 0,
        [Description("Google Drive")] GoogleDrive,
        [Description("Dropbox")] DropBox,
        [Description("FTP")] FTP,
        [Description("Carpeta local o de red")] Local
    }

    /// <summary>
    /// Values count from 0 in declaration order. TareaProgramada stores TipoDeRespaldo and
    /// ModoDeAutenticacionSQLServer as those numbers, so inserting or reordering members changes
    /// what saved rows mean.
    /// </summary>
    public enum eTipoDeRespaldo {
        [Description("Archivo .bak")] Archivo = 0,
        [Description("Archivo .zip")] CompresorZip,
        [Description("Archivo .bak y .zip")] RespaldarAmbos
    }

    public enum eTipoDeEvento {
        [Description("Respaldo")] Respaldo = 0,
        [Description("Subida a la nube")] SubidaALaNube
    }

    public enum eResultado {
        [Description("Éxito")] Exito = 0,
        [Description("Fallido")] Fallido,
        [Description("Éxito en copia de seguridad")] ExitoEnCopiaDeSeguridad,
        [Description("Fallo en copia de seguridad")] FalloEnCopiaDeSeguridad
    }

    /// <summary>
    /// The only enum here with no Description texts.
    /// </summary>
    public enum eStatusDashboard {
        OK = 0,
        Alerta,
        FaltanDestinos,
        Error,
        FaltaAutorizarDestinos
    }

    public enum eModoDeAutenticacion {
        [Description("Autenticación de Windows")] AutenticacionDeWindows = 0,
        [Description("Autenticación de SQL Server")] AutenticacionDeSQLServer
    }
}
