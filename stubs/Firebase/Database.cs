// Replacement for the Firebase Realtime Database client and server: a JSON tree in memory. Only what the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        internal static JsonObject root = [];
        public static FirebaseDatabase DefaultInstance { get; } = new();
        public DatabaseReference RootReference => new();
    }

    public record DatabaseReference
    {
        string[] path = [];
        string orderBy;
        int limit = int.MaxValue;

        public DatabaseReference Child(string pathString) => new DatabaseReference { path = [.. path, .. pathString.Split('/')] };
        public DatabaseReference OrderByChild(string path) => this with { orderBy = path };
        public DatabaseReference LimitToLast(int limit) => this with { limit = limit };

        public Task SetRawJsonValueAsync(string json)
        {
            JsonNode value = JsonNode.Parse(json);
            if (path.Length == 0)
            {
                FirebaseDatabase.root = (JsonObject)value;
            }
            else
            {
                path.SkipLast(1).Aggregate(FirebaseDatabase.root, (node, key) => (JsonObject)(node[key] ??= new JsonObject()))[path[^1]] = value;
            }
            // The write is complete before the task is returned, while the real client's task ends
            // only once the database has taken the write.
            return Task.CompletedTask;
        }

        // The children by the value of the OrderByChild child, then by key, ascending; the last n of them.
        public Task<DataSnapshot> GetValueAsync()
        {
            JsonNode node = path.Aggregate((JsonNode)FirebaseDatabase.root, (parent, key) => parent?[key]);
            // A text value in the order child sorts with the missing ones, ahead of every number;
            // Firebase puts strings after numbers.
            IEnumerable<JsonNode> children = (node as JsonObject ?? new JsonObject())
                .OrderBy(c => orderBy != null && c.Value?[orderBy] is JsonValue v && v.TryGetValue(out double d) ? d : double.MinValue)
                .ThenBy(c => c.Key, StringComparer.Ordinal).Select(c => c.Value);
            return Task.FromResult(new DataSnapshot(node, children.TakeLast(limit)));
        }
    }

    public class DataSnapshot(JsonNode node, IEnumerable<JsonNode> children = null)
    {
        public IEnumerable<DataSnapshot> Children => (children ?? (node as JsonObject)?.Select(c => c.Value) ?? []).Select(c => new DataSnapshot(c));

        // A whole number as long, text as string.
        public object Value => node?.GetValueKind() switch
        {
            JsonValueKind.Number => node.GetValue<long>(),
            JsonValueKind.String => node.GetValue<string>(),
            _ => null
        };

        public DataSnapshot Child(string path) => new DataSnapshot(node?[path]);
    }
}
