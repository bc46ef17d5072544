// Part of the backend stand-in: news (views and likes counted from the stored actions), their
// classifications and images, and the employee's notifications.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class NewsEndpoints
{
    static readonly string[] Actions = { "VIEW", "LIKEIT", "UNLIKEIT" };

    public static void Map(WebApplication app, Store store)
    {
        // Each news with its classification, views (every VIEW stored), likes (users whose last
        // LIKEIT/UNLIKEIT is LIKEIT) and whether this employee likes it.
        app.MapGet("/api/News/GetNews", (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
            {
                var actions = store.Rows("newsActions").ToList();
                return Api.Ok(store.Rows("news").OrderByDescending(n => (int)n["newsId"]).Select(n =>
                {
                    int id = (int)n["newsId"];
                    var liked = actions.Where(a => (int)a["newsId"] == id && (string)a["action"] != "VIEW")
                        .GroupBy(a => (string)a["user"])
                        .Where(g => (string)g.OrderBy(a => (int)a["newsActionId"]).Last()["action"] == "LIKEIT")
                        .Select(g => g.Key).ToList();
                    var news = (JObject)n.DeepClone();
                    news["clasificationDesc"] = store.Rows("clasifications").FirstOrDefault(c => (int)c["clasificationId"] == (int)n["clasificationId"])?["clasificationDesc"];
                    news["numViews"] = actions.Count(a => (int)a["newsId"] == id && (string)a["action"] == "VIEW");
                    news["newsLikes"] = liked.Count;
                    news["hasLikeIt"] = liked.Contains(user) ? 1 : 0;
                    return news;
                }).ToList());
            }
        });

        app.MapGet("/api/Clasification/GetClasifications", (HttpContext ctx) =>
        {
            if (Api.User(ctx, store) == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(store.Rows("clasifications").OrderBy(c => (int)c["clasificationId"]).ToList());
        });

        app.MapPost("/api/News/SetViewCounter", async (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            int newsId = (int?)body["newsId"] ?? 0;
            string action = (string)body["action"];
            lock (store.Sync)
            {
                if (!Actions.Contains(action) || !store.Rows("news").Any(n => (int)n["newsId"] == newsId))
                    return Api.Fail("Hubo un incoveniente en el acceso a la información.");
                store.Table("newsActions").Add(new JObject
                {
                    ["newsActionId"] = store.NextId("newsActions", "newsActionId"), ["newsId"] = newsId, ["user"] = user,
                    ["action"] = action, ["createdOn"] = LoginEndpoints.Now(),
                });
                return Api.Ok("OK");
            }
        });

        app.MapGet("/api/ImageServe/GetImageNews", (HttpContext ctx) =>
        {
            lock (store.Sync)
            {
                string content = (string)store.Rows("newsImages").FirstOrDefault(i => (string)i["fileName"] == Api.Query(ctx, "fileName"))?["content"];
                return content == null ? Results.NotFound() : LoginEndpoints.Image(Convert.FromBase64String(content));
            }
        });

        // The employee's notifications, newest first, the date as the list shows it.
        app.MapGet("/api/NotificationVw/GetNotification", (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            lock (store.Sync)
                return Api.Ok(store.Rows("notifications").Where(n => (string)n["user"] == user)
                    .OrderByDescending(n => (int)n["notificationTrnId"]).Select(n => new JObject
                    {
                        ["notificationTrnId"] = n["notificationTrnId"], ["titleNotification"] = n["titleNotification"],
                        ["notificationDesc"] = n["notificationDesc"], ["notificationDate"] = Display((string)n["createdOn"]),
                        ["notificationRead"] = n["notificationRead"] == null ? null : Display((string)n["notificationRead"]),
                        ["typeOfNot"] = n["typeOfNot"], ["isReaded"] = (int?)n["isReaded"] ?? 0, ["user"] = n["user"],
                    }).ToList());
        });

        app.MapPost("/api/NotificationVw/PostNotificationRead", async (HttpContext ctx) =>
        {
            string user = Api.User(ctx, store);
            if (user == null) return Api.Unauthorized();
            var body = await Api.Body(ctx);
            int id = (int?)body["notificationTrnId"] ?? 0;
            lock (store.Sync)
            {
                var row = store.Rows("notifications").FirstOrDefault(n => (int)n["notificationTrnId"] == id && (string)n["user"] == user);
                if (row == null) return Api.Fail("Hubo un incoveniente en el acceso a la información.");
                if (((int?)row["isReaded"] ?? 0) != 1)
                {
                    row["isReaded"] = 1;
                    row["notificationRead"] = LoginEndpoints.Now();
                }
                return Api.Ok("OK");
            }
        });
    }

    static string Display(string stored) =>
        DateTime.ParseExact(stored, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
}
