/*
 * Plain news item; Momento shows Fecha as day/month/year with 12-hour time and AM/PM.
 */
using System;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class NoticiaModel {
        public string Titulo { get; set; }
        public string Mensaje { get; set; }
        public DateTime Fecha { get; set; }
        public string Momento { get { return Fecha.ToString("dd/MM/yyyy hh:mm tt"); } }
    }
}
