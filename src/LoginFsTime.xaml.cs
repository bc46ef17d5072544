using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginFsTime : ContentPage
    {
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(LoginFsTime), true, BindingMode.OneWay);
        /// <summary>
        /// Acceso al control display busy
        /// </summary>
        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }
        /// <summary>
        /// Nombre de usuario para acceder el sistema
        /// </summary>
        /// <value>The name of the user.</value>
        public string userName { get; set; }
        /// <summary>
        /// Password o palabra clave para accesar el sistema
        /// </summary>
        public string password { get; set; }

        public LoginFsTime()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so this page is left only through
            // the PopAsync after a successful change.
            return true;
        }
        /// <summary>
        /// Constructor, Recibiendo parámetros de usuario y password del sistema
        /// </summary>
        /// <param name="userName">Nombre de usuario para acceder el sistema</param>
        /// <param name="password">Password o palabra clave para accesar el sistema</param>
		public LoginFsTime(string userName, string password)
		{
			InitializeComponent();
			// The Save button binds IsEnabled to IsNotBusy on this page; IsNotBusy defaults to
			// true, so it starts enabled.
			BindingContext = this;
			this.userName = userName;
			this.password = password;
		}
        /// <summary>
        /// Botón para guardar los cambios del nuevo password.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
		async void BtnSave_Clicked(object sender, EventArgs e)
		{
			var loginRequest = new LoginRequest();
			var loginService = new LoginService();
            try
            {
				// Checks stop at the first failure, so only one alert shows. IsNullOrWhiteSpace
				// also covers null and empty.
				if (string.IsNullOrEmpty(txtPassword.Text) || string.IsNullOrWhiteSpace(txtPassword.Text))
				{
					await DisplayAlert("Error", "Valor invalido", "OK");
					return;
				}

				// Exact, case-sensitive match against the initial password given to the
				// constructor.
				if (txtPassword.Text == password)
				{
					await DisplayAlert("Error", "El password debe ser diferente a tu seguro social", "OK");
					return;
				}

				if (txtPassword.Text != txtPasswordRepeat.Text)
				{
					await DisplayAlert("Error", "El password no coincide", "OK");
					return;
				}

				// Both entries cap at 30 characters, so an accepted password is 8 to 30 long.
				if (txtPassword.Text.Length < 8)
				{
					await DisplayAlert("Error", "El password debe tener al menos 8 caracteres", "OK");
					return;
				}

				// Busy state starts only after validation passes, so a failed check never disables
				// the button.
				TurnOnOff(true);
				loginRequest.userPassword = txtPassword.Text;
                loginRequest.userName = userName;
                var response = await loginService.ChangePasswordFirstTime(loginRequest);
                // Only the exact reply "OK" counts as success.
                if (response == AppConstants.OK)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Confirmación", "Cambio de password exitoso", "OK");
                    await Navigation.PopAsync();
                }

			}
			catch (HttpRequestException)
			{
				// Busy state is cleared before the alert so the button can be pressed again.
				TurnOnOff(false);
				await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
			}
			catch (Exception exception)
			{
				TurnOnOff(false);
				await DisplayAlert("Error", exception.Message, "OK");
			}
		}
        /// <summary>
        /// Encendido de display de busy por actividad de red
        /// </summary>
        /// <param name="onOff">Si es <c>true</c> on off.</param>
		public void TurnOnOff(bool onOff)
		{
			aiLoading.IsRunning = onOff; // prendemos el control de carga
			aiLoading.IsVisible = onOff; // lo hace visible
			IsNotBusy = !onOff; // habilita o deshabilita todos los controles
		}
	}
}
