// Part of the backend stand-in: transport. Shifts (Shift/*), the route-vehicle assignments of a day
// and shift (RvConfig/*), routes, their start points, trucks and paths (Route/*, RoutePoint/*),
// vehicles (Vehicle/*), the employee's preferred route (Preference/Preference), tracking records
// (Tck/*) and the GPS provider itself
// (/v2/tracker/get_last_gps_point, answered in the provider's own JSON). Seed: Seed/transport.json.
// An assignment (rvConfigs row) runs every day, or only on its "days" (0 = Sunday .. 6 = Saturday).
// Paths run from the neighbourhood to the plant; the *_OUT shifts run them backwards.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class TransportEndpoints
{
    /// <summary>Outside its shift windows a tracker loops over its route in this many seconds.</summary>
    const double LoopSeconds = 1800;

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/api/Shift/GetListShift", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("shifts").Select(s => new JObject { ["shiftId"] = s["shiftId"], ["shiftDescription"] = s["shiftDescription"] })));
        });

        // The assignments of that date (dd-MM-yyyy) and shift, one per truck, by route.
        app.MapGet("/api/RvConfig/GetRoutesOfDay", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            if (!DateTime.TryParseExact(Api.Query(ctx, "date"), "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return Api.Fail("Fecha no válida");
            lock (store.Sync)
                return Api.Ok(new JArray(Configs(store, Api.Query(ctx, "shift"), date.DayOfWeek).OrderBy(c => (long)c["routeId"]).Select(c =>
                {
                    var vehicle = Vehicle(store, (long)c["vehicleId"]);
                    return new JObject
                    {
                        ["routeLabel"] = Route(store, (long)c["routeId"])["routeLabel"], ["routeId"] = ((long)c["routeId"]).ToString(),
                        ["vehicleId"] = ((long)c["vehicleId"]).ToString(), ["driverName"] = c["driverName"], ["truckNum"] = vehicle["truckCode"],
                        ["description"] = $"{vehicle["truckCode"]} - {c["driverName"]}"
                    };
                })));
        });

        // Each route of the shift today: its start point and time, with its first truck and driver.
        app.MapGet("/api/Route/GetRoutePointBegin", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            lock (store.Sync)
                return Api.Ok(new JArray(Configs(store, Api.Query(ctx, "shift"), DateTime.Now.DayOfWeek)
                    .GroupBy(c => (long)c["routeId"]).OrderBy(g => g.Key).Select(g => g.First()).Select(c => new JObject
                    {
                        ["routeLabel"] = Route(store, (long)c["routeId"])["routeLabel"], ["point"] = c["point"], ["begin"] = c["begin"],
                        ["driverName"] = c["driverName"], ["truckCode"] = Vehicle(store, (long)c["vehicleId"])["truckCode"], ["itemVisible"] = false
                    })));
        });

        // The routes that run in the shift (on any day).
        app.MapGet("/api/Route/GetRouteByShift", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            lock (store.Sync)
                return Api.Ok(new JArray(Configs(store, Api.Query(ctx, "shift"), null)
                    .GroupBy(c => (long)c["routeId"]).OrderBy(g => g.Key).Select(g => RouteRow(store, g.First()))));
        });

        // The trucks serving the route in the shift today.
        app.MapGet("/api/Route/GetRouteData", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            long.TryParse(Api.Query(ctx, "routeId"), out long routeId);
            lock (store.Sync)
                return Api.Ok(new JArray(Configs(store, Api.Query(ctx, "shift"), DateTime.Now.DayOfWeek)
                    .Where(c => (long)c["routeId"] == routeId).Select(c => RouteRow(store, c))));
        });

        app.MapGet("/api/RoutePoint/GetRoutePoints", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            long.TryParse(Api.Query(ctx, "id"), out long routeId);
            lock (store.Sync)
                return Api.Ok(new JArray(Path(store, routeId, Api.Query(ctx, "shift")).Select(p => new JObject
                {
                    ["routePointId"] = p["routePointId"], ["routeId"] = p["routeId"], ["lat"] = p["lat"], ["lng"] = p["lng"]
                })));
        });

        app.MapGet("/api/Vehicle/GetVehicleByCode", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string code = Api.Query(ctx, "vehicleCode").Trim();
            lock (store.Sync)
            {
                var vehicle = store.Rows("vehicles").FirstOrDefault(v => string.Equals((string)v["truckCode"], code, StringComparison.OrdinalIgnoreCase));
                return vehicle == null ? Api.Fail("No existe el vehículo " + code) : Api.Ok(VehicleRow(vehicle));
            }
        });

        // Stores a preference (TranspSchedule posts the chosen route: group TRANSPORT, class ROUTE,
        // value1 the route label, value2 the shift); a new primary one demotes the employee's
        // earlier primary of the same group and class. Answers the new preference id.
        app.MapPost("/api/Preference/Preference", async (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            var body = await Api.Body(ctx);
            string employee = Str(body, "empId");
            if (employee == "") employee = Api.User(ctx, store) ?? "";
            string group = Str(body, "preferenceGroup"), kind = Str(body, "preferenceClass"), primary = Str(body, "preferenceIsPrimary");
            if (employee == "" || group == "" || kind == "" || Str(body, "value1") == "") return Api.Fail("Preferencia no válida");
            lock (store.Sync)
            {
                if (primary == "1")
                    foreach (var p in store.Rows("userPreferences").Where(p => (string)p["empId"] == employee && (string)p["preferenceGroup"] == group && (string)p["preferenceClass"] == kind))
                        p["preferenceIsPrimary"] = "0";
                int id = store.NextId("userPreferences", "userPrefId");
                store.Table("userPreferences").Add(new JObject
                {
                    ["userPrefId"] = id, ["empId"] = employee, ["preferenceGroup"] = group, ["preferenceClass"] = kind, ["preferenceIsPrimary"] = primary,
                    ["value1"] = Str(body, "value1"), ["value2"] = Str(body, "value2"), ["attribute1"] = body["attribute1"], ["status"] = Str(body, "status"),
                    ["createdOn"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
                });
                return Api.Ok(id.ToString());
            }
        });

        // A tracking record: the path of its route, and its stored positions in order.
        app.MapGet("/api/Tck/GetRouteTck", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            lock (store.Sync)
            {
                var tck = Tck(store, Api.Query(ctx, "tckId"));
                if (tck == null) return Api.Ok(new JArray());
                return Api.Ok(new JArray(Path(store, (long)tck["routeId"], (string)tck["shiftId"]).Select(p => new JObject
                {
                    ["routePointId"] = p["routePointId"], ["routeId"] = p["routeId"], ["lat"] = p["lat"], ["lng"] = p["lng"]
                })));
            }
        });

        app.MapGet("/api/Tck/GetCoordsTck", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            lock (store.Sync)
            {
                var tck = Tck(store, Api.Query(ctx, "tckId"));
                if (tck == null) return Api.Ok(new JArray());
                var vehicle = Vehicle(store, (long)tck["vehicleId"]);
                var shift = store.Rows("shifts").FirstOrDefault(s => (string)s["shiftId"] == (string)tck["shiftId"]);
                return Api.Ok(new JArray(store.Rows("tckCoords").Where(p => (int)p["tckId"] == (int)tck["tckId"]).OrderBy(p => (int)p["tckCoordId"]).Select(p => new JObject
                {
                    ["tckId"] = tck["tckId"], ["truckCode"] = vehicle["truckCode"], ["driveName"] = tck["driverName"],
                    ["routeCode"] = Route(store, (long)tck["routeId"])["routeLabel"], ["deviceCode"] = ((long)vehicle["trackerId"]).ToString(),
                    ["capacity"] = tck["capacity"], ["actual"] = p["actual"], ["shift"] = shift?["shiftDescription"] ?? tck["shiftId"],
                    ["lat"] = p["lat"], ["lng"] = p["lng"], ["address"] = p["address"], ["msg"] = tck["msg"]
                })));
            }
        });

        // The GPS provider: the tracker's last point, in the provider's JSON ({"success":true,"value":{...}},
        // errors {"success":false,"status":{"code","description"}} with HTTP 400).
        app.MapGet("/v2/tracker/get_last_gps_point", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                if (!store.GpsTokens.Contains(Api.Query(ctx, "hash"))) return Navixy(4, "User or API key not found or session ended");
                if (!long.TryParse(Api.Query(ctx, "tracker_id"), out long trackerId)) return Navixy(7, "Invalid parameters");
                var vehicle = store.Rows("vehicles").FirstOrDefault(v => (long)v["trackerId"] == trackerId);
                var point = vehicle == null ? null : Position(store, vehicle, DateTime.Now);
                if (point == null) return Navixy(201, "Not found in database");
                return Results.Text(new JObject { ["success"] = true, ["value"] = point }.ToString(Formatting.None), "application/json");
            }
        });
    }

    /// <summary>
    /// Where the tracker is now: on the run whose shift window holds the clock, at the share of the
    /// window gone by along that route's path; outside every window, looping over its first run's path.
    /// </summary>
    static JObject Position(Store store, JObject vehicle, DateTime now)
    {
        var runs = store.Rows("rvConfigs").Where(c => (long)c["vehicleId"] == (long)vehicle["vehicleId"]).OrderBy(c => (int)c["rvConfigId"]).ToList();
        if (runs.Count == 0) return null;
        JObject run = null;
        double share = 0, hours = LoopSeconds / 3600;
        foreach (var c in runs.Where(c => RunsOn(c, now.DayOfWeek)))
        {
            var shift = store.Rows("shifts").FirstOrDefault(s => (string)s["shiftId"] == (string)c["shiftId"]);
            if (shift == null) continue;
            double start = Minutes(shift["start"]), end = Minutes(shift["end"]), m = now.TimeOfDay.TotalMinutes;
            if (end <= start) end += 1440;
            if (m < start) m += 1440;
            if (m <= end) { run = c; share = (m - start) / (end - start); hours = (end - start) / 60; break; }
        }
        if (run == null) { run = runs[0]; share = now.TimeOfDay.TotalSeconds % LoopSeconds / LoopSeconds; }
        var path = Path(store, (long)run["routeId"], (string)run["shiftId"]).Select(p => ((double)p["lat"], (double)p["lng"])).ToList();
        if (path.Count == 0) return null;
        double t = share * (path.Count - 1);
        int i = Math.Min((int)t, Math.Max(path.Count - 2, 0));
        var (a, b) = (path[i], path[Math.Min(i + 1, path.Count - 1)]);
        double f = Math.Min(t - i, 1), lat = a.Item1 + (b.Item1 - a.Item1) * f, lng = a.Item2 + (b.Item2 - a.Item2) * f;
        double km = path.Zip(path.Skip(1), (p, q) => Km(p, q)).Sum();
        double heading = (Math.Atan2((b.Item2 - a.Item2) * Math.Cos(lat * Math.PI / 180), b.Item1 - a.Item1) * 180 / Math.PI + 360) % 360;
        return new JObject
        {
            ["lat"] = Math.Round(lat, 6), ["lng"] = Math.Round(lng, 6), ["get_time"] = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            ["alt"] = 0, ["satellites"] = 9, ["heading"] = (int)heading, ["speed"] = (int)Math.Round(km / hours), ["precision"] = 10
        };
    }

    static double Km((double, double) p, (double, double) q)
    {
        double rad = Math.PI / 180, dLat = (q.Item1 - p.Item1) * rad, dLng = (q.Item2 - p.Item2) * rad;
        double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(p.Item1 * rad) * Math.Cos(q.Item1 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }

    static double Minutes(JToken hhmm) => TimeSpan.ParseExact((string)hhmm, @"hh\:mm", CultureInfo.InvariantCulture).TotalMinutes;

    static IResult Navixy(int code, string description) =>
        Results.Text(new JObject { ["success"] = false, ["status"] = new JObject { ["code"] = code, ["description"] = description } }.ToString(Formatting.None),
            "application/json", statusCode: 400);

    /// <summary>The assignments of a shift, in id order; with a day, only those that run on it.</summary>
    static IEnumerable<JObject> Configs(Store store, string shift, DayOfWeek? day) =>
        store.Rows("rvConfigs").Where(c => string.Equals((string)c["shiftId"], shift.Trim(), StringComparison.OrdinalIgnoreCase) && (day == null || RunsOn(c, day.Value)))
            .OrderBy(c => (int)c["rvConfigId"]);

    static bool RunsOn(JObject config, DayOfWeek day) => config["days"] is not JArray days || days.Any(d => (int)d == (int)day);

    /// <summary>The route's points in order; a *_OUT shift runs them from the plant back out.</summary>
    static List<JObject> Path(Store store, long routeId, string shift)
    {
        var points = store.Rows("routePoints").Where(p => (long)p["routeId"] == routeId).OrderBy(p => (int)p["routePointId"]).ToList();
        if ((shift ?? "").Trim().EndsWith("_OUT", StringComparison.OrdinalIgnoreCase)) points.Reverse();
        return points;
    }

    static JObject Route(Store store, long routeId) => store.Rows("routes").First(r => (long)r["routeId"] == routeId);

    static JObject Vehicle(Store store, long vehicleId) => store.Rows("vehicles").First(v => (long)v["vehicleId"] == vehicleId);

    static JObject Tck(Store store, string tckId) =>
        int.TryParse(tckId, out int id) ? store.Rows("tcks").FirstOrDefault(t => (int)t["tckId"] == id) : null;

    static JObject RouteRow(Store store, JObject config) => new()
    {
        ["routeId"] = config["routeId"], ["routeLabel"] = Route(store, (long)config["routeId"])["routeLabel"],
        ["driverName"] = config["driverName"], ["truckCode"] = Vehicle(store, (long)config["vehicleId"])["truckCode"]
    };

    static JObject VehicleRow(JObject v) => new() { ["vehicleId"] = v["vehicleId"], ["plates"] = v["plates"], ["trackerId"] = v["trackerId"], ["truckCode"] = v["truckCode"] };

    /// <summary>401 when the request carries an authorization header whose token was not issued; else null.</summary>
    static string Str(JToken body, string field) => ((string)body[field] ?? "").Trim();
}
