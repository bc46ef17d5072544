// Part of the backend stand-in: sign-in and onboarding (terms, device activation and registration,
// login, password changes), the menu configuration, push token, navigation log, the questionnaire
// greeting and the employee's record and picture. Table "employees" is owned here.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class LoginEndpoints
{
    // Texts and codes of src/AppConstants.cs.
    const string WrongCredentials = "Usuario o password incorrectos";
    const string Inactive = "Acceso denegado, usuario inactivo";
    const string Blocked = "Usuario bloqueado, pasar a RH para activacion";
    const string NoEmployee = "El número de empleado no existe";
    const string NoPicture = "Es necesario comprobar su identidad.";

    /// <summary>MD5 lower-case hex of the ASCII bytes, as LoginService.CalculateMD5Hash.</summary>
    public static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(text ?? "")));

    public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>The error envelope with the numeric code AppConstants pairs with the message.</summary>
    static IResult Refuse(int code, string message) =>
        Results.Text(new JObject { ["result"] = "ERROR", ["data"] = message, ["code"] = code }.ToString(Formatting.None), "application/json");

    static string Str(JToken body, string field) => ((string)body[field] ?? "").Trim();

    static bool IsActive(JObject emp) => (string)emp["isActive"] == "A";

    static bool IsLocked(JObject emp) => ((int?)emp["isLock"] ?? 0) == 1;

    /// <summary>Issues a fresh bearer token and GPS provider hash for the employee.</summary>
    static JObject Session(Store store, JObject emp)
    {
        string token = Guid.NewGuid().ToString("N"), gps = Guid.NewGuid().ToString("N");
        store.Tokens[token] = (string)emp["employeeNumber"];
        store.GpsTokens.Add(gps);
        return new JObject
        {
            ["userName"] = emp["employeeNumber"], ["token"] = token, ["gpsToken"] = gps, ["isPlayer"] = emp["isPlayer"],
            ["isActive"] = emp["isActive"], ["isLock"] = (int?)emp["isLock"] ?? 0, ["deviceId"] = emp["deviceId"],
        };
    }

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/api/Login/TermAndConditions", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                var row = store.Rows("appTexts").FirstOrDefault(r => (string)r["type"] == Api.Query(ctx, "type"));
                return row == null ? Api.Fail("Hubo un incoveniente en el acceso a la información.") : Api.Ok((string)row["text"]);
            }
        });

        // The stored device id of an activated employee (the app keeps it and goes to login);
        // "" for one without a device yet (the app enables the camera to register).
        app.MapPost("/api/Login/DeviceActivation", async (HttpContext ctx) =>
        {
            var body = await Api.Body(ctx);
            lock (store.Sync)
            {
                var emp = store.Employee(Str(body, "userName"));
                if (emp == null) return Api.Fail(NoEmployee);
                if (!IsActive(emp)) return Refuse(101, Inactive);
                return Api.Ok((string)emp["deviceId"] ?? "");
            }
        });

        app.MapPost("/api/Login/RegisterUser", async (HttpContext ctx) =>
        {
            var body = await Api.Body(ctx);
            string user = Str(body, "userName"), device = Str(body, "deviceId"), picture = Str(body, "empPicture");
            lock (store.Sync)
            {
                var emp = store.Employee(user);
                if (emp == null) return Api.Fail(NoEmployee);
                if (!IsActive(emp)) return Refuse(101, Inactive);
                if (picture == "") return Api.Fail(NoPicture);
                if (!device.EndsWith("-" + user)) return Api.Fail("Identificador de dispositivo inválido");
                string current = (string)emp["deviceId"] ?? "";
                if (current != "" && current != device) return Api.Fail("El empleado ya tiene un dispositivo registrado, pasar a RH");
                emp["deviceId"] = device;
                emp["picture"] = picture;
                emp["registeredOn"] = Now();
                return Api.Ok("Usuario registrado");
            }
        });

        // Checks, in order: the MD5 against the stored hash (100), active (101), not blocked (104),
        // the device id equal to the employee's stored one. While the password is still the IMSS
        // number, userPassword and imss come back equal (both the MD5 of the IMSS number) and no
        // session is issued; otherwise imss is that MD5, which never equals the password's.
        app.MapPost("/api/Login/Authenticate", async (HttpContext ctx) =>
        {
            var body = await Api.Body(ctx);
            string hash = Str(body, "userPassword").ToLowerInvariant();
            lock (store.Sync)
            {
                var emp = store.Employee(Str(body, "userName"));
                if (emp == null || hash == "" || (string)emp["password"] != hash) return Refuse(100, WrongCredentials);
                if (!IsActive(emp)) return Refuse(101, Inactive);
                if (IsLocked(emp)) return Refuse(104, Blocked);
                string device = (string)emp["deviceId"] ?? "";
                if (device == "" || Str(body, "deviceId") != device) return Api.Fail("Dispositivo no registrado para este usuario");
                string imssHash = Md5((string)emp["imss"]);
                var answer = hash == imssHash
                    ? new JObject { ["userName"] = emp["employeeNumber"], ["isPlayer"] = emp["isPlayer"], ["isActive"] = emp["isActive"], ["isLock"] = (int?)emp["isLock"] ?? 0 }
                    : Session(store, emp);
                answer["userPassword"] = hash;
                answer["imss"] = imssHash;
                emp["lastLogin"] = Now();
                return Api.Ok(answer);
            }
        });

        // LoginFsTime sends the new password in clear (ChangePasswordFirstTime does not hash it).
        app.MapPost("/api/Login/ChangeFirstPassword", async (HttpContext ctx) =>
        {
            var body = await Api.Body(ctx);
            string password = (string)body["userPassword"] ?? "";
            lock (store.Sync)
            {
                var emp = store.Employee(Str(body, "userName"));
                if (emp == null) return Api.Fail(NoEmployee);
                if ((string)emp["password"] != Md5((string)emp["imss"])) return Api.Fail("El password ya fue actualizado");
                if (password.Trim() == "" || password == (string)emp["imss"]) return Api.Fail("El password debe ser diferente a tu seguro social");
                if (password.Length < 8) return Api.Fail("El password debe tener al menos 8 caracteres");
                emp["password"] = Md5(password);
                return Api.Ok("Cambio de password exitoso");
            }
        });

        // First step of the forgotten password: RFC and IMSS must match the employee; this opens
        // the way for one ChangePws.
        app.MapPost("/api/Login/ValidateEmpData", async (HttpContext ctx) =>
        {
            var body = await Api.Body(ctx);
            lock (store.Sync)
            {
                var emp = store.Employee(Str(body, "userName"));
                if (emp == null) return Api.Fail(NoEmployee);
                if (!string.Equals(Str(body, "rfc"), (string)emp["rfc"], StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(Str(body, "imss"), (string)emp["imss"], StringComparison.OrdinalIgnoreCase))
                    return Api.Fail("El RFC o el número de IMSS no coinciden con el empleado");
                if (!IsActive(emp)) return Refuse(101, Inactive);
                if (IsLocked(emp)) return Refuse(104, Blocked);
                emp["pwsValidated"] = true;
                return Api.Ok("OK");
            }
        });

        // Second step: stores the MD5 password and the selfie, signs the employee in.
        app.MapPost("/api/Login/ChangePws", async (HttpContext ctx) =>
        {
            var body = await Api.Body(ctx);
            string hash = Str(body, "userPassword").ToLowerInvariant(), picture = Str(body, "empPicture");
            lock (store.Sync)
            {
                var emp = store.Employee(Str(body, "userName"));
                if (emp == null) return Api.Fail(NoEmployee);
                if ((bool?)emp["pwsValidated"] != true) return Api.Fail("Es necesario validar el RFC y el número de IMSS");
                if (picture == "") return Api.Fail(NoPicture);
                if (hash == "" || hash == Md5((string)emp["imss"])) return Api.Fail("El password no puede ser igual al número de IMSS");
                emp.Remove("pwsValidated");
                emp["password"] = hash;
                emp["selfie"] = picture;
                return Api.Ok(Session(store, emp));
            }
        });

        app.MapGet("/api/MenuApp/GetMenuConf", (HttpContext ctx) =>
        {
            if (Api.User(ctx, store) == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(store.Rows("menuOptions").Where(r => (string)r["menuGroup"] == Api.Query(ctx, "menuGrp"))
                    .Select(r => new JObject { ["menuOption"] = r["menuOption"], ["menuGroup"] = r["menuGroup"], ["isEnabled"] = r["isEnabled"] }).ToList());
        });

        app.MapPost("/api/Fire/SetTokenFireBase", async (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            lock (store.Sync)
            {
                var emp = store.Employee(user);
                emp["pushToken"] = (string)body["token"];
                emp["pushTokenOn"] = Now();
                return Api.Ok("Token registrado");
            }
        });

        app.MapGet("/api/HistNav/HistNavUser", (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            string module = Api.Query(ctx, "module");
            if (module == "") return Api.Fail("Error al registrar navigacion");
            lock (store.Sync)
                store.Table("navigation").Add(new JObject
                {
                    ["navigationId"] = store.NextId("navigation", "navigationId"), ["employeeNum"] = user, ["module"] = module, ["createdOn"] = Now(),
                });
            return Api.Ok("OK");
        });

        // The greeting MenuOptions shows when today's questionnaire is unanswered.
        app.MapGet("/api/AcsQuestionaryVw/GetMessageIni", (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
            {
                var row = store.Rows("appTexts").First(r => (string)r["type"] == "MESSAGE_INI");
                return Api.Ok(new JObject
                {
                    ["code"] = row["code"], ["Attribute1"] = row["title"],
                    ["Attribute2"] = ((string)row["text"]).Replace("{name}", (string)store.Employee(user)["name"]),
                });
            }
        });

        // The record MyInfo lists, for the employee behind the token.
        app.MapGet("/api/Employee/GetEmployeeInformation", (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
            {
                var emp = store.Employee(user);
                return Api.Ok(new JObject
                {
                    ["employeeNum"] = emp["employeeNumber"], ["employeeName"] = emp["name"], ["lastName"] = emp["lastName"],
                    ["areaName"] = emp["areaName"], ["workArea"] = emp["workArea"], ["workLine"] = emp["workLine"],
                    ["points"] = emp["points"], ["vacationDays"] = emp["vacationDays"], ["vacationPlanned"] = emp["vacationPlanned"],
                    ["vacationSaldo"] = emp["vacationSaldo"], ["vacationNoDisponible"] = emp["vacationNoDisponible"],
                    ["responsable"] = emp["responsable"], ["bussinessUnitMan"] = emp["bussinessUnitMan"], ["employeeBirthDay"] = emp["employeeBirthDay"],
                });
            }
        });

        // The stored picture's bytes; the token rides in the query string.
        app.MapGet("/api/ExtPictureEmp/GetPictureEmployee", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                if (!store.Tokens.ContainsKey(Api.Query(ctx, "token"))) return Api.Unauthorized();
                string picture = (string)store.Employee(Api.Query(ctx, "employee"))?["picture"];
                return string.IsNullOrEmpty(picture) ? Results.NotFound() : Image(Convert.FromBase64String(picture));
            }
        });
    }

    public static IResult Image(byte[] bytes) =>
        Results.Bytes(bytes, bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' ? "image/png" : "image/jpeg");
}
