// Stand-in for the PMS back end, which can't be had here. It keeps JSON records in memory, one
// collection per path, serves the generic REST calls that the library's clients make, and prints
// one line a request with the session headers that came with it.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var collections = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);

app.Map("/{**path}", async (HttpContext context, string path) =>
{
    var request = context.Request;
    string Header(string name) => request.Headers.TryGetValue(name, out var value) ? value.ToString() : "-";
    Console.WriteLine($"{request.Method} /{path}{request.QueryString} HId={Header("HId")} UId={Header("UId")} DId={Header("DId")} P={Header("P")} RequestSource={Header("RequestSource")}");

    JsonNode body = request.ContentLength > 0 || request.Headers.ContentType.Count > 0
        ? await JsonNode.ParseAsync(request.Body)
        : null;

    lock (collections)
    {
        // The last segment of a path is taken as a record's id in the collection before it.
        int slash = path.LastIndexOf('/');
        string parentPath = slash < 0 ? "" : path[..slash];
        string id = path[(slash + 1)..];
        var parent = collections.GetValueOrDefault(parentPath) ?? new List<JsonObject>();
        int index = parent.FindIndex(record => string.Equals(IdOf(record)?.ToString(), id, StringComparison.OrdinalIgnoreCase));

        switch (request.Method, body)
        {
            case ("GET", _) when collections.TryGetValue(path, out var list):
                int skip = int.TryParse(request.Query["skip"], out var s) ? s : 0;
                int take = int.TryParse(request.Query["take"], out var t) ? t : int.MaxValue;
                return Results.Json(new JsonArray(list.Skip(skip).Take(take).Select(record => record.DeepClone()).ToArray()));
            case ("GET", _) when index >= 0:
                return Results.Json(parent[index]);
            case ("POST", JsonArray array):
                var stored = array.Select(item => Store(path, item.AsObject().DeepClone().AsObject())).ToArray();
                return Results.Json(new JsonArray(stored));
            case ("POST", JsonObject record):
                return Results.Json(Store(path, record));
            case ("PUT", JsonArray array):
                collections[path] = array.Select(item => item.DeepClone().AsObject()).ToList();
                return Results.Json(array);
            case ("PUT", JsonObject record) when index >= 0:
                parent[index] = record;
                return Results.Json(record);
            case ("DELETE", _) when index >= 0:
                parent.RemoveAt(index);
                return Results.NoContent();
            default:
                return Results.NotFound();
        }
    }
});

app.Run();

// Finds the id without regard to the case of its name: the anonymous client writes camelCase.
string IdKey(JsonObject record) =>
    record.Select(property => property.Key).FirstOrDefault(name => string.Equals(name, "id", StringComparison.OrdinalIgnoreCase)) ?? "Id";

JsonNode IdOf(JsonObject record) => record[IdKey(record)];

// Stores a record in its collection, with a new Guid as its id where it has none.
JsonNode Store(string path, JsonObject record)
{
    if (IdOf(record) == null)
    {
        record[IdKey(record)] = Guid.NewGuid().ToString();
    }

    if (!collections.TryGetValue(path, out var list))
    {
        collections[path] = list = new List<JsonObject>();
    }

    list.Add(record);
    return record.DeepClone();
}
