// Part of the backend stand-in: human resources. Card instructions and document requests
// (RhRequest/*), FONACOT appointment days, hours and bookings (AppointmentDay/Day,
// AppointmentHour/Hours, RequestService/RequestService) and the employee's requests of both kinds
// (MyRequest/GetUserServicesRequest). Seed: Seed/hr.json. Document requests and bookings share the
// table "employeeRequests"; relative seed dates ("daysAgo" + "time", "apptDaysAgo",
// "apptDayIndex" = the n-th coming appointment day) are resolved against the clock at start, and
// the coming appointment days are computed from the clock on every request.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class HrEndpoints
{
    const string Sent = "PETICIÓN REALIZADA", InProgress = "PASAR A RH", NoRequest = "DISPONIBLE";
    const string Fonacot = "FONACOT", Booked = "SOLICITADA", Refused = "No Procede";
    // A refusal ConfirmationFon recognizes ("reservada": cancellation image, no document list).
    const string SlotTaken = "La cita en el horario seleccionado ya está reservada, seleccione otro horario.";
    const string FreeColor = "#00a651", TakenColor = "#d32f2f";
    static readonly CultureInfo Device = CultureInfo.GetCultureInfo("en-US");
    static readonly CultureInfo Es = CultureInfo.GetCultureInfo("es-MX");

    public static void Map(WebApplication app, Store store)
    {
        ResolveSeedDates(store);

        // ---- Cards and document requests ----
        Get(app, "/api/RhRequest/GetInstructions", ctx =>
        {
            if (Api.User(ctx, store) == null) return Api.Unauthorized();
            var row = store.Rows("rhInstructions").FirstOrDefault(r => (string)r["inType"] == Api.Query(ctx, "inType"));
            return row == null ? Api.Fail("No existe información para " + Api.Query(ctx, "inType")) : Api.Ok((string)row["text"]);
        });

        Get(app, "/api/RhRequest/GetUserRhRequest", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            string employee = Employee(ctx, user, "employeeNum");
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("rhItems").Select(item =>
                {
                    var last = LastRequest(store, employee, (int)item["rhItemId"]);
                    return new JObject
                    {
                        ["rhRequestID"] = last?["requestID"] ?? 0, ["attenderID"] = null, ["closerID"] = null,
                        ["creationDate"] = last == null ? null : Display((DateTime)last["created"]), ["createdBy"] = last == null ? null : employee,
                        ["attendedDate"] = null, ["closedDate"] = null, ["status"] = (string)last?["status"] ?? NoRequest,
                        ["requestType"] = item["requestType"], ["rhItemId"] = ((int)item["rhItemId"]).ToString(),
                    };
                })));
        });

        Post(app, "/api/RhRequest/PostRhRequest", async ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            string employee = string.IsNullOrEmpty((string)body["createdBy"]) ? user : (string)body["createdBy"];
            lock (store.Sync)
            {
                var item = store.Rows("rhItems").FirstOrDefault(r => ((int)r["rhItemId"]).ToString() == (string)body["rhItemId"]);
                if (item == null) return Api.Fail("Seleccione un elemento de la lista");
                var last = LastRequest(store, employee, (int)item["rhItemId"]);
                if (last != null && ((string)last["status"] == Sent || (string)last["status"] == InProgress))
                    return Api.Fail("Existe una peticion activa para la opción seleccionada.");
                int id = store.NextId("employeeRequests", "requestID");
                store.Table("employeeRequests").Add(new JObject
                {
                    ["requestID"] = id, ["employeeNum"] = employee, ["requestType"] = item["requestType"], ["rhItemId"] = item["rhItemId"],
                    ["status"] = Sent, ["created"] = DateTime.Now,
                });
                return Api.Ok(id);
            }
        });

        // ---- FONACOT appointments ----
        Get(app, "/api/AppointmentDay/Day", ctx =>
            Api.User(ctx, store) == null ? Api.Unauthorized() : Api.Ok(new JArray(ComingDays(store).Select(d => new JObject
            {
                ["numDay"] = d.Day, ["strDay"] = Es.TextInfo.ToTitleCase(d.ToString("dddd, MMMM", Es)), ["week"] = ISOWeek.GetWeekOfYear(d),
                ["year"] = ISOWeek.GetYear(d), ["date"] = d.ToString(Device), ["rowColor"] = FreeColor,
            }))));

        Get(app, "/api/AppointmentHour/Hours", ctx =>
        {
            if (Api.User(ctx, store) == null) return Api.Unauthorized();
            var day = FindDay(store, Api.Query(ctx, "year"), Api.Query(ctx, "week"), Api.Query(ctx, "numDay"));
            if (day == null) return Api.Ok(new JArray());
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("appointmentHours").Select(h =>
                {
                    bool taken = Booking(store, day.Value, (string)h["tmHour"]) != null;
                    return new JObject { ["tmHour"] = h["tmHour"], ["occupied"] = taken ? "OCUPADO" : "", ["rowColor"] = taken ? TakenColor : FreeColor };
                })));
        });

        Post(app, "/api/RequestService/RequestService", async ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            string employee = (int?)body["employeeNum"] is int n && n > 0 ? n.ToString() : user;
            var day = FindDay(store, (string)body["year"], (string)body["week"], (string)body["numDay"]);
            string hour = (string)body["hour"];
            if (day == null) return Api.Fail("Seleccionar una fecha que se encuentre en la lista.");
            lock (store.Sync)
            {
                if (!store.Rows("appointmentHours").Any(h => (string)h["tmHour"] == hour)) return Api.Fail("Seleccionar horario.");
                if (Booking(store, day.Value, hour) != null) return Api.Ok(SlotTaken);
                int id = store.NextId("employeeRequests", "requestID");
                store.Table("employeeRequests").Add(new JObject
                {
                    ["requestID"] = id, ["employeeNum"] = employee, ["requestType"] = (string)body["serviceType"] ?? Fonacot,
                    ["status"] = Booked, ["created"] = DateTime.Now, ["apptDate"] = day.Value, ["hour"] = hour,
                });
                return Api.Ok(id);
            }
        });

        // ---- My requests: document requests and appointments, newest first ----
        Get(app, "/api/MyRequest/GetUserServicesRequest", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            string employee = Employee(ctx, user, "user");
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("employeeRequests").Where(r => (string)r["employeeNum"] == employee)
                    .OrderByDescending(r => (DateTime)r["created"]).ThenByDescending(r => (int)r["requestID"]).Select(r => new JObject
                    {
                        ["requestID"] = ((int)r["requestID"]).ToString(), ["requestType"] = ((string)r["requestType"]).ToUpper(Es),
                        ["requestStatus"] = r["status"], ["areaName"] = "RECURSOS HUMANOS", ["assignedDate"] = Display((DateTime)r["created"]),
                        ["description"] = r["apptDate"] == null ? r["requestType"]
                            : $"Cita {((DateTime)r["apptDate"]).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)} {r["hour"]}",
                        ["comments"] = "", ["colorToShow"] = (string)r["status"] == Refused ? TakenColor : FreeColor,
                    })));
        });
    }

    // A route template matches its path with or without a trailing '/'.
    static void Get(WebApplication app, string path, Func<HttpContext, IResult> handler) => app.MapGet(path, handler);

    static void Post(WebApplication app, string path, Func<HttpContext, Task<IResult>> handler) => app.MapPost(path, handler);

    /// <summary>The employee named in the query, else the one behind the token.</summary>
    static string Employee(HttpContext ctx, string user, string name) =>
        string.IsNullOrWhiteSpace(Api.Query(ctx, name)) ? user : Api.Query(ctx, name).Trim();

    static string Display(DateTime d) => d.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

    static JObject LastRequest(Store store, string employee, int rhItemId) =>
        store.Rows("employeeRequests").Where(r => (string)r["employeeNum"] == employee && (int?)r["rhItemId"] == rhItemId)
            .OrderByDescending(r => (int)r["requestID"]).FirstOrDefault();

    /// <summary>The live booking of a slot: a FONACOT request on that day and hour that was not refused.</summary>
    static JObject Booking(Store store, DateTime day, string hour) =>
        store.Rows("employeeRequests").FirstOrDefault(r => r["apptDate"] != null && ((DateTime)r["apptDate"]).Date == day.Date
            && (string)r["hour"] == hour && (string)r["status"] != Refused);

    /// <summary>The coming appointment days: the seeded weekdays from tomorrow on, within the seeded horizon, ascending.</summary>
    static List<DateTime> ComingDays(Store store)
    {
        var weekdays = store.Rows("appointmentWeekdays").Select(r => (int)r["dayOfWeek"]).ToHashSet();
        int ahead = store.Rows("appointmentSettings").Select(r => (int?)r["daysAhead"]).FirstOrDefault() ?? 21;
        return Enumerable.Range(1, ahead).Select(i => DateTime.Today.AddDays(i)).Where(d => weekdays.Contains((int)d.DayOfWeek)).ToList();
    }

    static DateTime? FindDay(Store store, string year, string week, string numDay)
    {
        foreach (var d in ComingDays(store))
            if (ISOWeek.GetYear(d).ToString() == year?.Trim() && ISOWeek.GetWeekOfYear(d).ToString() == week?.Trim() && d.Day.ToString() == numDay?.Trim())
                return d;
        return null;
    }

    static void ResolveSeedDates(Store store)
    {
        var coming = ComingDays(store);
        lock (store.Sync)
            foreach (var r in store.Rows("employeeRequests"))
            {
                if (r["daysAgo"] != null)
                    r["created"] = DateTime.Today.AddDays(-(int)r["daysAgo"]).Add(TimeSpan.Parse((string)r["time"] ?? "09:00", CultureInfo.InvariantCulture));
                if (r["apptDaysAgo"] != null)
                    r["apptDate"] = DateTime.Today.AddDays(-(int)r["apptDaysAgo"]);
                if (r["apptDayIndex"] != null && (int)r["apptDayIndex"] < coming.Count)
                    r["apptDate"] = coming[(int)r["apptDayIndex"]];
                r.Remove("daysAgo"); r.Remove("time"); r.Remove("apptDaysAgo"); r.Remove("apptDayIndex");
            }
    }
}
