// Stand-in for the gym's coaching server and the diet service, for running and testing the app here.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServer;

/// <summary>
/// The server's whole state as one JSON document in {stateDir}/state.json: members and their
/// data, the gyms, the diet service's catalogue and the issued tokens. It is seeded from
/// seed.json when the folder holds no state yet, and written back after every change.
/// Callers lock the instance around each read-modify-save.
/// </summary>
internal sealed class State
{
    public static readonly JsonSerializerOptions Compact = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly JsonSerializerOptions Indented = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

    public readonly string Dir;
    public readonly JsonObject Root;
    readonly string file;

    public State(string dir)
    {
        Dir = dir;
        Directory.CreateDirectory(dir);
        file = Path.Combine(dir, "state.json");
        if (File.Exists(file))
        {
            Root = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            return;
        }
        Root = JsonNode.Parse(File.ReadAllText(SeedPath())).AsObject();
        foreach (var m in Root["members"].AsArray())
            PlaceEvents(m["events"] as JsonArray);
        Root["tokens"] = new JsonObject { ["access"] = new JsonObject(), ["refresh"] = new JsonObject(), ["diet"] = new JsonObject() };
        Save();
    }

    static string SeedPath()
    {
        var here = Path.Combine(AppContext.BaseDirectory, "seed.json");
        return File.Exists(here) ? here : Path.Combine(Path.GetDirectoryName(typeof(State).Assembly.Location), "seed.json");
    }

    /// <summary>
    /// Seeded events say how many days from today they start (inDays), at what time (at) and
    /// for how long (minutes); they get real dates, in the machine's offset, once, at seeding.
    /// </summary>
    static void PlaceEvents(JsonArray events)
    {
        foreach (var e in events?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
        {
            if (e["inDays"] is null) continue;
            var at = TimeSpan.Parse(Str(e["at"]) ?? "00:00", CultureInfo.InvariantCulture);
            var start = new DateTimeOffset(DateTime.Today.AddDays(Int(e["inDays"])).Add(at));
            e["DataInizio"] = start.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
            e["DataFine"] = start.AddMinutes(Int(e["minutes"])).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
            e.Remove("inDays"); e.Remove("at"); e.Remove("minutes");
        }
    }

    public void Save()
    {
        var tmp = file + ".tmp";
        File.WriteAllText(tmp, Root.ToJsonString(Indented));
        File.Move(tmp, file, true);
    }

    public int NextId()
    {
        var id = Int(Root["nextId"]);
        Root["nextId"] = id + 1;
        return id;
    }

    public JsonArray Members => Root["members"].AsArray();
    public JsonObject Tokens(string kind) => Root["tokens"][kind].AsObject();

    public JsonObject MemberById(int id) =>
        Members.OfType<JsonObject>().FirstOrDefault(m => Int(m["profile"]["IdAnagrafica"]) == id);

    public JsonObject MemberByEmail(string email) =>
        Members.OfType<JsonObject>().FirstOrDefault(m => string.Equals(Str(m["profile"]["EMail"]), email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public JsonObject Gym(int idRegistrazione) =>
        Root["gyms"].AsArray().OfType<JsonObject>().FirstOrDefault(g => Int(g["IdRegistrazione"]) == idRegistrazione);

    public JsonObject GymOf(JsonObject member) => Gym(Int(member["profile"]["IdRegistrazione"]));

    /// <summary>A member's list, created empty when missing (members made by sign-up start bare).</summary>
    public static JsonArray List(JsonObject member, string name) =>
        member[name] as JsonArray ?? (JsonArray)(member[name] = new JsonArray());

    // Lenient readers: the app sends numbers as numbers or strings, and some texts as JSON.
    public static string Str(JsonNode n) =>
        n is null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString(Compact);

    public static int Int(JsonNode n) => (int)Dbl(n);

    public static double Dbl(JsonNode n) =>
        double.TryParse(Str(n), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
}
