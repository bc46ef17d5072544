/*
 * Tests the transport menu, the schedule list, the settings that save a route and open the map,
 * the live tracking map, and the tracking link. The helpers read and write Xamarin.Essentials
 * Preferences on the UI thread, find named controls on the current page, and read the map's
 * polyline and vehicle marker. Expected values come from store rows such as routePoints, rvConfigs
 * and tckCoords. OpenMap clears the static tracking flag, logs in with a time zone built from the
 * given hour, saves a route, and then navigates, so the map opens straight away.
 */
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace WellaTor.Tests;

public class TransportTests : JobTest
{
    /// <summary>
    /// Inside a shift window this alert must not appear, and outside it must.
    /// </summary>
    const string OffHours = "El transporte por el momento no esta en horario de servicio";

    /// <summary>
    /// Pairs are written in order, so a repeated key keeps its last value.
    /// </summary>
    void Save(params (string key, string value)[] prefs) =>
        Phone.OnUi(() => { foreach (var (k, v) in prefs) Preferences.Set(k, v); return 0; });

    /// <summary>
    /// A missing key reads as "", which is why the no-shift test expects three empty strings.
    /// </summary>
    string Pref(string key) => Phone.OnUi(() => Preferences.Get(key, ""));

    /// <summary>The search bar's cancel button: its text becomes null.</summary>
    void CancelSearch(string name) => Phone.OnUi(() => Phone.CurrentPage.FindByName<SearchBar>(name).Text = null);

    string Text(string name) => Phone.OnUi(() => Phone.CurrentPage.FindByName<Label>(name).Text);

    /// <summary>
    /// The map is looked up on each use rather than cached, because the current page changes
    /// between navigations.
    /// </summary>
    CustomMapUpg Map => Phone.CurrentPage.FindByName<CustomMapUpg>("myMap");

    /// <summary>
    /// A marker without a label counts as no truck, and the window tests rely on that null.
    /// </summary>
    Position? Vehicle() => Phone.OnUi(() => Map.vehiclePosition?.Label == null ? (Position?)null : Map.vehiclePosition.Position);

    /// <summary>
    /// Single throws unless exactly one polyline is on the map, so every use also asserts that only
    /// one route is drawn.
    /// </summary>
    List<Position> Polyline() => Phone.OnUi(() => Map.MapElements.OfType<Polyline>().Single().Geopath.ToList());

    /// <summary>
    /// Points are ordered by routePointId and turned into tuples so that Assert.Equal can compare
    /// them item by item with the drawn path.
    /// </summary>
    List<(double, double)> PathOf(long routeId) => Server.Store.Rows("routePoints").Where(p => (long)p["routeId"] == routeId)
        .OrderBy(p => (int)p["routePointId"]).Select(p => ((double)p["lat"], (double)p["lng"])).ToList();

    /// <summary>The first truck's driver of the route in the shift (the stand-in's order).</summary>
    string Driver(long routeId, string shift) => (string)Server.Store.Rows("rvConfigs")
        .Where(c => (long)c["routeId"] == routeId && (string)c["shiftId"] == shift).OrderBy(c => (int)c["rvConfigId"]).First()["driverName"];

    /// <summary>On one segment of the drawn path (the GPS stand-in moves the tracker along it).</summary>
    static bool OnPath(Position p, List<Position> path) => path.Zip(path.Skip(1)).Any(s =>
    {
        var (a, b) = s;
        // The segment runs from a to b, and len is its length in degree units.
        double dx = b.Latitude - a.Latitude, dy = b.Longitude - a.Longitude, len = Math.Sqrt(dx * dx + dy * dy);
        // f is where p projects onto the segment as a fraction: 0 at a, 1 at b. For a=(0,0),
        // b=(0,0.001) and p=(0.00001,0.0005), f=(0+0.0005·0.001)/0.000001=0.5.
        double f = ((p.Latitude - a.Latitude) * dx + (p.Longitude - a.Longitude) * dy) / (len * len);
        // off is the perpendicular distance from the cross product divided by len. In the same
        // example it is |0.00001·0.001−0|/0.001=0.00001, below 2e-5, so p is on the path.
        double off = Math.Abs((p.Latitude - a.Latitude) * dy - (p.Longitude - a.Longitude) * dx) / len;
        // A zero-length segment gives NaN for f, and NaN fails every comparison, so repeated
        // points never match.
        return f >= -1e-4 && f <= 1 + 1e-4 && off < 2e-5;
    });

    /// <summary>The map opened by the GPS button with a saved route.</summary>
    string OpenMap(string shift, long routeId, string label, int hour)
    {
        App.getVehiclePosition = false; // static: an earlier test's map may have left it on
        Login(timeZone: ZoneAtHour(hour));
        // These keys differ from the HORARIOS_* keys that the menu reads in J20.
        Save(("shiftID", shift), ("routeID", routeId.ToString()), ("routeDesc", label));
        Run("tap btnTransp");
        // With a saved route btnFon opens the map. J22 shows that without one it opens
        // TransportSettings.
        return Run("tap btnFon");
    }

    [Fact]
    public void J20_MenuShowsSavedRoute()
    {
        Login();
        Save(("HORARIOS_SHIFT", "VES_IN"), ("HORARIOS_LABEL", "OTAY"));
        string screen = Run("tap btnTransp");
        Assert.Contains("LblRoute: Tu ruta: OTAY", screen);
        Assert.Contains("LblTruckNo: Número de camión: CAM-102", screen);
        Assert.Contains("LblDriver: Chofer: Ramón Esquivel Cruz", screen);
        Assert.Contains("LblInicio: Punto de inicio: Garita de Otay, Calle 3ra.", screen);
        Assert.Contains("LblTime: Hora de inicio: 14:10", screen);
    }

    [Fact]
    public void J21_ScheduleSearchSelectSavesRouteAndRefreshReloads()
    {
        Login();
        Run("tap btnTransp");
        Run("tap btnTrapRep");
        string screen = Run("select pckShift VESPERTINO ENTRADA");
        Assert.Contains("Label: LA MESA", screen);
        Assert.DoesNotContain("Label: CENTRO", screen);
        screen = Run("type sbRuta ota");
        Assert.Contains("Label: OTAY", screen);
        Assert.DoesNotContain("Label: LA MESA", screen);

        screen = Run("select lstSchedule OTAY");
        Assert.Contains("lblDriver: Chofer: Ramón Esquivel Cruz", screen);
        Assert.Contains("lblTime: Hora de inicio: 14:10", screen);
        // Selecting a row saves it both in local preferences and as a single userPreferences row
        // on the server.
        Assert.Equal(("VES_IN", "OTAY"), (Pref("HORARIOS_SHIFT"), Pref("HORARIOS_LABEL")));
        var pref = Server.Store.Rows("userPreferences").Single();
        Assert.Equal(("1001", "TRANSPORT", "ROUTE", "1", "OTAY", "VES_IN"), ((string)pref["empId"], (string)pref["preferenceGroup"],
            (string)pref["preferenceClass"], (string)pref["preferenceIsPrimary"], (string)pref["value1"], (string)pref["value2"]));

        // The route is renamed in the store so that the refresh can only show OTAY NORTE by
        // reloading. After the reload the driver label is empty.
        Server.Store.Rows("routes").First(r => (long)r["routeId"] == 2)["routeLabel"] = "OTAY NORTE";
        screen = Run("refresh lstSchedule");
        Assert.Contains("Label: OTAY NORTE", screen);
        Assert.Contains("lblDriver: Chofer:\n", screen);
    }

    [Fact]
    public void J21_CancelledSearchWidensAndFailedRequestsLeaveNoSpinner()
    {
        Login();
        Run("tap btnTransp");
        Run("tap btnTrapRep");
        Run("select pckShift VESPERTINO ENTRADA");
        Run("type sbRuta ota");
        CancelSearch("sbRuta");
        Assert.Contains("Label: LA MESA", Run("show"));

        lock (Server.Store.Sync) Server.Store.Tokens.Clear(); // the session ends: every request fails
        // Each failing action must leave its loading spinner or pull-to-refresh indicator off.
        Assert.DoesNotContain("aiLoading: running", Run("select pckShift MATUTINO ENTRADA"));
        Assert.DoesNotContain("aiLoading: running", Run("select lstSchedule OTAY"));
        Assert.DoesNotContain("lstSchedule: refreshing", Run("refresh lstSchedule"));
        Assert.Contains("Hubo un incoveniente", LastAlert);
    }

    [Fact]
    public void J22_SettingsSaveRouteOpenMapAndGearPopsBack()
    {
        Login(timeZone: ZoneAtHour(10));
        Run("tap btnTransp");
        Assert.Contains("PAGE TransportSettings", Run("tap btnFon"));
        Run("select pckShift VESPERTINO ENTRADA");
        string screen = Run("type sbSearch ota");
        Assert.DoesNotContain("Label: LA MESA", screen);
        screen = Run("select lstRoutes OTAY");
        Assert.Contains("PAGE TrackingMapUpg", screen);
        // The shell location shows the map was reached through the transport menu route.
        Assert.Contains("SHELL ShellMenu //inicio/transportemenu/mapupg\n", screen);
        Assert.Equal(("2", "OTAY", "VES_IN"), (Pref("routeID"), Pref("routeDesc"), Pref("shiftID")));

        // Changing the route overwrites all three preferences and redraws route 1's path.
        Run("tap Cambiar ruta");
        Run("select pckShift MATUTINO ENTRADA");
        screen = Run("select lstRoutes LA MESA");
        Assert.Contains("SHELL ShellMenu //inicio/transportemenu/mapupg\n", screen);
        Assert.Equal(("1", "LA MESA", "MAT_IN"), (Pref("routeID"), Pref("routeDesc"), Pref("shiftID")));
        Assert.Equal(PathOf(1), Polyline().Select(p => (p.Latitude, p.Longitude)));
        // Back goes to the transport menu, not to the settings page.
        Assert.Contains("PAGE TranspMenu", Run("back"));
    }

    [Fact]
    public void J22_RouteTappedWithNoShiftSavesNothing()
    {
        Login();
        Run("tap btnTransp");
        Run("tap btnFon");
        Run("select pckShift VESPERTINO ENTRADA");
        Run("type sbSearch ota");
        CancelSearch("sbSearch");
        Assert.Contains("Label: LA MESA", Run("show"));

        Run("flyout Notificaciones");
        Run("flyout Inicio"); // the page appears again and reloads the shifts: none is chosen
        Assert.Contains("PAGE TransportSettings", Run("select lstRoutes OTAY"));
        // EndsWith makes sure the shift alert is the latest one, with its OK button.
        Assert.EndsWith("Aviso: Seleccionar turno [OK]", LastAlert);
        Assert.Equal(("", "", ""), (Pref("routeID"), Pref("routeDesc"), Pref("shiftID")));
    }

    [Fact]
    public void J23_LiveMapShowsTruckAndRefreshesItsPosition()
    {
        string screen = OpenMap("VES_IN", 2, "OTAY", 14);
        Assert.Contains("PAGE TrackingMapUpg", screen);
        Assert.Contains("pckTruck \"Selecciona Camión\": [CAM-102]", screen);
        Assert.Contains("lblChofer: Nombre del chofer: Ramón Esquivel Cruz", screen);
        var path = Polyline();
        Assert.Equal(PathOf(2), path.Select(p => (p.Latitude, p.Longitude)));
        // Value throws if no marker is shown on entry.
        var first = Vehicle().Value;
        Assert.True(OnPath(first, path), $"{first} off the route");

        // The device keeps the app's 10-second timer running between commands.
        var until = DateTime.UtcNow.AddSeconds(13);
        while (Vehicle().Equals(first) && DateTime.UtcNow < until) Thread.Sleep(200);
        // The loop above polls every 200 ms for up to 13 s, longer than the 10-second timer, and
        // stops once the marker moves.
        var next = Vehicle().Value;
        Assert.NotEqual(first, next);
        Assert.True(OnPath(next, path), $"{next} off the route");
        Assert.DoesNotContain(Phone.Alerts, a => a.Contains(OffHours));

        Run("back");
        // Leaving the map must turn the static tracking flag off again.
        Assert.False(App.getVehiclePosition);
    }

    [Theory]
    [InlineData("MAT_IN", 5, true)]
    [InlineData("MAT_OUT", 16, true)]
    [InlineData("VES_OUT", 23, true)]
    [InlineData("VES_OUT", 1, true)]
    [InlineData("VES_IN", 10, false)]
    public void J23_TrackingOnlyInsideTheShiftWindow(string shift, int hour, bool inside)
    {
        // Hours 23 and 1 are both inside for VES_OUT, so that window crosses midnight. VES_IN at
        // 10 is the outside case.
        string screen = OpenMap(shift, 1, "LA MESA", hour);
        Assert.Contains("lblRuta: Ruta: LA MESA", screen);
        // The driver label, marker and flag all follow the window, and Driver picks the expected
        // name for the shift.
        Assert.Equal(inside, screen.Contains($"lblChofer: Nombre del chofer: {Driver(1, shift)}"));
        Assert.Equal(inside, Vehicle() != null);
        Assert.Equal(inside, App.getVehiclePosition);
        Assert.Equal(!inside, LastAlert.Contains(OffHours));
    }

    [Fact]
    public void J24_TrackingLinkShowsRecordAndLastPosition()
    {
        Login();
        // The tracking link opens record 1 of tcks by route with a data parameter.
        Run("go trackingtruck?data=1");
        var tck = Server.Store.Rows("tcks").First(t => (int)t["tckId"] == 1);
        var coords = Server.Store.Rows("tckCoords").Where(c => (int)c["tckId"] == 1).OrderBy(c => (int)c["tckCoordId"]).ToList();
        Assert.Equal($"Chofer: {tck["driverName"]}", Text("LblDriver"));
        Assert.Equal("Turno: MATUTINO ENTRADA", Text("LblShift"));
        Assert.Equal("Ruta: LA MESA", Text("LblRuta"));
        Assert.Equal((string)tck["msg"], Text("LblTitle"));
        // The street comes from the first coordinate and the marker from the last, compared to 4
        // decimal places.
        Assert.Equal((string)coords[0]["address"], Text("LblStreet"));
        Assert.Equal(PathOf(1), Polyline().Select(p => (p.Latitude, p.Longitude)));
        var marker = Vehicle().Value;
        Assert.Equal((double)coords[^1]["lat"], marker.Latitude, 4);
        Assert.Equal((double)coords[^1]["lng"], marker.Longitude, 4);
    }
}
