// Part of the plain stand-in for the game's server (not the real server): one request as the
// handlers see it, and the reply they give.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// A request: its method, its route (the path without the leading and trailing slash, as the
    /// client's route table names it), its query, headers and body (parsed when it is a JSON
    /// object), and the player its session token proved, for the routes that need one.
    /// </summary>
    public sealed class ServerRequest
    {
        public string Method;
        public string Route;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body = "";
        public JsonObject BodyJson = new JsonObject();
        public PlayerRecord Player;

        /// <summary>A parameter from the JSON body, else from the query.</summary>
        public string Param(string name)
        {
            string value = Json.Str(BodyJson, name);
            if (value == null)
                Query.TryGetValue(name, out value);
            return value;
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>A reply: status, content type, body and extra headers.</summary>
    public sealed class ServerReply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static ServerReply JsonReply(int status, JsonNode body)
        {
            return new ServerReply { Status = status, Body = Encoding.UTF8.GetBytes(body == null ? "null" : body.ToJsonString()) };
        }

        /// <summary>An error reply: {"success": false, "error": message}.</summary>
        public static ServerReply Error(int status, string message)
        {
            return JsonReply(status, new JsonObject { ["success"] = false, ["error"] = message });
        }
    }
}
