/*
 * Shows a tracked truck's route and position on a map, with labels for the driver, shift, route
 * and address. Shell navigation passes the truck id through the data query value into tckId. On
 * first appearing, the page fetches route points and coordinate records for that id, centers the
 * map on the first record and fills the labels. It then records navigation, draws the route
 * polyline and sets the vehicle marker, with TurnOnOff switching the activity indicator and
 * IsNotBusy on and off around that load. Leaving the page clears a static App flag.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("Data", "data")]
    public partial class TrackingTruck : ContentPage
    {
        #region Atributtes

        /// <summary>
        /// Bindable backing store so that changes to IsNotBusy notify bindings; because
        /// BindingContext is the page itself, bindings on the page can read it.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(TrackingTruck));

        public int tckId;

        /// <summary>
        /// Set only after a full successful load, so a failed load is tried again the next time the
        /// page appears.
        /// </summary>
        public bool hasBeenLoaded = false;

        public Vehicle selectedVehicle { get; set; }
        public List<Route> routesTruckList { get; set; }

        public string Data
        {
            set
            {
                // The query value is unescaped and then parsed, so "42" gives tckId 42; a
                // non-numeric value makes int.Parse throw.
                tckId = int.Parse(Uri.UnescapeDataString(value));
            }
        }

        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }

        #endregion atributtes


        #region Builders

        public TrackingTruck()
        {
            // Set before InitializeComponent so that bindings created from the XAML resolve
            // against this page.
            BindingContext = this;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // the if statement prevents the loading from occur on every appearing of the page
            if (!hasBeenLoaded)
            {
                NavigationAppService appNavigationService = new NavigationAppService();
                TckService tckService = new TckService();

                try
                {
                    TurnOnOff(true);

                    // Both calls use the tckId set by the Data setter, so navigation must supply
                    // data before the page appears.
                    List<RoutePoint> routePoints = await tckService.GetRouteTck(tckId);
                    List<Tck> tckList = await tckService.GetCoordsTck(tckId);

                    // With no coordinate records, the map keeps its region and the labels stay
                    // unchanged, but the route is still drawn.
                    if (tckList.Count > 0)
                    {
                        try
                        {
                            // Centers on the first record with a one-mile radius; any exception
                            // here falls back to the fixed position below with the same radius.
                            myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(tckList[0].lat, tckList[0].lng), Distance.FromMiles(1)));
                        }
                        catch (FeatureNotSupportedException)
                        {
                            myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(32.499639, -116.923270), Distance.FromMiles(1)));
                        }
                        catch (PermissionException)
                        {
                            myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(32.499639, -116.923270), Distance.FromMiles(1)));
                        }
                        catch (Exception)
                        {
                            myMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(32.499639, -116.923270), Distance.FromMiles(1)));
                        }

                        LblDriver.Text = $"Chofer: {tckList[0].driveName}";
                        LblShift.Text = $"Turno: {tckList[0].shift}";
                        LblRuta.Text = $"Ruta: {tckList[0].routeCode}";
                        LblStreet.Text = tckList[0].address;
                        LblTitle.Text = tckList[0].msg;
                    }

                    // Awaited before drawing, so a failure here skips DrawRoute and SetMarker and
                    // leaves hasBeenLoaded false.
                    await appNavigationService.SetNavigation(User.employeeNumber, AppConstants.MODULE_BUS_NOTIFICATIONS);

                    DrawRoute(routePoints);

                    SetMarker(tckList);

                    hasBeenLoaded = true;

                    TurnOnOff(false);
                }
                catch (System.Net.Http.HttpRequestException)
                {
                    // Each failure path turns the indicator off so the page does not stay busy.
                    TurnOnOff(false);
                    await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
                }
                catch (Exception ex)
                {
                    TurnOnOff(false);
                    await DisplayAlert("Error", ex.Message, "OK");
                }
            }
        }

        #endregion Builders


        #region Events

        private async void Conf_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigates to the Shell route with data=false as its query value.
                await Xamarin.Forms.Shell.Current.GoToAsync("transportsettings?data=false");
            }
            catch (System.Net.Http.HttpRequestException)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        #endregion Events

        /// <summary>
        /// A Dirty flag that stop the positioning of the vehicle
        /// </summary>
        protected override void OnDisappearing()
        {
            // Only clears the static flag that App holds; nothing else on the page is reset, so
            // hasBeenLoaded stays as it was.
            App.getVehiclePosition = false;
        }

        #region Drawing Methods and others

        /// <summary>
        /// Create the poliline in the same order that the coordinates were recived from server
        /// </summary>
        /// <param name="routePoints">List of object with the cordinates</param>
        public void DrawRoute(List<RoutePoint> routePoints)
        {
            Polyline polyline = new Polyline
            {
                StrokeColor = Color.Blue,
                StrokeWidth = 8
            };

            // An empty list leaves the existing map elements untouched. Otherwise every element is
            // cleared and replaced by this single polyline, whose points join in the order they
            // were received.
            if (routePoints.Count > 0)
            {
                foreach (RoutePoint routePoint in routePoints)
                {
                    polyline.Geopath.Add(new Position(routePoint.lat, routePoint.lng));
                }

                if (myMap.MapElements.Count > 0)
                {
                    myMap.MapElements.Clear();
                }

                myMap.MapElements.Add(polyline);
            }
        }

        /// <summary>
        /// Turn on and off the loading in the page.
        /// </summary>
        /// <param name="onOff">True for On and False for off</param>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;

            // The inverse of the indicator state, so TurnOnOff(true) makes IsNotBusy false.
            IsNotBusy = !onOff;
        }

        /// <summary>
        /// Clear all the pins every time that this method is call and it set a pin to the current vehicle position.
        /// </summary>
        /// <param name="tckList">The list that contains all the points of the vehicle persisted in the database.</param>
        public void SetMarker(List<Tck> tckList)
        {
            try
            {
                foreach (Tck tck in tckList)
                {
                    Pin marker = new Pin
                    {
                        Type = PinType.Place,
                        Position = new Position(tck.lat, tck.lng),
                        Label = "Posición del camión",
                        Address = tck.routeCode
                    };

                    // Pins are cleared inside the loop and vehiclePosition is reassigned for each
                    // record, so after the loop it holds the marker for the last record; three
                    // records leave the third one's marker, and an empty list changes nothing.
                    if (myMap.Pins.Count > 0)
                    {
                        myMap.Pins.Clear();
                    }

                    myMap.vehiclePosition = marker;
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the console and not rethrown, so OnAppearing still marks
                // the page as loaded.
                System.Console.WriteLine(ex.Message);
            }
        }

        #endregion Drawing Methods and others
    }
}
