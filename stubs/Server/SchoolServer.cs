// Stand-in for the school's servers (school.example, app.example and portal.example), reached as
// /<host>/<path>. In memory, seeded from seed.json; it checks passwords, keeps sessions by cookie,
// and stores follows, profile changes, feedback, messages and hall passes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Bribeto.Server
{
    /// <summary>
    /// Serves an in-memory model of the school.example, app.example and portal.example endpoints
    /// through ASP.NET Core minimal routes, each path starting with the host name. Users and
    /// messages are loaded from a seed JSON file at construction, while facilities, activities,
    /// staff and info are read from that file on each request. A session is a cookie token made of
    /// the device id, the user sid and an HMAC of both, so GetSession can rebuild a session from
    /// any validly signed cookie it has not seen before. The appreg route records a device's
    /// follows and, when the query has a login key, signs a user in by password or Google token;
    /// Follows then decides which messages, activities and facility subscriptions a request sees.
    /// Most handlers take _lock around the shared lists and dictionaries. Each call to Changed
    /// moves _lastModified forward by at least one second, so the message and activity lists can
    /// answer If-Modified-Since with 304.
    /// </summary>
    public class User
    {
        public long Sid;
        public string Email, Password, Signin, FirstName, LastName, Custom1, NotifyEmail, NotifyPhone, Phone, Locale;
        public bool IsStaff;
        public HashSet<long> Follows = new HashSet<long>();
    }

    public class Session
    {
        public string Token, Uuid;
        public User User;
    }

    public class SchoolServer
    {
        const long Everyone = 196423;
        const string CookieName = "sid";

        readonly object _lock = new object();
        readonly JsonNode _seed;
        readonly List<User> _users = new List<User>();
        readonly Dictionary<string, HashSet<long>> _devices = new Dictionary<string, HashSet<long>>();
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly List<JsonObject> _messages = new List<JsonObject>();
        readonly List<JsonObject> _feedback = new List<JsonObject>();
        readonly Dictionary<long, JsonObject> _hallpasses = new Dictionary<long, JsonObject>();
        readonly Dictionary<string, byte[]> _attachments = new Dictionary<string, byte[]>();
        DateTime _lastModified;
        long _nextId = 100000;
        static WebApplication _started;

        public SchoolServer(string seedPath)
        {
            _seed = JsonNode.Parse(File.ReadAllText(seedPath));
            foreach (var u in _seed["users"].AsArray())
            {
                _users.Add(new User
                {
                    Sid = (long)u["sid"], Email = (string)u["email"], Password = (string)u["password"], Signin = (string)u["signin"] ?? "pwd",
                    FirstName = (string)u["first_name"], LastName = (string)u["last_name"], IsStaff = (bool)u["is_staff"],
                    Custom1 = (string)u["custom1"], NotifyEmail = (string)u["notify_email"], NotifyPhone = (string)u["notify_phone"],
                    Phone = (string)u["phone"], Follows = u["follows"].AsArray().Select(f => (long)f).ToHashSet()
                });
            }
            foreach (var m in _seed["messages"].AsArray())
            {
                var msg = m.DeepClone().AsObject();
                msg["date"] = DateTime.Today.AddDays(-(int)m["days_ago"]).ToString("MMM d, yyyy");
                msg["time"] = DateTime.UtcNow.AddDays(-(int)m["days_ago"]).ToString("o");
                _messages.Add(msg);
            }
            Changed();
        }

        /// <summary>
        /// Starts the server on 127.0.0.1 (port 0 takes a free one) and returns its address.
        /// </summary>
        public static async Task<Uri> StartAsync(int port = 0, string seedPath = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            new SchoolServer(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")).Map(app);
            await app.StartAsync();
            _started = app;
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new Uri(address.TrimEnd('/') + "/");
        }

        public static async Task Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Console.WriteLine($"School server stand-in at {await StartAsync(port)}");
            await _started.WaitForShutdownAsync();
        }

        void Changed()
        {
            var now = DateTime.UtcNow;
            now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            _lastModified = now > _lastModified ? now : _lastModified.AddSeconds(1);
        }

        static string Sign(string text) => Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes("bribeto-stand-in"), Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// The session of the request's cookie. The cookie names its device and user and is signed,
        /// so a session outlives a restart of this server.
        /// </summary>
        Session GetSession(HttpContext c)
        {
            if (c.Request.Cookies.TryGetValue(CookieName, out var token))
            {
                if (_sessions.TryGetValue(token, out var known))
                {
                    return known;
                }
                var parts = token.Split('.');
                if (parts.Length == 3 && Sign(parts[0] + "." + parts[1]) == parts[2])
                {
                    return _sessions[token] = new Session { Token = token, Uuid = parts[0], User = _users.FirstOrDefault(u => u.Sid.ToString() == parts[1]) };
                }
            }
            return new Session();
        }

        /// <summary>
        /// Hands the device a cookie for its session as it now stands.
        /// </summary>
        void IssueCookie(HttpContext c, Session s)
        {
            var payload = $"{s.Uuid}.{s.User?.Sid ?? 0}";
            s.Token = payload + "." + Sign(payload);
            _sessions[s.Token] = s;
            c.Response.Headers.Append("Set-Cookie", $"{CookieName}={s.Token}; Domain=example; Path=/");
        }

        HashSet<long> Follows(Session s)
        {
            if (s.User != null)
            {
                return s.User.Follows;
            }
            return s.Uuid != null && _devices.TryGetValue(s.Uuid, out var f) ? f : new HashSet<long> { Everyone };
        }

        JsonObject Facility(JsonNode f, Session s)
        {
            var o = new JsonObject
            {
                ["sid"] = (long)f["sid"], ["category"] = (string)f["category"], ["name"] = (string)f["name"],
                ["short_name"] = (string)f["short_name"], ["timestamp"] = 1, ["zipcode"] = (string)f["zipcode"],
                ["subscr"] = Follows(s).Contains((long)f["sid"]) ? 1 : 0, ["is_admin"] = 0
            };
            o["links"] = f["links"].DeepClone();
            return o;
        }

        static IResult Json(object node, int status = 200) => Results.Content(node is JsonNode n ? n.ToJsonString() : JsonSerializer.Serialize(node), "application/json", null, status);

        /// <summary>
        /// Answers 304 when the client's copy is not older than the last change, else the list with
        /// its Last-Modified.
        /// </summary>
        IResult Conditional(HttpContext c, JsonArray list)
        {
            var since = c.Request.GetTypedHeaders().IfModifiedSince;
            if (since.HasValue && since.Value.UtcDateTime >= _lastModified)
            {
                return Results.StatusCode(304);
            }
            c.Response.GetTypedHeaders().LastModified = _lastModified;
            return Json(list);
        }

        JsonObject Account(Session s, string alert = null)
        {
            var u = s.User;
            var follows = Follows(s);
            return new JsonObject
            {
                ["sid"] = u?.Sid, ["email"] = u?.Email, ["first_name"] = u?.FirstName, ["last_name"] = u?.LastName,
                ["is_staff"] = u?.IsStaff ?? false, ["phone"] = u?.Phone, ["notify_email"] = u?.NotifyEmail ?? "0",
                ["notify_phone"] = u?.NotifyPhone ?? "0", ["custom1"] = u?.Custom1, ["locale"] = u?.Locale,
                ["logout_url"] = u?.Signin == "google" ? "https://accounts.google.com/logout" : null,
                ["headline"] = (string)_seed["headline"], ["headline_url"] = (string)_seed["headline_url"],
                ["finfo"] = new JsonArray(follows.Select(id => (JsonNode)new JsonObject { ["sid"] = id, ["ts"] = 1 }).ToArray()),
                ["alert"] = alert
            };
        }

        public void Map(WebApplication app)
        {
            app.Use(async (c, next) =>
            {
                Console.WriteLine($"[server] {c.Request.Method} {c.Request.Path}{c.Request.QueryString}");
                await next();
            });

            // school.example
            app.MapPost("/school.example/user/appreg", (HttpContext c) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    var s = GetSession(c);
                    s.Uuid = form["uuid"];
                    _devices.TryAdd(s.Uuid, null);
                    var sent = JsonSerializer.Deserialize<List<long>>(string.IsNullOrEmpty(form["facilities"]) ? "[]" : form["facilities"].ToString());
                    if (_devices[s.Uuid] == null)
                    {
                        _devices[s.Uuid] = sent.Append(Everyone).ToHashSet();
                    }
                    string alert = null;
                    if (c.Request.Query.ContainsKey("login"))
                    {
                        User user = null;
                        if (!string.IsNullOrEmpty(form["login"]))
                        {
                            user = _users.FirstOrDefault(u => u.Email.Equals(form["login"], StringComparison.OrdinalIgnoreCase) && u.Password != "" && u.Password == form["pwd"]);
                            alert = user == null ? "Sign In was not successful. Please check your email and password." : null;
                        }
                        else if (form["o2is"] == "google" && form["o2tk"].ToString().StartsWith("google-account:"))
                        {
                            var email = form["o2tk"].ToString().Substring("google-account:".Length);
                            user = _users.FirstOrDefault(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
                        }
                        s.User = user;
                        Changed();
                    }
                    IssueCookie(c, s);
                    var account = Account(s, alert);
                    account["flist_rm"] = new JsonArray(sent.Where(id => !Follows(s).Contains(id)).Select(id => (JsonNode)id).ToArray());
                    return Json(account);
                }
            });
            app.MapPost("/school.example/user/logout", (HttpContext c) =>
            {
                lock (_lock)
                {
                    var s = GetSession(c);
                    s.User = null;
                    IssueCookie(c, s);
                    Changed();
                    return Json(new JsonObject());
                }
            });
            app.MapMethods("/school.example/api/u/", new[] { "PATCH" }, (HttpContext c) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    var u = GetSession(c).User;
                    if (u == null)
                    {
                        return Json(new JsonObject { ["sid"] = new JsonArray("Please sign in.") }, 403);
                    }
                    var email = form["email"].ToString();
                    if (!email.Contains('@') || _users.Any(o => o != u && o.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
                    {
                        return Json(new JsonObject { ["email"] = new JsonArray("Enter a valid email address that is not in use.") }, 400);
                    }
                    u.Email = email;
                    u.FirstName = form["first_name"];
                    u.LastName = form["last_name"];
                    u.NotifyEmail = form["notify_email"];
                    u.NotifyPhone = form["notify_phone"];
                    u.Phone = form["phone"];
                    u.Locale = form["locale"];
                    u.Custom1 = form["custom1"];
                    return Json(new JsonObject { ["alert"] = "Saved" });
                }
            });
            app.MapPost("/school.example/user/login", (HttpContext c) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    var email = form["username"].ToString();
                    if (form["register"] != "1")
                    {
                        return Json(new JsonObject { ["alert"] = "Please use the app's Sign-In." });
                    }
                    if (_users.Any(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
                    {
                        return Json(new JsonObject { ["alert"] = "An account with this email already exists. Please sign in." });
                    }
                    var user = new User
                    {
                        Sid = ++_nextId, Email = email, Password = form["password"], Signin = "pwd", FirstName = form["first_name"],
                        LastName = form["last_name"], Custom1 = form["custom1"], NotifyEmail = "0", NotifyPhone = "0", Phone = "",
                        Follows = new HashSet<long> { Everyone }
                    };
                    _users.Add(user);
                    return Json(new JsonObject { ["sid"] = user.Sid, ["alert"] = "Saved" });
                }
            });
            app.MapPost("/school.example/user/feedback", (HttpContext c) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    _feedback.Add(new JsonObject { ["email"] = (string)form["email"], ["msg"] = (string)form["msg"] });
                    return Json(new JsonObject { ["alert"] = "Thank you for your feedback!" });
                }
            });
            // portal.example
            app.MapGet("/portal.example/api/u/login", (string email, string xsso) =>
            {
                lock (_lock)
                {
                    var u = _users.FirstOrDefault(o => o.Email.Equals(email ?? "", StringComparison.OrdinalIgnoreCase));
                    return Json(u == null
                        ? new JsonObject { ["action"] = "signup", ["detail"] = "" }
                        : new JsonObject { ["action"] = xsso == "1" ? "pwd" : u.Signin, ["detail"] = u.FirstName });
                }
            });
            app.MapGet("/portal.example/i", (string tag) =>
                Json(new JsonArray(_seed["info"].AsArray().Where(i => (string)i["tag"] == tag).Select(i => i.DeepClone()).ToArray())));
            app.MapGet("/portal.example/user/staff.json", (long? f) =>
                Json(new JsonArray(_seed["staff"].AsArray().Where(i => f == null || (long)i["f_id"] == f).Select(i => i.DeepClone()).ToArray())));
            app.MapGet("/portal.example/api/staff/", () => Json(new JsonArray(_seed["staff"].AsArray().Select(i => i.DeepClone()).ToArray())));
            app.MapGet("/portal.example/api/{name}", (HttpContext c, string name) =>
            {
                var items = _seed["info"].AsArray().Where(i => (string)i["tag"] == name).ToList();
                if (items.Count == 0)
                {
                    return Results.NotFound();
                }
                lock (_lock)
                {
                    return items.Any(i => (bool?)i["auth"] == true) && GetSession(c).User == null
                        ? Results.StatusCode(403)
                        : Json(new JsonArray(items.Select(i => i.DeepClone()).ToArray()));
                }
            });

            // app.example
            app.MapGet("/app.example/m", (HttpContext c) =>
            {
                lock (_lock)
                {
                    var follows = Follows(GetSession(c));
                    var list = _messages.Where(m => follows.Contains((long)m["f_id"]))
                        .OrderByDescending(m => (string)m["time"])
                        .Select(m =>
                        {
                            var o = m.DeepClone().AsObject();
                            var f = _seed["facilities"].AsArray().First(x => (long)x["sid"] == (long)m["f_id"]);
                            o["fname"] = (string)f["name"];
                            o["f_ids"] = new JsonArray((long)m["f_id"]);
                            return (JsonNode)o;
                        });
                    return Conditional(c, new JsonArray(list.ToArray()));
                }
            });
            app.MapPost("/app.example/api/msg/", (HttpContext c) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    var u = GetSession(c).User;
                    if (u == null || !u.IsStaff)
                    {
                        return Json(new JsonObject { ["alert"] = "A staff account is required." }, 403);
                    }
                    var msg = new JsonObject
                    {
                        ["sid"] = ++_nextId, ["f_id"] = long.Parse(form["f_id"]), ["text"] = (string)form["text"],
                        ["date"] = DateTime.Today.ToString("MMM d, yyyy"), ["time"] = DateTime.UtcNow.ToString("o")
                    };
                    var photo = form.Files["photo"];
                    if (photo != null)
                    {
                        var bytes = new MemoryStream();
                        photo.CopyTo(bytes);
                        var name = $"{msg["sid"]}-{photo.FileName}";
                        _attachments[name] = bytes.ToArray();
                        var size = ImageSize(bytes.ToArray());
                        msg["atts"] = new JsonArray(new JsonObject { ["url"] = "https://app.example/att/" + name, ["title"] = photo.FileName, ["x"] = size?.Item1, ["y"] = size?.Item2 });
                    }
                    _messages.Add(msg);
                    Changed();
                    return Json(new JsonObject { ["sid"] = (long)msg["sid"] });
                }
            });
            app.MapGet("/app.example/att/{name}", (string name) =>
                _attachments.TryGetValue(name, out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());
            app.MapGet("/app.example/api/f/{ids?}", (HttpContext c, string ids) =>
            {
                lock (_lock)
                {
                    var s = GetSession(c);
                    var wanted = ids?.Split(',').Select(long.Parse).ToHashSet();
                    var list = _seed["facilities"].AsArray().Where(f => wanted == null || wanted.Contains((long)f["sid"]))
                        .Select(f => (JsonNode)Facility(f, s));
                    return Json(new JsonArray(list.ToArray()));
                }
            });
            app.MapPost("/app.example/f/{id}/subscribe/{on}", (HttpContext c, long id, bool on) =>
            {
                lock (_lock)
                {
                    var s = GetSession(c);
                    if (s.User == null)
                    {
                        return Json(new JsonObject { ["alert"] = "Please sign in to follow classes and groups." });
                    }
                    if (on && (bool?)_seed["facilities"].AsArray().FirstOrDefault(f => (long)f["sid"] == id)?["closed"] == true)
                    {
                        return Json(new JsonObject { ["alert"] = "This group is not open to new followers." });
                    }
                    if (on)
                    {
                        s.User.Follows.Add(id);
                    }
                    else
                    {
                        s.User.Follows.Remove(id);
                    }
                    Changed();
                    return Json(new JsonObject { ["alert"] = null });
                }
            });
            app.MapGet("/app.example/a", (HttpContext c) =>
            {
                lock (_lock)
                {
                    var follows = Follows(GetSession(c));
                    var list = _seed["activities"].AsArray().Where(a => follows.Contains((long)a["f_id"])).Select(a => (JsonNode)new JsonObject
                    {
                        ["sid"] = (long)a["sid"], ["date"] = DateTime.Today.AddDays((int)a["day"]).ToString("yyyy-MM-dd"),
                        ["start24"] = (string)a["start24"], ["end"] = (string)a["end"], ["name"] = (string)a["name"],
                        ["fname"] = (string)_seed["facilities"].AsArray().First(f => (long)f["sid"] == (long)a["f_id"])["name"],
                        ["location"] = (string)a["location"], ["description"] = (string)a["description"]
                    });
                    return Conditional(c, new JsonArray(list.ToArray()));
                }
            });
            app.MapGet("/app.example/api/hallpass/", () => Json(new JsonObject { ["destinations"] = _seed["hallpass_destinations"].DeepClone() }));
            app.MapPost("/app.example/api/hallpass/", (HttpContext c) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    var u = GetSession(c).User;
                    if (u == null)
                    {
                        return Json(new JsonObject { ["alert"] = "Please sign in." }, 403);
                    }
                    var pass = new JsonObject
                    {
                        ["id"] = ++_nextId, ["user"] = u.Sid, ["dest"] = (string)form["dest"],
                        ["expires"] = DateTime.UtcNow.AddMinutes(10).ToString("o"), ["active"] = true
                    };
                    _hallpasses[(long)pass["id"]] = pass;
                    return Json(new JsonObject { ["expires"] = (string)pass["expires"], ["params"] = $"id={pass["id"]}&dest={WebUtility.UrlEncode((string)form["dest"])}" });
                }
            });
            app.MapGet("/app.example/user/hallpass/", (long id, string dest) =>
            {
                lock (_lock)
                {
                    _hallpasses.TryGetValue(id, out var pass);
                    var status = pass == null || !(bool)pass["active"] ? "Ended"
                        : DateTimeOffset.Parse((string)pass["expires"]) > DateTimeOffset.UtcNow ? "Active" : "Expired";
                    var passId = status == "Active" ? id.ToString() : "";
                    var html = $"<html><head><script>function get_hallpass_id() {{ return \"{passId}\"; }}</script></head>"
                        + $"<body><h1>Hall Pass: {WebUtility.HtmlEncode((string)pass?["dest"] ?? dest)}</h1><p>{status}</p></body></html>";
                    return Results.Content(html, "text/html");
                }
            });
            app.MapPost("/app.example/api/hallpass/{id}", (HttpContext c, long id) =>
            {
                var form = c.Request.ReadFormAsync().Result;
                lock (_lock)
                {
                    if (!_hallpasses.TryGetValue(id, out var pass) || form["action"] != "end")
                    {
                        return Json(new JsonObject { ["alert"] = "No such hall pass." }, 404);
                    }
                    pass["active"] = false;
                    return Json(new JsonObject { ["alert"] = "Hall pass ended." });
                }
            });
        }

        /// <summary>
        /// Width and height of a PNG or JPEG image, or null.
        /// </summary>
        static Tuple<int, int> ImageSize(byte[] b)
        {
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P')
            {
                return Tuple.Create(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
            }
            for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            {
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC2)
                {
                    return Tuple.Create(b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
                }
            }
            return null;
        }
    }
}
