// Stand-in for the maker's framework (LibCyretra.Aos.DefGen): product information and the demo
// date limit. No licence can be had here, so the program always runs as a demo.
using System;
using System.IO;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.ViewModel;

namespace LibCyretra.Aos.DefGen {
    public class LibProgramInfo {
        public string ProgramName { get; set; } = "Mi-BackÚp";
        public string ProgramInitials { get; set; } = "MBK";
        /// <summary>
        /// From the appSetting "Pais".
        /// </summary>
        public string Country { get; set; } = LibAppSettings.ReadAppSettingsKey("Pais");

        public bool IsCountryVenezuela() {
            return IsCountry("VENEZUELA", "VE");
        }

        public bool IsCountryEcuador() {
            return IsCountry("ECUADOR", "EC");
        }

        bool IsCountry(string valName, string valCode) {
            string vCountry = (Country ?? string.Empty).Trim().ToUpperInvariant();
            return vCountry == valName || vCountry == valCode;
        }
    }

    public static class LibDefGen {
        public static LibProgramInfo ProgramInfo { get; } = new LibProgramInfo();

        public static string CyretraName() {
            return "Cyretra";
        }

        /// <summary>
        /// The folder where the program keeps the files it makes for the user.
        /// </summary>
        public static string DataPath(string valProgramInitials) {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CyretraName(), valProgramInitials);
        }

        /// <summary>
        /// The demo accepts no data dated after the day it is used; only the date counts unless
        /// valIncludeTime.
        /// </summary>
        public static bool DateIsGreaterThanDateLimitForEnterData(DateTime valDate, bool valIncludeTime, eAccionSR valAction) {
            return valIncludeTime ? valDate > DateTime.Now : valDate.Date > DateTime.Today;
        }

        public static string TooltipMessageDateRestrictionDemoProgram(string valPropertyName) {
            return string.Format("La versión de demostración no acepta {0} posterior al {1:dd/MM/yyyy}.", valPropertyName, DateTime.Today);
        }
    }

    public static class LibProduct {
        /// <summary>
        /// Generic names for a few initials; no real product names are known here.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, string> _Nombres = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "ADM", "Administrativo" },
            { "NOM", "Nómina" },
            { "CON", "Contabilidad" },
            { "FAC", "Facturación" },
            { "INV", "Inventario" },
            { "BAN", "Bancos" }
        };

        /// <summary>
        /// The name of a program by its initials: the fixed map above, else the initials
        /// themselves, or "Programa" when they are empty.
        /// </summary>
        public static string GetProgramName(string valProgramInitials) {
            string vSiglas = (valProgramInitials ?? string.Empty).Trim();
            if (vSiglas.Length == 0) {
                return "Programa";
            }
            string vResult;
            return _Nombres.TryGetValue(vSiglas, out vResult) ? vResult : vSiglas;
        }
    }
}

namespace LibCyretra.Aos.DefGen.ExtMethods {
    public static class LibViewModelExtensions {
        /// <summary>
        /// Shows the view model in its editor and returns its DialogResult.
        /// </summary>
        public static bool ShowEditor(this LibViewModel valOwner, object valViewModel, bool valIsModal) {
            return LibMessages.EditViewModel.ShowEditor(valViewModel, valIsModal);
        }
    }
}
