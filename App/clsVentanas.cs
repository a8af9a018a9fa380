/*
 * Builds and runs the desktop application. Abrir registers the business processes, merges the view
 * resources and ties every LibMessages request to a WPF or Windows Forms dialog before it runs the
 * main window. Requests may arrive on any thread, so each dialog handler goes through EnLaVentana,
 * which runs the dialog on the dispatcher of Application.Current and returns its result. The main
 * window is a dock panel with one button per module on the left. A click builds a fresh view model
 * and places it in the shared content control.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.Catching;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.ViewModel;

namespace Cyretra.Backup.MiBackup {
	/// <summary>
	/// The program's window: the dashboard and the modules, with the dialogs that the screens ask
	/// for through LibMessages.
	/// </summary>
	public static class clsVentanas {
		public static int Abrir() {
			clsProcesosDeNegocio.Registrar();
			LibMessages.Notification.Register<Cliente>(clsProcesosDeNegocio.ActualizarOInsertarCliente, "ActualizarOInsertarCliente");
			// Creating the Application sets Application.Current, whose Dispatcher and MainWindow
			// the dialog handlers below rely on.
			var vApp = new Application();
			// The dictionary is merged before VentanaPrincipal builds any content, so the
			// resources of Vistas.xaml are in place when view models are first shown.
			vApp.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/Cyretra.Backup.Uil.MiBackup;component/Views/Vistas.xaml", UriKind.Relative) });
			RegistrarDialogos();
			// Run blocks until the application shuts down, and its exit code becomes Abrir's
			// result.
			return vApp.Run(VentanaPrincipal());
		}

		#region Dialogos
		/// <summary>
		/// Screens and processes ask from any thread; the dialogs open on the window's thread.
		/// </summary>
		static T EnLaVentana<T>(Func<T> valDialogo) {
			// Invoke runs valDialogo synchronously and waits, so a background caller gets the
			// dialog's answer as a plain return value.
			return Application.Current.Dispatcher.Invoke(valDialogo);
		}

		static void RegistrarDialogos() {
			// YesNo shows Yes and No with a question icon, Information and Error show their own
			// icons, and any other type shows a warning. The result is true only for Yes, so a box
			// with just OK never yields true.
			LibMessages.MessageBox.Register((t, m, c) => EnLaVentana(() => MessageBox.Show(m, c, t == eLibMessageBoxType.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK,
				t == eLibMessageBoxType.Information ? MessageBoxImage.Information : t == eLibMessageBoxType.Error ? MessageBoxImage.Error : t == eLibMessageBoxType.YesNo ? MessageBoxImage.Question : MessageBoxImage.Warning) == MessageBoxResult.Yes));
			// A CyretraAlertException shows with a warning icon and any other exception with an
			// error icon; m is the caption.
			LibMessages.RaiseError.Register((e, m) => EnLaVentana(() => MessageBox.Show(e.Message, m, MessageBoxButton.OK, e is CyretraAlertException ? MessageBoxImage.Warning : MessageBoxImage.Error)));
			LibMessages.EditViewModel.Register(vm => EnLaVentana(() => Editar((LibViewModel)vm)));
			LibMessages.FolderBrowser.Register(t => EnLaVentana(() => {
				using (var vDialogo = new System.Windows.Forms.FolderBrowserDialog() { Description = t }) {
					// Cancelling yields an empty string.
					return vDialogo.ShowDialog() == System.Windows.Forms.DialogResult.OK ? vDialogo.SelectedPath : string.Empty;
				}
			}));
			// m.CallBack receives the token, or null, once EnLaVentana has returned.
			LibMessages.Notification.Register<CloudServiceAuthorizationRequestMessage>(m => m.CallBack(EnLaVentana(() => PedirToken(m))));
		}

		/// <summary>
		/// Shows the view model in a dialog that closes when it asks to; returns its DialogResult.
		/// </summary>
		static bool Editar(LibViewModel valViewModel) {
			var vVentana = new Window() { Title = valViewModel.Title, Content = new ContentControl() { Content = valViewModel }, SizeToContent = SizeToContent.WidthAndHeight, Owner = Application.Current.MainWindow };
			// Setting DialogResult on a modal window closes it; a view model that left
			// DialogResult null closes as cancelled.
			EventHandler vCerrar = (s, e) => vVentana.DialogResult = valViewModel.DialogResult ?? false;
			valViewModel.RequestClose += vCerrar;
			// Setting DialogResult also raises Closing, so OnClosing can keep the window open
			// either way.
			vVentana.Closing += (s, e) => e.Cancel = !valViewModel.OnClosing();
			try {
				return vVentana.ShowDialog() == true;
			} finally {
				// Unsubscribing in finally drops the view model's link to the closed window even
				// when ShowDialog throws.
				valViewModel.RequestClose -= vCerrar;
			}
		}

		/// <summary>
		/// Signs in to the cloud service with the password the user types; null when cancelled or
		/// refused.
		/// </summary>
		static string PedirToken(CloudServiceAuthorizationRequestMessage valMensaje) {
			var vClave = new PasswordBox() { Margin = new Thickness(0, 8, 0, 8) };
			var vAceptar = new Button() { Content = "Autorizar", IsDefault = true };
			var vPanel = new StackPanel() { Margin = new Thickness(12), Width = 320 };
			vPanel.Children.Add(new TextBlock() { Text = "Clave de " + valMensaje.Email + " en " + valMensaje.CloudServiceName + ":", TextWrapping = TextWrapping.Wrap });
			vPanel.Children.Add(vClave);
			vPanel.Children.Add(vAceptar);
			var vVentana = new Window() { Title = valMensaje.Content, Content = vPanel, SizeToContent = SizeToContent.WidthAndHeight, Owner = Application.Current.MainWindow };
			// Only Autorizar, or Enter through IsDefault, accepts the password; closing the window
			// returns null without signing in.
			vAceptar.Click += (s, e) => vVentana.DialogResult = true;
			if (vVentana.ShowDialog() != true) {
				return null;
			}
			// Any service name other than the Google Drive description is treated as OneDrive.
			eTipoDestinoDeRespaldo vTipo = valMensaje.CloudServiceName == eTipoDestinoDeRespaldo.GoogleDrive.GetDescription() ? eTipoDestinoDeRespaldo.GoogleDrive : eTipoDestinoDeRespaldo.MicrosoftOneDrive;
			// The password is read here on the window thread, because a PasswordBox cannot be read
			// from the pool thread.
			string vPassword = vClave.Password;
			// ObtenerToken runs on a pool thread while this thread waits for its result, so the
			// dialog's thread is blocked until the sign-in ends.
			return Task.Run(() => clsServicioEnLaNube.ObtenerToken(vTipo, valMensaje.Email, vPassword)).Result;
		}
		#endregion //Dialogos

		#region Ventana principal
		/// <summary>
		/// The dashboard, and a button per module; each module opens loaded.
		/// </summary>
		static Window VentanaPrincipal() {
			var vContenido = new ContentControl();
			var vModulos = new StackPanel() { Margin = new Thickness(4) };
			Action<string, Func<object>> vModulo = (t, m) => {
				var vBoton = new Button() { Content = t, Margin = new Thickness(4), Padding = new Thickness(8, 4, 8, 4) };
				// Each click calls the factory again, so a module is rebuilt and searched anew
				// rather than reused.
				vBoton.Click += (s, e) => vContenido.Content = m();
				vModulos.Children.Add(vBoton);
			};
			vModulo("Dashboard", AbrirDashboard);
			vModulo("Destinos", () => {
				var vDestinos = new DestinoDeRespaldoMngViewModel();
				vDestinos.SearchCommand.Execute(null);
				return vDestinos;
			});
			vModulo("Tarea programada", () => {
				var vTarea = new TareaProgramadaMngViewModel();
				vTarea.SearchCommand.Execute(null);
				// The task module is put on screen before CreateTareaProgramadaIfNecessary runs;
				// the click handler then assigns the same object again.
				vContenido.Content = vTarea;
				vTarea.CreateTareaProgramadaIfNecessary();
				return vTarea;
			});
			vModulo("Respaldos", () => {
				var vRespaldos = new RespaldoMngViewModel();
				vRespaldos.SearchCommand.Execute(null);
				return vRespaldos;
			});
			vModulo("Bitácora", () => new BitacoraMngViewModel());
			vModulo("Configuración", () => new MiBackupSttsMngViewModel());
			var vPanel = new DockPanel();
			DockPanel.SetDock(vModulos, Dock.Left);
			vPanel.Children.Add(vModulos);
			vPanel.Children.Add(vContenido);
			// The dashboard is loaded before the window is shown, so the content area is not empty
			// at start.
			vContenido.Content = AbrirDashboard();
			return new Window() { Title = "Mi-BackÚp", Content = vPanel, Width = 1100, Height = 700 };
		}

		static object AbrirDashboard() {
			var vDashboard = new DashboardViewModel();
			vDashboard.ActualizarDashboardCommand.Execute(null);
			return vDashboard;
		}
		#endregion //Ventana principal
	}
}
