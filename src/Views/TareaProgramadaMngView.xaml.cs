using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The scheduled task, read-only (TareaProgramadaMngViewModel).
    /// </summary>
    public partial class TareaProgramadaMngView : UserControl
    {
        public TareaProgramadaMngView()
        {
            InitializeComponent();
        }
    }
}
