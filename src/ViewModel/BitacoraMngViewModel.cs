/*
 * Provides a search screen for Bitácora entries and a way to export them to a CSV file. The base
 * manager view model drives the search, the list and the ribbon, and this class plugs in the view
 * model factory, the business component and the ordering. The ribbon swaps the Administrar and
 * Consultas groups for an Exportar group whose Excel button runs ExecuteExportarExcelCommand. That
 * command writes the loaded Items to a fixed file through ExportToCSV, using the grid's
 * VisibleColumns as the columns, and then opens the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Interfaces;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.Base.Report;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using System.IO;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using System.Diagnostics;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel
{
    public class BitacoraMngViewModel : LibMngViewModel<BitacoraViewModel, Bitacora>
    {
        public override string ModuleName
        {
            get { return "Bitácora"; }
        }

        public RelayCommand ExportarExcelCommand { get; private set; }

        public BitacoraMngViewModel()
        {
            Title = "Buscar " + ModuleName;
            SearchItems();
            // Newest entries come first: descending order on Consecutivo.
            OrderByDirection = "DESC";
            OrderByMember = "Consecutivo";
        }

        protected override BitacoraViewModel CreateNewElement(Bitacora valModel, eAccionSR valAction)
        {
            // A null model is replaced by an empty Bitacora, so every element view model always
            // has a model to wrap.
            return new BitacoraViewModel(valModel ?? new Bitacora(), valAction);
        }

        protected override LibCyretra.Aos.Base.ILibBusinessComponentWithSearch<IList<Bitacora>, IList<Bitacora>> GetBusinessComponent()
        {
            return new clsBitacoraNav();
        }

        protected override ILibReportInfo GetDataRetrievesInstance()
        {
            return null;
        }
        protected override ILibRpt GetReportForList(string valModuleName, ILibReportInfo valReportInfo, LibCollFieldFormatForGrid valFieldsFormat, LibGpParams valParams)
        {
            return null;
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // The Excel ribbon button is bound to this command, so it must exist before that
            // button's Command is read.
            ExportarExcelCommand = new RelayCommand(ExecuteExportarExcelCommand, CanExecuteExportarExcelCommand);
        }

        protected override void InitializeRibbon()
        {
            base.InitializeRibbon();
            // The groups are changed only when at least one tab exists, and the Exportar group
            // always goes on the first tab.
            if (RibbonData.TabDataCollection != null
                && RibbonData.TabDataCollection.Count > 0)
            {
                RibbonData.RemoveRibbonGroup("Administrar");
                RibbonData.RemoveRibbonGroup("Consultas");
                RibbonData.TabDataCollection[0].AddTabGroupData(CreateExportarRibbonGroup());
            }
        }

        protected override void SearchItems()
        {
            base.SearchItems();
        }

        protected override bool HasAccessToModule()
        {
            return true;
        }

        private LibRibbonGroupData CreateExportarRibbonGroup()
        {
            LibRibbonGroupData result = new LibRibbonGroupData("Exportar");
            result.ControlDataCollection.Add(new LibRibbonButtonData()
            {
                Label = "Excel",
                Command = this.ExportarExcelCommand,
                LargeImage = new Uri("/LibCyretra.Aos.UI.WpfRD;component/Images/excel.png", UriKind.Relative),
                ToolTipDescription = "Permite exportar la información de la bitácora a un archivo de Microsft Excel.",
                ToolTipTitle = "Exportar a Excel",
            });

            return result;
        }

        private bool CanExecuteExportarExcelCommand()
        {
            return true;
        }

        private void ExecuteExportarExcelCommand()
        {
            try
            {
                // With no loaded items, nothing is written and the user is told there are no
                // events.
                if (Items != null && Items.Count > 0)
                {
                    // The file name is fixed and sits in the program's data folder, so each export
                    // replaces the previous one.
                    string selectedPath = Path.Combine(LibDefGen.DataPath(LibDefGen.ProgramInfo.ProgramInitials), "Bitácora de Mi-BackÚp.csv");
                    if (ExportToCSV(Items.ToList(), selectedPath))
                    {
                        LibMessages.MessageBox.Information(this, "Bitácora exportada a: " + selectedPath, "Exportar Bitácora");
                        // Opens the CSV with whatever application the system associates with that
                        // file type.
                        Process.Start(selectedPath);
                    }
                    else
                    {
                        LibMessages.MessageBox.Information(this, "No hay eventos para exportar en la Bitácora.", "Exportar Bitácora");
                    }
                }
                else
                {
                    LibMessages.MessageBox.Information(this, "No hay eventos para exportar en la Bitácora.", "Exportar Bitácora");
                }
            }
            catch (AccessViolationException)
            {
                // AccessViolationException is rethrown. Every other failure, including one raised
                // inside ExportToCSV, is shown to the user through RaiseError.
                throw;
            }
            catch (Exception ex)
            {
                LibMessages.RaiseError.ShowError(ex);
            }
        }

        /// <summary>
        /// Writes one header row of VisibleColumns headers, then one row per item, reading each
        /// column's DisplayMemberPath by reflection. Fields are separated by semicolons.
        /// </summary>
        public bool ExportToCSV<T>(IEnumerable<T> valItems, string valPath)
        {
            bool result = false;
            try
            {
                string folder = Path.GetDirectoryName(valPath);
                // Try to create the directory.
                if (!LibIO.DirExists(folder))
                {
                    LibIO.CreateDir(folder);
                }
                // Any existing file is deleted first, because FileMode.CreateNew throws if the
                // file is already there.
                if (LibIO.FileExists(valPath))
                {
                    LibIO.DeleteFile(valPath);
                }
                // The ISO-8859-1 encoding writes accented characters such as á as single bytes.
                using (StreamWriter sw = new StreamWriter(File.Open(valPath, FileMode.CreateNew), System.Text.Encoding.GetEncoding("iso-8859-1")))
                {
                    sw.WriteLine(string.Join(";", VisibleColumns.Select(p => p.Header)));                    
                    foreach (T vItem in valItems)
                    {
                        // Line breaks become spaces so that each item stays on one row. A value
                        // containing ; or " is wrapped in quotes with its inner quotes doubled, so
                        // a"b;c is written as "a""b;c".
                        string[] line = VisibleColumns.Select(p => LibString.Replace(LibString.Replace(LibReflection.GetPropertyValue<string>(vItem, p.DisplayMemberPath), Environment.NewLine, " "), "\n", " "))
                            .Select(v => v != null && (v.Contains(";") || v.Contains("\"")) ? "\"" + v.Replace("\"", "\"\"") + "\"" : v).ToArray();
                        sw.WriteLine(string.Join(";", line));
                    }
                    // Set only after every row has been written, so a failure part way through
                    // never returns true.
                    result = true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }


    }
}
