using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The list of backup destinations (DestinoDeRespaldoMngViewModel).
    /// </summary>
    public partial class DestinoDeRespaldoMngView : UserControl
    {
        public DestinoDeRespaldoMngView()
        {
            InitializeComponent();
        }
    }
}
