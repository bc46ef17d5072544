/*
 * Drives the profile, kiosk, news and notification screens, checking rendered text against seeded
 * store rows and against the actions the server recorded. Row cuts one list row out of the screen
 * text by its indentation. Notification fetches one stored notification by id. UnreadMarks reads
 * the showBall flags directly from the live ListView on the UI thread. Several tests change store
 * rows between commands so the server refuses a request, then check that an alert appears and the
 * screen keeps its state.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using WellaTor.Models;
using Xamarin.Forms;
using Xunit;

namespace WellaTor.Tests;

public class NewsTests : JobTest
{
    /// <summary>The text lines of row INDEX of the list named LIST on the screen.</summary>
    static string Row(string screen, string list, int index)
    {
        // Starting at the list's own header keeps rows of lists drawn earlier on the screen from
        // matching; if the header is absent IndexOf gives -1 and Substring throws.
        string rest = screen.Substring(screen.IndexOf($"View {list}:"));
        // A row header is a line indented two spaces starting with "#index"; the group collects
        // the lines indented four spaces below it. When no such row exists the match fails and
        // Value is "", which is how a test checks that a row is absent.
        return Regex.Match(rest, $@"\n  #{index}[^\n]*\n((?:    [^\n]*\n)*)").Groups[1].Value;
    }

    /// <summary>
    /// Single throws if the id is missing or duplicated.
    /// </summary>
    JObject Notification(int id) => Server.Store.Rows("notifications").Single(n => (int)n["notificationTrnId"] == id);

    bool[] UnreadMarks()
    {
        // The page is read once and the ListView is looked up on that page inside OnUi.
        var page = Phone.CurrentPage;
        // Each item's showBall flag gives one bool per row, in list order, for comparison with
        // isReaded.
        return Phone.OnUi(() => page.FindByName<ListView>("lstNotifications").ItemsSource
            .Cast<NotificationVw>().Select(n => n.showBall).ToArray());
    }

    [Fact]
    public void J9_MyInfoListsTheEmployeesRecordAndPicture()
    {
        Login();
        string screen = Run("tap btnMyInfo");
        var emp = Server.Store.Employee("1001");
        Assert.Contains("PAGE MyInfo", screen);
        // Each value must be followed by a newline, so it has to match a whole label.
        foreach (string value in new[] { $"{emp["name"]} {emp["lastName"]}", (string)emp["responsable"], (string)emp["areaName"],
                     (string)emp["bussinessUnitMan"], (string)emp["points"], (string)emp["vacationDays"],
                     (string)emp["vacationPlanned"], (string)emp["vacationNoDisponible"], (string)emp["workArea"] })
            Assert.Contains($"Label: {value}\n", screen);
        // The token issued to 1001 at login must appear in the picture URL; Single fails if the
        // employee holds zero or several tokens.
        string token = Server.Store.Tokens.Single(t => t.Value == "1001").Key;
        Assert.Contains($"GetPictureEmployee?height=400&width=400&employee=1001&token={token}\n", screen);
    }

    [Theory]
    [InlineData("1")]
    [InlineData("0")]
    public void J10_DalberoLifeOpensTheKioskOnlyForPlayers(string isPlayer)
    {
        // Set before login, so the session the app builds carries this flag.
        Server.Store.Employee("1001")["isPlayer"] = isPlayer;
        Login();
        // Alerts counted before the tap so Skip below keeps only the alerts the tap raised.
        int alerts = Phone.Alerts.Count;
        string screen = Run("tap btnLife");
        // Checks for a navigation row with module TRIBU, which must exist only when the page
        // opened.
        bool visited = Server.Store.Rows("navigation").Any(r => (string)r["module"] == "TRIBU");
        if (isPlayer == "1")
        {
            Assert.Contains("PAGE Tribu", screen);
            Assert.Contains("WebView webView: https://kiosk.example/getinfokiosko?username=1001\n", screen);
            Assert.True(visited);
        }
        else
        {
            Assert.Contains("PAGE MenuOptions", screen);
            // Single means the tap raised exactly one alert.
            Assert.Equal("ALERT Dalbero Life: Muy pronto, esperalo. [OK]", Phone.Alerts.Skip(alerts).Single());
            Assert.False(visited);
        }
    }

    [Fact]
    public void J11_NewsFilterViewAndLikeSeenOnReload()
    {
        Login();
        string list = Run("tap BtnNews");
        Assert.Contains("Label: CAPACITACIÓN", Row(list, "CvClasification", 4));
        // The screen must show the subtitle of five news rows.
        Assert.Equal(5, Server.Store.Rows("news").Count(n => list.Contains((string)n["subtitle"])));

        string health = Run("select CvClasification SALUD");
        Assert.Contains("Chequeos gratuitos", Row(health, "CvNews", 0));
        Assert.Contains("Vacúnate", Row(health, "CvNews", 1));
        // An empty result means the filtered list has only two rows.
        Assert.Equal("", Row(health, "CvNews", 2));
        Assert.Contains("Se buscan técnicos", Run("select CvClasification TODOS"));

        // Row 1 is news 4 (newest first): no likes, one view.
        Assert.EndsWith("Label: 0\n    Label: \uf06e\n    Label: 1\n", Row(list, "CvNews", 1));
        // Opening the article is recorded on the server as a VIEW.
        string article = Run("select CvNews 1");
        Assert.Contains("Label LblTitle: Curso de seguridad industrial", article);
        Assert.Contains("ImageButton BtnLikeIt", article);
        Assert.Contains("ImageButton BtnLikeUnlike", Run("tap BtnLikeIt"));
        // Left as a deferred query, so it is evaluated again at each Select and sees actions
        // stored later.
        var mine = Server.Store.Rows("newsActions").Where(a => (string)a["user"] == "1001" && (int)a["newsId"] == 4);
        Assert.Equal(new[] { "VIEW", "LIKEIT" }, mine.Select(a => (string)a["action"]));
        // Going back reloads the list: one like and two views, since opening the article counted
        // as a view.
        Assert.EndsWith("Label: 1\n    Label: \uf06e\n    Label: 2\n", Row(Run("back"), "CvNews", 1));

        Assert.Contains("ImageButton BtnLikeUnlike", Run("select CvNews 1"));
        Assert.Contains("ImageButton BtnLikeIt", Run("tap BtnLikeUnlike"));
        Assert.Equal(new[] { "VIEW", "LIKEIT", "VIEW", "UNLIKEIT" }, mine.Select(a => (string)a["action"]));
        // After the unlike, likes drop back to 0 and views reach 3 after the second opening.
        Assert.EndsWith("Label: 0\n    Label: \uf06e\n    Label: 3\n", Row(Run("back"), "CvNews", 1));
    }

    [Fact]
    public void NewsArticle_ServerRefusalAlertsAndKeepsTheHeart()
    {
        Login();
        Run("tap BtnNews");
        // Removed after the list loaded, so the list still shows the item but fetching its detail
        // fails.
        Server.Store.Table("news").Single(n => (int)n["newsId"] == 4).Remove();
        string article = Run("select CvNews 1");
        Assert.Equal("ALERT Aviso: Se produjo un error al cargar los datos [OK]", LastAlert);
        // The title still shows after the failed load.
        Assert.Contains("Label LblTitle: Curso de seguridad industrial", article);
        string screen = Run("tap BtnLikeIt");
        Assert.Equal("ALERT Error: Hubo un incoveniente en el acceso a la información. [OK]", LastAlert);
        // The failed like keeps the unliked heart.
        Assert.Contains("ImageButton BtnLikeIt", screen);
        // Neither the failed load nor the failed like stored an action.
        Assert.DoesNotContain(Server.Store.Rows("newsActions"), a => (string)a["user"] == "1001" && (int)a["newsId"] == 4);
    }

    [Fact]
    public void J12_NotificationsNewestFirstSelectMarksReadAndOpensDetail()
    {
        Login();
        string list = Run("flyout Notificaciones");
        Assert.Contains("PAGE NotificationsMain", list);
        // Ordered by id descending to give the order the list is expected to use.
        var mine = Server.Store.Rows("notifications").Where(n => (string)n["user"] == "1001").OrderByDescending(n => (int)n["notificationTrnId"]).ToList();
        for (int i = 0; i < mine.Count; i++)
            Assert.Contains(((string)mine[i]["notificationDesc"]).Substring(0, 40), Row(list, "lstNotifications", i));
        // The unread mark must be set exactly for rows with isReaded 0, in the same order.
        Assert.Equal(mine.Select(n => (int)n["isReaded"] == 0), UnreadMarks());

        // Row 2 is notification 3, unread.
        string detail = Run("select lstNotifications 2");
        Assert.Contains("PAGE NotificationDet (modal)", detail);
        Assert.Contains("Label LblTitle: Cambio de ruta\n", detail);
        Assert.Contains($"Label LblDesc: {Notification(3)["notificationDesc"]}\n", detail);
        // Selecting the row marks it read on the server and fills its read time.
        Assert.Equal(1, (int)Notification(3)["isReaded"]);
        Assert.NotNull((string)Notification(3)["notificationRead"]);

        Assert.Contains("PAGE NotificationsMain", Run("tap Regresar"));
        // After returning, the reloaded list no longer marks that row unread.
        Assert.False(UnreadMarks()[2]);
    }

    [Theory]
    [InlineData(100, false)]
    [InlineData(101, true)]
    public void Notifications_DescriptionOver100CharactersShows97AndEllipsis(int length, bool cut)
    {
        // Letters a to z repeat to the requested length; for 101 characters the list shows the
        // first 97 plus "...", 100 in all, while 100 characters show unchanged.
        string text = string.Concat(Enumerable.Range(0, length).Select(i => (char)('a' + i % 26)));
        // Added before login so the list fetched after sign-in includes it; the test expects it at
        // row 0.
        Server.Store.Table("notifications").Add(new JObject
        {
            ["notificationTrnId"] = 99, ["user"] = "1001", ["typeOfNot"] = "PUSH", ["isReaded"] = 0,
            ["createdOn"] = "2025-02-01 10:00:00", ["titleNotification"] = "Aviso", ["notificationDesc"] = text,
        });
        Login();
        string row = Row(Run("flyout Notificaciones"), "lstNotifications", 0);
        Assert.Contains($"Label: {(cut ? text.Substring(0, 97) + "..." : text)}\n", row);
    }

    [Fact]
    public void Notifications_ReadRefusedAlertsAndStaysUnread()
    {
        Login();
        Run("flyout Notificaciones");
        // Moving the notification to another employee makes the server refuse the read for 1001.
        Notification(3)["user"] = "1002";
        string screen = Run("select lstNotifications 2");
        Assert.Equal("ALERT Error: Hubo un incoveniente en el acceso a la información. [OK]", LastAlert);
        Assert.Contains("PAGE NotificationsMain", screen);
        // The refused read leaves the row's unread mark set.
        Assert.True(UnreadMarks()[2]);
    }
}
