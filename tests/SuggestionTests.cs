/*
 * Drives the suggestion screens through text commands sent with Run, then checks both the screen
 * dumps that come back and the rows left in the server's store. OpenTranspIni and
 * PostCanteenComplaint are shared navigation helpers. The canteen helper is reused by the history
 * test, which then has a complaint of its own to look for. Count and FolioAlert turn screen text
 * and stored rows into values the tests can assert on. Every test depends on the seeded store,
 * such as its existing complaints and answers and the two MAT_IN trucks on route 1.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace WellaTor.Tests;

public class SuggestionTests : JobTest
{
    // A Sunday and a Tuesday: LA MESA has an extra truck for MAT_IN on weekdays.
    const string Sunday = "2025-03-02", Tuesday = "2025-03-04";

    /// <summary>
    /// Splits the dump into lines and counts only the lines that equal text after trimming, so a
    /// longer label that merely contains text is not counted.
    /// </summary>
    static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Trim() == text);

    /// <summary>
    /// Builds the expected alert fragment from the stored complaintId, so the assertion follows
    /// whatever folio the store assigned rather than a fixed number.
    /// </summary>
    static string FolioAlert(JObject complaint) => $"folio {complaint["complaintId"]} se le mantendra";

    /// <summary>
    /// Returns the dump taken after the last tap, so callers can assert on the transport page right
    /// away.
    /// </summary>
    string OpenTranspIni()
    {
        Login();
        Run("tap btnSugest");
        return Run("tap btnSugTransp");
    }

    /// <summary>J14 through the screens: Cafeteria Oficinas, Postre, COMIDA FRÍA; the screen after Send.</summary>
    string PostCanteenComplaint()
    {
        Run("tap btnSugDinner");
        Run($"date dpDate {Tuesday}");
        Run("select lstDinner Cafeteria Oficinas");
        Run("select lstDishType Postre");
        // The asserts check that the header repeats the chosen canteen and dish type, and that the
        // reason picker offers canteen reasons but not transport ones.
        string screen = Run("tap btnNext");
        Assert.Contains("Comedor: Cafeteria Oficinas", screen);
        Assert.Contains("Tipo de comida: Postre", screen);
        Assert.Contains("COMIDA FRÍA", screen);
        Assert.DoesNotContain("RETRASO DEL CAMIÓN", screen);
        Run("select PckSuggestion COMIDA FRÍA");
        Run("type eComment Gelatina sin cuajar");
        return Run("tap BtnSend");
    }

    [Fact]
    public void J13_TransportComplaintForChosenTruckGivesFolio()
    {
        OpenTranspIni();
        Run("select pckTurno MATUTINO ENTRADA");
        // The shift is picked before the date; J13_ShiftRouteAndReasonAreRequired shows that a
        // date with no shift only raises an alert.
        Assert.Equal(1, Count(Run($"date dpDate {Sunday}"), "Label: LA MESA"));
        string screen = Run($"date dpDate {Tuesday}");
        Assert.Equal(2, Count(screen, "Label: LA MESA"));
        Assert.Contains("Label: OTAY", screen);

        // The filter "mesa" still matches the upper-case LA MESA rows, while OTAY drops out.
        screen = Run("type sbRuta mesa");
        Assert.DoesNotContain("Label: OTAY", screen);
        // The text is set on the UI thread, and "show" then dumps the screen again so the widened
        // list can be checked.
        Phone.OnUi(() => ((Xamarin.Forms.SearchBar)Phone.CurrentPage.FindByName("sbRuta")).Text = null); // its cancel button
        Assert.Contains("Label: OTAY", Run("show"));
        // The row is picked by position, because a label would not tell the two LA MESA rows
        // apart.
        Run("select lstRutas 1");
        // The second LA MESA row is the weekday-only truck.
        var config = Server.Store.Rows("rvConfigs").Last(c => (long)c["routeId"] == 1 && (string)c["shiftId"] == "MAT_IN");
        string truck = (string)Server.Store.Rows("vehicles").First(v => (long)v["vehicleId"] == (long)config["vehicleId"])["truckCode"];
        screen = Run("tap btnNext");
        Assert.Contains("PAGE CatalogComment", screen);
        Assert.Contains($"Ruta: LA MESA Número de vehiculo: {truck} Chofer: {config["driverName"]}", screen);

        Run("select PckSuggestion SOBRECUPO EN LA UNIDAD");
        Run("type eComment Iba lleno");
        screen = Run("tap BtnSend");

        // All fields go in one tuple so a failure shows every mismatch together. postedDate is
        // day-month-year: Tuesday 2025-03-04 is stored as "04-03-2025".
        var complaint = Server.Store.Rows("complaints").Last();
        Assert.Equal(("TRANSPORTE", 5, 1L, (long)config["vehicleId"], "Iba lleno", "1001", "04-03-2025"),
            ((string)complaint["complaintType"], (int)complaint["reasonId"], (long)complaint["routeId"], (long)complaint["vehicleId"],
             (string)complaint["comments"], (string)complaint["createdBy"], (string)complaint["postedDate"]));
        Assert.Contains(FolioAlert(complaint), LastAlert);
        Assert.Contains("PAGE SuggestIni", screen);
    }

    [Fact]
    public void J13_ShiftRouteAndReasonAreRequired()
    {
        OpenTranspIni();
        Run($"date dpDate {Tuesday}");
        // Setting the date before any shift is chosen only raises the shift alert.
        Assert.Contains("Seleccionar un turno", LastAlert);
        Run("tap btnNext");
        Assert.Contains("seleccionar ruta y vehiculo", LastAlert);

        Run("select pckTurno MATUTINO ENTRADA");
        Run("select lstRutas OTAY");
        Run("tap btnNext");
        // Sending with a route but no reason keeps the app on CatalogComment.
        string screen = Run("tap BtnSend");
        Assert.Contains("Selecciona una razón para tu sugerencia", LastAlert);
        Assert.Contains("PAGE CatalogComment", screen);
        // The count stays at the seeded four, so the failed send posted nothing.
        Assert.Equal(4, Server.Store.Rows("complaints").Count());
    }

    [Fact]
    public void J14_CanteenComplaintGivesFolio()
    {
        Login();
        Run("tap btnSugest");
        string screen = PostCanteenComplaint();

        var complaint = Server.Store.Rows("complaints").Last();
        // The canteen is looked up by description, and its dinnerId and plantId must be copied
        // into the complaint.
        var canteen = Server.Store.Rows("dinners").First(d => (string)d["dinnerDescription"] == "Cafeteria Oficinas");
        Assert.Equal(("COMEDOR", 8, (int)canteen["dinnerId"], (int)canteen["plantId"], "Postre", "Gelatina sin cuajar", "04-03-2025"),
            ((string)complaint["complaintType"], (int)complaint["reasonId"], (int)complaint["dinnerId"], (int)complaint["plantId"],
             (string)complaint["typeDinner"], (string)complaint["comments"], (string)complaint["postedDate"]));
        Assert.Contains(FolioAlert(complaint), LastAlert);
        Assert.Contains("PAGE SuggestIni", screen);
    }

    [Fact]
    public void J14_CanteenAndDishTypeAreRequired()
    {
        Login();
        Run("tap btnSugest");
        Run("tap btnSugDinner");
        Run("tap btnNext");
        Assert.Contains("Seleccionar tipo de comedor", LastAlert);
        // Picks the first canteen by position. The dish type is still missing, so the app stays on
        // DinnerIni.
        Run("select lstDinner 0");
        string screen = Run("tap btnNext");
        Assert.Contains("Seleccionar tipo de comida", LastAlert);
        Assert.Contains("PAGE DinnerIni", screen);
    }

    [Fact]
    public void J15_MyComplaintsListSearchAndAnswers()
    {
        Login();
        Run("tap btnSugest");
        PostCanteenComplaint();
        // The folio is read right after posting so that the list label can be matched against it.
        int folio = (int)Server.Store.Rows("complaints").Last()["complaintId"];

        string screen = Run("tap btnMiComment");
        Assert.Contains($"Label: {folio}.-COMIDA FRÍA", screen);
        Assert.Contains("Label: 1.-RETRASO DEL CAMIÓN", screen);
        Assert.Contains("Label: 3.-UNIDAD SUCIA O EN MAL ESTADO", screen);
        Assert.DoesNotContain("4.-", screen); // employee 1002's

        // Complaint 1: answered twice, the newest answer gives the current status.
        var answers = Server.Store.Rows("complaintAnswers").Where(a => (int)a["complaintId"] == 1)
            .OrderByDescending(a => (DateTime)a["answeredOn"]).ToList();
        // Answers were sorted newest first, so answers[0] drives the ESTATUS ACTUAL header and
        // answers[1] follows as the older entry.
        screen = Run("select lstComplaints 1.-RETRASO DEL CAMIÓN");
        // Only Label lines are kept, so the exact four-element comparison ignores other controls.
        var labels = screen.Split('\n').Where(l => l.StartsWith("Label:")).ToList();
        Assert.Equal(new[] { $"Label: ESTATUS ACTUAL: {answers[0]["status"]}", $"Label: {answers[0]["answer"]}", $"Label: {answers[1]["status"]}", $"Label: {answers[1]["answer"]}" }, labels);

        Run("back");
        Run("select lstComplaints 3.-UNIDAD SUCIA O EN MAL ESTADO");
        // Complaint 3 has no answers, so the app alerts instead of opening a detail page.
        Assert.Contains("No hay respuesta para el comentario seleccionado", LastAlert);

        // The search term includes the accented í and narrows the list to COMIDA FRÍA entries.
        screen = Run("type sbComments frí");
        Assert.Contains("Label: 2.-COMIDA FRÍA", screen);
        Assert.DoesNotContain("RETRASO", screen);
        // The alert count is taken first because the latest alert already holds this same text.
        // The count check proves that a new alert was raised.
        int alerts = Phone.Alerts.Count;
        screen = Run($"select lstComplaints {folio}.-COMIDA FRÍA");
        Assert.Equal(alerts + 1, Phone.Alerts.Count);
        Assert.Contains("No hay respuesta para el comentario seleccionado", LastAlert);
        Assert.Contains("PAGE HistComments", screen);
    }
}
