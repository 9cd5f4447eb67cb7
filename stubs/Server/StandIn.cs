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

namespace StandInServer
{
    /// <summary>
    /// One host, several services, all answered from <see cref="State"/>:
    ///   /api/...                      the coaching server (the app's RestUrl = "{base}/api/")
    ///   /img, /files, /media, /news   the site's files (SiteUrl = "{base}")
    ///   /diet/...                     the diet service (its base = "{base}/diet/")
    ///   /vimeo/video/{id}/config      video player config lookups, from the server's video table
    ///   /youtube/get_video_info       video info lookups (?video_id=), from the same table
    ///   POST /stand-in/diet           test hook: {"date":"yyyy-MM-dd"} sets the diet's date
    ///                                 (DataRealizzazione) of the member given by "email" (default:
    ///                                 the first member); {"date":null} removes the diet.
    /// "{site}" inside stored strings is replaced by the request's own base URL in every reply.
    /// </summary>
    public static class StandIn
    {
        const string JsonType = "application/json; charset=utf-8";
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
        // An ISO media file header box (ftyp), enough to be a short mp4-typed file.
        static readonly byte[] Mp4 = { 0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m', (byte)'m', (byte)'p', (byte)'4', (byte)'1' };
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

            // The app sends pseudo-JSON with unquoted keys and single-quoted values:
            // {username:'..', password:'..', facebookid:'', granttype:'password'} or
            // {granttype:'refresh_token', refreshtoken:'..'}. Any Authorization header is ignored.
            api.MapPost("token", async (HttpContext c) =>
            {
                var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                var f = new Dictionary<string, string>();
                foreach (Match x in Regex.Matches(body, @"""?(\w+)""?\s*:\s*(?:'([^']*)'|""([^""]*)"")"))
                    f[x.Groups[1].Value.ToLowerInvariant()] = x.Groups[2].Success ? x.Groups[2].Value : x.Groups[3].Value;
                lock (st)
                {
                    JsonObject m = null;
                    string refresh = null;
                    switch (f.GetValueOrDefault("granttype") ?? f.GetValueOrDefault("grant_type"))
                    {
                        case "password":
                            var fb = f.GetValueOrDefault("facebookid");
                            m = !string.IsNullOrEmpty(fb)
                                ? st.Members.OfType<JsonObject>().FirstOrDefault(u => Str(u["profile"]["FacebookId"]) == fb)
                                : st.MemberByEmail(f.GetValueOrDefault("username"));
                            if (m != null && string.IsNullOrEmpty(fb) && Str(m["password"]) != f.GetValueOrDefault("password"))
                                m = null;
                            break;
                        case "refresh_token":
                            // Refresh tokens are not rotated, so two pages refreshing at once both succeed.
                            refresh = f.GetValueOrDefault("refreshtoken") ?? f.GetValueOrDefault("refresh_token") ?? "";
                            var owner = st.Tokens("refresh")[refresh];
                            m = owner is null ? null : st.MemberById(Int(owner));
                            break;
                    }
                    if (m is null)
                        return Results.Text("{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}", JsonType, statusCode: 400);
                    var id = Int(m["profile"]["IdAnagrafica"]);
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

            // Sign-up: the app posts a serialized User with EMail and Password.
            api.MapPost("usersapi", async (HttpContext c) =>
            {
                var body = await ReadJson(c) as JsonObject;
                lock (st)
                {
                    var email = Str(body?["EMail"])?.Trim();
                    var password = Str(body?["Password"]);
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                        return Bad("EMail and Password are required");
                    if (st.MemberByEmail(email) != null)
                        return Results.Text("{\"Message\":\"E-mail already registered\"}", JsonType, statusCode: 409);
                    var profile = new JsonObject();
                    foreach (var k in new[] { "DataNascita", "Telefono", "Cellulare", "FlagSessoM", "CodiceFiscale", "Cognome", "Nome", "FacebookId" })
                        profile[k] = body[k]?.DeepClone();
                    var gym = st.Gym(Int(body["IdRegistrazione"])) ?? st.Root["gyms"][0].AsObject();
                    profile["IdAnagrafica"] = st.NextId();
                    profile["EMail"] = email;
                    profile["SaldoPunti"] = 0.0;
                    profile["TipoUser"] = "Cliente";
                    profile["Avatar"] = null;
                    profile["IdRegistrazione"] = Int(gym["IdRegistrazione"]);
                    profile["UserId"] = Guid.NewGuid().ToString();
                    profile["Palestra"] = Str(st.Members[0]?["profile"]["Palestra"]);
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

            // Upsert on (exercise, day, card, tab); "ids" gives back each posted item's own ID, in
            // order, because the app writes it into its local primary key.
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
                    ids.Add(Int(it["ID"]));
                }
                st.Save();
                return Reply(c, new JsonObject { ["Value"] = new JsonObject { ["ids"] = ids }.ToJsonString(Compact) });
            });

            // custom=true includes the values of the gym's own measures (keys past the built-in 0..14).
            Get("measuresapi/getmeasures", (c, m) =>
            {
                var custom = string.Equals(c.Request.Query["custom"], "true", StringComparison.OrdinalIgnoreCase);
                return Reply(c, new JsonArray(List(m, "measures").Where(x => custom || Int(x["KeyName"]) < 15).Select(x => x.DeepClone()).ToArray()));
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
                return Reply(c, new JsonObject { ["Value"] = new JsonObject { ["ids"] = ids }.ToJsonString(Compact) });
            });

            Get("measuresapi/getcustommeasures", (c, m) =>
                Reply(c, st.Gym(Int(m["profile"]["IdRegistrazione"]))?["customMeasures"] ?? new JsonArray()));

            Get("measuresapi/getplicometry", (c, m) => Reply(c, Dated(m, "plicometry", c)));
            Get("measuresapi/getbia", (c, m) => Reply(c, Dated(m, "bia", c)));

            // start and end come as yyyy/MM/dd with the device's date separator; both days count.
            Get("userapi/getevents", (c, m) =>
            {
                var from = QueryDate(c, "start") ?? DateTime.MinValue;
                var to = QueryDate(c, "end") ?? DateTime.MaxValue;
                return Reply(c, new JsonArray(List(m, "events")
                    .Select(e => (e, start: DateTimeOffset.Parse(Str(e["DataInizio"]), CultureInfo.InvariantCulture)))
                    .Where(x => x.start.Date >= from && x.start.Date <= to)
                    .OrderBy(x => x.start).Select(x => x.e.DeepClone()).ToArray()));
            });

            Get("pushnotificationsapi", (c, m) => Reply(c, new JsonArray(List(m, "notifications")
                .OrderByDescending(n => DateTimeOffset.Parse(Str(n["DataInvio"]), CultureInfo.InvariantCulture)).Select(n => n.DeepClone()).ToArray())));

            Get("userapi/getsmartstart", (c, m) => m["smartStart"] is JsonObject s ? Reply(c, s) : Results.Ok());

            Post("userapi/postsmartstart", (c, m, body) =>
            {
                if (body["SmartStart"] is not JsonObject s) return Bad("SmartStart missing");
                s = s.DeepClone().AsObject();
                s["IdUser"] = Int(m["profile"]["IdAnagrafica"]);
                m["smartStart"] = s;
                st.Save();
                return Reply(c, s);
            });

            // The gym's active questionnaire; the member's last answers to it ride along as "Risposte".
            Get("userapi/getquestionnaire", (c, m) =>
            {
                if (st.Gym(Int(m["profile"]["IdRegistrazione"]))?["questionnaire"] is not JsonObject stored) return Results.Ok();
                var q = stored.DeepClone().AsObject();
                if (q["Struttura"] is JsonArray s) q["Struttura"] = s.ToJsonString(Compact);
                var answers = List(m, "questionnaireAnswers").FirstOrDefault(a => Int(a["Id_Questionario"]) == Int(q["IdQuestionario"]));
                if (answers != null) q["Risposte"] = answers["Risposte"]?.DeepClone();
                return Reply(c, q);
            });

            Post("userapi/postquestionnaire", (c, m, body) =>
            {
                var id = Int(body["Id_Questionario"]);
                var q = st.Gym(Int(m["profile"]["IdRegistrazione"]))?["questionnaire"];
                if (q is null || Int(q["IdQuestionario"]) != id) return Results.Text("{\"Message\":\"No such questionnaire\"}", JsonType, statusCode: 404);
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
                if (doc is null) return Results.Text("{\"Message\":\"No such document\"}", JsonType, statusCode: 404);
                if (doc["FlagScaricabile"]?.GetValue<bool>() != true) return Results.Text("{\"Message\":\"Document not downloadable\"}", JsonType, statusCode: 403);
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
                var body = await ReadJson(c);
                lock (st)
                {
                    var m = body?["email"] is null ? st.Members[0].AsObject() : st.MemberByEmail(Str(body["email"]));
                    if (m?["diet"] is not JsonObject d) return Results.NotFound();
                    var date = Str(body?["date"]);
                    if (date != null && !DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                        return Bad("date must be yyyy-MM-dd or null");
                    d["DataRealizzazione"] = date is null ? null : date + "T00:00:00";
                    st.Save();
                    return Reply(c, new JsonObject { ["IdDieta"] = Int(d["IdDieta"]), ["DataRealizzazione"] = d["DataRealizzazione"]?.DeepClone() });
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
                r["IdUser"] = Int(m["profile"]["IdAnagrafica"]);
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
                        return Results.Text("{\"success\":false,\"message\":\"Invalid API key\"}", JsonType, statusCode: 401);
                    var m = st.MemberByEmail(Str(body?["email"]));
                    if (m is null || Str(m["dietPasswordSha256"]) != Sha256(Str(body?["password"]) ?? ""))
                        return Results.Text("{\"success\":false,\"message\":\"Invalid credentials\"}", JsonType, statusCode: 401);
                    var token = Issue(st, "diet", Int(m["profile"]["IdAnagrafica"]), 24);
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
                        return m is null ? Results.Text("{\"success\":false,\"message\":\"Unauthorized\"}", JsonType, statusCode: 401) : handler(c, m);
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

            // The foods of the planned recipes over [fromDate, toDate), grouped by variety; foods
            // with no variety (condiments) go in the group with no name. Quantity is one portion,
            // Repeat how many times it is planned.
            Get("api/shoppingList", (c, m) =>
            {
                var from = QueryDate(c, "fromDate") ?? DateTime.Today;
                var to = QueryDate(c, "toDate") ?? from.AddDays(7);
                var foods = st.Root["dietService"]["foods"];
                var needed = new Dictionary<string, (int quantity, int repeat)>();
                for (var day = from.Date; day < to.Date; day = day.AddDays(1))
                    foreach (var meal in Plan(m, day) ?? new JsonArray())
                        foreach (var id in Ids(meal["Recipes"]))
                            foreach (var f in st.Root["dietService"]["recipes"][id]?["Foods"]?.AsArray() ?? new JsonArray())
                            {
                                var fid = Str(f["FoodId"]);
                                needed.TryGetValue(fid, out var n);
                                needed[fid] = (Math.Max(n.quantity, (int)Dbl(f["Quantity"])), n.repeat + 1);
                            }
                var groups = needed.GroupBy(n => Str(foods[n.Key]?["Variety"])).OrderBy(g => g.Key is null).ThenBy(g => g.Key, StringComparer.Ordinal);
                return Reply(c, new JsonObject { ["success"] = true, ["data"] = new JsonArray(groups.Select(g => (JsonNode)new JsonObject
                {
                    ["GroupItem"] = g.Key is null ? null : new JsonObject { ["Name"] = g.Key },
                    ["Foods"] = new JsonArray(g.Select(n => (JsonNode)new JsonObject
                    {
                        ["Food"] = g.Key is null ? null : new JsonObject { ["Name"] = g.Key, ["Image"] = null },
                        ["Name"] = Str(foods[n.Key]?["Name"]) ?? n.Key,
                        ["Quantity"] = n.Value.quantity,
                        ["Repeat"] = n.Value.repeat,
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

            app.MapGet("/news/{**path}", (string path) =>
                Results.Text("<html><body><h1>Palestra Demo</h1><p>" + System.Net.WebUtility.HtmlEncode(path) + "</p></body></html>", "text/html; charset=utf-8"));

            // Player config: request.files.progressive[] with width and url, as the app reads it.
            app.MapGet("/vimeo/video/{id}/config", (HttpContext c, string id) =>
            {
                string file;
                lock (st) file = Video(st, id, null);
                if (file is null) return Results.NotFound();
                var p = new JsonObject { ["profile"] = "165", ["width"] = 640, ["height"] = 360, ["fps"] = 25.0, ["mime"] = "video/mp4", ["url"] = Site(c) + file, ["cdn"] = "local", ["id"] = id, ["origin"] = "local", ["quality"] = "360p" };
                return Reply(c, new JsonObject { ["request"] = new JsonObject { ["files"] = new JsonObject { ["progressive"] = new JsonArray(p) } } });
            });

            // Video info: a query string whose player_response is JSON with streamingData.formats[0].url.
            app.MapGet("/youtube/get_video_info", (HttpContext c) =>
            {
                string id = c.Request.Query["video_id"], file;
                lock (st) file = id is null ? null : Video(st, id, null);
                if (file is null) return Results.Text("status=fail&errorcode=100&reason=Video+unavailable", "application/x-www-form-urlencoded");
                var player = new JsonObject { ["streamingData"] = new JsonObject { ["formats"] = new JsonArray(new JsonObject { ["itag"] = 18, ["url"] = Site(c) + file, ["mimeType"] = "video/mp4", ["width"] = 640, ["height"] = 360 }) } };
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

        static string Site(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}";

        static IResult Reply(HttpContext c, JsonNode node) =>
            Results.Text((node?.ToJsonString(Compact) ?? "null").Replace("{site}", Site(c)), JsonType);

        static IResult Denied() =>
            Results.Text("{\"Message\":\"Authorization has been denied for this request.\"}", JsonType, statusCode: 401);

        static IResult Bad(string message) =>
            Results.Text(new JsonObject { ["Message"] = message }.ToJsonString(), JsonType, statusCode: 400);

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
}
