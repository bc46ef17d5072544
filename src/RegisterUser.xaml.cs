/*
 * Registration page that links an employee number to this device. When the number field loses
 * focus, the page asks the login service for an existing activation; if one comes back, it stores
 * the id and opens the main page. Otherwise the camera button checks the number, takes a
 * front-camera photo, builds a device id and sends the photo, number and id to SetUserFirstTime
 * before storing the id and navigating. TurnOnOff switches the activity indicator and IsNotBusy
 * together, and the page is its own binding context, so XAML bindings read these flags.
 */
using WellaTor.MarkupExtensions;
using WellaTor.Models;
using WellaTor.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterUser : ContentPage
    {
        /// <summary>
        /// Two-way bindable flags for busy state, set explicitly in the constructor before any
        /// binding reads them.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(RegisterUser), null, BindingMode.TwoWay);
        public static readonly BindableProperty TextNotBusyProperty = BindableProperty.Create("TextNotBusy", typeof(bool), typeof(RegisterUser), null, BindingMode.TwoWay);
        public bool TextNotBusy { get => (bool)GetValue(TextNotBusyProperty); set => SetValue(TextNotBusyProperty, value); }
        public bool IsNotBusy { get => (bool)GetValue(IsNotBusyProperty); set => SetValue(IsNotBusyProperty, value); }

        public RegisterUser()
        {
            InitializeComponent();

            // Starting state: text input enabled and IsNotBusy false; IsNotBusy becomes true only
            // once TurnOnOff(false) runs.
            TextNotBusy = true;
            IsNotBusy = false;

            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            try
            {
                // When the root of the stack is the Instructions page, it is removed so back
                // navigation cannot return to it; any error appears as an alert.
                if (Navigation.NavigationStack[0].GetType() == typeof(Instructions))
                {
                    Navigation.RemovePage(Navigation.NavigationStack[0]);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void BtnCamara_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Empty input is caught first, then anything int.TryParse rejects, such as "12a"
                // or a value beyond the Int32 range like "99999999999".
                if (string.IsNullOrEmpty(txtEmp.Text))
                {
                    await DisplayAlert("Aviso", "Ingresar un numero de empleado", "OK");
                    return;
                }
                else if (!int.TryParse(txtEmp.Text, out int _))
                {
                    await DisplayAlert("Aviso", "Empleado invalido", "OK");
                    return;
                }

                // The indicator comes on before camera setup, so each later exit path calls
                // TurnOnOff(false) to restore it.
                TurnOnOff(true);
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Error", "No se detecto o no esta disponible la cámara del dispositivo", "OK");
                    return;
                }

                string deviceId = "";
                var loginService = new LoginService();
                byte[] picture = null;
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Front
                });

                // A null file comes back when no photo was taken, and registration stops because
                // the photo is required.
                if (file == null)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Aviso", "Es necesario comprobar su identidad.", "OK");
                    return;
                }
                else
                {
                    // The whole photo is read into an array sized from the stream length, which is
                    // cast to int.
                    using (FileStream fs = new FileStream(file.Path, FileMode.Open, FileAccess.Read))
                    {
                        picture = new byte[fs.Length];
                        fs.Read(picture, 0, (int)fs.Length);
                    }
                }

                // Hyphens are stripped from manufacturer and model so the id has exactly three
                // hyphen-separated parts; for example, manufacturer "Acme", model "X-1" and
                // employee "123" give "Acme-X1-123", the layout DeviceIsRegistered compares.
                deviceId = $"{DeviceInfo.Manufacturer.Replace("-", "")}-{DeviceInfo.Model.Replace("-", "")}-{txtEmp.Text}";

                await loginService.SetUserFirstTime(new LoginRequest
                {
                    empPicture = picture,
                    userName = txtEmp.Text,
                    deviceId = deviceId
                });

                // The id is saved only after SetUserFirstTime finishes without throwing.
                Preferences.Set(AppConstants.DEVICE_ID, deviceId);

                TurnOnOff(false);
                await DisplayAlert("Aviso", "Usuario registrado exitosamente", "OK");
                await Navigation.PushAsync(new MainPage());
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // Network failures show the shared API error text, while other exceptions show
                // their own message.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void TxtEmp_Unfocused(object sender, FocusEventArgs e)
        {
            var loginService = new LoginService();
            var deviceId = "";

            try
            {
                // No separate empty check is made here, so an empty field fails TryParse and shows
                // the invalid-number alert.
                if (!int.TryParse(txtEmp.Text, out int _))
                {
                    await DisplayAlert("Aviso", "Número de empleado inválido.", "OK");
                    return;
                }

                TurnOnOff(true);
                // Text input stays disabled during the lookup and is re-enabled on every path that
                // ends the lookup.
                TextNotBusy = false;

                deviceId = await loginService.GetDeviceActivation(new LoginRequest
                {
                    userName = txtEmp.Text,
                });


                // A null or empty id means no activation exists, so the user stays on the page to
                // register with the camera.
                if (string.IsNullOrEmpty(deviceId))
                {
                    TurnOnOff(false);
                }
                else
                {
                    Preferences.Set(AppConstants.DEVICE_ID, deviceId);
                    TurnOnOff(false);
                    await Navigation.PushAsync(new MainPage());
                }
                TextNotBusy = true;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                TurnOnOff(false);
                // IsNotBusy is forced back to false after TurnOnOff(false) has set it to true.
                IsNotBusy = false;
                TextNotBusy = true;
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                TurnOnOff(false);
                IsNotBusy = false;
                TextNotBusy = true;
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            // IsNotBusy is always the inverse of the indicator state.
            IsNotBusy = !onOff;
        }

        public bool DeviceIsRegistered(string[] deviceIdValues)
        {
            // The array needs at least three elements, and fewer throws. It matches when the first
            // two parts are the HR department and activation constants, or this device's
            // hyphen-stripped manufacturer and model, and the third part equals the typed employee
            // number.
            if (deviceIdValues[0] == AppConstants.DEPARTMENT_RH && deviceIdValues[1] == AppConstants.ACTIVATION && deviceIdValues[2] == txtEmp.Text)
            {
                return true;
            }
            else if (deviceIdValues[0] == DeviceInfo.Manufacturer.Replace("-", "") && deviceIdValues[1] == DeviceInfo.Model.Replace("-", "") && deviceIdValues[2] == txtEmp.Text)
            {
                return true;
            }
            else
                return false;
        }
    }
}
