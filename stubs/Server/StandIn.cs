// Stand-in for the gym's coaching server and the diet service, for running and testing the app here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using static StandInServer.State;

namespace StandInServer;

/// <summary>
/// One host, several services, all answered from <see cref="State"/>:
///   /api/...                      the coaching server (the app's RestUrl = "{base}/api/")
///   /img, /files, /media          the site's files (SiteUrl = "{base}")
///   /diet/...                     the diet service (its base = "{base}/diet/")
///   /vimeo/video/{id}/config      video player config lookups, from the server's video table
///   /youtube/get_video_info       video info lookups (?video_id=), from the same table
///   POST /stand-in/diet           test hook: {"date":"yyyy-MM-dd"} sets the seeded member's diet
///                                 date (DataRealizzazione, as getdiet sends it); {"date":null}
///                                 leaves the member without a diet.
/// "{site}" inside stored strings is replaced by the request's own base URL in every reply.
/// </summary>
public static class StandIn
{
    const string JsonType = "application/json; charset=utf-8";
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    // A lone mp4 file-type box: a short file of the right kind.
    static readonly byte[] Mp4 = Convert.FromBase64String("AAAAGGZ0eXBpc29tAAACAGlzb21tcDQx");
    const string Svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\"><circle cx=\"12\" cy=\"12\" r=\"10\" fill=\"#4a90d9\"/></svg>";

    public static WebApplication Start(string url, string stateDir)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var st = new State(stateDir);
        MapCoaching(app, st);
        MapDiet(app, st);
        MapFiles(app, st);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    // ---- coaching server ----

    static void MapCoaching(WebApplication app, State st)
    {
        var api = app.MapGroup("/api");

        void Get(string path, Func<HttpContext, JsonObject, IResult> handler) =>
            api.MapGet(path, (HttpContext c) => { lock (st) { var m = Bearer(st, c); return m is null ? Denied() : handler(c, m); } });
        void Post(string path, Func<HttpContext, JsonObject, JsonNode, IResult> handler) =>
            api.MapPost(path, async (HttpContext c) =>
            {
                var body = await ReadJson(c);
                lock (st) { var m = Bearer(st, c); return m is null ? Denied() : body is null ? Bad("invalid body") : handler(c, m, body); }
            });

        // The app sends JSON {"username":"..","password":"..","facebookid":"","granttype":"password"}
        // at login and pseudo-JSON with unquoted keys and single-quoted values at a refresh:
        // {granttype:'refresh_token', refreshtoken:'..'}. Any Authorization header is ignored.
        api.MapPost("token", async (HttpContext c) =>
        {
            var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
            var f = new Dictionary<string, string>();
            try { foreach (var p in JsonNode.Parse(body).AsObject()) f[p.Key.ToLowerInvariant()] = p.Value?.ToString(); }
            catch (Exception)
            {
                foreach (Match x in Regex.Matches(body, @"""?(\w+)""?\s*:\s*(?:'([^']*)'|""([^""]*)"")"))
                    f[x.Groups[1].Value.ToLowerInvariant()] = x.Groups[2].Success ? x.Groups[2].Value : x.Groups[3].Value;
            }
            lock (st)
            {
                JsonObject m = null;
                // Refresh tokens are not rotated, so two pages refreshing at once both succeed.
                var refresh = f.GetValueOrDefault("granttype") == "refresh_token" ? f.GetValueOrDefault("refreshtoken") ?? "" : null;
                if (refresh != null)
                    m = st.Tokens("refresh")[refresh] is JsonNode owner ? st.MemberById(Int(owner)) : null;
                else if (f.GetValueOrDefault("granttype") == "password")
                    m = st.MemberByEmail(f.GetValueOrDefault("username")) is JsonObject u && Str(u["password"]) == f.GetValueOrDefault("password") ? u : null;
                if (m is null)
                    return Fail(400, "invalid_grant");
                var id = Uid(m);
                var hours = Dbl(st.Root["accessTokenHours"]);
                var access = Issue(st, "access", id, hours);
                if (refresh is null)
                    st.Tokens("refresh")[refresh = NewToken()] = id;
                st.Save();
                var token = new JsonObject { ["access_token"] = access, ["token_type"] = "bearer", ["expires_in"] = (int)(hours * 3600), ["refresh_token"] = refresh };
                // "token" holds the token object as JSON text, which the app parses a second time.
                return Reply(c, new JsonObject { ["token"] = token.ToJsonString(Compact) });
            }
        });

        // Sign-up: the app posts a serialized User with EMail and Password; the reply is the new profile.
        api.MapPost("usersapi", async (HttpContext c) =>
        {
            var profile = await ReadJson(c) as JsonObject;
            lock (st)
            {
                var email = Str(profile?["EMail"])?.Trim();
                var password = Str(profile?["Password"]);
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                    return Bad("EMail and Password are required");
                if (st.MemberByEmail(email) != null)
                    return Fail(409, "E-mail already registered");
                foreach (var k in new[] { "Password", "AccessToken", "RefreshToken" }) profile.Remove(k);
                var gym = st.Gym(Int(profile["IdRegistrazione"])) ?? st.Root["gyms"][0].AsObject();
                profile["IdAnagrafica"] = st.NextId();
                profile["EMail"] = email;
                profile["TipoUser"] = "Cliente";
                profile["IdRegistrazione"] = Int(gym["IdRegistrazione"]);
                profile["UserId"] = Guid.NewGuid().ToString();
                profile["Palestra"] = Str(gym["Palestra"]);
                st.Members.Add(new JsonObject { ["password"] = password, ["profile"] = profile });
                st.Save();
                return Reply(c, profile);
            }
        });

        Get("userapi/me", (c, m) => Reply(c, m["profile"]));

        // The current card. Its Struttura, and each series/duration list inside it, go out as JSON text.
        Get("trainingboardsapi", (c, m) =>
        {
            if (m["card"] is not JsonObject stored) return Results.Ok();
            var card = stored.DeepClone().AsObject();
            if (card["Struttura"] is JsonArray days)
            {
                AsText(days, "series", "duration");
                card["Struttura"] = days.ToJsonString(Compact);
            }
            return Reply(c, card);
        });

        Get("userapi/getusertboard", (c, m) =>
        {
            var word = c.Request.Query["cultura"] == "it" ? "Scheda" : "Card";
            var cards = new[] { m["card"] }.Concat(List(m, "cardHistory")).OfType<JsonObject>();
            return Reply(c, new JsonArray(cards.Select(k => (JsonNode)new JsonObject
            {
                ["TBoardId"] = $"{Day(k["DataInizio"])[..10]}#{Day(k["DataFine"])[..10]}",
                ["Title"] = $"{word} {Int(k["IDScheda"])} - {Str(k["Obiettivo"])}",
            }).ToArray()));
        });

        Get("trainingboardsapi/getexercisesexecution", (c, m) =>
        {
            var list = List(m, "executions").DeepClone().AsArray();
            AsText(list, "ReportPesi", "Esecuzione");
            foreach (var e in list.OfType<JsonObject>()) e.Remove("IdEsecuzione");
            return Reply(c, list);
        });

        // Upsert on (exercise, day, card, tab); "ids" are the server ids, in order.
        Post("trainingboardsapi/addexercisesexecution", (c, m, body) =>
        {
            if (body is not JsonArray items) return Bad("expected an array");
            var ids = new JsonArray();
            var stored = List(m, "executions");
            foreach (var it in items.OfType<JsonObject>())
            {
                var day = Day(it["DataEsecuzione"]);
                var e = stored.OfType<JsonObject>().FirstOrDefault(x => Int(x["IDEsercizio"]) == Int(it["IDEsercizio"]) && Str(x["DataEsecuzione"]) == day
                    && Int(x["IDScheda"]) == Int(it["IDScheda"]) && Int(x["Giorno"]) == Int(it["Giorno"]));
                if (e is null)
                    stored.Add(e = new JsonObject { ["IdEsecuzione"] = st.NextId(), ["IDEsercizio"] = Int(it["IDEsercizio"]), ["DataEsecuzione"] = day, ["IDScheda"] = Int(it["IDScheda"]), ["Giorno"] = Int(it["Giorno"]) });
                e["NomeEsercizo"] = Str(it["NomeEsercizo"]);
                e["ReportPesi"] = Str(it["ReportPesi"]);
                e["Note"] = Str(it["Note"]);
                e["Esecuzione"] = Str(it["Esecuzione"]);
                ids.Add(Int(e["IdEsecuzione"]));
            }
            st.Save();
            return IdsReply(c, ids);
        });

        // custom=true includes the values of the gym's own measures (keys past the built-in 0..14).
        Get("measuresapi/getmeasures", (c, m) =>
        {
            var custom = string.Equals(c.Request.Query["custom"], "true", StringComparison.OrdinalIgnoreCase);
            return Reply(c, Copy(List(m, "measures").Where(x => custom || Int(x["KeyName"]) < 15)));
        });

        // Upsert by IdMisurazione when known, else by (KeyName, day); "ids" are the server ids, in order.
        Post("measuresapi/addmeasures", (c, m, body) =>
        {
            if (body is not JsonArray items) return Bad("expected an array");
            var ids = new JsonArray();
            var stored = List(m, "measures");
            foreach (var it in items.OfType<JsonObject>())
            {
                var day = Day(it["DataInserimento"]);
                var id = Int(it["IdMisurazione"]);
                var x = stored.OfType<JsonObject>().FirstOrDefault(s => id != 0 && Int(s["IdMisurazione"]) == id)
                    ?? stored.OfType<JsonObject>().FirstOrDefault(s => Int(s["KeyName"]) == Int(it["KeyName"]) && Str(s["DataInserimento"]) == day);
                if (x is null)
                    stored.Add(x = new JsonObject { ["IdMisurazione"] = st.NextId() });
                x["KeyName"] = Int(it["KeyName"]);
                x["KeyValue"] = Dbl(it["KeyValue"]);
                x["DataInserimento"] = day;
                x["TraceData"] = Str(it["TraceData"]) ?? DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture);
                ids.Add(Int(x["IdMisurazione"]));
            }
            st.Save();
            return IdsReply(c, ids);
        });

        Get("measuresapi/getcustommeasures", (c, m) =>
            Reply(c, st.GymOf(m)?["customMeasures"] ?? new JsonArray()));

        Get("measuresapi/getplicometry", (c, m) => Reply(c, Dated(m, "plicometry", c)));
        Get("measuresapi/getbia", (c, m) => Reply(c, Dated(m, "bia", c)));

        // start and end come as yyyy/MM/dd; both days count.
        Get("userapi/getevents", (c, m) =>
        {
            var from = QueryDate(c, "start") ?? DateTime.MinValue;
            var to = QueryDate(c, "end") ?? DateTime.MaxValue;
            return Reply(c, Copy(List(m, "events").Select(e => (e, start: DateTimeOffset.Parse(Str(e["DataInizio"]), CultureInfo.InvariantCulture)))
                .Where(x => x.start.Date >= from && x.start.Date <= to).OrderBy(x => x.start).Select(x => x.e)));
        });

        Get("pushnotificationsapi", (c, m) =>
            Reply(c, Copy(List(m, "notifications").OrderByDescending(n => DateTimeOffset.Parse(Str(n["DataInvio"]), CultureInfo.InvariantCulture)))));

        Get("userapi/getsmartstart", (c, m) => m["smartStart"] is JsonObject s ? Reply(c, s) : Results.Ok());

        Post("userapi/postsmartstart", (c, m, body) =>
        {
            if (body is not JsonObject || body["SmartStart"] is not JsonObject s) return Bad("SmartStart missing");
            s = s.DeepClone().AsObject();
            s["IdUser"] = Uid(m);
            m["smartStart"] = s;
            st.Save();
            return Reply(c, s);
        });

        // The gym's active questionnaire; the member's last answers to it ride along as "Risposte".
        Get("userapi/getquestionnaire", (c, m) =>
        {
            if (st.GymOf(m)?["questionnaire"] is not JsonObject stored) return Results.Ok();
            var q = stored.DeepClone().AsObject();
            if (q["Struttura"] is JsonArray s) q["Struttura"] = s.ToJsonString(Compact);
            var answers = List(m, "questionnaireAnswers").FirstOrDefault(a => Int(a["Id_Questionario"]) == Int(q["IdQuestionario"]));
            if (answers != null) q["Risposte"] = answers["Risposte"]?.DeepClone();
            return Reply(c, q);
        });

        Post("userapi/postquestionnaire", (c, m, body) =>
        {
            if (body is not JsonObject) return Bad("expected an object");
            var id = Int(body["Id_Questionario"]);
            var q = st.GymOf(m)?["questionnaire"];
            if (q is null || Int(q["IdQuestionario"]) != id) return Fail(404, "No such questionnaire");
            var answers = List(m, "questionnaireAnswers");
            foreach (var old in answers.Where(a => Int(a["Id_Questionario"]) == id).ToList()) answers.Remove(old);
            answers.Add(new JsonObject { ["Id_Questionario"] = id, ["Risposte"] = body["Risposte"]?.DeepClone(), ["Data"] = DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture) });
            st.Save();
            return Reply(c, new JsonObject { ["saved"] = true });
        });

        Get("userapi/getdocuments", (c, m) => Reply(c, List(m, "documents")));

        // "Sends" a downloadable document to the member: a line on the console and in {state}/mail.log.
        Get("userapi/sendemailwithattachment", (c, m) =>
        {
            int.TryParse(c.Request.Query["attachmentId"], out var id);
            var doc = List(m, "documents").FirstOrDefault(d => Int(d["IdAllegato"]) == id);
            if (doc is null) return Fail(404, "No such document");
            if (doc["FlagScaricabile"]?.GetValue<bool>() != true) return Fail(403, "Document not downloadable");
            var line = $"{DateTimeOffset.Now:o} mail to {Str(m["profile"]["EMail"])}: document {id} \"{Str(doc["Nome"])}\" {Str(doc["Path"]).Replace("{site}", Site(c))} (cultura {c.Request.Query["cultura"]})";
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(st.Dir, "mail.log"), line + Environment.NewLine);
            return Reply(c, new JsonObject { ["sent"] = true });
        });

        // The diet's date goes out as written in the state (a fixed past date in the seed).
        Get("dietsapi/getdiet", (c, m) => m["diet"] is JsonObject d && d["DataRealizzazione"] != null
            ? Reply(c, new JsonObject { ["IdDieta"] = Int(d["IdDieta"]), ["DataRealizzazione"] = Str(d["DataRealizzazione"]) })
            : Results.Ok());

        app.MapPost("/stand-in/diet", async (HttpContext c) =>
        {
            var date = Str((await ReadJson(c))?["date"]);
            if (date != null && !DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return Bad("date must be yyyy-MM-dd or null");
            lock (st)
            {
                if (st.Members[0]["diet"] is not JsonObject d) return Results.NotFound();
                d["DataRealizzazione"] = date is null ? null : date + "T00:00:00";
                st.Save();
                return Reply(c, d["DataRealizzazione"]);
            }
        });
    }

    /// <summary>
    /// Skinfold or BIA results of the last `range` months (default 6), oldest first. The months
    /// count back from the newest result, so seeded history keeps showing as time passes.
    /// </summary>
    static JsonArray Dated(JsonObject m, string name, HttpContext c)
    {
        if (!int.TryParse(c.Request.Query["range"], out var range)) range = 6;
        var rows = List(m, name).OfType<JsonObject>().Select(r => (r, d: DateTime.Parse(Str(r["DataInserimento"]), CultureInfo.InvariantCulture))).OrderBy(x => x.d).ToList();
        if (rows.Count == 0) return new JsonArray();
        var since = rows[^1].d.AddMonths(-range);
        return new JsonArray(rows.Where(x => x.d >= since).Select(x =>
        {
            var r = x.r.DeepClone().AsObject();
            r["IdUser"] = Uid(m);
            return (JsonNode)r;
        }).ToArray());
    }

    // ---- diet service ----

    static void MapDiet(WebApplication app, State st)
    {
        var diet = app.MapGroup("/diet");

        // Authorization carries the raw API key; the body {"email":..,"password":..} names the
        // member by e-mail with the password the app derives for the diet service.
        diet.MapPost("auth-api/login", async (HttpContext c) =>
        {
            var body = await ReadJson(c);
            lock (st)
            {
                var key = c.Request.Headers.Authorization.ToString();
                if (Sha256(key) != Str(st.Root["dietService"]["apiKeySha256"]))
                    return Fail(401, "Invalid API key");
                var m = st.MemberByEmail(Str(body?["email"]));
                if (m is null || Str(m["dietPasswordSha256"]) != Sha256(Str(body?["password"]) ?? ""))
                    return Fail(401, "Invalid credentials");
                var token = Issue(st, "diet", Uid(m), 24);
                st.Save();
                return Reply(c, new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["accessToken"] = token } });
            }
        });

        void Get(string path, Func<HttpContext, JsonObject, IResult> handler) =>
            diet.MapGet(path, (HttpContext c) =>
            {
                lock (st)
                {
                    var m = Holder(st, "diet", c);
                    return m is null ? Fail(401, "Unauthorized") : handler(c, m);
                }
            });

        // date=yyyy-MM-dd HH:mm:ss. Meals in order: breakfast, lunch, dinner, then snacks.
        Get("api/dailyPlan", (c, m) =>
        {
            if (QueryDate(c, "date") is not DateTime day) return Bad("date required");
            var meals = Plan(m, day) ?? new JsonArray();
            return Reply(c, new JsonObject { ["success"] = true, ["data"] = new JsonArray(meals.OfType<JsonObject>().Select(meal => (JsonNode)new JsonObject
            {
                ["Name"] = Str(meal["Name"]),
                ["Proteins"] = Str(meal["Proteins"]),
                ["Carbohydrates"] = Str(meal["Carbohydrates"]),
                ["DigestionMinutes"] = Str(meal["DigestionMinutes"]),
                ["Unique"] = new JsonArray(Ids(meal["Unique"]).Select(id => (JsonNode)new JsonObject { ["Recipe"] = Recipe(st, id, true) }).ToArray()),
                ["Recipes"] = new JsonArray(Ids(meal["Recipes"]).Select(id => (JsonNode)Recipe(st, id, true)).ToArray()),
            }).ToArray()) });
        });

        // The shopping list for [fromDate, toDate): the foods of the recipes of each planned meal on
        // the days the diet covers, summed per food and grouped by the food's group (none, for
        // condiments, last). A food always used in one quantity shows it with its number of uses,
        // otherwise its total once.
        Get("api/shoppingList", (c, m) =>
        {
            var from = QueryDate(c, "fromDate") ?? DateTime.Today;
            var to = QueryDate(c, "toDate") ?? from.AddDays(7);
            var svc = st.Root["dietService"];
            var groups = Enumerable.Range(0, Math.Max(1, (to.Date - from.Date).Days))
                .SelectMany(i => Plan(m, from.Date.AddDays(i)) ?? new JsonArray())
                .SelectMany(meal => Ids(meal["Recipes"]))
                .SelectMany(id => svc["recipes"][id]?["Foods"]?.AsArray() ?? new JsonArray())
                .GroupBy(f => Str(f["FoodId"]), f => (double)f["Quantity"])
                .Select(uses => (food: svc["foods"]?[uses.Key], quantities: uses.ToList()))
                .GroupBy(f => Str(f.food?["Group"]))
                .OrderBy(g => g.Key == null).ThenBy(g => g.Key);
            return Reply(c, new JsonObject { ["success"] = true, ["data"] = new JsonArray(groups.Select(g => (JsonNode)new JsonObject
            {
                ["GroupItem"] = g.Key == null ? null : new JsonObject { ["Name"] = g.Key },
                ["Foods"] = new JsonArray(g.OrderBy(f => Str(f.food?["Name"]), StringComparer.Ordinal).Select(f =>
                {
                    var one = f.quantities.Distinct().Count() == 1;
                    return (JsonNode)new JsonObject
                    {
                        ["Name"] = Str(f.food?["Name"]),
                        ["Quantity"] = (int)Math.Round(one ? f.quantities[0] : f.quantities.Sum()),
                        ["Repeat"] = one ? f.quantities.Count : 1,
                    };
                }).ToArray()),
            }).ToArray()) });
        });
    }

    /// <summary>
    /// The member's planned meals for a day, in the stored form (recipe ids), or null: there is
    /// no plan on Sundays, nor outside the month that starts at the diet's date.
    /// </summary>
    static JsonArray Plan(JsonObject m, DateTime day)
    {
        if (m["diet"] is not JsonObject d || d["plans"] is not JsonArray plans || plans.Count == 0 || day.DayOfWeek == DayOfWeek.Sunday) return null;
        if (!DateTime.TryParse(Str(d["DataRealizzazione"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out var made)) return null;
        if (day.Date < made.Date || day.Date > made.AddMonths(1).Date) return null;
        return plans[((int)day.DayOfWeek - 1) % plans.Count].AsArray();
    }

    static JsonObject Recipe(State st, string id, bool withOthers)
    {
        var svc = st.Root["dietService"];
        if (svc["recipes"][id] is not JsonObject r) return null;
        return new JsonObject
        {
            ["Id"] = id,
            ["Name"] = Str(r["Name"]),
            ["DigestionMinutes"] = Str(r["DigestionMinutes"]),
            ["Preparation"] = Str(r["Preparation"]),
            ["Functions"] = Str(r["Functions"]) ?? "",
            ["Image"] = "{site}/img/recipes/" + id + ".png",
            ["Function"] = svc["functions"][Str(r["Function"]) ?? ""]?.DeepClone(),
            ["CookingMethod"] = svc["cookingMethods"][Str(r["CookingMethod"]) ?? ""]?.DeepClone(),
            ["Others"] = withOthers ? new JsonArray(Ids(r["Others"]).Select(o => (JsonNode)Recipe(st, o, false)).ToArray()) : null,
            ["Foods"] = r["Foods"]?.DeepClone(),
        };
    }

    static IEnumerable<string> Ids(JsonNode list) => list is JsonArray a ? a.Select(Str) : Enumerable.Empty<string>();

    // ---- site files and video lookups ----

    static void MapFiles(WebApplication app, State st)
    {
        app.MapGet("/img/{**path}", (string path) =>
            path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) ? Results.Text(Svg, "image/svg+xml") : Results.Bytes(Png, "image/png"));

        // A one-page PDF per document, titled with its name.
        app.MapGet("/files/{name}", (string name) =>
        {
            lock (st)
            {
                var doc = st.Members.SelectMany(m => List(m.AsObject(), "documents")).FirstOrDefault(d => Str(d["Path"]).EndsWith("/files/" + name, StringComparison.OrdinalIgnoreCase));
                return doc is null ? Results.NotFound() : Results.Bytes(Pdf(Str(doc["Nome"])), "application/pdf");
            }
        });

        app.MapGet("/media/{name}", (string name) =>
        {
            lock (st)
                return Video(st, null, "/media/" + name) is null ? Results.NotFound() : Results.Bytes(Mp4, "video/mp4");
        });

        // Player config: request.files.progressive[] with width and url, as the app reads it.
        app.MapGet("/vimeo/video/{id}/config", (HttpContext c, string id) =>
        {
            string file;
            lock (st) file = Video(st, id, null);
            if (file is null) return Results.NotFound();
            var p = new JsonObject { ["profile"] = "165", ["width"] = 640, ["height"] = 360, ["mime"] = "video/mp4", ["url"] = Site(c) + file, ["id"] = id, ["quality"] = "360p" };
            return Reply(c, new JsonObject { ["request"] = new JsonObject { ["files"] = new JsonObject { ["progressive"] = new JsonArray(p) } } });
        });

        // Video info: a query string whose player_response is JSON with streamingData.formats[0].url.
        app.MapGet("/youtube/get_video_info", (HttpContext c) =>
        {
            string id = c.Request.Query["video_id"], file;
            lock (st) file = id is null ? null : Video(st, id, null);
            if (file is null) return Results.Text("status=fail&errorcode=100&reason=Video+unavailable", "application/x-www-form-urlencoded");
            var player = new JsonObject { ["streamingData"] = new JsonObject { ["formats"] = new JsonArray(new JsonObject { ["itag"] = 18, ["url"] = Site(c) + file, ["mimeType"] = "video/mp4" }) } };
            return Results.Text($"status=ok&video_id={Uri.EscapeDataString(id)}&player_response={Uri.EscapeDataString(player.ToJsonString(Compact))}", "application/x-www-form-urlencoded");
        });
    }

    /// <summary>The video table maps a video id to a file path; finds the file by id, or checks a path.</summary>
    static string Video(State st, string id, string path)
    {
        var table = st.Root["videos"].AsObject();
        if (id != null) return table.TryGetPropertyValue(id, out var f) ? Str(f) : null;
        return table.Select(v => Str(v.Value)).FirstOrDefault(v => string.Equals(v, path, StringComparison.OrdinalIgnoreCase));
    }

    static byte[] Pdf(string title)
    {
        var t = new string((title ?? "").Select(ch => ch < 128 ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var text = $"BT /F1 20 Tf 72 760 Td ({t}) Tj ET";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
        };
        var sb = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(sb.Length);
            sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = sb.Length;
        sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    // ---- helpers ----

    static int Uid(JsonObject member) => Int(member["profile"]["IdAnagrafica"]);

    static JsonArray Copy(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray());

    /// <summary>The reply to an upload: {"Value":"{\"ids\":[..]}"}, the ids as JSON text.</summary>
    static IResult IdsReply(HttpContext c, JsonArray ids) => Reply(c, new JsonObject { ["Value"] = new JsonObject { ["ids"] = ids }.ToJsonString(Compact) });

    static string Site(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}";

    static IResult Reply(HttpContext c, JsonNode node) =>
        Results.Text((node?.ToJsonString(Compact) ?? "null").Replace("{site}", Site(c)), JsonType);

    static IResult Denied() => Fail(401, "Authorization has been denied for this request.");
    static IResult Bad(string message) => Fail(400, message);
    static IResult Fail(int status, string message) =>
        Results.Text(new JsonObject { ["success"] = false, ["Message"] = message }.ToJsonString(), JsonType, statusCode: status);

    static async Task<JsonNode> ReadJson(HttpContext c)
    {
        var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
        try { return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
        catch (JsonException) { return null; }
    }

    /// <summary>The calendar day as written (an offset or "Z" does not move it), as yyyy-MM-ddT00:00:00.</summary>
    static string Day(JsonNode n)
    {
        var s = Str(n) ?? "";
        var x = Regex.Match(s, @"^(\d{4})-(\d{2})-(\d{2})");
        if (x.Success) return x.Value + "T00:00:00";
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("yyyy-MM-dd'T'00:00:00", CultureInfo.InvariantCulture) : s;
    }

    /// <summary>A query date: year, month, day with any separators, then an optional time.</summary>
    static DateTime? QueryDate(HttpContext c, string name)
    {
        var x = Regex.Match(c.Request.Query[name].ToString(), @"^(\d{4})\D(\d{1,2})\D(\d{1,2})(?:\D+(\d{1,2})\D(\d{2})(?:\D(\d{2}))?)?");
        if (!x.Success) return null;
        int G(int i) => x.Groups[i].Success ? int.Parse(x.Groups[i].Value, CultureInfo.InvariantCulture) : 0;
        return new DateTime(G(1), G(2), G(3), G(4), G(5), G(6));
    }

    /// <summary>Sends each named property that holds a JSON list or object as JSON text, at any depth.</summary>
    static void AsText(JsonNode node, params string[] names)
    {
        if (node is JsonArray a)
            foreach (var x in a) AsText(x, names);
        else if (node is JsonObject o)
            foreach (var k in o.Select(p => p.Key).ToList())
            {
                if (names.Contains(k) && o[k] is JsonArray or JsonObject) o[k] = o[k].ToJsonString(Compact);
                else AsText(o[k], names);
            }
    }

    static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    static string Sha256(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s ?? ""))).ToLowerInvariant();

    /// <summary>Issues a token of a kind (access, diet) for a member; expired ones are dropped.</summary>
    static string Issue(State st, string kind, int member, double hours)
    {
        var tokens = st.Tokens(kind);
        foreach (var old in tokens.Where(t => DateTimeOffset.Parse(Str(t.Value["expires"]), CultureInfo.InvariantCulture) < DateTimeOffset.UtcNow).Select(t => t.Key).ToList())
            tokens.Remove(old);
        var token = NewToken();
        tokens[token] = new JsonObject { ["user"] = member, ["expires"] = DateTimeOffset.UtcNow.AddHours(hours).ToString("o", CultureInfo.InvariantCulture) };
        return token;
    }

    /// <summary>The member holding a valid bearer token of a kind, or null.</summary>
    static JsonObject Holder(State st, string kind, HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        var t = st.Tokens(kind)[h[7..].Trim()];
        if (t is null || DateTimeOffset.Parse(Str(t["expires"]), CultureInfo.InvariantCulture) < DateTimeOffset.UtcNow) return null;
        return st.MemberById(Int(t["user"]));
    }

    static JsonObject Bearer(State st, HttpContext c) => Holder(st, "access", c);
}
