// Part of the backend stand-in: health. The daily questionnaire and the shutdown/travel one
// (AcsQuestionaryVw/* except GetMessageIni, AcsQuestionary/Post*), the temperature readings
// (AcsTemperature/GetAcsTemperature, AcsTemperatureDay/GetAcsMaxMinTemperature) and the parameters
// ContQuestionary reads (Common/GetParametersConf, Common/GetStringFlagRhsys). Seed: Seed/health.json;
// relative seed dates ("daysAgo" + "time") are resolved against the clock at start. A posted
// questionnaire stores its header, details and points, and its temperature as a new reading.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class HealthEndpoints
{
    const string Standard = "STANDARD", Travel = "SHUTDOWN_TRAVEL";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly CultureInfo Es = CultureInfo.GetCultureInfo("es-MX");
    static readonly string[] DayLetters = { "D", "L", "M", "X", "J", "V", "S" };

    public static void Map(WebApplication app, Store store)
    {
        ResolveSeedDates(store);

        // ---- Questionnaires ----
        Get(app, "/api/AcsQuestionaryVw/GetQuestionary", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            string text = Api.Query(ctx, "date").Trim();
            if (!DateTime.TryParseExact(text, new[] { "dd-MMM-yy", "dd-MMM-yyyy" }, Inv, DateTimeStyles.None, out var date)
                && !DateTime.TryParseExact(text, new[] { "dd-MMM-yy", "dd-MMM-yyyy" }, Es, DateTimeStyles.None, out date))
                return Api.Fail("Fecha no válida");
            string employee = Employee(ctx, user);
            lock (store.Sync)
            {
                var hdr = Headers(store, employee, Standard).Where(h => ((DateTime)h["created"]).Date == date.Date).OrderByDescending(h => (int)h["hdrId"]).FirstOrDefault();
                return Api.Ok(Questions(store, Standard, hdr));
            }
        });

        Get(app, "/api/AcsQuestionaryVw/GetQuestionaryVacation", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(Questions(store, Travel, Headers(store, Employee(ctx, user), Travel).OrderByDescending(h => (int)h["hdrId"]).FirstOrDefault()));
        });

        // How many standard questionnaires the employee answered today (0 makes MenuOptions greet).
        Get(app, "/api/AcsQuestionaryVw/GetUsrHasQuestionary", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(Headers(store, Employee(ctx, user), Standard).Count(h => ((DateTime)h["created"]).Date == DateTime.Today));
        });

        // 1 when HR has approved the employee's shutdown/travel questionnaire (the page then hides that part), else 0.
        Get(app, "/api/AcsQuestionaryVw/GetUsrHasQuestionaryByRhConf", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(Headers(store, Employee(ctx, user), Travel).Any(h => (string)h["status"] == "APROBADO") ? 1 : 0);
        });

        Post(app, "/api/AcsQuestionary/PostQuestionary", async ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            return Save(store, user, body is JArray list ? list.Children<JObject>().ToList() : new List<JObject> { (JObject)body });
        });
        Post(app, "/api/AcsQuestionary/PostQuestionaryByTypeTwo", async ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            return body is JArray list ? Save(store, user, list.Children<JObject>().ToList()) : Api.Fail("Cuestionario no válido");
        });

        // ---- Parameters ----
        Get(app, "/api/Common/GetParametersConf", ctx =>
        {
            if (Api.User(ctx, store) == null) return Api.Unauthorized();
            return Api.Ok(new JArray(store.Rows("commonParameters").Where(p => (string)p["conf"] == Api.Query(ctx, "inConf")).Select(Parameter)));
        });

        Get(app, "/api/Common/GetStringFlagRhsys", ctx =>
        {
            if (Api.User(ctx, store) == null) return Api.Unauthorized();
            var flag = store.Rows("commonParameters").FirstOrDefault(p => (string)p["conf"] == "RHSYS");
            return flag == null ? Api.Fail("Parámetro no configurado") : Api.Ok(Parameter(flag));
        });

        // ---- Temperatures ----
        // The readings of the last seven days (today included), oldest first, each with its day letter.
        Get(app, "/api/AcsTemperature/GetAcsTemperature", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
            {
                var readings = Readings(store, Employee(ctx, user)).Where(r => ((DateTime)r["created"]).Date >= DateTime.Today.AddDays(-6)).ToList();
                return Api.Ok(new JArray(readings.Select(r =>
                {
                    var at = (DateTime)r["created"];
                    return new JObject
                    {
                        ["acsCtlId"] = r["acsCtlId"], ["employeeNumber"] = r["employeeNumber"], ["temperature"] = r["temperature"], ["empType"] = "INT",
                        ["creationDate"] = at.ToString("M/d/yyyy h:mm:ss tt", Inv), ["countTimes"] = readings.Count(x => ((DateTime)x["created"]).Date == at.Date),
                        ["status"] = 1, ["numberDay"] = at.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)at.DayOfWeek, ["firstLetterDay"] = DayLetters[(int)at.DayOfWeek],
                    };
                })));
            }
        });

        // First and last reading of each day, newest day first.
        Get(app, "/api/AcsTemperatureDay/GetAcsMaxMinTemperature", ctx =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(new JArray(Readings(store, Employee(ctx, user)).GroupBy(r => ((DateTime)r["created"]).Date).OrderByDescending(g => g.Key).Select(g => new JObject
                {
                    ["acsCtlEMpId"] = g.First()["acsCtlId"], ["firstTemperature"] = g.First()["temperature"], ["lastTemperature"] = g.Last()["temperature"],
                    ["date"] = g.Key.ToString("M/d/yyyy hh:mm:ss tt", Inv), ["dayName"] = Es.TextInfo.ToTitleCase(g.Key.ToString("dddd", Es)),
                    ["monName"] = Es.TextInfo.ToTitleCase(g.Key.ToString("MMMM", Es)), ["dayNum"] = g.Key.Day.ToString(),
                })));
        });
    }

    /// <summary>
    /// Stores today's questionnaires: a standard one (refused when today's is already answered) and
    /// optionally the shutdown/travel one (its loaded header is updated, else a new one is made).
    /// </summary>
    static IResult Save(Store store, string user, List<JObject> questionaries)
    {
        if (questionaries.Count == 0 || questionaries.Any(q => q["questionHdr"] is not JObject || q["questionDtl"] is not JArray))
            return Api.Fail("Cuestionario no válido");
        var standard = questionaries.FirstOrDefault(q => ((string)q["typeQuestionary"] ?? Standard) == Standard);
        if (standard == null) return Api.Fail("Cuestionario no válido");
        var hdr = (JObject)standard["questionHdr"];
        string employee = (int?)hdr["empNumber"] is int n && n > 0 ? n.ToString() : user;
        float temperature = (float?)hdr["temperature"] ?? 0;
        if (temperature != 0 && (temperature < 35 || temperature > 42))
            return Api.Fail("El valor de temperatura no esta dentro del rango válido.");
        lock (store.Sync)
        {
            if (Headers(store, employee, Standard).Any(h => ((DateTime)h["created"]).Date == DateTime.Today))
                return Api.Fail("Ya respondiste el cuestionario del día de hoy.");
            var now = DateTime.Now;
            float points = 0;
            foreach (var q in questionaries)
            {
                string type = (string)q["typeQuestionary"] ?? Standard;
                var qHdr = (JObject)q["questionHdr"];
                var details = q["questionDtl"].Children<JObject>().Where(d => Question(store, (int?)d["questionId"] ?? 0, type) != null).ToList();
                float cal = details.Where(d => (float?)d["questionResp"] != 0).Sum(d => (float?)Question(store, (int)d["questionId"], type)["pointsVal"] ?? 0);
                if (type == Standard) points = cal;
                var row = type == Travel ? Headers(store, employee, Travel).FirstOrDefault(h => (int)h["hdrId"] == ((int?)qHdr["hdrId"] ?? 0)) : null;
                if (row == null)
                {
                    row = new JObject { ["hdrId"] = store.NextId("acsQuestionHdrs", "hdrId"), ["empNumber"] = employee, ["typeQuestionary"] = type, ["status"] = "REGISTRADO" };
                    store.Table("acsQuestionHdrs").Add(row);
                }
                else
                    foreach (var old in store.Rows("acsQuestionDtls").Where(d => (int)d["hdrId"] == (int)row["hdrId"]).ToList())
                        old.Remove();
                row["created"] = now; row["questionaryCal"] = cal; row["temperature"] = temperature; row["comments"] = (string)qHdr["comments"] ?? "";
                foreach (var d in details)
                    store.Table("acsQuestionDtls").Add(new JObject
                    {
                        ["dtlId"] = store.NextId("acsQuestionDtls", "dtlId"), ["hdrId"] = row["hdrId"], ["questionId"] = d["questionId"],
                        ["questionResp"] = (float?)d["questionResp"] ?? 0, ["questionValue"] = (float?)d["questionValue"] ?? 0,
                    });
            }
            if (temperature != 0)
                store.Table("acsTemperatures").Add(new JObject
                {
                    ["acsCtlId"] = store.NextId("acsTemperatures", "acsCtlId"), ["employeeNumber"] = employee, ["temperature"] = temperature, ["created"] = now,
                });
            return Api.Ok(points >= 3 || temperature >= 37.5
                ? "Tu cuestionario ha sido registrado. Por tu seguridad y la de tus compañeros, acude al servicio médico antes de ingresar a tu área."
                : "Tu cuestionario ha sido registrado. ¡Gracias por cuidarte y cuidar a tus compañeros!");
        }
    }

    /// <summary>The questions of a type in order, with the answers of the given header (headerId 0 and no answers when null).</summary>
    static JArray Questions(Store store, string type, JObject hdr)
    {
        var details = hdr == null ? new List<JObject>() : store.Rows("acsQuestionDtls").Where(d => (int)d["hdrId"] == (int)hdr["hdrId"]).ToList();
        return new JArray(store.Rows("acsQuestions").Where(q => (string)q["typeQuestionary"] == type).OrderBy(q => (int)q["questionNum"]).Select(q =>
        {
            var dtl = details.FirstOrDefault(d => (int)d["questionId"] == (int)q["questionId"]);
            return new JObject
            {
                ["headerId"] = hdr?["hdrId"] ?? 0, ["questionId"] = q["questionId"], ["questionResp"] = dtl?["questionResp"] ?? 0, ["question"] = q["question"],
                ["questionNum"] = q["questionNum"], ["pointsVal"] = q["pointsVal"], ["questionCode"] = q["questionCode"], ["dtlId"] = dtl?["dtlId"] ?? 0,
                ["comment"] = hdr?["comments"],
            };
        }));
    }

    static JObject Question(Store store, int id, string type) =>
        store.Rows("acsQuestions").FirstOrDefault(q => (int)q["questionId"] == id && (string)q["typeQuestionary"] == type);

    static IEnumerable<JObject> Headers(Store store, string employee, string type) =>
        store.Rows("acsQuestionHdrs").Where(h => (string)h["empNumber"] == employee && (string)h["typeQuestionary"] == type);

    static IEnumerable<JObject> Readings(Store store, string employee) =>
        store.Rows("acsTemperatures").Where(r => (string)r["employeeNumber"] == employee).OrderBy(r => (DateTime)r["created"]).ThenBy(r => (int)r["acsCtlId"]);

    static JObject Parameter(JObject p) => new() { ["code"] = p["code"], ["Attribute1"] = p["Attribute1"], ["Attribute2"] = p["Attribute2"] };

    /// <summary>The employee named in the query, else the one behind the token.</summary>
    static string Employee(HttpContext ctx, string user) =>
        string.IsNullOrWhiteSpace(Api.Query(ctx, "employeeNum")) ? user : Api.Query(ctx, "employeeNum").Trim();

    // A route template matches its path with or without a trailing '/'.
    static void Get(WebApplication app, string path, Func<HttpContext, IResult> handler) => app.MapGet(path, handler);

    static void Post(WebApplication app, string path, Func<HttpContext, Task<IResult>> handler) => app.MapPost(path, handler);

    static void ResolveSeedDates(Store store)
    {
        lock (store.Sync)
            foreach (var r in store.Rows("acsQuestionHdrs").Concat(store.Rows("acsTemperatures")).Where(r => r["daysAgo"] != null))
            {
                r["created"] = DateTime.Today.AddDays(-(int)r["daysAgo"]).Add(TimeSpan.Parse((string)r["time"] ?? "07:30", CultureInfo.InvariantCulture));
                r.Remove("daysAgo"); r.Remove("time");
            }
    }
}
