/*
 * Covers first run, registration, sign-in, first-login and forgotten-password changes, log-out and
 * the main menu, checking screens, alerts, the page stack, stored preferences and the employee
 * rows on the stub server. Pref and Stack read preferences and the navigation stack on the UI
 * thread through Phone.OnUi, and ToRegisterUser walks a fresh start through the terms and guide
 * pages to registration. Start with no argument shows the terms page, while Start with an employee
 * number opens the login page; Login is used where a test needs a signed-in or first-login
 * session. Refusal cases check the alert and that the stored password, device id or tokens are
 * unchanged.
 */
using StubServer;
using Xamarin.Forms;
using Xunit;
using Preferences = Xamarin.Essentials.Preferences;

namespace WellaTor.Tests;

public class StartTests : JobTest
{
    /// <summary>
    /// Defaults to "" so an unset key reads as empty, which the refused registration test relies
    /// on.
    /// </summary>
    string Pref(string key) => Phone.OnUi(() => Preferences.Get(key, ""));

    /// <summary>
    /// Type names of the pages on the navigation stack of the current main page, read on the UI
    /// thread.
    /// </summary>
    string[] Stack() => Phone.OnUi(() => Application.Current.MainPage.Navigation.NavigationStack.Select(p => p.GetType().Name).ToArray());

    /// <summary>
    /// Prepends the "ALERT " prefix that LastAlert carries.
    /// </summary>
    void AssertAlert(string expected) => Assert.Equal("ALERT " + expected, LastAlert);

    Newtonsoft.Json.Linq.JObject Emp(string number) => Server.Store.Employee(number);

    /// <summary>
    /// Returns the registration screen reached by accepting the terms and skipping the guide.
    /// </summary>
    string ToRegisterUser()
    {
        Start();
        Run("tap btnAccept");
        return Run("tap BtnSaltar");
    }

    [Fact]
    public void J1_FirstRunShowsTermsThenInstructions()
    {
        string screen = Start();
        Assert.Contains("PAGE TermsCond", screen);
        // Upper-cased so the heading check ignores case.
        Assert.Contains("TÉRMINOS", screen.ToUpperInvariant());
        Assert.Contains("PAGE Instructions", Run("tap btnAccept"));
    }

    [Fact]
    public void J2_QuickGuideLeavesRegisterUserAlone()
    {
        Start();
        Run("tap btnAccept");
        // The skip button's caption changes once the guide reaches its third card.
        Assert.Contains("BtnSaltar: [Saltar guía rápida]", Run("swipe cvIns 1"));
        Assert.Contains("BtnSaltar: [Entendido]", Run("swipe cvIns 2"));
        Assert.Contains("PAGE RegisterUser", Run("tap BtnSaltar"));
        // Only RegisterUser remains on the stack, so the guide pages are not left beneath it.
        Assert.Equal(new[] { "RegisterUser" }, Stack());
    }

    [Fact]
    public void J3_ActivatedEmployeeKeepsItsDeviceId()
    {
        ToRegisterUser();
        // An already activated employee number goes straight to the login page and sets the device
        // id preference without a photo step.
        Assert.Contains("PAGE MainPage", Run("type txtEmp 1002"));
        Assert.Equal("Stub-Phone-1002", Pref("deviceID"));
        Assert.Equal(new[] { "MainPage" }, Stack());
    }

    [Fact]
    public void J3_NewEmployeeRegistersWithPhoto()
    {
        ToRegisterUser();
        // Carriage returns removed so the newline in the expected text matches on any line ending.
        Assert.Contains("btnCamara: [Tomar fotografia]\n", Run("type txtEmp 1006").Replace("\r", ""));
        Assert.Contains("PAGE MainPage", Run("tap btnCamara"));
        AssertAlert("Aviso: Usuario registrado exitosamente [OK]");
        Assert.Equal("Stub-Phone-1006", Pref("deviceID"));
        // Registration stores the same device id on the server's employee row, and a picture with
        // it.
        Assert.Equal("Stub-Phone-1006", (string)Emp("1006")["deviceId"]);
        Assert.NotEmpty((string)Emp("1006")["picture"]);
    }

    [Fact]
    public void J3_EmployeeNumberChecks()
    {
        ToRegisterUser();
        Run("type txtEmp abc");
        AssertAlert("Aviso: Número de empleado inválido. [OK]");
        Run("type txtEmp 1004");
        // An inactive employee is refused with an error.
        AssertAlert("Error: Acceso denegado, usuario inactivo [OK]");
        Run("type txtEmp 1006");
        // The camera stays enabled after a bad number; its own checks then answer.
        Run("type txtEmp ");
        Run("tap btnCamara");
        // An empty number is refused when the camera is tapped.
        AssertAlert("Aviso: Ingresar un numero de empleado [OK]");
        Run("type txtEmp 10x6");
        Run("tap btnCamara");
        // A number with letters is refused by the camera's check.
        AssertAlert("Aviso: Empleado invalido [OK]");
        // Nothing was registered: the preference and the stored deviceId both stay empty.
        Assert.Equal("", Pref("deviceID"));
        Assert.Equal("", (string)Emp("1006")["deviceId"]);
    }

    [Fact]
    public void J4_LoginOpensShellMenu()
    {
        // Starting with an employee number opens the login page directly.
        Assert.Contains("PAGE MainPage", Start("1001"));
        Run("type txtUsuario 1001");
        Run("type txtPassword Secreto123");
        string screen = Run("tap btnLogin");
        Assert.Contains("PAGE MenuOptions", screen);
        Assert.Contains("SHELL ShellMenu", screen);
        // Exactly one token exists, belonging to 1001.
        Assert.Equal("1001", Assert.Single(Server.Store.Tokens).Value);
        Assert.NotNull(Emp("1001")["lastLogin"]);
    }

    [Theory]
    [InlineData("1001", "Secreto12", "Error: Usuario o password incorrectos [OK]")]
    [InlineData("1004", "Secreto789", "Error: Acceso denegado, usuario inactivo [OK]")]
    [InlineData("1005", "Secreto000", "Error: Usuario bloqueado, pasar a RH para activacion [OK]")]
    [InlineData("", "Secreto123", "Aviso: Usuario o password incorrectos [OK]")]
    [InlineData("1001", "", "Aviso: Usuario o password incorrectos [OK]")]
    public void J4_LoginRefused(string user, string password, string alert)
    {
        // The empty-user case still starts as 1001 so the app opens on the login page.
        Start(user == "" ? "1001" : user);
        Run($"type txtUsuario {user}");
        Run($"type txtPassword {password}");
        // Every refusal leaves the user on the login page.
        Assert.Contains("PAGE MainPage", Run("tap btnLogin"));
        AssertAlert(alert);
        // No token is issued on any refusal.
        Assert.Empty(Server.Store.Tokens);
    }

    [Fact]
    public void J5_FirstLoginChangesPassword()
    {
        // Signing in with the initial password opens the password-change page and issues no token.
        Assert.Contains("PAGE LoginFsTime", Login("1003", "12345678903"));
        AssertAlert("Aviso: Es necesario actualizar password [OK]");
        Assert.Empty(Server.Store.Tokens);
        Run("type txtPassword NuevaClave1");
        Run("type txtPasswordRepeat NuevaClave1");
        Assert.Contains("PAGE MainPage", Run("tap btnSave"));
        AssertAlert("Confirmación: Cambio de password exitoso [OK]");
        // The server stores the MD5 hash of the new password, computed here with the stub's own
        // helper.
        Assert.Equal(LoginEndpoints.Md5("NuevaClave1"), (string)Emp("1003")["password"]);
        Run("type txtPassword NuevaClave1");
        // The new password then signs in to the menu.
        Assert.Contains("PAGE MenuOptions", Run("tap btnLogin"));
    }

    [Theory]
    [InlineData("", "", "Valor invalido")]
    [InlineData("12345678903", "12345678903", "El password debe ser diferente a tu seguro social")]
    [InlineData("NuevaClave1", "NuevaClave2", "El password no coincide")]
    [InlineData("Clave1", "Clave1", "El password debe tener al menos 8 caracteres")]
    public void J5_LoginFsTimeChecks(string password, string repeat, string alert)
    {
        Login("1003", "12345678903");
        Run($"type txtPassword {password}");
        Run($"type txtPasswordRepeat {repeat}");
        // Each invalid pair keeps the page open with its own error.
        Assert.Contains("PAGE LoginFsTime", Run("tap btnSave"));
        AssertAlert($"Error: {alert} [OK]");
        // The stored hash still matches the initial password.
        Assert.Equal(LoginEndpoints.Md5("12345678903"), (string)Emp("1003")["password"]);
    }

    [Fact]
    public void J6_ForgottenPasswordChangesItAndSignsIn()
    {
        Start("1001");
        Run("type txtUsuario 1001");
        Assert.Contains("PAGE ChngCredentials", Run("tap btnActualizar"));
        // The RFC is typed in lower case, and the change still succeeds.
        Run("type txtRfc galj850312ab1");
        Run("type txtImss 12345678901");
        Run("type txtPassword OtraClave22");
        Assert.Contains("PAGE MenuOptions", Run("tap btnGuardarCambios"));
        Assert.Contains("ALERT Confirmación: La contraseña ha sido actualizada [OK]", Phone.Alerts);
        Assert.Contains("PAGE Tribu", Run("tap btnLife")); // the Shell menu, with the session's isPlayer
        // The new password is stored hashed and a selfie is saved.
        Assert.Equal(LoginEndpoints.Md5("OtraClave22"), (string)Emp("1001")["password"]);
        Assert.NotEmpty((string)Emp("1001")["selfie"]);
        // Saving also signs in, leaving one token for 1001.
        Assert.Equal("1001", Assert.Single(Server.Store.Tokens).Value);
    }

    [Theory]
    [InlineData("", "12345678901", "OtraClave22", "Aviso: El campo RFC no puede ser vacio [OK]")]
    [InlineData("GALJ850312AB1", "", "OtraClave22", "Aviso: El campo IMSS no puede ser vacio [OK]")]
    [InlineData("GALJ850312AB1", "12345678901", "", "Aviso: El password no puede ser vacio [OK]")]
    [InlineData("GALJ850312AB1", "12345678901", "Clave22", "Aviso: El password no puede contener menos de 8 caracteres [OK]")]
    [InlineData("GALJ850312AB1", "12345678901", "12345678901", "Aviso: El password no puede ser igual al número de IMSS [OK]")]
    [InlineData("GALJ850312AB1", "12345678999", "OtraClave22", "Error: El RFC o el número de IMSS no coinciden con el empleado [OK]")]
    [InlineData("XXXX850312AB1", "12345678901", "OtraClave22", "Error: El RFC o el número de IMSS no coinciden con el empleado [OK]")]
    public void J6_ChngCredentialsChecks(string rfc, string imss, string password, string alert)
    {
        Start("1001");
        Run("type txtUsuario 1001");
        Run("tap btnActualizar");
        Run($"type txtRfc {rfc}");
        Run($"type txtImss {imss}");
        Run($"type txtPassword {password}");
        Assert.Contains("PAGE ChngCredentials", Run("tap btnGuardarCambios"));
        AssertAlert(alert);
        // Each refusal leaves the original password hash in place.
        Assert.Equal(LoginEndpoints.Md5("Secreto123"), (string)Emp("1001")["password"]);
    }

    [Theory]
    [InlineData("", "Error: Es necesario ingresar un usuario [OK]")]
    [InlineData("abc", "Error: Usuario invalido [OK]")]
    public void J6_ForgottenPasswordNeedsNumericUser(string user, string alert)
    {
        Start("1001");
        Run($"type txtUsuario {user}");
        // The user number is checked before the change page opens, so the app stays on the login
        // page.
        Assert.Contains("PAGE MainPage", Run("tap btnActualizar"));
        AssertAlert(alert);
    }

    [Fact]
    public void J7_LogOutOpensLoginInNavigationPage()
    {
        Login();
        Assert.Contains("PAGE MainPage", Run("flyout Salir"));
        // After log-out the main page is a NavigationPage holding only the login page.
        Assert.True(Phone.OnUi(() => Application.Current.MainPage is NavigationPage));
        Assert.Equal(new[] { "MainPage" }, Stack());
    }

    [Fact]
    public void J8_MenuGreetsSendsTokenAndTilesOpenPages()
    {
        Login();
        // Signing in raises the questionnaire reminder when no answer exists for today.
        AssertAlert("Responde el cuestionario: Hola Juan Carlos, aún no has respondido el cuestionario de salud de hoy. "
            + "Contéstalo antes de entrar a la planta. [OK]");
        // The push token kept in preferences is sent to the server at login.
        Assert.Equal(Pref("device.pushToken"), (string)Emp("1001")["pushToken"]);
        // The suggestions tile has no module because it records no navigation row.
        var tiles = new (string Tile, string Page, string Module)[]
        {
            ("btnMyInfo", "MyInfo", "MI_INFORMACION"), ("btnSugest", "SuggestIni", null), ("btnDinner", "FxDinner", "COMEDOR"),
            ("btnTransp", "TranspMenu", "TRANSPORTE"), ("btnHr", "RhMenu", "RH_SERVICIOS"), ("btnLife", "Tribu", "TRIBU"),
            ("BtnNews", "NewsHdr", "NOTICIAS"), ("BtnCuestionario", "ContQuestionary", "CUESTIONARIO"),
        };
        // Opens each tile's page and goes back to the menu before the next.
        foreach (var (tile, page, _) in tiles)
        {
            Assert.Contains($"PAGE {page}", Run($"tap {tile}"));
            Run("back");
        }
        // Distinct removes repeats, and the comparison is ordered, so modules must be recorded in
        // the order the tiles were first visited.
        Assert.Equal(tiles.Where(t => t.Module != null).Select(t => t.Module),
            Server.Store.Rows("navigation").Where(r => (string)r["employeeNum"] == "1001").Select(r => (string)r["module"]).Distinct()); // FxDinner records COMEDOR once more
    }

    [Fact]
    public void J8_AnsweredTodayNoGreetingAndPendingRatingOpensFxEatsRate()
    {
        // A questionnaire header for 1002 dated today marks the questionnaire as answered.
        Server.Store.Table("acsQuestionHdrs").Add(new Newtonsoft.Json.Linq.JObject
        {
            ["hdrId"] = 9001, ["empNumber"] = "1002", ["typeQuestionary"] = "STANDARD", ["created"] = DateTime.Today,
        });
        // With a pending meal rating, login opens the rating modal.
        Assert.Contains("PAGE FxEatsRate (modal)", Login("1002", "Secreto456"));
        // No reminder or any other alert is raised.
        Assert.Empty(Phone.Alerts);
    }
}
