using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The ribbon of a screen: one group box per group of the first tab, one button per control.
    /// </summary>
    public partial class RibbonView : UserControl
    {
        public RibbonView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.OldValue is INotifyPropertyChanged vOld)
                {
                    vOld.PropertyChanged -= OnViewModelPropertyChanged;
                }
                if (e.NewValue is INotifyPropertyChanged vNew)
                {
                    vNew.PropertyChanged += OnViewModelPropertyChanged;
                }
            };
        }

        /// <summary>
        /// The ribbon data are plain lists: a view model that edits them in place (a new label)
        /// raises RibbonData again, and the buttons are built anew.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RibbonData")
            {
                Dispatcher.BeginInvoke(new Action(() => lstGrupos.Items.Refresh()));
            }
        }
    }
}
