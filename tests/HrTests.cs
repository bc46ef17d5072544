/*
 * Drives the HR menu of the app against a stub server's in-memory store, checking both the screen
 * text the app shows and the rows the server stored. Each test signs in and taps through to an HR
 * page with text commands. OpenHr and RunAll chain those commands and return only the final
 * screen. Requests re-reads the employeeRequests table for one employee, so assertions can compare
 * what the phone shows with what was posted. Some tests edit store rows before or between commands
 * to force refusals: an active request, a taken slot or a disabled menu option.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace WellaTor.Tests;

public class HrTests : JobTest
{
    /// <summary>
    /// Shared by the document-request case and the my-requests check, where its upper-cased form
    /// must appear as the listed service name.
    /// </summary>
    const string Constancia = "Constancia de percepciones y retenciones";

    /// <summary>
    /// Signs in, opens the HR menu and taps the given tile, returning the screen after that last
    /// tap so callers can assert on the page it opened.
    /// </summary>
    string OpenHr(string page)
    {
        Login();
        Run("tap btnHr");
        return Run("tap " + page);
    }

    string RunAll(params string[] commands)
    {
        // Starts empty so a call with no commands returns an empty string rather than null.
        string screen = "";
        // Each command's screen replaces the previous one, so only the final state is returned;
        // alerts raised on the way are read through LastAlert instead.
        foreach (string command in commands) screen = Run(command);
        return screen;
    }

    /// <summary>
    /// Queried afresh on every call, so assertions see rows posted by commands run since the
    /// previous call.
    /// </summary>
    List<JObject> Requests(string employee) =>
        Server.Store.Rows("employeeRequests").Where(r => (string)r["employeeNum"] == employee).ToList();

    [Theory]
    [InlineData("btnCal", "CARD_CALIMAX")]
    [InlineData("btnSan", "CARD_SANTANDER")]
    public void J25_EachCardShowsItsOwnText(string button, string card)
    {
        // Single fails the test if the seed holds zero or several instruction rows for the card
        // type, so the expected title is unambiguous.
        string text = (string)Server.Store.Rows("rhInstructions").Single(r => (string)r["inType"] == card)["text"];
        // Line endings are normalized and a trailing newline is required, so the title must match
        // the whole label, not a prefix of longer text.
        Assert.Contains("Label lblTitle: " + text + "\n", OpenHr(button).ReplaceLineEndings("\n"));
    }

    [Theory]
    [InlineData(2, "La petición de " + Constancia + " ha sido enviada")]
    [InlineData(1, "La petición del documento Carta para trámite de visa ha sido enviado")]
    public void J26_RequestIsStoredConfirmedAndShownAsSent(int index, string confirmation)
    {
        OpenHr("btnTrapRep");
        // The stored rhItemId is one more than the list index chosen here: selecting index 2 must
        // produce a row with rhItemId 3.
        Run($"select lstRhUserRequest {index}");
        string screen = Run("tap BtnRequireToHr");
        Assert.Contains("PAGE MessagePage (modal)", screen);
        Assert.Contains(confirmation, screen);
        // Single fails if the request was not stored or was stored twice.
        var row = Requests("1001").Single(r => (int?)r["rhItemId"] == index + 1 && (string)r["status"] == "PETICIÓN REALIZADA");

        screen = Run("tap btnDismiss");
        // After dismissing the modal, the list row at the same index must already show the new
        // status.
        Assert.Matches(@"#" + index + @"\s+Label: Requerir:\s+Label: [^\n]+\s+Label: Estatus:\s+Label: PETICIÓN REALIZADA", screen);
        Run($"select lstRhUserRequest {index}");
        Run("tap BtnRequireToHr");
        // A second request for the same item is refused by the app with an alert.
        Assert.Equal("ALERT Aviso: Existe una peticion activa para la opción seleccionada. [OK]", LastAlert);
        // The refused second tap must leave exactly one active row for the item.
        Assert.Single(Requests("1001"), r => (int?)r["rhItemId"] == index + 1 && (string)r["status"] == "PETICIÓN REALIZADA");
    }

    [Fact]
    public void J26_NothingSelectedOrActiveRequestIsRefusedBeforePosting()
    {
        OpenHr("btnTrapRep");
        // Baseline taken once the page is open; both refusals below must leave the table size
        // unchanged.
        int before = Server.Store.Table("employeeRequests").Count;
        Run("tap BtnRequireToHr");
        Assert.Equal("ALERT Aviso: Seleccione un elemento de la lista [OK]", LastAlert);
        Run("select lstRhUserRequest Reposición de gafete"); // seeded: PASAR A RH
        Run("tap BtnRequireToHr");
        Assert.Equal("ALERT Aviso: Existe una peticion activa para la opción seleccionada. [OK]", LastAlert);
        Assert.Equal(before, Server.Store.Table("employeeRequests").Count);
    }

    [Fact]
    public void J27_BookingAFreeSlotGivesTheRequestNumberAndTakesTheSlot()
    {
        string screen = OpenHr("btnFon");
        // The first day is selected when the page opens.
        Assert.Matches(@"lstDays:\s+#0 \(selected\)", screen);
        Assert.Contains("Label: 12:30", screen);
        Run("select lstHours 09:30");
        screen = Run("tap btnAppointment");
        // Single means the tap produced exactly one booking for the employee.
        var booking = Requests("1001").Single(r => (string)r["status"] == "SOLICITADA");
        Assert.Equal("09:30", (string)booking["hour"]);
        Assert.Contains("PAGE ConfirmationFon (modal)", screen);
        // The confirmation text embeds the requestID the server assigned to the stored row.
        Assert.Contains($"con el número {booking["requestID"]}, debe", screen);
        Assert.Contains("Image imgDisplay: file verification.png", screen);

        // Booking the same hour again after dismissing is refused, and no second booking row is
        // added.
        RunAll("tap btnDismiss", "select lstHours 09:30", "tap btnAppointment");
        Assert.Equal("ALERT Aviso: El horario seleccionado ya no esta disponible. [OK]", LastAlert);
        Assert.Single(Requests("1001"), r => (string)r["status"] == "SOLICITADA");
    }

    [Fact]
    public void J27_NoHourOrTakenSlotIsRefused()
    {
        OpenHr("btnFon");
        Run("tap btnAppointment");
        Assert.Equal("ALERT Aviso: Seleccionar horario. [OK]", LastAlert);
        RunAll("select lstHours 10:30", "select lstDays 1", "tap btnAppointment"); // the new day has no hour chosen
        Assert.Equal("ALERT Aviso: Seleccionar horario. [OK]", LastAlert);
        // Neither refusal posted a booking.
        Assert.DoesNotContain(Requests("1001"), r => (string)r["status"] == "SOLICITADA");
        Run("select lstDays 0");
        Run("select lstHours 09:00"); // seeded: taken by 1002 on the first day
        Run("tap btnAppointment");
        Assert.Equal("ALERT Aviso: El horario seleccionado ya no esta disponible. [OK]", LastAlert);

        // Someone else takes 10:00 after the hours were fetched: the server refuses, ConfirmationFon says so.
        lock (Server.Store.Sync)
        {
            // A copy of employee 1002's seeded booking keeps every other field, so only the id and
            // hour differ; the change is made inside the Store.Sync lock so no other holder of
            // that lock sees the table half-edited.
            var taken = (JObject)Requests("1002").Single(r => (string)r["hour"] == "09:00").DeepClone();
            taken["requestID"] = 99;
            taken["hour"] = "10:00";
            Server.Store.Table("employeeRequests").Add(taken);
        }
        // 10:00 is still offered because the hours were fetched before the row was added, so the
        // refusal comes from the server on posting.
        Run("select lstHours 10:00");
        string screen = Run("tap btnAppointment");
        Assert.Contains("ya está reservada", screen);
        Assert.Contains("Image imgDisplay: file cancellation.png", screen);
        // The reminder text belongs only to the success confirmation, so its absence shows the
        // refusal screen was used.
        Assert.DoesNotContain("No olvides llevar contigo", screen);
        Assert.DoesNotContain(Requests("1001"), r => (string)r["status"] == "SOLICITADA");
    }

    [Fact]
    public void J27_DisabledOptionShowsTheNotice()
    {
        // Flag cleared before OpenHr signs in, so tapping the tile leaves the user on RhMenu with
        // a notice instead of opening the page.
        Server.Store.Rows("menuOptions").Single(r => (string)r["menuGroup"] == "RH_MENU" && (string)r["menuOption"] == "FONACOT")["isEnabled"] = "0";
        Assert.Contains("PAGE RhMenu", OpenHr("btnFon"));
        Assert.Equal("ALERT Aviso: Por el momento esta opción no esta disponible [OK]", LastAlert);
    }

    [Fact]
    public void J28_MyRequestsListsNewRequestsAndSearchFiltersByType()
    {
        OpenHr("btnTrapRep");
        // Makes one document request (list index 2) and one booking, returning to the HR menu
        // after each.
        RunAll("select lstRhUserRequest 2", "tap BtnRequireToHr", "tap btnDismiss", "back",
               "tap btnFon", "select lstHours 09:30", "tap btnAppointment", "tap btnDismiss", "back");
        var mine = Requests("1001");
        // rhItemId 3 is list index 2 plus one.
        string document = (string)mine.Single(r => (int?)r["rhItemId"] == 3 && (string)r["status"] == "PETICIÓN REALIZADA")["requestID"];
        string booking = (string)mine.Single(r => (string)r["status"] == "SOLICITADA")["requestID"];

        string screen = Run("tap btnMyrequirements");
        // The regex requires id, service and status to appear in this order for each request; the
        // document's service is shown upper-cased.
        Assert.Matches($@"Label: {booking}\s+Label: Servicio: \s+Label: FONACOT\s+Label: Estatus: \s+Label: SOLICITADA", screen);
        Assert.Matches($@"Label: {document}\s+Label: Servicio: \s+Label: {Constancia.ToUpperInvariant()}\s+Label: Estatus: \s+Label: PETICIÓN REALIZADA", screen);

        // A lower-case query matches the upper-case service name.
        screen = Run("type sbSolicitud fonacot");
        Assert.Contains($"Label: {booking}", screen);
        Assert.DoesNotContain("CONSTANCIA", screen);
        // Splitting on the label and subtracting one counts its occurrences, so exactly two
        // FONACOT rows must remain after filtering.
        Assert.Equal(2, screen.Split("Label: FONACOT").Length - 1); // the new booking and the seeded refused one
    }
}
