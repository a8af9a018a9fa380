/*
 * Represents one database row in a selectable list: a check flag, the database name and a display
 * name derived from that name. ProgramName has no field; each read looks up the program
 * abbreviation for Name and formats the program name followed by the database in parentheses, so
 * the Name setter raises both names.
 */
using System;
using LibCyretra.Aos.UI.Mvvm;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class DatabaseViewModel :ViewModelBase {

        #region Constants
        public const string IsCheckedPropertyName = "IsChecked";
        public const string NamePropertyName = "Name";
        public const string ProgramNamePropertyName = "ProgramName";
        #endregion //Constants

        #region Properties

        private bool _IsChecked;
        private string _Name;

        public bool IsChecked {
            get { return _IsChecked; }
            set {
                if (_IsChecked != value) {
                    _IsChecked = value;
                    RaisePropertyChanged(IsCheckedPropertyName);
                }

            }
        }

        public string Name {
            get { return _Name; }
            set {
                if (_Name != value) {
                    _Name = value;
                    RaisePropertyChanged(NamePropertyName);
                    RaisePropertyChanged(ProgramNamePropertyName);
                }

            }
        }
        
        public string ProgramName {
            get {
                // The lookup runs again on every read; for a Name of X whose program name is P,
                // the result is "P (X)".
                string siglasDelPrograma = new clsMiBackupSttsNav().GetSiglasDelProgramaSegunBaseDeDatos(Name);
                string programName = LibCyretra.Aos.DefGen.LibProduct.GetProgramName(siglasDelPrograma);
                return String.Format("{0} ({1})", programName, Name);
            }
        }

        #endregion //Properties
    }

} //End of namespace Cyretra.Backup.Uil.MiBackup.ViewModel
