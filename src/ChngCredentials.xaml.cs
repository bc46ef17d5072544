/*
 * Lets the user named in the constructor set a new password after confirming RFC and IMSS data and
 * taking a front-camera photo. The save handler checks the fields locally, has the login service
 * validate the employee data, captures the photo, reads it into bytes and sends it with the new
 * password. The reply's tokens go to the static User, and the shell menu becomes the main page.
 * TurnOnOff wraps the service and camera work, and every exit after it is switched on switches it
 * back off.
 */
using WellaTor.Models;
using WellaTor.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChngCredentials : ContentPage
    {
        public String userName { get; set; }

        /// <summary>
        /// A bindable property, so bindings on this page are notified when it changes.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(ChngCredentials), null, BindingMode.OneWay);

        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }

        public ChngCredentials(String userName)
        {
            InitializeComponent();
            // Bindings on this page resolve against the page itself, including IsNotBusy.
            BindingContext = this;
            IsNotBusy = true;
            this.userName = userName;
        }

        private async void OnPreviousPageButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnGuardarCambios_Clicked(object sender, EventArgs e)
        {
            Byte[] bytePicture = null;
            var loginService = new LoginService();
            var loginData = new LoginRequest();

            try
            {
                // These checks run before TurnOnOff(true), so an early return leaves the busy
                // state unchanged.
                if (String.IsNullOrEmpty(txtRfc.Text) || String.IsNullOrWhiteSpace(txtRfc.Text))
                {
                    await DisplayAlert("Aviso", "El campo RFC no puede ser vacio", "OK");
                    return;
                }

                if (String.IsNullOrEmpty(txtImss.Text) || String.IsNullOrWhiteSpace(txtImss.Text))
                {
                    await DisplayAlert("Aviso", "El campo IMSS no puede ser vacio", "OK");
                    return;
                }

                if (String.IsNullOrEmpty(txtPassword.Text) || String.IsNullOrWhiteSpace(txtPassword.Text))
                {
                    await DisplayAlert("Aviso", "El password no puede ser vacio", "OK");
                    return;
                }

                // Counts characters: a 7-character password is rejected and an 8-character one is
                // accepted.
                if (txtPassword.Text.Length < 8)
                {
                    await DisplayAlert("Aviso", "El password no puede contener menos de 8 caracteres", "OK");
                    return;
                }

                // Compares the raw entries with case-sensitive equality, before the IMSS value is
                // upper-cased below.
                if (txtPassword.Text == txtImss.Text)
                {
                    await DisplayAlert("Aviso", "El password no puede ser igual al número de IMSS", "OK");
                    return;
                }

                TurnOnOff(true);

                loginData.userName = userName;
                loginData.rfc = txtRfc.Text.ToUpper();
                loginData.imss = txtImss.Text.ToUpper();
                loginData.userPassword = txtPassword.Text;

                // The result is not read, so only an exception stops the flow here, and the catch
                // blocks then show it as an alert.
                await loginService.ValidateEmployeeData(loginData);

                MediaFile photo = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front,

                });

                // A null photo ends the change before the password request is sent.
                if (photo == null)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "Es necesario comprobar su identidad.", "OK");
                    return;
                }

                using (var fileStream = new FileStream(photo.Path, FileMode.Open, FileAccess.Read))
                {
                    // Reads the whole file into one array sized to the stream length.
                    bytePicture = new byte[fileStream.Length];
                    fileStream.Read(bytePicture, 0, (int)fileStream.Length);
                }

                // The second request carries only the picture, user name and new password.
                LoginRequest dataResponse = await loginService.ChangePassword(new LoginRequest() { empPicture = bytePicture, userName = userName, userPassword = txtPassword.Text });

                User.employeeNumber = userName;
                User.password = txtPassword.Text;
                User.securityToken = dataResponse.token;
                User.gpsToken = dataResponse.gpsToken;
                User.isPlayer = dataResponse.isPlayer;

                TurnOnOff(false);
                await DisplayAlert("Confirmación", "La contraseña ha sido actualizada", "OK");

                // Replacing MainPage drops the current navigation stack, so this page cannot be
                // popped back to.
                Application.Current.MainPage = new ShellMenu();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // HTTP failures show a fixed message instead of the exception text.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Passing true shows and starts the spinner and sets IsNotBusy to false. Passing false
        /// reverses all three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }
    }
}
