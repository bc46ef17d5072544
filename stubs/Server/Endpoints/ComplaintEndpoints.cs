// Part of the backend stand-in: complaints (suggestions) about transport and the canteen. Reasons
// per complaint type (Reasons/GetReasons), posting a complaint (ServiceComplaint/PostComplaint,
// the folio is the new complaint id), the employee's complaints with their current status
// (GetAnswerComplaint) and the answers of one complaint, newest first (GetAnswerDetails).
// Seed: Seed/complaints.json (reasons, complaints, complaintAnswers).
using Newtonsoft.Json.Linq;

namespace StubServer;

public static class ComplaintEndpoints
{
    /// <summary>Status of a complaint nobody has answered yet.</summary>
    const string Unanswered = "ABIERTO";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/api/Reasons/GetReasons", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string type = Api.Query(ctx, "complaintType").Trim();
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("reasons")
                    .Where(r => string.Equals((string)r["complaintType"], type, StringComparison.OrdinalIgnoreCase) && (string)r["status"] == "A")
                    .OrderBy(r => (int)r["reasonId"])
                    .Select(r => new JObject
                    {
                        ["reasonId"] = r["reasonId"], ["reasonDescription"] = r["reasonDescription"], ["createdOn"] = r["createdOn"],
                        ["createdBy"] = r["createdBy"], ["updatedOn"] = r["updatedOn"], ["updatedBy"] = r["updatedBy"], ["status"] = r["status"]
                    })));
        });

        // The body is a ServiceComplaint: the transport page sends routeId and vehicleId, the canteen
        // page dinnerId, plantId and typeDinner; the reason decides the complaint type.
        app.MapPost("/api/ServiceComplaint/PostComplaint", async (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            var body = await Api.Body(ctx);
            string employee = Str(body, "createdBy");
            if (employee == "") employee = Api.User(ctx, store) ?? "";
            if (employee == "") return Api.Fail("Empleado no válido");
            int reasonId = (int?)body["reasonId"] ?? 0;
            lock (store.Sync)
            {
                var reason = store.Rows("reasons").FirstOrDefault(r => (int)r["reasonId"] == reasonId && (string)r["status"] == "A");
                if (reason == null) return Api.Fail("Selecciona una razón para tu sugerencia");
                int folio = store.NextId("complaints", "complaintId");
                store.Table("complaints").Add(new JObject
                {
                    ["complaintId"] = folio, ["complaintType"] = reason["complaintType"], ["reasonId"] = reasonId,
                    ["routeId"] = (long?)body["routeId"] ?? 0, ["vehicleId"] = (long?)body["vehicleId"] ?? 0,
                    ["dinnerId"] = (int?)body["dinnerId"] ?? 0, ["plantId"] = (int?)body["plantId"] ?? 0, ["typeDinner"] = body["typeDinner"],
                    ["comments"] = (string)body["comments"] ?? "", ["createdBy"] = employee, ["postedDate"] = Str(body, "postedDate"),
                    ["createdOn"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
                });
                return Api.Ok(folio);
            }
        });

        // The employee's complaints, newest first; the service itself prefixes the id to the reason.
        app.MapGet("/api/ServiceComplaint/GetAnswerComplaint", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            string user = Api.Query(ctx, "user").Trim();
            lock (store.Sync)
                return Api.Ok(new JArray(store.Rows("complaints")
                    .Where(c => (string)c["createdBy"] == user)
                    .OrderByDescending(c => (int)c["complaintId"])
                    .Select(c => new JObject
                    {
                        ["complaintId"] = ((int)c["complaintId"]).ToString(),
                        ["reasonDescription"] = (string)store.Rows("reasons").FirstOrDefault(r => (int)r["reasonId"] == (int)c["reasonId"])?["reasonDescription"],
                        ["comments"] = c["comments"],
                        ["status"] = (string)Answers(store, (int)c["complaintId"]).FirstOrDefault()?["status"] ?? Unanswered
                    })));
        });

        // The answers of one complaint, newest first (the page labels the first one as the current
        // status); an unanswered complaint gives an empty list.
        app.MapGet("/api/ServiceComplaint/GetAnswerDetails", (HttpContext ctx) =>
        {
            var denied = Api.Guard(ctx, store);
            if (denied != null) return denied;
            if (!int.TryParse(Api.Query(ctx, "complaintId"), out int id)) return Api.Fail("Comentario no válido");
            lock (store.Sync)
            {
                var complaint = store.Rows("complaints").FirstOrDefault(c => (int)c["complaintId"] == id);
                return Api.Ok(new JArray(Answers(store, id).Select(a => new JObject
                {
                    ["complaintId"] = id.ToString(), ["reasonDescription"] = a["answer"], ["comments"] = complaint?["comments"], ["status"] = a["status"]
                })));
            }
        });
    }

    static IEnumerable<JObject> Answers(Store store, int complaintId) =>
        store.Rows("complaintAnswers").Where(a => (int)a["complaintId"] == complaintId)
            .OrderByDescending(a => (DateTime)a["answeredOn"]).ThenByDescending(a => (int)a["answerId"]);

    /// <summary>401 when the request carries an authorization header whose token was not issued; else null.</summary>
    static string Str(JToken body, string field) => ((string)body[field] ?? "").Trim();
}
