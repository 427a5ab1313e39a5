// Stand-in for the Kafka REST proxy (AppSettings.KafkaRestProxyUrl): POST /topics/{topic} in the v2 JSON/Avro
// formats; Avro values are checked against the schema sent with them; records go to kafka/{topic}.jsonl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed partial class LoopbackServer
    {
        private readonly Dictionary<string, int> _schemaIds = new Dictionary<string, int>();
        private readonly List<Avro> _schemas = new List<Avro>();

        private static Response Kafka(int status, int code, string message)
        {
            return Response.Json(status, new JObject { ["error_code"] = code, ["message"] = message }, "application/vnd.kafka.v2+json");
        }

        private Response Topic(Request r, string topic)
        {
            if (r.Method != "POST")
                return Kafka(405, 405, "HTTP 405 Method Not Allowed");
            if (!Regex.IsMatch(topic, "^[A-Za-z0-9._-]+$"))
                return Kafka(404, 40401, "Topic not found.");
            var type = (r.Header("Content-Type") ?? "").Split(';')[0].Trim().ToLowerInvariant();
            var isAvro = type == "application/vnd.kafka.avro.v2+json";
            if (!isAvro && type != "application/vnd.kafka.json.v2+json")
                return Kafka(415, 415, "HTTP 415 Unsupported Media Type");
            var accept = r.Header("Accept");
            if (accept != null && !accept.Split(',').Select(a => a.Split(';')[0].Trim()).Any(a => a == "application/vnd.kafka.v2+json" || a == "application/json" || a == "*/*"))
                return Kafka(406, 406, "HTTP 406 Not Acceptable");
            JObject body;
            try
            {
                body = JObject.Parse(r.BodyText);
            }
            catch (JsonException e)
            {
                return Kafka(400, 400, "Malformed JSON: " + e.Message);
            }
            if (!(body["records"] is JArray records) || records.Count == 0 || records.Any(x => !(x is JObject rec) || rec["value"] == null))
                return Kafka(422, 422, "records must be a non-empty list of objects with a value");

            int? schemaId = null;
            if (isAvro)
            {
                Avro schema;
                var text = (string)body["value_schema"];
                lock (_lock)
                {
                    if (text != null)
                    {
                        try
                        {
                            schema = new Avro(text);
                        }
                        catch (Exception e) when (e is JsonException || e is FormatException)
                        {
                            return Kafka(422, 42201, "Input schema is an invalid Avro schema: " + e.Message);
                        }
                        var key = schema.Root.ToString(Formatting.None);
                        if (!_schemaIds.TryGetValue(key, out var id))
                        {
                            _schemas.Add(schema);
                            // IDs count from 1 within this server only; the REST proxy takes
                            // schema IDs from the Schema Registry, so a real ID will not match
                            // these numbers.
                            _schemaIds[key] = id = _schemas.Count;
                        }
                        schemaId = id;
                    }
                    else if ((int?)(body["value_schema_id"] ?? body["schema_value_id"]) is int id)
                    {
                        if (id < 1 || id > _schemas.Count)
                            return Kafka(404, 40403, "Schema not found");
                        schemaId = id;
                    }
                    else
                    {
                        return Kafka(422, 42203, "Request includes values and uses a format that requires schemas, but does not include value_schema or value_schema_id");
                    }
                    schema = _schemas[schemaId.Value - 1];
                }
                for (var i = 0; i < records.Count; i++)
                {
                    var error = schema.Check(schema.Root, records[i]["value"], "records[" + i + "].value");
                    if (error != null)
                        return Kafka(422, 42205, "Conversion of JSON to Avro failed: " + error);
                }
            }

            var offsets = new JArray();
            lock (_lock)
            {
                var path = Path.Combine(DataFolder, "kafka", topic + ".jsonl");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                long next = File.Exists(path) ? File.ReadLines(path).LongCount() : 0;
                // Every record gets partition 0 and the next line number of the file as its
                // offset. A partition or key given in a record is stored but has no effect,
                // whereas the REST proxy sends a record to the partition it names or to one chosen
                // by its key.
                File.AppendAllLines(path, records.Select(x => x.ToString(Formatting.None)));
                foreach (var _ in records)
                    offsets.Add(new JObject { ["partition"] = 0, ["offset"] = next++, ["error_code"] = null, ["error"] = null });
            }
            var answer = new JObject { ["offsets"] = offsets, ["key_schema_id"] = null, ["value_schema_id"] = schemaId };
            return Response.Json(200, answer, "application/vnd.kafka.v2+json");
        }
    }

    /// <summary>An Avro schema and the check of a value in Avro's JSON encoding (unions as {"branch": value}).</summary>
    internal sealed class Avro
    {
        private readonly Dictionary<string, JObject> _named = new Dictionary<string, JObject>();
        private readonly Dictionary<JObject, string> _fullNames = new Dictionary<JObject, string>();
        public readonly JToken Root;

        public Avro(string text)
        {
            Root = JToken.Parse(text);
            Register(Root, null);
        }

        private static bool IsNamed(string type)
        {
            return type == "record" || type == "error" || type == "enum" || type == "fixed";
        }

        private void Register(JToken schema, string space)
        {
            if (schema is JArray union)
            {
                foreach (var branch in union)
                    Register(branch, space);
            }
            else if (schema is JObject o)
            {
                var type = o["type"];
                if (type == null)
                    throw new FormatException("a schema object without type");
                if (type.Type != JTokenType.String)
                {
                    Register(type, space);
                    return;
                }
                var name = (string)type;
                if (IsNamed(name))
                {
                    space = (string)o["namespace"] ?? space;
                    _named[_fullNames[o] = FullName(o, space)] = o;
                    _named[((string)o["name"]).Split('.').Last()] = o;
                }
                if (name == "record" || name == "error")
                {
                    if (!(o["fields"] is JArray fields) || fields.Any(f => f["name"] == null || f["type"] == null))
                        throw new FormatException("record " + o["name"] + " needs fields with name and type");
                    foreach (var f in fields)
                        Register(f["type"], space);
                }
                else if (name == "enum" && !(o["symbols"] is JArray))
                {
                    throw new FormatException("enum " + o["name"] + " needs symbols");
                }
                else if (name == "array")
                {
                    Register(o["items"] ?? throw new FormatException("array needs items"), space);
                }
                else if (name == "map")
                {
                    Register(o["values"] ?? throw new FormatException("map needs values"), space);
                }
            }
            else if (schema.Type != JTokenType.String)
            {
                throw new FormatException("not a schema: " + schema);
            }
        }

        private static string FullName(JObject o, string space)
        {
            var name = (string)o["name"] ?? throw new FormatException("a named type without name");
            return name.Contains('.') || string.IsNullOrEmpty(space) ? name : space + "." + name;
        }

        /// <summary>The name a union branch has in the JSON encoding.</summary>
        private string BranchName(JToken branch)
        {
            if (branch is JObject o)
                return _fullNames.TryGetValue(o, out var full) ? full : BranchName(o["type"]);
            return branch.Type == JTokenType.String ? (string)branch : null;
        }

        /// <summary>Null when value fits schema, else where and why it does not.</summary>
        public string Check(JToken schema, JToken value, string path)
        {
            var isNull = value == null || value.Type == JTokenType.Null;
            if (schema is JArray union)
            {
                if (isNull)
                    return union.Any(b => BranchName(b) == "null") ? null : path + ": null is not a branch of the union";
                if (!(value is JObject wrap) || wrap.Count != 1)
                    return path + ": a union value must be written as {\"<branch>\": value}";
                var tag = wrap.Properties().First();
                // A branch also matches by its short name here. Avro's JSON encoding names a named
                // type in a union by its full name.
                var branch = union.FirstOrDefault(b => BranchName(b) is string n && (n == tag.Name || n.EndsWith("." + tag.Name, StringComparison.Ordinal)));
                return branch == null ? path + ": " + tag.Name + " is not a branch of the union" : Check(branch, tag.Value, path);
            }
            if (schema is JObject o)
            {
                if (o["type"].Type != JTokenType.String)
                    return Check(o["type"], value, path);
                switch ((string)o["type"])
                {
                    case "record":
                    case "error":
                        if (!(value is JObject record))
                            return path + ": a record must be an object";
                        foreach (JObject field in o["fields"])
                        {
                            var name = (string)field["name"];
                            var error = record[name] == null
                                ? field.ContainsKey("default") ? null : path + "." + name + ": missing field"
                                : Check(field["type"], record[name], path + "." + name);
                            if (error != null)
                                return error;
                        }
                        return null;
                    case "enum":
                        return value?.Type == JTokenType.String && o["symbols"].Values<string>().Contains((string)value) ? null : path + ": not a symbol of enum " + o["name"];
                    case "array":
                        return value is JArray items ? items.Select((x, i) => Check(o["items"], x, path + "[" + i + "]")).FirstOrDefault(e => e != null) : path + ": an array was expected";
                    case "map":
                        return value is JObject map ? map.Properties().Select(p => Check(o["values"], p.Value, path + "." + p.Name)).FirstOrDefault(e => e != null) : path + ": a map was expected";
                    case "fixed":
                        // Any string passes here. Avro also requires a fixed value to be exactly
                        // the schema's size in bytes.
                        return value?.Type == JTokenType.String ? null : path + ": a fixed value must be a string";
                    default:
                        return Check(o["type"], value, path);
                }
            }
            var type = (string)schema;
            switch (type)
            {
                case "null": return isNull ? null : path + ": null was expected";
                case "boolean": return value?.Type == JTokenType.Boolean ? null : path + ": a boolean was expected";
                case "int": return value?.Type == JTokenType.Integer && (long)value >= int.MinValue && (long)value <= int.MaxValue ? null : path + ": an int was expected";
                case "long": return value?.Type == JTokenType.Integer ? null : path + ": a long was expected";
                case "float":
                case "double": return value?.Type == JTokenType.Integer || value?.Type == JTokenType.Float ? null : path + ": a number was expected";
                case "bytes":
                case "string": return value?.Type == JTokenType.String ? null : path + ": a string was expected";
            }
            return _named.TryGetValue(type, out var named) ? Check(named, value, path) : path + ": unknown type " + type;
        }
    }
}
