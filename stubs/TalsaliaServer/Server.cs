// The stand-in back end's HTTP side: server list, health check, /app.php with its Krypto-encrypted
// query, the two photo uploads and the images they store. Formats follow the app's requests (ServerKommunikasjon) and its reply handlers.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Talsalia;
using Q = System.Collections.Generic.Dictionary<string, string>;

namespace TalsaliaServer
{
    public class Server : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly TimeZoneInfo Zone = OsloZone();
        readonly string baseUrl, basePath, prefix;
        HttpListener listener;

        public State State { get; } = new State();
        /// <summary>A copy of every SMS "sent" so far, in order, e.g. "SMS to +47 41234567: Talsalia activation code: 4821".</summary>
        public IList<string> SmsLog => State.SmsSnapshot();

        public Server(string baseUrl)
        {
            var u = new Uri(baseUrl);
            if (!u.IsLoopback) throw new ArgumentException("The stand-in server listens on loopback only: " + baseUrl);
            this.baseUrl = baseUrl.TrimEnd('/');
            basePath = u.AbsolutePath.TrimEnd('/');
            prefix = $"{u.Scheme}://{u.Host}:{u.Port}{basePath}/";
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = await listener.GetContextAsync(); } catch { break; }
                    _ = Task.Run(() => Serve(c));
                }
            });
        }

        public void Dispose() => listener?.Close();

        void Serve(HttpListenerContext c)
        {
            try
            {
                string path = c.Request.Url.AbsolutePath;
                if (path.StartsWith(basePath)) path = path[basePath.Length..];
                string method = c.Request.HttpMethod;
                if (method == "GET" && path == "/serverlist.json")
                    Send(c, 200, $"{{\"app_server\":\"{baseUrl}\",\"img_server\":\"{baseUrl}\",\"upl_server\":\"{baseUrl}\"}}", "application/json");
                else if (method == "GET" && (path == "/" || path == ""))
                    Send(c, 200, "Talsalia stand-in server", "text/plain");
                else if (method == "GET" && path == "/app.php")
                    Send(c, 200, Krypto.AES_encrypt(AppPhp(c.Request.RawUrl)), "text/plain");
                else if (method == "POST" && (path == "/upload_kontroll.php" || path == "/upload_sivilbil.php"))
                    Send(c, 200, Upload(c.Request, path == "/upload_sivilbil.php"), "text/plain");
                else if (method == "GET" && (path.StartsWith("/kontroller/") || path.StartsWith("/sivilbiler/")))
                {
                    byte[] file;
                    lock (State.Lock) State.Files.TryGetValue(Uri.UnescapeDataString(path[1..]), out file);
                    if (file == null) Send(c, 404, "not found", "text/plain");
                    else Send(c, 200, file, path.EndsWith(".png") ? "image/png" : Regex.IsMatch(path, @"\.jpe?g$") ? "image/jpeg" : "application/octet-stream");
                }
                else Send(c, 404, "not found", "text/plain");
            }
            catch (Exception e)
            {
                Console.WriteLine("(server error) " + e);
                try { Send(c, 500, "error", "text/plain"); } catch { }
            }
        }

        static void Send(HttpListenerContext c, int status, string body, string type) => Send(c, status, Encoding.UTF8.GetBytes(body), type);

        static void Send(HttpListenerContext c, int status, byte[] body, string type)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = type;
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body);
            c.Response.Close();
        }

        /// <summary>The reply text for one app.php request; "" for anything unreadable or unknown.</summary>
        string AppPhp(string rawUrl)
        {
            int i = rawUrl.IndexOf('?');
            Q q = new();
            try
            {
                foreach (var part in Krypto.AES_decrypt(Uri.UnescapeDataString(i < 0 ? "" : rawUrl[(i + 1)..])).Split('&'))
                {
                    int eq = part.IndexOf('=');
                    string key = eq > 0 ? part[..eq] : null;
                    if (key != null && Params.Contains(key)) q.TryAdd(key, WebUtility.UrlDecode(part[(eq + 1)..]));   // the first of a repeated name wins
                }
            }
            catch (Exception) { return ""; }
            lock (State.Lock)
            {
                try { return Dispatch(q); }
                catch (Exception e) { Console.WriteLine($"(server error) p={G(q, "p")}: {e}"); return ""; }
            }
        }

        // ---------------------------------------------------------------- app.php commands

        static readonly HashSet<string> Params = new(("passord navn melding msg kode bac z version os tt p telefon retning cc token lang deviceident uid akt_kode auth_kode " +
            "endringskode sms push gps_radius lat lon speed vr kid kontroll_id kontroll_lat kontroll_lon user_lat user_lon type_kontroll_id fartsgrense " +
            "bilde country fylke_id fylke tki polygon nick skilt transact rorb").Split(' '));

        string Dispatch(Q q)
        {
            var now = DateTime.UtcNow;
            string p = G(q, "p");
            User u = p is "l" or "r" or "ek" or "ep" or "error_report" ? null : Auth(q, p is not ("aktivering" or "send_sms"));
            Checkpoint k = State.Checkpoints.GetValueOrDefault(Int(G(q, p == "hki" ? "kontroll_id" : "kid")) ?? 0);
            switch (p)
            {
                case "l": return Login(q);
                case "r": return Register(q);
                case "aktivering":
                    if (u == null && Int(G(q, "uid")) is int uid and > 0)
                        u = State.Users.FirstOrDefault(x => x.Id == uid && PwdOk(x, G(q, "passord")));
                    if (u == null || u.ActivationCode != G(q, "akt_kode").Trim()) return "INVALID";
                    u.Activated = true;
                    return "ACTIVATED";
                case "send_sms":
                    if (u != null && !u.Activated) State.SendSms(u, "Talsalia activation code: " + u.ActivationCode);
                    return "";
                case "as":
                    if (u == null) return "";
                    u.AuthCode = State.NewCode();
                    State.SendSms(u, "Talsalia verification code: " + u.AuthCode);
                    return "";
                case "ap":
                    if (u == null || u.AuthCode == null) return "UKJENT_FEIL";
                    if (u.AuthCode != G(q, "auth_kode").Trim()) return "FEIL_KODE";
                    u.AuthCode = null;
                    if (u.Device != null) u.TrustedDevices.Add(u.Device);
                    return "AUTH_OK";
                case "ek":
                    {
                        string tel = G(q, "telefon");
                        if (tel == "" || !tel.All(char.IsAsciiDigit)) return "INVALID_SYNTAX";
                        var x = State.FindUser(tel, G(q, "retning"));
                        if (x == null) return "INVALID_NUMBER";
                        x.ChangeCode = State.NewCode();
                        State.SendSms(x, "Talsalia password change code: " + x.ChangeCode);
                        return "KODE_SENDT";
                    }
                case "ep":
                    {
                        var x = State.FindUser(G(q, "telefon"), G(q, "retning"));
                        if (x == null) return "INVALID_NUMBER";
                        if (x.ChangeCode == null || x.ChangeCode != G(q, "endringskode").Trim() || G(q, "passord") == "") return "FEIL_ENDRINGSKODE";
                        x.Password = G(q, "passord");
                        x.ChangeCode = null;
                        return "PASSORD_ENDRING_OK";
                    }
                case "smeg":
                    if (u == null || (q.ContainsKey("uid") && Int(G(q, "uid")) != u.Id)) return "ERROR";
                    State.DeleteUser(u);
                    return "OK";
                case "error_report":
                    State.ErrorReports.Add($"+{G(q, "cc")} {G(q, "telefon")}: {G(q, "msg")}");
                    Console.WriteLine($"(error report from +{G(q, "cc")} {G(q, "telefon")}) {G(q, "msg")}");
                    return "";
                case "si":
                    if (u == null) return "ERROR";
                    if (bool.TryParse(G(q, "sms"), out bool sms)) u.Sms = sms;
                    if (bool.TryParse(G(q, "push"), out bool push)) u.Push = push;
                    if (Int(G(q, "gps_radius")) is int r and >= 0) u.GpsRadius = Math.Min(r, 100);
                    return "OK";

                // Checkpoints
                case "hk":
                    {
                        if (u == null) return "INGEN";
                        var (lat, lon) = Pos(q, "lat", "lon");
                        var maps = State.Maps.Values.Where(m => m.Owner == u.Id && m.Active).ToList();
                        return Records(State.Checkpoints.Values.Where(x => State.Active(x, now) && u.Categories.Contains(x.TypeId) &&
                            (x.Municipality != null && u.Municipalities.Contains(x.Municipality.Id) || maps.Any(m => State.Inside(m.Points, x.Lat, x.Lon)) ||
                             u.GpsRadius > 0 && State.Km(lat, lon, x.Lat, x.Lon) <= u.GpsRadius)), lat, lon);
                    }
                case "gps_kontroller":
                    {
                        if (u == null) return "INGEN";
                        var (lat, lon) = Pos(q, "lat", "lon");
                        double vr = q.ContainsKey("vr") ? Dbl(G(q, "vr")) ?? 10 : 10;
                        return Records(State.Checkpoints.Values.Where(x => State.Active(x, now) && State.Km(lat, lon, x.Lat, x.Lon) <= vr), lat, lon);
                    }
                case "hki":
                    {
                        if (u == null || k == null) return J(Int(G(q, "kontroll_id")) ?? 0, "-", "-", "Ukjent", "-", "-", "0", "0", "-", "-", "-", "-", 0, 0, "-", 1, 2, 8);
                        bool active = State.Active(k, now);
                        var age = now - k.LastSighting;
                        return J(k.Id, k.Municipality?.Name ?? "-", k.Municipality?.County.Name ?? "-", CategoryKey(k.TypeId), Local(k.Created), Clean(k.Message),
                            Co(k.Lat), Co(k.Lon), "-", k.Photo == "" ? "-" : k.Photo, k.Municipality?.County.Image ?? "-", k.Municipality?.County.Image ?? "-",
                            k.SpeedLimit, active ? 1 : 0, Local(k.LastSighting), active && k.Ended.Count == 0 ? 0 : 1,
                            age < State.Fresh0 ? 0 : age < State.Fresh1 ? 1 : 2, k.TypeId);
                    }
                case "rk":
                    {
                        if (u == null) return "KONTROLL_ERROR|UNKNOWN_ERROR";
                        int type = Int(G(q, "type_kontroll_id")) ?? 0;
                        if (!State.Categories.Any(c => c.Id == type)) return "KONTROLL_ERROR|YOU_MUST_SELECT_CHECKPOINT_CATEGORY";
                        var (lat, lon) = Pos(q, "kontroll_lat", "kontroll_lon");
                        if (lat == 0 && lon == 0) return "KONTROLL_ERROR|GPS_UNAVAILABLE";
                        int limit = Int(G(q, "fartsgrense")) ?? 0;
                        var cp = new Checkpoint
                        {
                            Id = State.NextCheckpointId++, TypeId = type, ReporterId = u.Id, Lat = lat, Lon = lon, Message = G(q, "melding"),
                            Municipality = State.NearestMunicipality(lat, lon, State.MunicipalityMaxKm), Created = now, LastSighting = now,
                            SpeedLimit = limit >= 30 && limit <= 110 ? limit : State.NearestPlace(lat, lon)?.Limit ?? 0,
                            Photo = State.CheckpointPhotos.GetValueOrDefault((u.Id, G(q, "bilde")), ""),
                        };
                        State.Checkpoints[cp.Id] = cp;
                        AddPoints(u, State.PointsForReport);
                        return "KONTROLL_OK";
                    }
                case "bekreft_kontroll":
                case "kontroll_avsluttet":
                    {
                        if (u == null) return "USPESIFISERT_FEIL|UNKNOWN_ERROR";
                        bool confirm = p == "bekreft_kontroll";
                        if (k == null || confirm && !State.Active(k, now)) return "USPESIFISERT_FEIL|CHECKPOINT_NOT_FOUND";
                        if (!(confirm ? k.Confirmed : k.Ended).Add(u.Id)) return "ALLEREDE_RAPPORTERT";
                        if (confirm)
                        {
                            k.LastSighting = now;
                            k.EverConfirmed = true;
                            AddPoints(u, State.PointsForConfirmation);
                        }
                        return "BEKREFTET";
                    }
                case "hent_loc":
                    {
                        var (lat, lon) = Pos(q, "lat", "lon");
                        var place = u == null ? null : State.NearestPlace(lat, lon);
                        return place == null ? "-|0" : J(Clean(place.Name), place.Limit);
                    }
                case "hent_botesatser":
                    {
                        int country = u?.CountryCode switch { "47" => 0, "46" => 1, _ => -1 };
                        return string.Join("#", State.Fines.Where(f => f.Country == country).Select(f => J(f.From, f.To, f.Amount, f.Country, f.Limit, f.Points, f.Currency)));
                    }

                // Comments and nickname
                case "gk":
                    if (u == null) return "INVALID|UNKNOWN_ERROR";
                    if (k == null || k.Comments.Count == 0) return "NO_COMMENTS|";
                    return string.Join("#", k.Comments.Select((c, n) => J(Clean(c.Text), Local(c.Time), c.DistanceKm.ToString("0.0", Inv),
                        State.Users.FirstOrDefault(x => x.Id == c.AuthorId)?.Nick is { Length: > 0 } nick ? nick : "Anonym", n + 1)).Reverse());
                case "pk":
                    {
                        if (u == null) return "ERROR|UNKNOWN_ERROR";
                        if (u.CommentBanned) return "BANNED|";
                        if (k == null) return "CHECKPOINT_NOT_FOUND|";
                        var (lat, lon) = Pos(q, "lat", "lon");
                        double km = State.Km(lat, lon, k.Lat, k.Lon);
                        if (lat == 0 && lon == 0 || km > State.CommentMaxKm) return "TOO_FAR_AWAY|";
                        if (G(q, "melding").Trim() == "") return "ERROR|EMPTY_FIELDS";
                        k.Comments.Add(new Comment(u.Id, G(q, "melding"), now, km));
                        return "OK|" + k.Id;
                    }
                case "sn":
                    {
                        if (u == null) return "ERROR|";
                        string nick = G(q, "nick").Trim();
                        if (nick.Length < 2) return "NICK_TOO_SHORT|";
                        if (nick.Length > 12 || !nick.All(char.IsAsciiLetterOrDigit)) return "INVALID_NICK|";
                        if (State.Users.Any(x => x != u && string.Equals(x.Nick, nick, StringComparison.OrdinalIgnoreCase))) return "NICKNAME_ALREADY_REGISTERED|";
                        u.Nick = nick;
                        return "OK|" + nick;
                    }
                case "kvarsl":
                    if (u == null) return "ERROR";
                    if (k == null) return "CHECKPOINT_NOT_FOUND";
                    return k.CommentWatchers.Add(u.Id) ? "ENABLED" : k.CommentWatchers.Remove(u.Id) ? "DISABLED" : "ERROR";

                // Notification areas and categories
                case "gf":
                    if (u == null) return "";
                    return string.Join("#", State.Counties.Where(c => c.Country == (Int(G(q, "country")) ?? 0)).Select(c => J(c.Id, c.Image, c.Name)));
                case "g":
                    {
                        if (u == null) return "";
                        int county = Int(G(q, "fylke_id")) ?? 0;
                        return string.Join("#", new[] { J(county, "-", "-", "-"), J(county, "-", "-", "-") }.Concat(State.Municipalities
                            .Where(m => m.County.Id == county).Select(m => J(m.Id, m.County.Image, m.Name, u.Municipalities.Contains(m.Id) ? "YES" : "NO"))));
                    }
                case "p":
                case "a":
                    {
                        if (u == null) return "ERROR|0";
                        int id = Int(G(q, "kid")) ?? 0;
                        Func<int, bool> change = p == "p" ? u.Municipalities.Add : u.Municipalities.Remove;
                        if (State.Counties.Any(c => c.Id == id))
                        {
                            foreach (var m in State.Municipalities.Where(m => m.County.Id == id)) change(m.Id);
                            return "OK|0";
                        }
                        if (!State.Municipalities.Any(m => m.Id == id)) return "ERROR|0";
                        if (!u.Premium) return "NOT_PREMIUM|" + id;
                        change(id);
                        return "OK|" + id;
                    }
                case "kontrolltyper":
                    if (u == null) return "";
                    return string.Join("#", State.Categories.Select(c => J(c.Image, c.Key, c.Id, u.Categories.Contains(c.Id) ? "YES" : "NO")));
                case "paameld_tki":
                case "avmeld_tki":
                    {
                        int id = Int(G(q, "tki")) ?? 0;
                        if (u == null || !State.Categories.Any(c => c.Id == id)) return "ERROR|" + id;
                        if (p == "paameld_tki") u.Categories.Add(id);
                        else if (!u.Premium) return "NOT_PREMIUM|" + id;
                        else u.Categories.Remove(id);
                        return "OK|" + id;
                    }

                // Own map areas
                case "hmk":
                    if (u == null) return "";
                    return string.Join("#", State.Maps.Values.Where(m => m.Owner == u.Id).Select(m => J(m.Id, "custom_map_icon.png", Clean(m.Name), m.Active ? "YES" : "NO")));
                case "ak":
                case "dk":
                case "sk":
                case "hent_custom_kart":
                case "op":
                    {
                        int id = Int(G(q, "kid")) ?? 0;
                        var map = u == null ? null : State.Maps.GetValueOrDefault(id);
                        if (map != null && map.Owner != u.Id) map = null;
                        switch (p)
                        {
                            case "ak":
                                if (map == null) return "ERROR|" + id;
                                if (!u.Premium) return "NOT_PREMIUM|" + id;
                                map.Active = true;
                                return "OK|" + id;
                            case "dk":
                                if (map == null) return "ERROR|" + id;
                                map.Active = false;
                                return "OK|" + id;
                            case "sk":
                                if (map == null) return "UKJENT_FEIL|MAP_NOT_FOUND";
                                State.Maps.Remove(id);
                                return "KART_SLETTET";
                            case "hent_custom_kart":
                                return map == null ? "" : string.Join(",", map.Points.Select(v => Co(v.Lat) + " " + Co(v.Lon)));
                            default:
                                var points = Polygon(G(q, "polygon"));
                                if (map == null || points == null) return "ERROR";
                                map.Points = points;
                                return "KART_OPPRETTET";
                        }
                    }
                case "lp":
                    {
                        var points = Polygon(G(q, "polygon"));
                        string name = G(q, "navn").Trim();
                        if (u == null || points == null || name == "") return "ERROR";
                        var map = new CustomMap { Id = State.NextMapId++, Owner = u.Id, Name = name, Points = points, Active = u.Premium };
                        State.Maps[map.Id] = map;
                        return "KART_OPPRETTET";
                    }

                // Unmarked police cars
                case "ssb":
                    {
                        if (u == null) return "";
                        string plate = G(q, "skilt").Trim().ToUpperInvariant();
                        if (!Regex.IsMatch(plate, "^[A-Z]{2}[0-9]{5}$")) return "FEIL_FORMAT";
                        return State.Cars.TryGetValue(plate, out var car) ? CarRecord(car) : "UKJENT_REGNR";
                    }
                case "hsbff":
                    {
                        var cars = u == null ? new List<Car>() : State.Cars.Values.Where(c => c.Region == Int(G(q, "fylke"))).ToList();
                        return cars.Count == 0 ? "INGEN" : string.Join("#", cars.Select(CarRecord));
                    }

                // Purchases and coupons
                case "kg":
                case "ki":
                    if (u == null || G(q, "transact").Trim() == "") return "KJOP_ERROR|UNKNOWN_ERROR";
                    if (u.Premium) return "ALREADY_SUBSCRIBER";
                    if (!State.StoreConfirmsPurchases) return "KJOP_ERROR|UNKNOWN_ERROR";
                    State.Purchases.Add((u.Id, p, G(q, "transact"), now));
                    u.PremiumUntil = State.Unix(now.AddDays(State.PurchaseDays));
                    return "KJOP_OK";
                case "losinnkupong":
                    {
                        if (u == null) return "ERROR|UNKNOWN_ERROR";
                        var c = State.Coupons.GetValueOrDefault(G(q, "kode").Trim());
                        if (c == null) return "ERROR|INVALID_CODE";
                        if (c.UsesLeft <= 0 || c.UsedBy.Contains(u.Id)) return "ERROR|CODE_ALREADY_USED";
                        c.UsesLeft--;
                        c.UsedBy.Add(u.Id);
                        long until = Math.Max(State.Unix(now), c.Kind == CouponKind.PREMIUM ? u.PremiumUntil : u.SmsUntil) + c.Days * 86400L;
                        if (c.Kind == CouponKind.PREMIUM) u.PremiumUntil = until; else u.SmsUntil = until;
                        return (c.Kind == CouponKind.PREMIUM ? "PREMIUM_SUB_ADDED|" : "SMS_SUB_ADDED|") + until;
                    }
                default:
                    return "";
            }
        }

        string Login(Q q)
        {
            var u = State.FindUser(G(q, "telefon"), G(q, "retning"));
            if (u == null) return "LOGIN_ERROR|THIS_NUMBER_IS_NOT_REGISTERED";
            if (!PwdOk(u, G(q, "passord"))) return "LOGIN_ERROR|WRONG_PASSWORD";
            if (u.BlockedMessage != null) return "SPERRET|" + Clean(u.BlockedMessage);
            (u.Lang, u.Token, u.Device) = (G(q, "lang"), G(q, "token"), G(q, "deviceident"));
            if (!u.Activated)
            {
                State.SendSms(u, "Talsalia activation code: " + u.ActivationCode);
                return "NOT_ACTIVATED|" + u.Id;
            }
            if (u.TrustedDevices.Count == 0) u.TrustedDevices.Add(u.Device);   // the device the account was activated on
            // 0 LOGIN_OK, 1 premium expiry, 2 userlevel, 3 calling code, 4 2FA, 5 uid, 6 needs GPS, 7 nick, 8 SAPHE,
            // 9 REGNR, 10 premium price, 11 points system, 12 calls, 13 unused, 14 gps_radius, 15 push, 16 sms, 17 points, 18 may redeem
            return J("LOGIN_OK", u.Premium ? u.PremiumUntil : 0, 0, u.CountryCode, u.TrustedDevices.Contains(u.Device) ? "SKIP_AUTHENTICATION" : "AUTHENTICATE",
                u.Id, 0, Clean(u.Nick), "NO", "NO", 49, "YES", "NO", "-", u.GpsRadius, u.Push, u.Sms, u.Points, true);
        }

        string Register(Q q)
        {
            string phone = State.NormPhone(G(q, "telefon")), cc = G(q, "cc").Trim() is { Length: > 0 } c ? c : "47";
            if (phone == "" || G(q, "passord") == "") return "REG_ERROR|UNKNOWN_ERROR";
            if (State.Users.Any(x => x.Phone == phone && x.CountryCode == cc)) return "ALREADY_REGISTERED|PHONE_NUMBER_ALREADY_REGISTERED";
            var u = new User
            {
                Id = State.NextUserId++, Phone = phone, CountryCode = cc, Password = G(q, "passord"), Name = G(q, "navn"), Lang = G(q, "lang"),
                ActivationCode = State.NewCode(),
            };
            u.Categories.UnionWith(State.Categories.Select(x => x.Id));
            State.Users.Add(u);
            State.SendSms(u, "Talsalia activation code: " + u.ActivationCode);
            return "REG_OK|" + u.Id;
        }

        /// <summary>The user named by telefon/passord/retning, or null; blocked users, and unless asked otherwise not-activated ones, fail.</summary>
        User Auth(Q q, bool mustBeActive)
        {
            var u = State.FindUser(G(q, "telefon"), G(q, "retning"));
            return u != null && PwdOk(u, G(q, "passord")) && u.BlockedMessage == null && (u.Activated || !mustBeActive) ? u : null;
        }

        static bool PwdOk(User u, string given) => given != null && State.Sanitise(given) == State.Sanitise(u.Password);

        /// <summary>hk / gps_kontroller records, nearest first, or INGEN.</summary>
        string Records(IEnumerable<Checkpoint> list, double lat, double lon)
        {
            var recs = list.Select(k => (k, km: State.Km(lat, lon, k.Lat, k.Lon))).OrderBy(x => x.km)
                .Select(x => J(x.k.Id, CategoryKey(x.k.TypeId), Local(x.k.Created), x.k.Municipality?.Name ?? "-", x.k.Municipality?.County.Name ?? "-",
                    Clean(x.k.Message), Co(x.k.Lat), Co(x.k.Lon), x.k.Comments.Count, x.k.EverConfirmed ? Local(x.k.LastSighting) : "-",
                    x.k.EverConfirmed ? State.Unix(x.k.LastSighting) : 0, x.k.TypeId, x.km.ToString("0.0", Inv))).ToList();
            return recs.Count == 0 ? "INGEN" : string.Join("#", recs);
        }

        string CategoryKey(int id) => State.Categories.FirstOrDefault(c => c.Id == id)?.Key ?? "Ukjent";

        static string CarRecord(Car c) => J(c.Plate, Clean(c.Make), Clean(c.Colour), "-", c.Thumb == "" ? "-" : c.Thumb, Clean(c.Hp), "-", Clean(c.Year), c.Full == "" ? "NONE" : c.Full);

        static void AddPoints(User u, int n) => u.Points = Math.Min(u.Points + n, short.MaxValue);

        /// <summary>"POLYGON((lat lon,lat lon,...,first))" → its vertices without the closing one; null unless ≥ 3.</summary>
        static List<(double Lat, double Lon)> Polygon(string s)
        {
            var m = Regex.Match(s, @"^\s*POLYGON\s*\(\((.*)\)\)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            var pts = new List<(double, double)>();
            foreach (var pair in m.Groups[1].Value.Split(','))
            {
                var xy = pair.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (xy.Length != 2 || Dbl(xy[0]) is not double lat || Dbl(xy[1]) is not double lon) return null;
                pts.Add((lat, lon));
            }
            if (pts.Count > 1 && pts[0] == pts[^1]) pts.RemoveAt(pts.Count - 1);
            return pts.Count >= 3 ? pts : null;
        }

        // ---------------------------------------------------------------- uploads

        string Upload(HttpListenerRequest req, bool car)
        {
            var body = new MemoryStream();
            req.InputStream.CopyTo(body);
            string H(string name) { try { return Krypto.AES_decrypt(req.Headers[name] ?? ""); } catch { return null; } }
            var file = FilePart(body.ToArray(), req.ContentType);
            lock (State.Lock)
            {
                int? uid = Int(H("Auth"));
                var u = State.Users.FirstOrDefault(x => x.Id == uid);
                string pass = H("Pass");
                if (u == null || !u.Activated || u.BlockedMessage != null || pass == null || !PwdOk(u, pass) || file == null)
                    return "ERROR";
                string original = State.Sanitise(Path.GetFileName(file.Value.Name.Replace('\\', '/')));
                string safe = Regex.Replace(original, "[^A-Za-z0-9._-]", "_"), ext = Path.GetExtension(safe).ToLowerInvariant();
                if (!car)
                {
                    string stored = $"{State.NextFileId++}_{u.Id}_{Path.GetFileNameWithoutExtension(safe)}{ext}";
                    State.Files["kontroller/" + stored] = file.Value.Data;
                    State.CheckpointPhotos[(u.Id, original)] = stored;
                    return "OK";
                }
                string plate = (H("Regnr") ?? "").Trim().ToUpperInvariant();
                if (!Regex.IsMatch(plate, "^[A-Z]{2}[0-9]{5}$")) return "ERROR";
                if (!State.Cars.TryGetValue(plate, out var c))
                {
                    double lat = Dbl(H("Poslat") ?? "") ?? 0, lon = Dbl(H("Poslon") ?? "") ?? 0;
                    var m = lat == 0 && lon == 0 ? null : State.NearestMunicipality(lat, lon, double.MaxValue, norwayOnly: true);
                    State.Cars[plate] = c = new Car { Plate = plate, Region = m?.County.CarRegion ?? 0 };
                }
                string name = $"{State.NextFileId++}_{plate}{ext}";
                State.Files["sivilbiler/" + name] = file.Value.Data;
                c.Thumb = c.Full = name;
                return "OK";
            }
        }

        /// <summary>The file part of a multipart/form-data body (WebClient.UploadFile sends one, name "file").</summary>
        static (string Name, byte[] Data)? FilePart(byte[] body, string contentType)
        {
            var b = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!b.Success) return null;
            byte[] delim = Encoding.ASCII.GetBytes("--" + b.Groups[1].Value), crlfDelim = Encoding.ASCII.GetBytes("\r\n--" + b.Groups[1].Value);
            int pos = body.AsSpan().IndexOf(delim);
            while (pos >= 0)
            {
                int headStart = pos + delim.Length + 2;
                int headEnd = Find(body, "\r\n\r\n"u8.ToArray(), headStart);
                if (headEnd < 0) return null;
                string head = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                int next = Find(body, crlfDelim, headEnd + 4);
                if (next < 0) return null;
                var fn = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (fn.Success && Regex.IsMatch(head, "[;\\s]name=\"file\"")) return (fn.Groups[1].Value, body[(headEnd + 4)..next]);
                pos = next + 2;
            }
            return null;
        }

        static int Find(byte[] data, byte[] pattern, int from)
        {
            if (from > data.Length) return -1;
            int i = data.AsSpan(from).IndexOf(pattern);
            return i < 0 ? -1 : from + i;
        }

        // ---------------------------------------------------------------- helpers

        static string G(Q q, string key) => q.TryGetValue(key, out var v) ? v : "";
        static int? Int(string s) => int.TryParse((s ?? "").Trim(), NumberStyles.Integer, Inv, out int i) ? i : null;
        /// <summary>A number with '.' as the decimal mark.</summary>
        static double? Dbl(string s) => double.TryParse((s ?? "").Trim(), NumberStyles.Float, Inv, out double d) ? d : null;
        static (double, double) Pos(Q q, string lat, string lon) => (Dbl(G(q, lat)) ?? 0, Dbl(G(q, lon)) ?? 0);
        static string Co(double d) => d.ToString("0.######", Inv);
        /// <summary>No reply field may hold the separators.</summary>
        static string Clean(string s) => (s ?? "").Replace('|', '-').Replace('#', '-');
        static string J(params object[] fields) => string.Join("|", fields.Select(f => Convert.ToString(f, Inv)));
        static string Local(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(utc, Zone).ToString("dd.MM.yyyy HH:mm", Inv);

        static TimeZoneInfo OsloZone()
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById("Europe/Oslo"); } catch { return TimeZoneInfo.Local; }
        }
    }
}
