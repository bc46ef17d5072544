/*
 * Login screen logic. The page binds to itself so that its IsNotBusy property can drive the XAML.
 * The login button checks the typed credentials and sends them to LoginService, along with the
 * stored device id and either an IP address or a platform label. On success it either routes the
 * user to a first-time password change or stores the session in the static User and swaps in the
 * shell. TurnOnOff switches the spinner and busy flag on before the request and off again on each
 * exit path of the login handler.
 */
using System;
using System.Linq;
using System.Net;
using WellaTor.Models;
using WellaTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WellaTor
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Defaults to false, so the constructor sets it to true; values pass through SetValue so
        /// XAML bindings are notified.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create(
           propertyName: "IsNotBusy",
           returnType: typeof(bool),
           declaringType: typeof(MainPage));

        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }
        public MainPage()
        {
            try
            {
                InitializeComponent();
                IsNotBusy = true;
                // Setting the page as its own binding context is what lets XAML bindings reach
                // IsNotBusy.
                BindingContext = this;
                lblVersion.Text = "V:" + AppConstants.MODULE_VERSION;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }

        }

        protected override void OnAppearing()
        {
            try
            {
                // Removing a RegisterUser page at the bottom of the stack takes it out of back
                // navigation; the password box is cleared each time this page reappears.
                if (Navigation.NavigationStack.Count > 0)
                {
                    if (Navigation.NavigationStack[0].GetType() == typeof(RegisterUser))
                        Navigation.RemovePage(Navigation.NavigationStack[0]);

                    txtPassword.Text = "";
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            TurnOnOff(true);
            LoginService service = new LoginService();
            LoginRequest login = new LoginRequest
            {
                userName = txtUsuario.Text,
                userPassword = txtPassword.Text,
                deviceId = Preferences.Get(AppConstants.DEVICE_ID, ""),
            };


            // Checked before any network call; a missing field only stops the spinner and shows
            // the credentials alert.
            if (string.IsNullOrEmpty(login.userName) || string.IsNullOrEmpty(login.userPassword))
            {
                TurnOnOff(false);
                await DisplayAlert("Aviso", AppConstants.WRONG_CREDENTIALS, "OK");
                return;
            }

            try
            {
                // On Android the first address resolved for the local host name is sent, or null
                // if none resolves; other platforms send a fixed label.
                if (Device.RuntimePlatform == Device.Android)
                {
                    login.ipAddress = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault()?.ToString();

                }
                else
                {
                    login.ipAddress = "Iphone";
                }

                var response = await service.Authenticate(login);
                TurnOnOff(false);

                // When the returned password equals the imss value, the user must set a new
                // password on LoginFsTime, which receives the typed credentials.
                if (response.userPassword == response.imss)
                {
                    await DisplayAlert("Aviso", AppConstants.CHANGE_PASSWORD, "OK");
                    await Navigation.PushAsync(new LoginFsTime(txtUsuario.Text, txtPassword.Text));

                }
                else
                {
                    // The session is held in static User fields, and replacing MainPage drops this
                    // navigation stack entirely.
                    User.employeeNumber = txtUsuario.Text;
                    User.password = txtPassword.Text;
                    User.securityToken = response.token;
                    User.gpsToken = response.gpsToken;
                    User.isPlayer = response.isPlayer;
                    Application.Current.MainPage = new ShellMenu();
                }


            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }



        }

        async void BtnActualizar_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (string.IsNullOrEmpty(txtUsuario.Text) || string.IsNullOrWhiteSpace(txtUsuario.Text))
                {
                    await DisplayAlert("Error", "Es necesario ingresar un usuario", "OK");
                    return;
                }

                // Only integers pass: "12345" goes on, while "ab12" is rejected and the box is
                // cleared.
                if (!int.TryParse(txtUsuario.Text, out _))
                {
                    await DisplayAlert("Error", "Usuario invalido", "OK");
                    txtUsuario.Text = "";
                    return;
                }


                await Navigation.PushAsync(new ChngCredentials(txtUsuario.Text));
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        #region public methods

        /// <summary>
        /// Passing true runs and shows the spinner and sets IsNotBusy to false; passing false
        /// reverses all three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }



        #endregion

    }
}
