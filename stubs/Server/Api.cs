// Stand-in for the document-management server ("raldeLio") the app talks to, which can't be had.
// This file: the data model of data.json and the endpoints the app calls (paths, query parameters and JSON field
// names as the app's controllers use them; JSON bodies, errors as application/problem+json).
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DmsServer;

public class Data
{
    public string? _comment { get; set; }
    public ServerInfo server { get; set; } = new();
    public int first_case_number { get; set; } = 1;
    public List<User> users { get; set; } = new();
    public Dictionary<string, string?> settings { get; set; } = new();
    public Dictionary<string, string?> app_settings { get; set; } = new();
    public List<CardFile> card_files { get; set; } = new();
    public List<Card> cards { get; set; } = new();
    public List<Document> documents { get; set; } = new();
    public List<Hyperlink> hyperlinks { get; set; } = new();
    public List<QuestionList> question_lists { get; set; } = new();
    public List<Comment> comments { get; set; } = new();
    public List<JsonObject> mobile_forms { get; set; } = new();
}
public class ServerInfo { public string name { get; set; } = "raldeLio"; public string version { get; set; } = "5.8.0.0"; }
public class User { public string user_id { get; set; } = ""; public string username { get; set; } = ""; public string password { get; set; } = ""; public string name { get; set; } = ""; public string language { get; set; } = "en"; public string? two_factor_code { get; set; } }
public class CardFile
{
    public int card_file_id { get; set; }
    public string singular_name { get; set; } = "";
    public string plural_name { get; set; } = "";
    public bool qr_code_enabled { get; set; }
    public bool nfc_code_enabled { get; set; }
    public bool gps_location_enabled { get; set; }
    public bool bluetooth_low_energy_beacon_code_enabled { get; set; }
    public List<string> managers { get; set; } = new();
    public List<FileField> fields { get; set; } = new();
}
public class FileField { public int field_id { get; set; } public int field_type { get; set; } public string name { get; set; } = ""; }
public class Card
{
    public int card_id { get; set; }
    public int card_file_id { get; set; }
    public string display_name { get; set; } = "";
    public string? qr_code { get; set; }
    public string? nfc_code { get; set; }
    public string? bluetooth_low_energy_beacon { get; set; }
    public decimal? gps_location_latitude { get; set; }
    public decimal? gps_location_longitude { get; set; }
    public string? image_base64 { get; set; }
    public string? last_modified_datetime { get; set; }
    public List<CardField> fields { get; set; } = new();
}
public class CardField { public int field_id { get; set; } public List<CardValue> values { get; set; } = new(); public List<Attachment>? attachments { get; set; } }
public class CardValue { public string? id { get; set; } public JsonNode? value { get; set; } public string? description { get; set; } }
public class Attachment { public Guid attachment_id { get; set; } public string name { get; set; } = ""; public string mimetype { get; set; } = ""; public string base64 { get; set; } = ""; }
public class Document
{
    public Guid document_id { get; set; }
    public string type { get; set; } = "document";
    public int document_type_id { get; set; }
    public int version { get; set; } = 1;
    public string title { get; set; } = "";
    public string? summary { get; set; }
    public bool can_download_content { get; set; }
    public bool can_download_binary { get; set; }
    public string? download_binary_extension { get; set; }
    public List<int> card_ids { get; set; } = new();
    public List<string>? only_users { get; set; }
    public string? last_modified_datetime { get; set; }
    public string? stylesheet { get; set; }
    public List<Paragraph>? paragraphs { get; set; }
    public string? viewer_script { get; set; }
    public string? content { get; set; }
    public string? binary_base64 { get; set; }
    public List<Media>? media_items { get; set; }
}
public class Paragraph { public int paragraph_id { get; set; } public string title { get; set; } = ""; public string content { get; set; } = ""; }
public class Media { public Guid document_media_item_id { get; set; } public int media_item_type { get; set; } public string file_name { get; set; } = ""; public string mimetype { get; set; } = ""; public string base64 { get; set; } = ""; }
public class Hyperlink { public Guid hyperlink_id { get; set; } public string target_type { get; set; } = ""; public string? target_url { get; set; } public string? target_id { get; set; } public string? target_extra_id { get; set; } public string? target_bookmark_id { get; set; } public int target_paragraph_id { get; set; } }
public class QuestionList { public int question_list_template_id { get; set; } public string name { get; set; } = ""; public string fill_out_url { get; set; } = ""; public List<int> card_file_ids { get; set; } = new(); public bool uses_corrective_actions { get; set; } }
public class Comment { public int comment_id { get; set; } public Guid document_id { get; set; } public string username { get; set; } = ""; public string comment_type { get; set; } = "personal"; public string created_datetime { get; set; } = ""; public string text { get; set; } = ""; }

public sealed partial class Store
{
    public readonly List<JsonObject> Cases = new();
    public readonly List<JsonObject> Feedback = new();
    public readonly Dictionary<Guid, (int cardFileID, List<(int fieldID, string[] values)> rules)> Filters = new();
}

public record Message(string code, string message, string identifier);

static class Api
{
    public static void Map(WebApplication app, Store store)
    {
        var d = store.Data;
        IResult Problem(int status, string title, string? detail = null) => Results.Problem(title: title, detail: detail, statusCode: status);
        IResult JsonOrNull(object? value) => value == null ? Results.Content("null", "application/json") : Results.Json(value);
        User Me(HttpContext c) => (User)c.Items["user"]!;
        bool Flag(HttpContext c, string name) => bool.TryParse(c.Request.Query[name], out var b) && b;
        int Int(HttpContext c, string name, int fallback) => int.TryParse(c.Request.Query[name], out var i) ? i : fallback;
        object Envelope<T>(IEnumerable<T> all, int offset, int limit)
        {
            var list = all.ToList();
            var page = list.Skip(offset).Take(limit).ToList();
            return new { data = page, pagination = new { limit, offset, returned = page.Count, total = list.Count } };
        }
        int Permission(CardFile f, User u) => f.managers.Contains(u.username, StringComparer.OrdinalIgnoreCase) ? 2 : 1;
        object FileOut(CardFile f, User u) => new
        {
            f.card_file_id, permission_type = Permission(f, u), f.fields, f.singular_name, f.plural_name,
            f.bluetooth_low_energy_beacon_code_enabled, f.gps_location_enabled, f.nfc_code_enabled, f.qr_code_enabled
        };
        // A card as the app reads it: field names from its card file, card references named after the card they point
        // to, the image and the attachments' contents only when asked for.
        object CardOut(Card c, bool image, bool attachments)
        {
            var file = d.card_files.First(f => f.card_file_id == c.card_file_id);
            return new
            {
                c.card_id, c.card_file_id, c.display_name, has_image = c.image_base64 != null,
                fields = c.fields.Select(f =>
                {
                    var def = file.fields.FirstOrDefault(x => x.field_id == f.field_id);
                    return new
                    {
                        f.field_id, name = def?.name ?? "",
                        values = f.values.Select(v => new
                        {
                            v.id, description = v.description,
                            value = v.value?.DeepClone() ?? (def?.field_type == 12 && int.TryParse(v.id, out var id)
                                ? JsonValue.Create(d.cards.FirstOrDefault(x => x.card_id == id)?.display_name) : null)
                        }),
                        attachments = attachments ? f.attachments : null
                    };
                }),
                c.last_modified_datetime, c.nfc_code, c.qr_code, image_base64 = image ? c.image_base64 : null,
                c.bluetooth_low_energy_beacon, c.gps_location_longitude, c.gps_location_latitude
            };
        }
        IResult Cards(HttpContext ctx, IEnumerable<Card> cards) =>
            Results.Json(cards.Select(c => CardOut(c, Flag(ctx, "include_images"), Flag(ctx, "include_attachments"))).ToArray());
        // The values of a card's field as text; 108 is the card's id (the filter rules of the app use it).
        IEnumerable<string> Values(Card c, int fieldID) => fieldID == 108 ? new[] { c.card_id.ToString() } :
            c.fields.Where(f => f.field_id == fieldID).SelectMany(f => f.values)
                .SelectMany(v => new[] { v.value is JsonValue j && j.TryGetValue<string>(out var s) ? s : v.value?.ToJsonString(), v.description })
                .OfType<string>();
        double Meters(double lat1, double lon1, double lat2, double lon2)
        {
            double rad(double x) => x * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
        Document? Doc(string id) => Guid.TryParse(id, out var g) ? d.documents.FirstOrDefault(x => x.document_id == g) : null;
        bool MayRead(Document doc, User u) => doc.only_users == null || doc.only_users.Contains(u.username, StringComparer.OrdinalIgnoreCase);
        // D1-D4 share these answers: 400 for an id that is no GUID, 404 unknown, 403 not for this user.
        IResult? DocProblem(string id, Document? doc, User u) =>
            !Guid.TryParse(id, out _) ? Problem(400, "invalid_document_id") : doc == null ? Problem(404, "document_not_found") :
            !MayRead(doc, u) ? Problem(403, "forbidden") : null;
        IResult WithDoc(HttpContext ctx, string id, Func<Document, IResult> answer)
        {
            var doc = Doc(id);
            return DocProblem(id, doc, Me(ctx)) ?? answer(doc!);
        }
        string Absolute(HttpContext ctx, string url) => url.StartsWith("/") ? $"{ctx.Request.Scheme}://{ctx.Request.Host}{url}" : url;

        // ---- Sign-in (A2, A5, A6 check their own callers; everything else under /api needs a user).
        app.MapGet("/api/bearer_tokens/saml2/data", () => JsonOrNull(null)); // sign-in through SAML is an outside service: no SAML data
        app.MapPost("/api/bearer_tokens/saml2twostep", () => Problem(404, "saml_session_not_found", "This server has no SAML sign-in."));
        app.MapPost("/api/bearer_tokens", (HttpContext ctx) =>
        {
            var (user, problem) = store.Authenticate(ctx);
            if (user == null)
                return Problem(401, problem!);
            ctx.Items["user"] = user;
            store.Log("token", user.username, new { issued_for = user.username });
            return Results.Json(store.IssueToken(user));
        });
        app.MapGet("/_stub/log", (string? kind) => Results.Json(store.Entries(kind)));

        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
        {
            var (user, problem) = store.Authenticate(context.HttpContext);
            if (user == null)
                return Problem(401, problem!);
            context.HttpContext.Items["user"] = user;
            return await next(context);
        });

        // ---- A1/A3/A4, A7
        api.MapGet("/versions/raldelio", () => Results.Json(new { d.server.name, d.server.version }));
        api.MapPost("/apps/{appID}/logoff", (HttpContext ctx, string appID) =>
        {
            store.Log("logoff", Me(ctx).username, new { app_id = appID });
            return Results.NoContent();
        });

        // ---- S1-S4: settings are JSON strings (null when not set); unknown ones are 404.
        IResult Setting(Dictionary<string, string?> from, string name) =>
            from.TryGetValue(name, out var value) ? JsonOrNull(value) : Problem(404, "setting_not_found", name);
        api.MapGet("/settings/{name}", (string name) => Setting(d.settings, name));
        api.MapGet("/apps/settings/{name}", (string name) => Setting(d.app_settings, name));
        api.MapGet("/apps/{appID:guid}/settings/{name}", (Guid appID, string name) => Setting(d.app_settings, name));
        api.MapPost("/apps/{appID}/feedback", async (HttpContext ctx, string appID) =>
        {
            var body = await ctx.Request.ReadFromJsonAsync<JsonObject>();
            var type = (int?)body?["type"];
            var text = (string?)body?["text"];
            if (type is not (>= 1 and <= 4) || string.IsNullOrWhiteSpace(text))
                return Problem(400, "invalid_feedback", "type 1-4 and a text are required");
            d.app_settings.TryGetValue("feedbackaddress", out var address);
            if (string.IsNullOrWhiteSpace(address))
                return Problem(400, "no_feedback_address");
            int number;
            lock (store.Lock)
            {
                number = store.Feedback.Count + 1;
                store.Feedback.Add(new JsonObject { ["feedback_id"] = number, ["user"] = Me(ctx).username, ["type"] = type, ["text"] = text });
            }
            store.Log("feedback", Me(ctx).username, new { feedback_id = number, type = new[] { "question", "problem", "suggestion", "comment" }[type.Value - 1], text, sent_to = address, app_id = appID });
            return Results.Json(new { feedback_id = number });
        });

        // ---- C1-C3: card files
        api.MapGet("/card_files/location_and_scan_field_info", () => Results.Json(new
        {
            gps_locations_in_use = d.card_files.Any(f => f.gps_location_enabled),
            bluetooth_low_energy_beacon_codes_in_use = d.card_files.Any(f => f.bluetooth_low_energy_beacon_code_enabled),
            qr_codes_in_use = d.card_files.Any(f => f.qr_code_enabled),
            nfc_codes_in_use = d.card_files.Any(f => f.nfc_code_enabled)
        }));
        api.MapGet("/card_files", (HttpContext ctx) => Results.Json(d.card_files.Select(f => FileOut(f, Me(ctx))).ToArray()));
        api.MapGet("/card_files/{id:int}", (HttpContext ctx, int id) =>
            d.card_files.FirstOrDefault(f => f.card_file_id == id) is { } f ? Results.Json(FileOut(f, Me(ctx))) : Problem(404, "card_file_not_found"));

        // ---- C5, C7-C11: cards
        api.MapGet("/card_files/cards/{id:int}", (HttpContext ctx, int id) =>
            d.cards.FirstOrDefault(c => c.card_id == id) is { } c
                ? Results.Json(CardOut(c, Flag(ctx, "include_image"), Flag(ctx, "include_attachments"))) : Problem(404, "card_not_found"));
        api.MapGet("/card_files/cards/by_qrcode/{*code}", (HttpContext ctx) =>
        {
            // The app sends WebUtility.UrlEncode(code) in the path: decoded here from the raw target, once.
            var raw = ctx.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpRequestFeature>()!.RawTarget;
            raw = raw[(raw.IndexOf("/by_qrcode/", StringComparison.Ordinal) + "/by_qrcode/".Length)..].Split('?')[0].TrimEnd('/');
            var code = WebUtility.UrlDecode(raw);
            return d.cards.FirstOrDefault(c => c.qr_code == code && d.card_files.Any(f => f.card_file_id == c.card_file_id && f.qr_code_enabled)) is { } c
                ? Results.Json(CardOut(c, Flag(ctx, "include_image"), Flag(ctx, "include_attachments"))) : Problem(404, "card_not_found", code);
        });
        api.MapGet("/card_files/cards/by_btle", (HttpContext ctx, string? btle_codes) =>
        {
            string[] codes;
            try { codes = JsonNode.Parse(btle_codes ?? "[]")!.AsArray().Select(n => n!.ToString()).ToArray(); }
            catch (Exception e) when (e is JsonException or InvalidOperationException) { codes = (btle_codes ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries); }
            return Cards(ctx, d.cards.Where(c => c.bluetooth_low_energy_beacon != null && codes.Contains(c.bluetooth_low_energy_beacon)
                && d.card_files.Any(f => f.card_file_id == c.card_file_id && f.bluetooth_low_energy_beacon_code_enabled)));
        });
        api.MapGet("/card_files/cards/by_gps", (HttpContext ctx) =>
        {
            if (!double.TryParse(ctx.Request.Query["latitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(ctx.Request.Query["longitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)
                || !double.TryParse(ctx.Request.Query["max_distance"], NumberStyles.Float, CultureInfo.InvariantCulture, out var max))
                return Problem(400, "invalid_position", "latitude, longitude and max_distance are required");
            return Cards(ctx, d.cards.Where(c => c.gps_location_latitude != null && c.gps_location_longitude != null)
                .Select(c => (card: c, meters: Meters(lat, lon, (double)c.gps_location_latitude!, (double)c.gps_location_longitude!)))
                .Where(x => x.meters <= max).OrderBy(x => x.meters).Select(x => x.card));
        });
        // C10 (search: ?<field_id>=<text>&sort_field_id=..., an array) and C6 (?offset&limit: an envelope).
        // ---- C4: each card's id and last change ("yyyyMMddHHmmss", as the app reads it)
        api.MapGet("/card_files/{id:int}/cards/synchronization_info", (int id) => !d.card_files.Any(f => f.card_file_id == id)
            ? Problem(404, "card_file_not_found") : Results.Json(d.cards.Where(c => c.card_file_id == id).Select(c => new { c.card_id, c.last_modified_datetime })));
        api.MapGet("/card_files/{id:int}/cards", (HttpContext ctx, int id) =>
        {
            if (!d.card_files.Any(f => f.card_file_id == id))
                return Problem(404, "card_file_not_found");
            var found = d.cards.Where(c => c.card_file_id == id);
            foreach (var (key, value) in ctx.Request.Query)
                if (int.TryParse(key, out var fieldID))
                    found = found.Where(c => Values(c, fieldID).Any(v => v.Contains(value.ToString(), StringComparison.OrdinalIgnoreCase)));
            var sort = Int(ctx, "sort_field_id", 0);
            found = found.OrderBy(c => sort == 0 ? c.card_id.ToString("D9") : Values(c, sort).FirstOrDefault() ?? "", StringComparer.OrdinalIgnoreCase);
            var images = Flag(ctx, "include_images");
            var attachments = Flag(ctx, "include_attachments");
            if (ctx.Request.Query.ContainsKey("offset") || ctx.Request.Query.ContainsKey("limit"))
                return Results.Json(Envelope(found.Select(c => CardOut(c, images, attachments)), Int(ctx, "offset", 0), Int(ctx, "limit", 100)));
            return Cards(ctx, found);
        });
        api.MapMethods("/card_files/cards/{id:int}", new[] { "PATCH" }, async (HttpContext ctx, int id) =>
        {
            var card = d.cards.FirstOrDefault(c => c.card_id == id);
            if (card == null)
                return Problem(404, "card_not_found");
            var file = d.card_files.First(f => f.card_file_id == card.card_file_id);
            if (Permission(file, Me(ctx)) != 2)
                return Problem(403, "forbidden", "managing this card file is not allowed");
            var body = await ctx.Request.ReadFromJsonAsync<JsonObject>();
            var lat = (decimal?)body?["gps_location_latitude"];
            var lon = (decimal?)body?["gps_location_longitude"];
            if (!file.gps_location_enabled || lat is null or < -90 or > 90 || lon is null or < -180 or > 180)
                return Problem(400, "invalid_location");
            lock (store.Lock)
            {
                card.gps_location_latitude = lat;
                card.gps_location_longitude = lon;
                card.last_modified_datetime = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            }
            store.Log("location", Me(ctx).username, new { card_id = id, gps_location_latitude = lat, gps_location_longitude = lon });
            return Results.NoContent();
        });
        // ---- C12/C13: a filter is kept under a new GUID; its rules are matched when its cards are asked for.
        api.MapPost("/card_files/{id:int}/cards/filter", async (HttpContext ctx, int id) =>
        {
            var body = await ctx.Request.ReadFromJsonAsync<JsonObject>();
            var rules = (body?["rules"] as JsonArray ?? new JsonArray()).Select(r =>
                ((int)r!["field_id"]!, (r["values"] as JsonArray ?? new JsonArray()).Select(v => v!.ToString()).ToArray())).ToList();
            var guid = Guid.NewGuid();
            lock (store.Lock)
                store.Filters[guid] = (id, rules);
            store.Log("filter", Me(ctx).username, new { filter_id = guid, card_file_id = id, rules = rules.Select(r => new { field_id = r.Item1, values = r.Item2 }) });
            return Results.Json(guid);
        });
        api.MapGet("/card_files/{id:int}/cards/filter/{filterID:guid}", (HttpContext ctx, int id, Guid filterID) =>
        {
            (int cardFileID, List<(int fieldID, string[] values)> rules) filter;
            lock (store.Lock)
                if (!store.Filters.TryGetValue(filterID, out filter) || filter.cardFileID != id)
                    return Problem(404, "filter_not_found");
            var found = d.cards.Where(c => c.card_file_id == id && filter.rules.All(r => Values(c, r.fieldID).Any(r.values.Contains)));
            var cards = found.Select(c => CardOut(c, Flag(ctx, "include_images"), Flag(ctx, "include_attachments")));
            return Results.Json(Envelope(cards, Int(ctx, "offset", 0), Int(ctx, "count", Int(ctx, "limit", 100))));
        });

        // ---- C14-C16: what belongs to a card
        api.MapGet("/card_files/cards/{id:int}/documents", (HttpContext ctx, int id) =>
            !d.cards.Any(c => c.card_id == id) ? Problem(404, "card_not_found") : Results.Json(Envelope(d.documents.Where(x => x.card_ids.Contains(id)).Select(x => new
            {
                document_id = x.document_id.ToString(), url = Absolute(ctx, $"/documents/{x.document_id}"), x.document_type_id, x.title, x.summary, x.version,
                x.last_modified_datetime
            }), Int(ctx, "offset", 0), Int(ctx, "limit", 50))));
        api.MapGet("/card_files/cards/{id:int}/questionlisttemplates", (HttpContext ctx, int id) =>
            d.cards.FirstOrDefault(c => c.card_id == id) is not { } card ? Problem(404, "card_not_found") :
            Results.Json(Envelope(d.question_lists.Where(q => q.card_file_ids.Contains(card.card_file_id)).Select(q => new
            {
                q.question_list_template_id, q.name, question_list_object_type = 2, q.uses_corrective_actions, fill_out_url = Absolute(ctx, q.fill_out_url)
            }), Int(ctx, "offset", 0), Int(ctx, "limit", 50))));
        JsonObject FormOut(JsonObject form, bool design)
        {
            var copy = form.DeepClone().AsObject();
            if (!design)
                copy["design"] = null;
            return copy;
        }
        api.MapGet("/card_files/{id:int}/mobile_forms", (HttpContext ctx, int id) => Results.Json(d.mobile_forms
            .Where(f => (f["card_file_ids"] as JsonArray)?.Any(x => (int)x! == id) == true)
            .Select(f => FormOut(f, !string.Equals(ctx.Request.Query["include_design"], "false", StringComparison.OrdinalIgnoreCase))).ToArray()));

        // ---- F1, F3: mobile forms and cases
        api.MapGet("/cases/mobile_forms/{id:int}", (HttpContext ctx, int id) =>
            d.mobile_forms.FirstOrDefault(f => (int)f["form_id"]! == id) is { } form
                ? Results.Json(FormOut(form, !string.Equals(ctx.Request.Query["include_design"], "false", StringComparison.OrdinalIgnoreCase)))
                : Problem(404, "form_not_found"));
        api.MapPost("/cases", async (HttpContext ctx) =>
        {
            var body = await ctx.Request.ReadFromJsonAsync<JsonObject>();
            var form = d.mobile_forms.FirstOrDefault(f => (int)f["form_id"]! == (int?)body?["form_id"]);
            if (body == null || form == null)
                return Problem(400, "form_not_found");
            var (missing, messages) = CheckCase(form, body, d);
            if (missing.Count > 0)
                return Problem(400, "required_fields_missing", "field_id " + string.Join(", ", missing));
            if (messages.Count > 0 && !string.Equals(ctx.Request.Query["strict_validation"], "false", StringComparison.OrdinalIgnoreCase))
                return Problem(400, "invalid_values", string.Join("; ", messages.Select(m => m.message)));
            int number;
            lock (store.Lock)
            {
                number = d.first_case_number + store.Cases.Count;
                store.Cases.Add(new JsonObject { ["case_number"] = number, ["user"] = Me(ctx).username, ["case"] = body.DeepClone() });
            }
            store.Log("case", Me(ctx).username, new { case_number = number, form_id = (int)form["form_id"]!, title = (string?)form["title"], messages, fields = body["fields"] });
            return Results.Json(new { created_identifier = number.ToString(), messages });
        });

        // ---- D1-D6: documents, media, hyperlinks
        api.MapGet("/documents/{id}", (HttpContext ctx, string id) => WithDoc(ctx, id, doc => Results.Json(new
        {
            doc.document_id, doc.type, doc.title, doc.summary, doc.can_download_binary, doc.can_download_content,
            doc.download_binary_extension, doc.version, quick_code = (string?)null, doc.last_modified_datetime
        })));
        api.MapGet("/documents/{id}/contents", (HttpContext ctx, string id) => WithDoc(ctx, id, doc =>
        {
            if (!doc.can_download_content)
                return Problem(403, "content_not_available");
            var paragraphs = doc.paragraphs ?? new List<Paragraph> { new() { paragraph_id = -1, content = doc.content ?? "" } };
            if (string.Equals(ctx.Request.Query["rawcontent"], "false", StringComparison.OrdinalIgnoreCase))
                return Results.Json(new
                {
                    viewer_script_url = (string?)null, doc.viewer_script, content = doc.content ?? string.Concat(paragraphs.Select(p => p.content))
                });
            return Results.Json(new { doc.stylesheet, paragraphs });
        }));
        api.MapGet("/documents/{id}/download", (HttpContext ctx, string id) => WithDoc(ctx, id, doc =>
        {
            if (!doc.can_download_binary || doc.binary_base64 == null)
                return Problem(403, "binary_not_available");
            var ext = doc.download_binary_extension ?? "bin";
            return Results.File(Convert.FromBase64String(doc.binary_base64), ext == "pdf" ? "application/pdf" : "application/octet-stream", $"{doc.title}.{ext}");
        }));
        api.MapGet("/documents/document_media/{id:guid}/download", (HttpContext ctx, Guid id) =>
        {
            var found = d.documents.Where(x => MayRead(x, Me(ctx))).SelectMany(x => x.media_items ?? new()).FirstOrDefault(m => m.document_media_item_id == id);
            return found == null ? Problem(404, "media_item_not_found") : Results.File(Convert.FromBase64String(found.base64), found.mimetype, found.file_name, enableRangeProcessing: true);
        });
        // A hyperlink with whether its target can be reached now, for this user.
        object LinkOut(HttpContext ctx, Hyperlink link)
        {
            string? reason = link.target_type switch
            {
                "iDocument.Document" => Doc(link.target_id ?? "") is not { } doc ? "not_found" : MayRead(doc, Me(ctx)) ? null : "no_access",
                "iData.Object" => int.TryParse(link.target_id, out var cardID) && d.cards.Any(c => c.card_id == cardID) ? null : "not_found",
                _ => null
            };
            return new
            {
                link.hyperlink_id, available = reason == null, unavailable_reason = reason, link.target_type, link.target_id, link.target_extra_id,
                link.target_url, link.target_paragraph_id, link.target_bookmark_id
            };
        }
        api.MapGet("/hyperlinks/{id:guid}", (HttpContext ctx, Guid id) =>
            d.hyperlinks.FirstOrDefault(h => h.hyperlink_id == id) is { } link ? Results.Json(LinkOut(ctx, link)) : Problem(404, "hyperlink_not_found"));

        // ---- D7-D10, F2, A8: what a document holds (its media items, the hyperlinks and text of its HTML), its hits; all
        // forms; a token for the signed-in user.
        string Html(Document doc) => doc.content ?? string.Join(" ", (doc.paragraphs ?? new()).Select(p => $"<h3>{p.title}</h3>{p.content}"));
        api.MapGet("/documents/{id}/mediaitems", (HttpContext ctx, string id) => WithDoc(ctx, id, doc =>
            Results.Json((doc.media_items ?? new()).Select(m => new { m.document_media_item_id, m.media_item_type, m.file_name }))));
        api.MapGet("/documents/{id}/hyperlinks", (HttpContext ctx, string id) => WithDoc(ctx, id, doc =>
            Results.Json(Regex.Matches(Html(doc), "data-hyperlinkid=\"([^\"]+)\"").Select(m => m.Groups[1].Value).Distinct()
                .Select(h => d.hyperlinks.FirstOrDefault(l => l.hyperlink_id.ToString() == h)).OfType<Hyperlink>().Select(l => LinkOut(ctx, l)))));
        api.MapGet("/documents/{id}/searchtext", (HttpContext ctx, string id) => WithDoc(ctx, id, doc =>
        {
            var text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Html(doc), "<[^>]*>", " ")), @"\s+", " ").Trim();
            return Results.Json(new { document_version_id = doc.version, text, search_text = text.ToLowerInvariant() });
        }));
        api.MapPost("/documents/{id}/hits", async (HttpContext ctx, string id) =>
        {
            var doc = Doc(id);
            if (DocProblem(id, doc, Me(ctx)) is { } problem)
                return problem;
            var body = await ctx.Request.ReadFromJsonAsync<JsonObject>();
            if ((int?)body?["device_type"] is not (>= 0 and <= 3))
                return Problem(400, "invalid_device_type");
            store.Log("hit", Me(ctx).username, new { doc!.document_id, device_type = (int)body!["device_type"]!, url_referrer = (string?)body["url_referrer"] });
            return Results.NoContent();
        });
        api.MapGet("/cases/mobile_forms", (HttpContext ctx) => Results.Json(d.mobile_forms
            .Select(f => FormOut(f, !string.Equals(ctx.Request.Query["include_design"], "false", StringComparison.OrdinalIgnoreCase))).ToArray()));
        api.MapGet("/tokens/token", (HttpContext ctx) =>
        {
            store.Log("token", Me(ctx).username, new { issued_for = Me(ctx).username });
            return Results.Json(store.IssueToken(Me(ctx)));
        });

        // ---- D11-D13: comments (a new one on a version of the document: 1 reader, 2 reviewer, 3 writer, 4 personal)
        api.MapGet("/documents/{id:guid}/comments", (HttpContext ctx, Guid id, string? comment_type) =>
        {
            lock (store.Lock)
                return Results.Json(d.comments.Where(c => c.document_id == id && c.username == Me(ctx).username && (comment_type == null || c.comment_type == comment_type))
                    .Select(c => new { c.comment_id, c.created_datetime, c.text }).ToArray());
        });
        api.MapPost("/documents/{id}/v{version:int}/comments", async (HttpContext ctx, string id, int version) =>
        {
            var doc = Doc(id);
            if (DocProblem(id, doc, Me(ctx)) is { } problem)
                return problem;
            if (version < 1 || version > doc!.version)
                return Problem(404, "version_not_found");
            var body = await ctx.Request.ReadFromJsonAsync<JsonObject>();
            var type = (int?)body?["type"];
            var text = (string?)body?["text"];
            if (type is not (>= 1 and <= 4) || string.IsNullOrWhiteSpace(text))
                return Problem(400, "invalid_comment", "type 1-4 and a text are required");
            var comment = new Comment
            {
                document_id = doc.document_id, username = Me(ctx).username, comment_type = new[] { "reader", "reviewer", "writer", "personal" }[type.Value - 1],
                created_datetime = DateTime.UtcNow.ToString("yyyyMMddHHmmss"), text = text
            };
            lock (store.Lock)
            {
                comment.comment_id = d.comments.Select(c => c.comment_id).DefaultIfEmpty().Max() + 1;
                d.comments.Add(comment);
            }
            store.Log("comment", Me(ctx).username, new { comment.comment_id, comment.document_id, version, comment.comment_type, text });
            return Results.Json(comment.comment_id);
        });
        api.MapDelete("/documents/comments/{id:int}", (HttpContext ctx, int id) =>
        {
            lock (store.Lock)
                if (d.comments.RemoveAll(c => c.comment_id == id && c.username == Me(ctx).username) == 0)
                    return Problem(404, "comment_not_found");
            store.Log("comment", Me(ctx).username, new { deleted_comment_id = id });
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Checks a posted case against its form: the required fields that are shown (a field that is the target of
    /// conditions is shown when one of them is met) must have a value; values that don't fit their field give
    /// messages.
    /// </summary>
    static (List<int> missing, List<Message> messages) CheckCase(JsonObject form, JsonObject body, Data d)
    {
        var fields = (form["design"]?["elements"] as JsonArray ?? new JsonArray()).Where(e => (int?)e?["element_type"] == 4 && e!["field"] is JsonObject)
            .Select(e => e!["field"]!.AsObject()).ToDictionary(f => (int)f["field_id"]!);
        var posted = (body["fields"] as JsonArray ?? new JsonArray()).Where(f => f is JsonObject)
            .GroupBy(f => (int)f!["field_id"]!).ToDictionary(g => g.Key, g => g.SelectMany(f => f!["values"] as JsonArray ?? new JsonArray()).Where(v => v is JsonObject).ToList());
        bool Answered(int id) => posted.TryGetValue(id, out var values) && values.Any(v => !string.IsNullOrWhiteSpace((string?)v!["id"]) || v!["value"] is JsonValue or JsonObject or JsonArray);
        var conditions = (form["design"]?["conditions"] as JsonArray ?? new JsonArray()).Where(c => c != null).ToList();
        bool Shown(int id, int depth = 0)
        {
            var on = conditions.Where(c => (c!["target_field_ids"] as JsonArray)?.Any(t => (int)t! == id) == true).ToList();
            return on.Count == 0 || depth > 10 || on.Any(c =>
            {
                var source = (int)c!["source_field_id"]!;
                var items = (c["list_item_ids"] as JsonArray ?? new JsonArray()).Select(i => i!.ToString()).ToHashSet();
                return Shown(source, depth + 1) && posted.TryGetValue(source, out var values) && values.Any(v => items.Contains((string?)v!["id"] ?? ""));
            });
        }
        var missing = fields.Values.Where(f => (bool?)f["required"] == true && Shown((int)f["field_id"]!) && !Answered((int)f["field_id"]!))
            .Select(f => (int)f["field_id"]!).ToList();

        var messages = new List<Message>();
        void Message(int id, string code, string text) => messages.Add(new(code, $"field {id}: {text}", id.ToString()));
        IEnumerable<int> ItemIDs(JsonArray? items) => (items ?? new JsonArray()).SelectMany(i => new[] { (int)i!["list_item_id"]! }.Concat(ItemIDs(i["children"] as JsonArray)));
        foreach (var (id, values) in posted)
        {
            if (!fields.TryGetValue(id, out var field)) { Message(id, "unknown_field", "not in this form"); continue; }
            foreach (var v in values)
            {
                var valueID = (string?)v!["id"];
                var text = v["value"] is JsonValue j ? j.ToString() : null;
                switch ((int)field["type"]!)
                {
                    case 3 when !decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)
                            || n < ((decimal?)field["min_numeric_value"] ?? decimal.MinValue) || n > ((decimal?)field["max_numeric_value"] ?? decimal.MaxValue)
                            || ((bool?)field["only_integers"] == true && n != decimal.Truncate(n)):
                        Message(id, "invalid_number", $"{text} is not a number in range"); break;
                    case 4 or 9 or 20 when !(int.TryParse(valueID, out var item) && (ItemIDs(field["list_items"] as JsonArray).Contains(item)
                            || (item == -1 && (bool?)field["allow_other_viz"] == true && !string.IsNullOrWhiteSpace(text)))):
                        Message(id, "invalid_list_item", $"{valueID} is not an item of the list"); break;
                    case 5 when !DateTime.TryParseExact(valueID, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                            || ((bool?)field["allow_future_dates"] == false && date > DateTime.Today.AddDays(1)):
                        Message(id, "invalid_date", $"{valueID} is not an allowed date (yyyyMMdd)"); break;
                    case 27 when !TimeSpan.TryParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture, out _):
                        Message(id, "invalid_time", $"{text} is not a time (HH:mm)"); break;
                    case 8 when text == null || !System.Net.Mail.MailAddress.TryCreate(text, out _):
                        Message(id, "invalid_email", $"{text} is not an e-mail address"); break;
                    case 7 when !Uri.TryCreate(text, UriKind.Absolute, out _) && !Uri.TryCreate("https://" + text, UriKind.Absolute, out _):
                        Message(id, "invalid_webpage", $"{text} is not a web address"); break;
                    case 18 when string.IsNullOrWhiteSpace((string?)v["file_name"]) || !Convert.TryFromBase64String(text ?? "", new byte[(text ?? "").Length], out _):
                        Message(id, "invalid_attachment", "an attachment needs base64 contents and a file_name"); break;
                    case 25 when !(int.TryParse(valueID, out var cardID) && d.cards.Any(c => c.card_id == cardID && c.card_file_id == (int?)field["card_file_id"])):
                        Message(id, "invalid_card", $"{valueID} is not a card of card file {field["card_file_id"]}"); break;
                }
            }
        }
        return (missing, messages);
    }
}
