/*
 * Shows a map page that draws the stored route's path and follows one truck's last reported
 * position. On each appearance, OnAppearing reads the shift and route ids from Preferences, loads
 * routes into the picker and draws the path with DrawRoute. It then selects the first route when
 * there is one. Only the first successful appearance centres the map on the user and drops a
 * settings page left just below it in the Shell stack. Picking a route looks up its vehicle and,
 * when IsInSchedule allows, polls the vehicle's last point every ten seconds through TimerElapsed,
 * for as long as App.getVehiclePosition stays true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using WellaTor.Models;
using WellaTor.Services;
using System.Net.Http;
using Route = WellaTor.Models.Route;

namespace WellaTor
{
    public partial class TrackingMapUpg : ContentPage
    {
        /// <summary>
        /// Set by the picker handler and read by TimerElapsed for its trackerId; it is null until a
        /// route has been picked.
        /// </summary>
        public Vehicle selectedVehicle { get; set; }
        /// <summary>
        /// Set only after a load finishes without an exception, so location centring and
        /// settings-page removal run once, while routes and path reload on every appearance.
        /// </summary>
        public bool hasBeenLoaded = false;
        public List<Route> routesTruckList { get; set; }


        /// <summary>
        /// Backs IsNotBusy as a bindable property; TurnOnOff keeps it the inverse of the spinner
        /// state.
        /// </summary>
        public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create(
            nameof(IsNotBusy), typeof(bool), typeof(TrackingMapUpg),
            defaultBindingMode: BindingMode.TwoWay
        );

        public bool IsNotBusy
        {
            get { return (bool)GetValue(IsNotBusyProperty); }
            set { SetValue(IsNotBusyProperty, value); }
        }

        public TrackingMapUpg()
        {
            InitializeComponent();
            // The page is its own binding context, so bindings on it resolve against IsNotBusy and
            // the other page members.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            var routeService = new RouteService();
            try
            {
                // The spinner goes on before any await, and every exit from this try, success or
                // either catch, turns it off again.
                TurnOnOff(true);
                if (!hasBeenLoaded)
                {
                    // GetUserLocation catches all of its own exceptions, so a location failure
                    // never reaches the handlers below.
                    await GetUserLocation();

                    // remover pagina de settings presionando el boton de atras
                    if ((Shell.Current).Navigation.NavigationStack.Count > 1 && (Shell.Current).Navigation.NavigationStack[((Shell.Current).Navigation.NavigationStack.Count - 2)]?.GetType() == typeof(TransportSettings))
                    {
                        (Shell.Current).Navigation.RemovePage((Shell.Current).Navigation.NavigationStack[((Shell.Current).Navigation.NavigationStack.Count - 2)]);
                    }
                }
                // The route id goes through Int64.Parse, so an empty or non-numeric stored value
                // throws FormatException, which the general catch shows by its message.
                routesTruckList = await routeService.GetRouteData(Preferences.Get(AppConstants.SHIFT_ID, ""), Int64.Parse(Preferences.Get(AppConstants.ROUTE_ID, "")));
                pckTruck.ItemsSource = routesTruckList;

                await DrawRoute();

                // Setting SelectedIndex runs PckTruck_SelectedIndexChanged when the index changes,
                // and that handler starts the vehicle lookup and polling.
                if (pckTruck.Items.Count > 0)
                {
                    pckTruck.SelectedIndex = 0;
                }
                else
                {
                    // With no routes, the labels show the stored route description and empty
                    // captions, and the truck marker is cleared.
                    lblRuta.Text = $"Ruta: {Preferences.Get(AppConstants.ROUTE_DESC, "")}";
                    lblChofer.Text = "Nombre del chofer:";
                    lblCamion.Text = "Número de camión:";
                    myMap.vehiclePosition = null;

                }


                // Reached only on success, so a failed first load repeats the centring and stack
                // cleanup on the next appearance.
                hasBeenLoaded = true;
                TurnOnOff(false);
            }
            catch (HttpRequestException)
            {
                // HTTP failures show the shared API message rather than the exception text.
                TurnOnOff(false);
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception exc)
            {
                TurnOnOff(false);
                await DisplayAlert("Error", exc.Message, "OK");
            }

        }


        async void Conf_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Navigates by Shell route with the query data=false.
                await Shell.Current.GoToAsync("transportsettings?data=false");
            }
            catch (HttpRequestException)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Error", exc.Message, "OK");
            }
        }



        protected override void OnDisappearing()
        {
            // Clearing the flag makes the next TimerElapsed return false, which ends the Device
            // timer; hasBeenLoaded and the drawn path stay for the next appearance.
            App.getVehiclePosition = false;
        }

        async void PckTruck_SelectedIndexChanged(object sender, EventArgs e)
        {
            var vehicleService = new VehicleService();

            try
            {
                if (pckTruck.SelectedIndex == -1)
                {
                    return;
                }

                if (pckTruck.SelectedItem == null)
                {
                    return;
                }
                var selectedRoute = pckTruck.SelectedItem as Route;

                // Awaited before any label changes, so a failed lookup leaves the previous labels
                // in place and shows an alert.
                selectedVehicle = await vehicleService.GetVehicleByCode(selectedRoute.truckCode);

                lblRuta.Text = $"Ruta: {selectedRoute.routeLabel}";
                
                // Out of schedule, the route label and selectedVehicle have already changed, but
                // the driver label and polling are left as they were.
                if (IsInSchedule())
                {
                    lblChofer.Text = $"Nombre del chofer: {selectedRoute.driverName}";

                    // Called once directly so a position shows at once instead of after the first
                    // ten-second wait; its return value is ignored here.
                    TimerElapsed();

                    // Set before StartTimer so the callback's return keeps the timer alive.
                    App.getVehiclePosition = true;
                    
                    // 10000 ms gives one tick every ten seconds, repeating until TimerElapsed
                    // returns false.
                    Device.StartTimer(TimeSpan.FromMilliseconds(10000), TimerElapsed);

                }

            }
            catch (HttpRequestException)
            {
                await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Error", exc.Message, "OK");
            }




        }

        /// <summary>
        /// Queues the fetch on the main thread and returns at once, so its result reflects the flag
        /// at tick time, not the outcome of this fetch.
        /// </summary>
        bool TimerElapsed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var platFormService = new PlatFormService();
                RoutePoint routePoint = null;
                try
                {

                    // A null selectedVehicle or a failed call throws here; the catch below only
                    // logs it, so polling continues on the next tick.
                    routePoint = await platFormService.GetLastPoint(selectedVehicle.trackerId);

                    Pin pin = new Pin()
                    {
                        Type = PinType.Place,
                        Position = new Position(routePoint.lat, routePoint.lng),
                        Label = "Test"
                    };

                    // The new pin goes to vehiclePosition, not to Pins, so this only empties the
                    // Pins collection.
                    if (myMap.Pins.Count > 0)
                    {
                        myMap.Pins.Clear();
                    }

                    myMap.vehiclePosition = pin;
                    
                }
                catch (Exception exc)
                {
                    System.Console.WriteLine(exc.Message);
                }
            });

            return App.getVehiclePosition;//Continuar el proceso
        }

        /// <summary>
        /// Builds one blue polyline of width 8 through the route points in list order; an empty
        /// list leaves any earlier path on the map.
        /// </summary>
        public async Task DrawRoute()
        {
            var routePointService = new RoutePointService();

            List<RoutePoint> list = await routePointService.GetRoutePoints(Convert.ToInt64(Preferences.Get(AppConstants.ROUTE_ID, "")), Preferences.Get(AppConstants.SHIFT_ID, ""));


            Polyline polyline = new Polyline
            {
                StrokeColor = Xamarin.Forms.Color.Blue,
                StrokeWidth = 8
            };

            if (list.Count > 0)
            {
                foreach (RoutePoint point in list)
                {
                    polyline.Geopath.Add(new Xamarin.Forms.Maps.Position(point.lat, point.lng));
                }

                // Clearing before adding means repeated appearances replace the path instead of
                // stacking polylines.
                if (myMap.MapElements.Count > 0)
                {
                    myMap.MapElements.Clear();
                }

                myMap.MapElements.Add(polyline);
            }


        }

        /// <summary>
        /// Returns true when the local time falls inside the inclusive window for the stored shift
        /// id: MAT_IN 04:40–06:30, VES_IN 14:00–15:50, MAT_OUT 15:50–17:30, VES_OUT 23:00–24:00 or
        /// 00:00–03:00. For example, 15:50 exactly passes for both VES_IN and MAT_OUT; otherwise it
        /// shows a notice and returns false.
        /// </summary>
        public bool IsInSchedule()
        {
            if (DateTime.Now.TimeOfDay >= new TimeSpan(4, 40, 0))
            {
                if (DateTime.Now.TimeOfDay <= new TimeSpan(6, 30, 0))
                {
                    if (Preferences.Get(AppConstants.SHIFT_ID, "") == "MAT_IN")
                    {
                        return true;
                    }
                }
            }

            if (DateTime.Now.TimeOfDay >= new TimeSpan(14, 0, 0))
            {
                if (DateTime.Now.TimeOfDay <= new TimeSpan(15, 50, 0))
                {
                    if (Preferences.Get(AppConstants.SHIFT_ID, "") == "VES_IN")
                    {
                        return true;
                    }
                }
            }

            if (DateTime.Now.TimeOfDay >= new TimeSpan(15, 50, 0))
            {
                if (DateTime.Now.TimeOfDay <= new TimeSpan(17, 30, 0))
                {
                    if (Preferences.Get(AppConstants.SHIFT_ID, "") == "MAT_OUT")
                    {
                        return true;
                    }

                }
            }

            // VES_OUT spans midnight, so it is split across this window and the one below;
            // TimeOfDay is always under 24 hours, so this upper check always passes.
            if (DateTime.Now.TimeOfDay >= new TimeSpan(23, 0, 0))
            {
                if (DateTime.Now.TimeOfDay <= new TimeSpan(24, 0, 0))
                {
                    if (Preferences.Get(AppConstants.SHIFT_ID, "") == "VES_OUT")
                    {
                        return true;
                    }
                }
            }


            if (DateTime.Now.TimeOfDay >= new TimeSpan(0, 00, 0))
            {
                if (DateTime.Now.TimeOfDay <= new TimeSpan(3, 0, 0))
                {
                    if (Preferences.Get(AppConstants.SHIFT_ID, "") == "VES_OUT")
                    {
                        return true;
                    }
                }


            }

            
            // Not awaited, so false is returned while the notice is still showing.
            DisplayAlert("Aviso", "El transporte por el momento no esta en horario de servicio para el horario que seleccionaste", "OK");

            return false;
        }



        public void SetPrefrences(TPrefrence tPrefrence)
        {
            // Stores the vehicle id under the VEHICLE_ID key; nothing else is changed.
            Preferences.Set(AppConstants.VEHICLE_ID, tPrefrence.vehicleId);
 
        }


        /// <summary>
        /// Centres the map with a one-mile radius on the device's location when permission is
        /// already granted, asking for medium accuracy with a ten-second timeout. Otherwise, or on
        /// any exception, including a null location, it centres on a fixed fallback coordinate.
        /// </summary>
        public async Task GetUserLocation()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium,TimeSpan.FromSeconds(10));
                if (await CheckAndRequestLocationPermission() == PermissionStatus.Granted)
                {
                    var location = await Geolocation.GetLocationAsync(request);

                    myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                            new Xamarin.Forms.Maps.Position(location.Latitude, location.Longitude),
                                            Distance.FromMiles(1)));
                }
                else 
                {
                    myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                                new Xamarin.Forms.Maps.Position(32.499639, -116.923270),
                                                Distance.FromMiles(1)));
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                            new Xamarin.Forms.Maps.Position(32.499639, -116.923270),
                                            Distance.FromMiles(1)));
            }
            catch (PermissionException pEx)
            {
                myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                            new Xamarin.Forms.Maps.Position(32.499639, -116.923270),
                                            Distance.FromMiles(1)));
            }
            catch (Exception ex)
            {
                // Unable to get location
                myMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                            new Xamarin.Forms.Maps.Position(32.499639, -116.923270),
                                            Distance.FromMiles(1)));
            }
        }


        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            // Only reads the current status and shows no prompt, so without an earlier grant
            // GetUserLocation uses the fallback region.
            return await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
        }

        /// <summary>
        /// Passing true shows and runs the spinner and sets IsNotBusy to false; false reverses all
        /// three.
        /// </summary>
        public void TurnOnOff(bool onOff)
        {
            aiLoading.IsRunning = onOff;
            aiLoading.IsVisible = onOff;
            IsNotBusy = !onOff;
        }
    }
}
