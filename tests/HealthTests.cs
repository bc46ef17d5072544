/*
 * Exercises the health questionnaire and temperature history as employee 1001. Each test opens the
 * questionnaire, answers it with text commands, then confirms or declines. It then inspects the
 * screen text, the alerts and the rows in the store's acsQuestionHdrs, acsQuestionDtls and
 * acsTemperatures tables. Store reads take Store.Sync so they do not overlap the server's writes.
 * Chart checks read the OxyPlot model of the history page on the UI thread through Phone.OnUi.
 */
using Newtonsoft.Json.Linq;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using Xunit;

namespace WellaTor.Tests;

public class HealthTests : JobTest
{
    /// <summary>
    /// Part of the alert shown when today's questionnaire is still unanswered.
    /// </summary>
    const string Greeting = "aún no has respondido";

    /// <summary>Logs in as 1001 (today unanswered) and opens the questionnaire from the menu.</summary>
    string OpenQuestionary()
    {
        Login();
        return Run("tap BtnCuestionario");
    }

    /// <summary>Answers Q02 and Q05 (rows 1 and 4), the temperature and a comment, then saves: the confirmation waits.</summary>
    string FillAndSave(string temperature)
    {
        Run("check CvQuestions#1 on");
        Run("check CvQuestions#4 on");
        Run($"type TxtTemperature {temperature}");
        Run("type TxtComentario Dolor de garganta");
        // Returns the screen while the confirmation alert is still open, so callers answer it with
        // Si or No.
        return Run("tap BtnSave");
    }

    List<JObject> TodaysHeaders(string type = "STANDARD")
    {
        // Today's headers for 1001 of one questionnaire type, read under Store.Sync. The default
        // is STANDARD, and SHUTDOWN_TRAVEL selects the travel part.
        lock (Server.Store.Sync)
            return Server.Store.Rows("acsQuestionHdrs").Where(h => (string)h["empNumber"] == "1001" && (string)h["typeQuestionary"] == type
                && ((DateTime)h["created"]).Date == DateTime.Today).ToList();
    }

    [Fact]
    public void J29_QuestionnaireIsSavedThenReadOnly_NextLoginHasNoGreeting()
    {
        string screen = OpenQuestionary();
        // The unanswered greeting is the first alert after login.
        Assert.Contains(Greeting, Phone.Alerts.First());
        Assert.Contains("PAGE ContQuestionary", screen);
        Assert.Contains("Entry TxtTemperature:  (Temperatura (°C))", screen);
        Assert.Contains("Button BtnSave", screen);

        FillAndSave("36.5");
        Assert.StartsWith("ALERT Confirmación", LastAlert);
        screen = Run("answer Si");

        Assert.Contains("acude al servicio médico", LastAlert); // Q02 (2) + Q05 (1) = 3 points
        // After saving, the form stays on screen read-only: the entry is disabled, the legend
        // switches to Histórico, and BtnNew replaces BtnSave.
        Assert.Contains("Entry TxtTemperature: 36.5 (Temperatura (°C)) (disabled)", screen);
        Assert.Contains("Label LblLegend: Histórico", screen);
        Assert.Contains("Button BtnNew", screen);
        Assert.DoesNotContain("BtnSave", screen);

        var hdr = Assert.Single(TodaysHeaders());
        Assert.Equal(3f, (float)hdr["questionaryCal"]);
        Assert.Equal(36.5f, (float)hdr["temperature"]);
        Assert.Equal("Dolor de garganta", (string)hdr["comments"]);
        Assert.Single(TodaysHeaders("SHUTDOWN_TRAVEL")); // the travel part is on: both went in one request
        lock (Server.Store.Sync)
        {
            // Detail rows answered with 1 are the checked questions. Rows 1 and 4 of the list must
            // map to question ids 12 and 15.
            var answered = Server.Store.Rows("acsQuestionDtls").Where(d => (int)d["hdrId"] == (int)hdr["hdrId"] && (float)d["questionResp"] == 1)
                .Select(d => (int)d["questionId"]);
            Assert.Equal(new[] { 12, 15 }, answered.OrderBy(x => x));
            // The temperature is also stored as a reading of its own in acsTemperatures, the table
            // whose rows the history page lists.
            Assert.Contains(Server.Store.Rows("acsTemperatures"), r => (string)r["employeeNumber"] == "1001"
                && ((DateTime)r["created"]).Date == DateTime.Today && (float)r["temperature"] == 36.5f);
        }

        // Alerts raised before logging out are counted, so only those after the new login are
        // checked for the greeting.
        int alerts = Phone.Alerts.Count;
        Run("flyout Salir");
        Run("type txtUsuario 1001");
        Run("type txtPassword Secreto123");
        Assert.Contains("PAGE MenuOptions", Run("tap btnLogin"));
        Assert.DoesNotContain(Phone.Alerts.Skip(alerts), a => a.Contains(Greeting));
    }

    [Fact]
    public void J29_EarlierDateShowsItsAnswers_NewGivesFreshForm()
    {
        OpenQuestionary();
        FillAndSave("36.5");
        Run("answer Si");

        // The seed holds an answer from three days back with this comment and 37.1. Picking that
        // date shows it disabled.
        string screen = Run($"date DpDate {DateTime.Today.AddDays(-3):yyyy-MM-dd}");
        Assert.Contains("Entry TxtComentario: Tos leve y dolor de cabeza (Comentario) (disabled)", screen);
        Assert.Contains("Entry TxtTemperature: 37.1", screen);
        // Takes the checkbox lines after row #0, one per question. The token after the control
        // name is on or off, so "CheckBox: on" gives on. The seeded day has rows 1 and 4 checked.
        var rows = screen.Split('\n').SkipWhile(l => !l.Contains("#0")).Where(l => l.Contains("CheckBox:")).ToList();
        Assert.Equal(new[] { "off", "on", "off", "off", "on", "off" }, rows.Select(l => l.Trim().Split(' ')[1]));

        // BtnNew returns to today, with the date locked and an empty form that can be saved.
        screen = Run("tap BtnNew");
        Assert.Contains($"DatePicker DpDate: {DateTime.Today:yyyy-MM-dd} (disabled)", screen);
        Assert.Contains("Entry TxtTemperature:  (Temperatura (°C))", screen);
        Assert.Contains("Label LblLegend: Responde el cuestionario", screen);
        Assert.Contains("Button BtnSave", screen);
        Assert.DoesNotContain("CheckBox: on", screen);
    }

    [Fact]
    public void J29_EarlierDateShowsItsAnswersOnARussianPhone()
    {
        // With a ru-RU phone, saving and confirming and then choosing the earlier date must still
        // load that day's answers.
        Login(locale: "ru-RU");
        Run("tap BtnCuestionario");
        Run("tap BtnSave");
        Run("answer Si");
        Assert.Contains("Entry TxtComentario: Tos leve y dolor de cabeza", Run($"date DpDate {DateTime.Today.AddDays(-3):yyyy-MM-dd}"));
    }

    [Fact]
    public void J29_TravelPartApprovedWhileAway_IsNotSentAgain()
    {
        OpenQuestionary();
        // An approved travel part eight days old is added after the page has loaded. The round
        // trip through Historial and back reloads the questionnaire, so it sees the new row.
        lock (Server.Store.Sync)
            Server.Store.Table("acsQuestionHdrs").Add(new JObject { ["hdrId"] = Server.Store.NextId("acsQuestionHdrs", "hdrId"), ["empNumber"] = "1001",
                ["typeQuestionary"] = "SHUTDOWN_TRAVEL", ["status"] = "APROBADO", ["created"] = DateTime.Today.AddDays(-8) });
        Run("tap Historial");
        Run("tap Cuestionario principal");
        FillAndSave("36.5");
        Run("answer Si");
        Assert.Single(TodaysHeaders());
        // Only the STANDARD header is saved, because the travel part is already approved and none
        // goes out for SHUTDOWN_TRAVEL.
        Assert.Empty(TodaysHeaders("SHUTDOWN_TRAVEL"));
    }

    /// <summary>
    /// Three rejected inputs: 43, which is out of the temperature range, a non-numeric temperature,
    /// and ChkRes3 checked without a return date. The expected texts keep the app's doubled spaces,
    /// and StartsWith leaves the alert's button text unchecked.
    /// </summary>
    [Theory]
    [InlineData("type TxtTemperature 43", "ALERT Valor de  invalido: El valor de  no esta dentro del rango válido.")]
    [InlineData("type TxtTemperature abc", "ALERT Aviso: El valor proporcionado en la  no es valido")]
    [InlineData("check ChkRes3 on", "ALERT Aviso: Ingresar una fecha de regreso")]
    public void J29_InvalidInputAlertsAndSendsNothing(string command, string alert)
    {
        OpenQuestionary();
        Run(command);
        Run("tap BtnSave");
        Assert.StartsWith(alert, LastAlert);
        // No header for today means nothing was sent.
        Assert.Empty(TodaysHeaders());
    }

    [Fact]
    public void J29_NoAtConfirmationSendsNothing_SecondAnswerTheSameDayIsRefused()
    {
        OpenQuestionary();
        FillAndSave("36.5");
        // Answering No keeps the form editable and sends nothing.
        string screen = Run("answer No");
        Assert.Empty(TodaysHeaders());
        Assert.Contains("Button BtnSave", screen);

        // A second save on the same day, from the fresh form BtnNew opens, is refused with the
        // error alert. The first reading of 36.5 stays the only header.
        Run("tap BtnSave");
        Run("answer Si");
        Run("tap BtnNew");
        FillAndSave("36.6");
        Run("answer Si");
        Assert.Equal("ALERT Error: Ya respondiste el cuestionario del día de hoy. [OK]", LastAlert);
        Assert.Equal(36.5f, (float)Assert.Single(TodaysHeaders())["temperature"]);
    }

    [Fact]
    public void J30_HistoryListsDailyFirstAndLast_ChartHoldsLastSevenDays_RefreshReloads()
    {
        OpenQuestionary();
        FillAndSave("37.2");
        Run("answer Si");

        // Today's save of 37.2 heads the list as row #0, with the same first and last reading.
        string screen = Run("tap Historial");
        Assert.Contains("PAGE ContTemperature", screen);
        var list = screen.Substring(screen.IndexOf("ListView LstvTemperatures"));
        Assert.Matches($@"#0\s+Label: \w+\s+Label: \w+\s+Label: {DateTime.Today.Day}\s+Label: Primera toma\s+Label: Ultima toma\s+Label: 37.2 C\s+Label: 37.2 C", list);
        // Row #3 is three days back, whose seeded readings run from 36.8 to 37.1.
        Assert.Matches($@"#3\s+Label: \w+\s+Label: \w+\s+Label: {DateTime.Today.AddDays(-3).Day}\s+Label: Primera toma\s+Label: Ultima toma\s+Label: 36.8 C\s+Label: 37.1 C", list);
        Assert.Contains("#8", list); // older days stay in the list (9 days with readings)

        // The chart covers the last seven days, oldest first. Each letter comes from "DLMXJVS"
        // indexed by DayOfWeek with Sunday as 0, so if today is Wednesday (3) the first column,
        // six days back, is Thursday, J.
        var (letters, first, last) = Chart();
        Assert.Equal(Enumerable.Range(0, 7).Select(i => "DLMXJVS"[(int)DateTime.Today.AddDays(i - 6).DayOfWeek].ToString()), letters);
        // Values are rounded to one decimal before comparing. The 37.2 in the last column is
        // today's save.
        Assert.Equal(new[] { 36.3, 36.6, 36.5, 36.8, 36.2, 36.4, 37.2 }, first);
        Assert.Equal(new[] { 36.3, 36.4, 36.5, 37.1, 36.3, 36.5, 37.2 }, last);

        // A reading one second ahead of now becomes today's latest, so after refresh the last
        // reading of row #0 and the chart's last column both read 37.9.
        lock (Server.Store.Sync)
            Server.Store.Table("acsTemperatures").Add(new JObject
            {
                ["acsCtlId"] = Server.Store.NextId("acsTemperatures", "acsCtlId"), ["employeeNumber"] = "1001", ["temperature"] = 37.9, ["created"] = DateTime.Now.AddSeconds(1),
            });
        Assert.Matches(@"#0(\s+Label: .*){5}\s+Label: 37.2 C\s+Label: 37.9 C", Run("refresh LstvTemperatures"));
        Assert.Equal(37.9, Chart().last.Last());
        // The list's refresh indicator must be cleared once the reload is done.
        Assert.False(Phone.OnUi(() => Phone.CurrentPage.FindByName<ListView>("LstvTemperatures").IsRefreshing));

        // A reading the server stamped on its next day (its clock ahead of the phone's): each column keeps its own day letter.
        lock (Server.Store.Sync)
            Server.Store.Table("acsTemperatures").Add(new JObject
            {
                ["acsCtlId"] = Server.Store.NextId("acsTemperatures", "acsCtlId"), ["employeeNumber"] = "1001", ["temperature"] = 36.9, ["created"] = DateTime.Now.AddDays(1),
            });
        // With the extra day the chart has eight columns, and the eighth is labelled with
        // tomorrow's letter.
        Run("refresh LstvTemperatures");
        Assert.Equal(Enumerable.Range(0, 8).Select(i => "DLMXJVS"[(int)DateTime.Today.AddDays(i - 6).DayOfWeek].ToString()), Chart().letters);
    }

    (List<string> letters, List<double> first, List<double> last) Chart() => Phone.OnUi(() =>
    {
        // Series 0 holds the first reading of each day and series 1 the last, in the order of the
        // single category axis labels.
        var model = Phone.CurrentPage.FindByName<PlotView>("OxyChart").Model;
        List<double> Values(int i) => ((ColumnSeries)model.Series[i]).Items.Select(c => Math.Round(c.Value, 1)).ToList();
        return (model.Axes.OfType<CategoryAxis>().Single().Labels.ToList(), Values(0), Values(1));
    });
}
