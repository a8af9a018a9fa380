/*
 * Keeps the two password boxes and the view model's Clave and ConfirmarClave in step in both
 * directions, using event handlers instead of bindings.
 */
using System.Windows.Controls;
using Cyretra.Backup.Uil.MiBackup.ViewModel;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The destination editor (DestinoDeRespaldoViewModel). A PasswordBox cannot be bound, so the
    /// two passwords are copied into the view model's Clave and ConfirmarClave here.
    /// </summary>
    public partial class DestinoDeRespaldoView : UserControl
    {
        public DestinoDeRespaldoView()
        {
            InitializeComponent();
            // Each change copies the box into the view model. DataContext is tested on every
            // change because it can be replaced; when it is not a DestinoDeRespaldoViewModel,
            // nothing is copied.
            txtClave.PasswordChanged += (s, e) =>
            {
                if (this.DataContext is DestinoDeRespaldoViewModel)
                {
                    (this.DataContext as DestinoDeRespaldoViewModel).Clave = txtClave.Password;
                }
            };
            txtConfirmarClave.PasswordChanged += (s, e) =>
            {
                if (this.DataContext is DestinoDeRespaldoViewModel)
                {
                    (this.DataContext as DestinoDeRespaldoViewModel).ConfirmarClave = txtConfirmarClave.Password;
                }
            };

            // On load, stored values go into the boxes only when non-empty, so an empty view model
            // value never clears the box. Setting Password raises PasswordChanged, which writes
            // the same value back.
            this.Loaded += (s, e) =>
            {
                DestinoDeRespaldoViewModel vViewModel = this.DataContext as DestinoDeRespaldoViewModel;
                if (vViewModel != null && !string.IsNullOrEmpty(vViewModel.Clave))
                {
                    txtClave.Password = vViewModel.Clave;
                }
                if (vViewModel != null && !string.IsNullOrEmpty(vViewModel.ConfirmarClave))
                {
                    txtConfirmarClave.Password = vViewModel.ConfirmarClave;
                }
            };
        }
    }
}
