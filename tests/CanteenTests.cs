using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace WellaTor.Tests;

public class CanteenTests : JobTest
{
    /// <summary>
    /// Labels are in Monday-first order, while DayOfWeek counts from Sunday as 0, so index (day +
    /// 6) % 7 picks a label: Sunday 0 gives 6 (lblSunday) and Thursday 4 gives 3 (lblThursday).
    /// </summary>
    static readonly string[] DayLabels = { "lblMonday", "lblTuesday", "lblWednesday", "lblThursday", "lblFriday", "lblSaturday", "lblSunday" };

    /// <summary>
    /// Dish descriptions the weekly menu page should list for a DayOfWeek number, in menuId order.
    /// J16 uses the first entry as a dish that must vanish on another day.
    /// </summary>
    List<string> DailyMenu(int dayNo) => Server.Store.Rows("dailyMenus").Where(m => (int)m["dayNo"] == dayNo)
        .OrderBy(m => (int)m["menuId"]).Select(m => (string)m["dinnerDescription"]).ToList();

    /// <summary>Today's first COMIDA dish of the DalberoEats week menu.</summary>
    JObject TodaysDish()
    {
        // Takes today's COMIDA row with the lowest weeklyMenuId and resolves its dish. First
        // throws if the seed has no such row or dish, which fails the test before any command
        // runs.
        var row = Server.Store.Rows("weeklyMenu").Where(w => (int)w["dayNo"] == (int)DateTime.Today.DayOfWeek && (string)w["comida"] == "COMIDA")
            .OrderBy(w => (int)w["weeklyMenuId"]).First();
        return Server.Store.Rows("dishes").First(d => (int)d["dishId"] == (int)row["dishId"]);
    }

    /// <summary>
    /// Returns the first line of the screen text that contains the control name, so flags such as
    /// (disabled) can be checked on that control. It throws when the name is not on screen.
    /// </summary>
    static string Line(string screen, string name) => screen.Split('\n').First(l => l.Contains(name));

    /// <summary>DalberoEats at the given hour, with COMIDA chosen and the page opened again (today's dish preselected).</summary>
    string OpenEatsOnComida(int hour)
    {
        // ZoneAtHour picks a zone where the phone's clock now reads this hour, which decides
        // whether the ordering window is open.
        Login(timeZone: ZoneAtHour(hour));
        Run("go dalberoeats");
        Run("select CvMenu Comida");
        Run("back");
        return Run("go dalberoeats");
    }

    string Order()
    {
        // Hour 9 falls inside the 08:00 to 11:00 ordering window, so the cart button is enabled.
        OpenEatsOnComida(9);
        Run("tap BtnBuyCar");
        Run("select pckDinners Comedor Planta 2");
        Run("select pckHorary 13:30 - 14:00");
        // The confirmation text is captured before it is dismissed, because callers read the order
        // number and the deduction amount from it.
        string screen = Run("tap btnOrder");
        Run("tap btnDismiss");
        return screen;
    }

    [Fact]
    public void J16_WeeklyMenuShowsTodayThenTappedDay()
    {
        Login();
        string screen = Run("tap btnDinner");
        // Adding 3 modulo 7 always gives a different day. For example, today Friday (5) makes
        // other Monday (1), whose label is DayLabels[(1 + 6) % 7], lblMonday.
        int today = (int)DateTime.Today.DayOfWeek, other = (today + 3) % 7;
        Assert.All(DailyMenu(today), dish => Assert.Contains(dish, screen));

        string label = DayLabels[(other + 6) % 7];
        screen = Run("tap " + label);
        Assert.All(DailyMenu(other), dish => Assert.Contains(dish, screen));
        // Assumes the seed gives today's first dish no place on the other day's menu, so its
        // absence shows the list was replaced.
        Assert.DoesNotContain(DailyMenu(today)[0], screen);
        // The colour is read on the UI thread through Phone.OnUi. The tapped day label must turn
        // hot pink.
        Assert.Equal(Color.HotPink, Phone.OnUi(() => Phone.CurrentPage.FindByName<Label>(label).TextColor));
    }

    [Fact]
    public void J17_OrderTodaysDishThenSecondOrderRefused()
    {
        var dish = TodaysDish();
        string screen = Order();

        // The newest order row. The tuple checks employee, dish, delivery place and time slot in
        // one assert, with sendToID 2 expected for the Comedor Planta 2 choice.
        var order = Server.Store.Rows("dinnerOrders").Last();
        Assert.Equal(("1001", (int)dish["dishId"], 2, "13:30 - 14:00"),
            ((string)order["employeeID"], (int)order["dishID"], (int)order["sendToID"], (string)order["horario"]));
        Assert.Contains("Orden creada", screen);
        Assert.Contains($"orden #{order["dinnerHdrID"]}.", screen);
        // The deduction is the dish's exceededPrice in en-US currency format, so 45.5 would read
        // $45.50.
        Assert.Contains(((decimal)dish["exceededPrice"]).ToString("C", CultureInfo.GetCultureInfo("en-US")) + " sera descontada", screen);

        Run("back");
        Run("go dalberoeats");
        // A second attempt at the cart on the same day is refused with an alert, and the store
        // still holds a single order for 1001.
        Run("tap BtnBuyCar");
        Assert.Contains("Tu checada ha sido consumida, no puedes ordenar", LastAlert);
        Assert.Single(Server.Store.Rows("dinnerOrders"), o => (string)o["employeeID"] == "1001");
    }

    [Theory]
    [InlineData(7)]
    [InlineData(11)]
    public void J17_OutsideOrderingHoursCartStaysDisabled(int hour)
    {
        // Hours 7 and 11 are both outside the window, so an hour of 11 already counts as closed.
        // The alert appears and the menu list still marks a dish as selected, but the cart button
        // is disabled.
        string screen = OpenEatsOnComida(hour);
        Assert.Contains("El horario de pedidos es de 08:00 am a 11:00 am", LastAlert);
        Assert.Contains("(selected)", screen.Substring(screen.IndexOf("ListView LstMenu")));
        Assert.Contains("(disabled)", Line(screen, "BtnBuyCar"));
    }

    [Fact]
    public void J18_DeductionsByWeekThenEatsChargesIncludeTheOrder()
    {
        var dish = TodaysDish();
        Order();
        string price = ((decimal)dish["exceededPrice"]).ToString("C", CultureInfo.GetCultureInfo("en-US"));
        // Monday of the current week is (DayOfWeek + 6) % 7 days back, so Wednesday (3) goes back
        // 2 days and Sunday (0) goes back 6.
        var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

        string screen = Run("go deducciones");
        // The deductions page heads the week from that Monday to the Sunday six days later.
        Assert.Contains($"[Del {monday:yyyy-MM-dd} al {monday.AddDays(6):yyyy-MM-dd}]", screen);
        Assert.Contains("PAGE PayCheckCharges", Run("select LstCharges CAJA DE AHORRO"));

        // The eats charge is picked by its label together with the amount, which matches only once
        // Order has added today's dish. Its detail page must list the dish, the price and today's
        // date.
        screen = Run($"select LstCharges DALBERO EATS {price}");
        Assert.Contains("PAGE PayCheckFood", screen);
        Assert.Contains((string)dish["dishName"], screen);
        Assert.Contains(price, screen);
        Assert.Contains(DateTime.Today.ToString("yyyy-MM-dd"), screen);

        screen = Run("back");
        // After coming back, the week heading must appear exactly once, so returning to the page
        // does not add the week a second time.
        Assert.Single(Regex.Matches(screen, $@"\[Del {monday:yyyy-MM-dd} "));
    }

    [Fact]
    public void J19_PendingOrderRatedForFoodAndServiceThenNoLongerOpens()
    {
        // Employee 1002 has a pending order in the seed, so login lands on the rating page instead
        // of the menu.
        string screen = Login("1002", "Secreto456");
        Assert.Contains("PAGE FxEatsRate", screen);
        Assert.Contains("Pollo en mole", screen);

        // Gives two stars for the food and types a comment on the comentaries panel. The first
        // BtnFeedBack moves on to the service question, and the second, with the service rating
        // untouched, returns to the menu.
        Run("select RattingCustomBar 2");
        Run("tap BtnComentaries");
        Run("type EdComentaries Llegó frío");
        Run("tap BtnSave");
        Assert.Contains("¿Como estuvo el servicio?", Run("tap BtnFeedBack"));
        Assert.Contains("PAGE MenuOptions", Run("tap BtnFeedBack"));

        var ratings = Server.Store.Rows("ratings").ToList();
        // Expected rows, in order: FOOD rated 2 and SERVICE left at 5, both for reqHdrId 1.
        Assert.Equal(new[] { "FOOD 2 1", "SERVICE 5 1" }, ratings.Select(r => $"{r["serviceType"]} {r["rating"]} {r["reqHdrId"]}"));
        Assert.Equal("Llegó frío", (string)ratings[0]["comment"]);

        // Starting again after disposing the phone reuses the same preferences file, so it is the
        // same registered device. The rated order must no longer open the rating page.
        Phone.Dispose();
        screen = Login("1002", "Secreto456");
        Assert.Contains("PAGE MenuOptions", screen);
        Assert.DoesNotContain("FxEatsRate", screen);
    }

    [Fact]
    public void RattingBar_ThirdStarSetsThreeAndRunsCommandWithThree()
    {
        Login("1002", "Secreto456");
        // Three stars show the follow-up question and its Sabor option, and four stars hide them
        // again.
        string screen = Run("select RattingCustomBar 3");
        Assert.Contains("RattingCustomBar: 3/5", screen);
        Assert.Contains("¿Que estuvo tu mal?", screen);
        Assert.Contains("Sabor", screen);

        screen = Run("select RattingCustomBar 4");
        Assert.Contains("RattingCustomBar: 4/5", screen);
        Assert.DoesNotContain("Sabor", screen);
    }
}
