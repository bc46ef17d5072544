/*
 * Lets the user pick a shift and then a route, and stores the chosen route and shift in
 * Preferences. Each time the page appears, it loads shifts into the picker. Choosing a shift
 * fetches that shift's routes into routesList, shows them and enables searching. The search box
 * filters that cached list. Selecting a route saves the selection and then either navigates to
 * "mapupg" or pops back, depending on the "data" query value. TurnOnOff drives the spinner and
 * IsNotBusy around every service call.
 */
using WellaTor.Models;
using WellaTor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[QueryProperty(nameof(Data), "data")]
	public partial class TransportSettings : ContentPage
	{
		public List<Route> routesList { get; set; }
		public string isLoadedFromMenu { get; set; }
		/// <summary>
		/// Shell sets this from the "data" query parameter. The unescaped value is later compared
		/// with "true" to choose the navigation target.
		/// </summary>
		public string Data
		{
			set
			{
				isLoadedFromMenu = Uri.UnescapeDataString(value);
			}
		}
		public ListView routes
		{
			get => lstRoutes;
		}
		public Picker picker
		{
			get => pckShift;
		}

		/// <summary>
		/// This is bindable so that bindings against this page (BindingContext is the page itself)
		/// update when TurnOnOff changes it.
		/// </summary>
		public static readonly BindableProperty IsNotBusyProperty = BindableProperty.Create("IsNotBusy", typeof(bool), typeof(TransportSettings), null);

		public bool IsNotBusy
		{
			get
			{
				return (bool)GetValue(IsNotBusyProperty);
			}
			set
			{
				SetValue(IsNotBusyProperty, value);
			}
		}

		/// <summary>
		/// Becomes true only after a shift returns at least one route. Every failure path in the
		/// shift and route handlers sets it back to false.
		/// </summary>
		public static readonly BindableProperty SearchAvProperty = BindableProperty.Create("SearchAv", typeof(bool), typeof(TransportSettings), null);

		public bool SearchAv
		{
			get
			{
				return (bool)GetValue(SearchAvProperty);
			}
			set
			{
				SetValue(SearchAvProperty, value);
			}
		}

		public TransportSettings()
		{
			InitializeComponent();
			BindingContext = this;
			SearchAv = false;
		}

		/// <summary>
		/// Runs on every appearance, so the shift list is fetched again and the picker's items are
		/// replaced each time. The spinner is turned off on success and on both error paths.
		/// </summary>
		protected async override void OnAppearing()
		{
			ShiftService shiftService = new ShiftService();
			try
			{
				TurnOnOff(true);
				pckShift.ItemsSource = await shiftService.GetListOfShift();
				TurnOnOff(false);
			}
			catch (HttpRequestException)
			{
				TurnOnOff(false);
				await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
			}
			catch (Exception)
			{
				TurnOnOff(false);
				await DisplayAlert("Aviso", "Se produjo un error al cargar los datos", "OK");
			}
		}

		/// <summary>
		/// Filters the cached routesList in memory without calling the service. Before any routes
		/// have loaded, or when the shift had none, the handler changes nothing.
		/// </summary>
		private async void SbSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (routesList != null && routesList.Count > 0)
				{
					// The search text is upper-cased and routeLabel is matched case-sensitively,
					// so this match only works if route labels are stored in upper case.
					lstRoutes.ItemsSource = routesList.Where(o => o.routeLabel.Contains((sbSearch.Text ?? "").ToUpper()));
				}
			}
			catch (HttpRequestException)
			{
				TurnOnOff(false);
				await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
			}
			catch (Exception)
			{
				await DisplayAlert("Aviso", "Se produjo un error al filtrar los datos", "OK");
			}
		}

		/// <summary>
		/// A null selection returns before the service is called or the spinner is touched. The
		/// fetched routes are kept in routesList for the search filter.
		/// </summary>
		private async void PckShift_SelectedIndexChanged(object sender, EventArgs e)
		{
			RouteService routeService = new RouteService();
			try
			{
				if (pckShift.SelectedItem == null)
				{
					return;
				}
				TurnOnOff(true);
				Shift shift = pckShift.SelectedItem as Shift;
				routesList = await routeService.GetRoutesByShift(shift.shiftId);
				TurnOnOff(false);
				if (routesList.Count > 0)
				{
					lstRoutes.ItemsSource = routesList;
					SearchAv = true;
				}
				else
				{
					SearchAv = false;
					await DisplayAlert("Aviso", "No encontraron rutas para el turno seleccionado.", "OK");
				}
				lstRoutes.ItemsSource = routesList;
			}
			catch (HttpRequestException)
			{
				SearchAv = false;
				TurnOnOff(false);
				await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
			}
			catch (Exception _e)
			{
				SearchAv = false;
				TurnOnOff(false);
				await DisplayAlert("Error", _e.Message, "OK");
			}
		}

		private async void LstRoutes_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				if (lstRoutes.SelectedItem == null)
				{
					return;
				}
				// With no shift chosen (the picker's items are replaced each time the page appears)
				// nothing is saved; the user picks a shift first.
				if (pckShift.SelectedItem == null)
				{
					await DisplayAlert("Aviso", "Seleccionar turno", "OK");
					return;
				}
				// Saving comes before navigation so that the next page can read the new route and
				// shift.
				SetPreferences();
				if (isLoadedFromMenu == "true")
				{
					await Xamarin.Forms.Shell.Current.GoToAsync("mapupg");
				}
				else
				{
					await Xamarin.Forms.Shell.Current.Navigation.PopAsync();
				}
			}
			catch (HttpRequestException)
			{
				SearchAv = false;
				TurnOnOff(false);
				await DisplayAlert("Error", AppConstants.ERR_API_CALL, "OK");
			}
			catch (Exception _e)
			{
				SearchAv = false;
				TurnOnOff(false);
				await DisplayAlert("Error", _e.Message, "OK");
			}
		}

		/// <summary>
		/// Passing true runs and shows the activity indicator and sets IsNotBusy to false; passing
		/// false reverses all three.
		/// </summary>
		public void TurnOnOff(bool onOff)
		{
			aiLoading.IsRunning = onOff;
			aiLoading.IsVisible = onOff;
			IsNotBusy = !onOff;
		}

		/// <summary>
		/// The casts assume both selections are non-null and are a Shift and a Route. The ids are
		/// stored as strings under AppConstants keys.
		/// </summary>
		public void SetPreferences()
		{
			Shift shift = pckShift.SelectedItem as Shift;
			Route route = lstRoutes.SelectedItem as Route;
			Preferences.Set(AppConstants.ROUTE_DESC, route.routeLabel);
			Preferences.Set(AppConstants.ROUTE_ID, route.routeId.ToString());
			Preferences.Set(AppConstants.SHIFT_ID, shift.shiftId.ToString());
		}
	}
}
