/*
 * A backup destination: its type, its location and the credentials for it. clsServicioEnLaNube
 * sends KeyHash as the bearer token of every request it makes for the destination.
 */
using System;

namespace Cyretra.Backup.Ccl.MiBackup {
    [Serializable]
    public class DestinoDeRespaldo {
        #region Propiedades
        public int Consecutivo { get; set; }
        public eTipoDestinoDeRespaldo TipoAsEnum { get; set; }
        public string Locacion { get; set; }
        public string KeyHash { get; set; }
        public bool GuardarCredencialesAsBool { get; set; }
        public string Cuenta { get; set; }
        public string Clave { get; set; }
        public string ConfirmarClave { get; set; }
        public long fldTimeStamp { get; set; }
        #endregion //Propiedades
    }
}
