// Part of the backend stand-in: the canteen. Canteens, dish types, time slots and the daily menu
// (Dinner/*), the DalberoEats week menu (WeeklyMenu/get), orders and the meal check (DinnerOrder/*),
// payroll deductions with their food charges (PayRoll/*), dinner ratings (Rating/*) and the dish
// pictures (ImageServe/GetImageDinner). Seed: Seed/canteen.json; relative seed dates ("daysAgo",
// "weeksAgo", "dayOffset") are resolved against the clock at start.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class CanteenEndpoints
{
    const string EatsDeduction = "DALBERO EATS";
    static readonly string[] DayNames = { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" };
    // A 1x1 PNG, served for every known dish picture.
    static readonly byte[] Placeholder = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4Xh0KAAQ0AchrkzIjAAAAAElFTkSuQmCC");

    public static void Map(WebApplication app, Store store)
    {
        ResolveSeedDates(store);

        // ---- Dinner ----
        Get(app, "/api/Dinner/GetDinner", ctx => Api.Guard(ctx, store) ?? Api.Ok(new JArray(store.Rows("dinners").Select(Canteen))));

        Get(app, "/api/Dinner/GetDishType", ctx => Api.Guard(ctx, store) ?? Api.Ok(store.Rows("dishTypes").Select(r => (string)r["dishType"]).ToList()));

        Get(app, "/api/Dinner/GetHorary", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string name = Api.Query(ctx, "dinner").Trim();
            var canteen = store.Rows("dinners").FirstOrDefault(d => string.Equals((string)d["dinnerDescription"], name, StringComparison.OrdinalIgnoreCase));
            if (canteen == null) return Api.Ok(new JArray());
            return Api.Ok(store.Rows("dinnerHoraries").Where(h => (int)h["dinnerId"] == (int)canteen["dinnerId"]).Select(h => (string)h["horario"]).ToList());
        });

        Get(app, "/api/Dinner/GetMenuByDate", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            if (!DateTime.TryParseExact(Api.Query(ctx, "date"), "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return Api.Fail("Fecha no válida");
            var types = store.Rows("dishTypes").Select(r => (string)r["dishType"]).ToList();
            return Api.Ok(new JArray(store.Rows("dailyMenus")
                .Where(m => (int)m["dayNo"] == (int)date.DayOfWeek)
                .OrderBy(m => types.IndexOf((string)m["dishType"])).ThenBy(m => (int)m["menuId"])
                .Select(m => new JObject
                {
                    ["dinnerId"] = m["menuId"], ["dinnerDescription"] = m["dinnerDescription"], ["dishType"] = m["dishType"],
                    ["plantId"] = 0, ["status"] = "A"
                })));
        });

        // ---- DalberoEats week menu: the rows hold a day of the week, so they make up any current week ----
        Get(app, "/api/WeeklyMenu/get", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            int week = ISOWeek.GetWeekOfYear(DateTime.Today);
            return Api.Ok(new JArray(store.Rows("weeklyMenu").OrderBy(w => (int)w["dayNo"]).ThenBy(w => (int)w["weeklyMenuId"]).Select(w =>
            {
                var dish = Dish(store, (int)w["dishId"]);
                return new JObject
                {
                    ["weeklyMenuId"] = w["weeklyMenuId"], ["weekDay"] = DayNames[(int)w["dayNo"]], ["comida"] = w["comida"], ["week"] = week,
                    ["dishId"] = w["dishId"], ["dishName"] = dish["dishName"], ["src"] = dish["src"], ["dishDescription"] = dish["dishDescription"],
                    ["dayNo"] = w["dayNo"], ["priceFx"] = ((decimal)dish["price"]).ToString("0.00", CultureInfo.InvariantCulture),
                    ["exceededPrice"] = dish["exceededPrice"]
                };
            })));
        });

        // ---- Orders and the meal check ----
        Get(app, "/api/DinnerOrder/GetUserCheck", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            lock (store.Sync)
                return Api.Ok(CheckConsumed(store, Api.Query(ctx, "employeeId").Trim()) ? 1 : 0);
        });

        app.MapPost("/api/DinnerOrder/SetDinner", async (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            var body = await Api.Body(ctx);
            string employee = ((string)body["employeeID"] ?? "").Trim();
            int dishId = (int?)body["dishID"] ?? 0, dinnerId = (int?)body["sendToID"] ?? 0;
            string horario = (string)body["horario"] ?? "";
            var now = DateTime.Now;
            lock (store.Sync)
            {
                // Refusals come back as the data text: the page shows any non-numeric data in an alert.
                string user = Api.User(ctx, store);
                if (!int.TryParse(employee, out _) || (user != null && user != employee)) return Api.Ok("Empleado no válido");
                if (CheckConsumed(store, employee)) return Api.Ok("Tu checada ha sido consumida, no puedes ordenar");
                var menuRow = store.Rows("weeklyMenu").FirstOrDefault(w => (int)w["dishId"] == dishId && (int)w["dayNo"] == (int)now.DayOfWeek && (string)w["comida"] != "DESAYUNO");
                if (menuRow == null) return Api.Ok("El platillo seleccionado no está disponible hoy");
                if (!store.Rows("dinnerHoraries").Any(h => (int)h["dinnerId"] == dinnerId && (string)h["horario"] == horario))
                    return Api.Ok("El horario seleccionado no está disponible en el comedor");
                var dish = Dish(store, dishId);
                float price = (float)dish["exceededPrice"];
                int orderId = store.NextId("dinnerOrders", "dinnerHdrID");
                store.Table("dinnerOrders").Add(new JObject
                {
                    ["dinnerHdrID"] = orderId, ["employeeID"] = int.Parse(employee), ["totalPayment"] = price, ["checkUser"] = true,
                    ["horario"] = horario, ["status"] = 1, ["dishID"] = dishId, ["sendToID"] = dinnerId, ["drinkID"] = (int?)body["drinkID"] ?? 0,
                    ["createdBy"] = (string)body["createdBy"] ?? employee, ["orderDate"] = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                });
                store.Table("mealChecks").Add(new JObject { ["employeeNumber"] = employee, ["checkDate"] = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) });
                // The exceeded price goes to this week's "DALBERO EATS" deduction as a food charge.
                var deduction = store.Rows("payrollDeductions").FirstOrDefault(d => (string)d["employeeNumber"] == employee
                    && (string)d["deductionName"] == EatsDeduction && (int)d["week"] == ISOWeek.GetWeekOfYear(now) && (int)d["year"] == ISOWeek.GetYear(now));
                if (deduction == null)
                {
                    deduction = new JObject { ["payRollDeductionId"] = store.NextId("payrollDeductions", "payRollDeductionId"), ["employeeNumber"] = employee, ["deductionName"] = EatsDeduction, ["isPaid"] = 0 };
                    SetWeek(deduction, now);
                    store.Table("payrollDeductions").Add(deduction);
                }
                store.Table("foodCharges").Add(new JObject
                {
                    ["consHdrId"] = store.NextId("foodCharges", "consHdrId"), ["payRollDeductionId"] = deduction["payRollDeductionId"], ["employeeNumber"] = employee,
                    ["status"] = 1, ["statDesc"] = "PENDIENTE", ["dish"] = dish["dishName"], ["consolidationValue"] = price,
                    ["requestDate"] = now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), ["dinnerHdrID"] = orderId
                });
                return Api.Ok(orderId);
            }
        });

        // ---- Payroll deductions ----
        Get(app, "/api/PayRoll/GetPayRollDeductions", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string employee = Api.Query(ctx, "employee").Trim();
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("payrollDeductions").Where(d => (string)d["employeeNumber"] == employee)
                    .OrderByDescending(d => (string)d["fromDate"]).ThenBy(d => (int)d["payRollDeductionId"])
                    .Select(d =>
                    {
                        bool eats = (string)d["deductionName"] == EatsDeduction;
                        return new JObject
                        {
                            ["payRollDeductionId"] = d["payRollDeductionId"], ["week"] = d["week"], ["year"] = d["year"], ["isPaid"] = d["isPaid"],
                            ["deductionName"] = d["deductionName"], ["fromDate"] = d["fromDate"], ["toDate"] = d["toDate"], ["paidDate"] = d["paidDate"],
                            // An eats deduction is the sum of its food charges, the new orders included.
                            ["totalDeduction"] = eats ? Charges(store, d).Sum(c => (float)c["consolidationValue"]) : (float?)d["totalDeduction"] ?? 0,
                            ["hasDetail"] = eats
                        };
                    })));
        });

        Get(app, "/api/PayRoll/GetDiscountFood", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string employee = Api.Query(ctx, "employee").Trim();
            int.TryParse(Api.Query(ctx, "hdrid"), out int id);
            lock (store.Sync)
            {
                var deduction = store.Rows("payrollDeductions").FirstOrDefault(d => (int)d["payRollDeductionId"] == id && (string)d["employeeNumber"] == employee);
                if (deduction == null) return Api.Ok(new JArray());
                return Api.Ok(new JArray(Charges(store, deduction).OrderBy(c => (string)c["requestDate"]).Select(c => new JObject
                {
                    ["consHdrId"] = c["consHdrId"], ["employeeNumber"] = employee, ["consWeek"] = deduction["week"], ["consYear"] = deduction["year"],
                    ["status"] = c["status"], ["statDesc"] = c["statDesc"], ["dish"] = c["dish"], ["consolidationValue"] = c["consolidationValue"],
                    ["requestDate"] = c["requestDate"]
                })));
            }
        });

        // ---- Ratings ----
        Get(app, "/api/Rating/GetServiceOptions", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string type = Api.Query(ctx, "serviceType").Trim();
            return Api.Ok(new JArray(store.Rows("ratingOptions").Where(o => string.Equals((string)o["serviceType"], type, StringComparison.OrdinalIgnoreCase))
                .Select(o => new JObject { ["ratingOptionId"] = o["ratingOptionId"], ["description"] = o["description"], ["serviceType"] = o["serviceType"] })));
        });

        Get(app, "/api/Rating/GetPendingRate", ctx =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string employee = Api.Query(ctx, "employeeId").Trim();
            lock (store.Sync)
            {
                // The oldest order without a SERVICE rating (the last step of the rating page).
                var order = store.Rows("dinnerOrders").Where(o => (string)o["employeeID"] == employee && !Rated(store, (int)o["dinnerHdrID"], "SERVICE"))
                    .OrderBy(o => (string)o["orderDate"]).ThenBy(o => (int)o["dinnerHdrID"]).FirstOrDefault();
                if (order == null)
                    return Api.Ok(new JObject { ["dinnerHdrID"] = 0, ["employeeID"] = int.TryParse(employee, out int n) ? n : 0 });
                var dish = Dish(store, (int)order["dishID"]);
                var view = new JObject();
                foreach (var f in new[] { "dinnerHdrID", "employeeID", "totalPayment", "checkUser", "horario", "status", "dishID", "sendToID", "drinkID", "createdBy" })
                    view[f] = order[f];
                view["dishName"] = dish?["dishName"];
                view["srcIma"] = dish?["src"];
                return Api.Ok(view);
            }
        });

        app.MapPost("/api/Rating/PostRating", async (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            var body = await Api.Body(ctx);
            int orderId = (int?)body["reqHdrId"] ?? 0, stars = (int?)body["rating"] ?? 0;
            string type = ((string)body["serviceType"] ?? "").ToUpperInvariant();
            string employee = Api.User(ctx, store) ?? (string)body["createdBy"];
            lock (store.Sync)
            {
                var order = store.Rows("dinnerOrders").FirstOrDefault(o => (int)o["dinnerHdrID"] == orderId);
                if (order == null || (string)order["employeeID"] != employee) return Api.Fail("La orden no existe");
                if (type != "FOOD" && type != "SERVICE") return Api.Fail("Tipo de servicio no válido");
                if (stars < 1 || stars > 5) return Api.Fail("La calificación debe ser de 1 a 5");
                if (Rated(store, orderId, type)) return Api.Fail("La orden ya fue calificada");
                int rateId = store.NextId("ratings", "rateId");
                store.Table("ratings").Add(new JObject
                {
                    ["rateId"] = rateId, ["rating"] = stars, ["serviceType"] = type, ["comment"] = (string)body["comment"] ?? "",
                    ["reqHdrId"] = orderId, ["createdBy"] = employee, ["createdDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                });
                foreach (var detail in (body["ratingDtl"] as JArray ?? new JArray()).Children<JObject>())
                {
                    int optionId = (int?)detail["rOptionId"] ?? 0;
                    if (store.Rows("ratingOptions").Any(o => (int)o["ratingOptionId"] == optionId))
                        store.Table("ratingDetails").Add(new JObject { ["rateDtlId"] = store.NextId("ratingDetails", "rateDtlId"), ["rateId"] = rateId, ["rOptionId"] = optionId });
                }
                return Api.Ok(rateId);
            }
        });

        // ---- Dish pictures: a placeholder for the default picture and every dish's file, else 404 ----
        app.MapGet("/api/ImageServe/GetImageDinner", (HttpContext ctx) =>
        {
            string file = Api.Query(ctx, "fileName");
            bool known = file == "defaultimage.jpg" || store.Rows("dishes").Any(d => (string)d["src"] == file);
            return known ? Results.Bytes(Placeholder, "image/png") : Results.NotFound();
        });
    }

    /// <summary>Maps a GET; routing also matches the path with the trailing '/' some service URLs carry.</summary>
    static void Get(WebApplication app, string path, Func<HttpContext, IResult> handler) => app.MapGet(path, handler);

    /// <summary>401 when the request carries an authorization header whose token was not issued; else null.</summary>
    static JObject Canteen(JObject d) => new()
    {
        ["dinnerId"] = d["dinnerId"], ["dinnerDescription"] = d["dinnerDescription"], ["dishType"] = null, ["plantId"] = d["plantId"], ["status"] = d["status"]
    };

    static JObject Dish(Store store, int dishId) => store.Rows("dishes").FirstOrDefault(d => (int)d["dishId"] == dishId);

    static bool CheckConsumed(Store store, string employee) =>
        store.Rows("mealChecks").Any(c => (string)c["employeeNumber"] == employee && (string)c["checkDate"] == DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

    static IEnumerable<JObject> Charges(Store store, JObject deduction) =>
        store.Rows("foodCharges").Where(c => (int)c["payRollDeductionId"] == (int)deduction["payRollDeductionId"]);

    static bool Rated(Store store, int orderId, string type) =>
        store.Rows("ratings").Any(r => (int)r["reqHdrId"] == orderId && (string)r["serviceType"] == type);

    static DateTime Monday(DateTime date) => date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

    /// <summary>Fills a deduction's week, year and Monday–Sunday dates; a paid one was paid the following Friday.</summary>
    static void SetWeek(JObject deduction, DateTime date)
    {
        var monday = Monday(date);
        deduction["week"] = ISOWeek.GetWeekOfYear(monday);
        deduction["year"] = ISOWeek.GetYear(monday);
        deduction["fromDate"] = monday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        deduction["toDate"] = monday.AddDays(6).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        deduction["paidDate"] = (int?)deduction["isPaid"] == 1 ? monday.AddDays(11).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
    }

    /// <summary>Turns the seed's relative dates into dates of the current clock.</summary>
    static void ResolveSeedDates(Store store)
    {
        var today = DateTime.Today;
        lock (store.Sync)
        {
            foreach (var o in store.Rows("dinnerOrders").Where(o => o["daysAgo"] != null))
            {
                o["orderDate"] = today.AddDays(-(int)o["daysAgo"]).AddHours(13).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                o.Remove("daysAgo");
            }
            foreach (var c in store.Rows("mealChecks").Where(c => c["daysAgo"] != null))
            {
                c["checkDate"] = today.AddDays(-(int)c["daysAgo"]).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                c.Remove("daysAgo");
            }
            foreach (var d in store.Rows("payrollDeductions").Where(d => d["weeksAgo"] != null))
            {
                SetWeek(d, today.AddDays(-7 * (int)d["weeksAgo"]));
                d.Remove("weeksAgo");
            }
            foreach (var c in store.Rows("foodCharges").Where(c => c["dayOffset"] != null))
            {
                var deduction = store.Rows("payrollDeductions").First(d => (int)d["payRollDeductionId"] == (int)c["payRollDeductionId"]);
                var day = DateTime.ParseExact((string)deduction["fromDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture).AddDays((int)c["dayOffset"]);
                c["requestDate"] = day.AddHours(12).AddMinutes(30).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                c.Remove("dayOffset");
            }
        }
    }
}
