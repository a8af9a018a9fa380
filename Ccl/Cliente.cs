using System;

namespace Cyretra.Backup.Ccl.MiBackup {
    /// <summary>
    /// Customer data sent out after the settings are saved.
    /// </summary>
    [Serializable]
    public class Cliente {
        public string IdFiscal { get; set; }
        public string Pais { get; set; }
        public bool EnviarNotificaciones { get; set; }
        public string Email { get; set; }
        public string Telefono { get; set; }
    }
}
