/*
 * Code-behind of the dashboard view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The dashboard (DashboardViewModel).
    /// </summary>
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
