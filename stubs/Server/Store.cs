// Part of the backend stand-in: the data, held in memory. Tables are JSON arrays loaded at start
// from the seed files in Seed/ (each file an object of table name -> rows) and changed by the POSTs.
using Newtonsoft.Json.Linq;

namespace StubServer;

public sealed class Store
{
    readonly Dictionary<string, JArray> tables = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Every read-modify-write of the tables takes this lock.</summary>
    public object Sync { get; } = new();

    /// <summary>Bearer tokens issued at login: token -> employee number.</summary>
    public Dictionary<string, string> Tokens { get; } = new();

    /// <summary>GPS provider hashes issued at login.</summary>
    public HashSet<string> GpsTokens { get; } = new();

    public static Store Load(string folder)
    {
        var store = new Store();
        if (!Directory.Exists(folder))
            return store;
        foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f))
            foreach (var table in JObject.Parse(File.ReadAllText(file)).Properties())
                store.Table(table.Name).Merge(table.Value);
        return store;
    }

    public JArray Table(string name)
    {
        lock (Sync)
        {
            if (!tables.TryGetValue(name, out var rows))
                tables[name] = rows = new JArray();
            return rows;
        }
    }

    /// <summary>Rows of a table as JObjects.</summary>
    public IEnumerable<JObject> Rows(string name) => Table(name).Children<JObject>();

    /// <summary>A new id for a table: one above the highest value of its id field.</summary>
    public int NextId(string table, string field)
    {
        lock (Sync)
            return Rows(table).Select(r => (int?)r[field] ?? 0).DefaultIfEmpty(0).Max() + 1;
    }

    public JObject Employee(string employeeNumber) =>
        Rows("employees").FirstOrDefault(e => (string)e["employeeNumber"] == employeeNumber);
}
