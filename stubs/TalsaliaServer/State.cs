// The in-memory state of the stand-in back end: reference data from data.txt and what use creates.
using System.Globalization;
using System.Reflection;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Talsalia.Tests")]

namespace TalsaliaServer
{
    public enum CouponKind { PREMIUM, SMS }

    /// <summary>A registered user. Tests may block him or ban him from commenting.</summary>
    public class User
    {
        public int Id { get; internal set; }
        public string Phone { get; internal set; }          // digits only, no leading zeros
        public string CountryCode { get; internal set; }    // calling code, e.g. "47"
        /// <summary>Non-null: login answers SPERRET|message.</summary>
        public string BlockedMessage { get; set; }
        /// <summary>pk answers BANNED|.</summary>
        public bool CommentBanned { get; set; }

        internal string Password, Name, Lang, Token, Device, Nick = "";
        internal bool Activated, Push = true, Sms;
        internal string ActivationCode, AuthCode, ChangeCode;
        internal int GpsRadius = 20, Points;
        internal long PremiumUntil, SmsUntil;               // unix seconds UTC
        internal readonly HashSet<string> TrustedDevices = new();
        internal readonly HashSet<int> Municipalities = new(), Categories = new();
        internal bool Premium => PremiumUntil > State.Unix(DateTime.UtcNow);
    }

    internal record County(int Id, int Country, string Name, string Image, int CarRegion);
    internal record Municipality(int Id, County County, string Name, double Lat, double Lon);
    internal record Category(int Id, string Key, string Image);
    internal record Fine(int Country, int Limit, int From, int To, int Amount, int Points, string Currency);
    internal record Place(string Name, double Lat, double Lon, int Limit);

    internal class Checkpoint
    {
        public int Id, TypeId, ReporterId, SpeedLimit;
        public double Lat, Lon;
        public Municipality Municipality;                  // null when none is near
        public string Message, Photo = "";
        public DateTime Created, LastSighting;             // UTC; a sighting is the report or a confirmation
        public bool EverConfirmed;
        public readonly HashSet<int> Confirmed = new(), Ended = new(), CommentWatchers = new();
        public readonly List<Comment> Comments = new();
    }

    internal record Comment(int AuthorId, string Text, DateTime Time, double DistanceKm);   // the nick is looked up at read time

    internal class CustomMap
    {
        public int Id, Owner;
        public string Name;
        public List<(double Lat, double Lon)> Points;
        public bool Active;
    }

    internal class Car
    {
        public string Plate, Make = "-", Colour = "-", Year = "-", Hp = "-", Thumb = "", Full = "";
        public int Region;
    }

    internal class Coupon
    {
        public string Code;
        public CouponKind Kind;
        public int Days, UsesLeft;
        public readonly HashSet<int> UsedBy = new();
    }

    public class State
    {
        // Constants the app's code does not fix:
        /// <summary>A checkpoint stays active this long after its last sighting (the report or a confirmation).</summary>
        public static readonly TimeSpan CheckpointLifetime = TimeSpan.FromHours(3);
        /// <summary>Freshness of the last sighting (hki field 16): under 30 min → 0, under 90 min → 1, else 2.</summary>
        public static readonly TimeSpan Fresh0 = TimeSpan.FromMinutes(30), Fresh1 = TimeSpan.FromMinutes(90);
        /// <summary>"Ended" reports by this many different users end a checkpoint.</summary>
        public const int EndedReportsToEnd = 3;
        /// <summary>A comment may be written from at most this far from the checkpoint.</summary>
        public const double CommentMaxKm = 50;
        /// <summary>A new checkpoint gets the nearest municipality within this distance.</summary>
        public const double MunicipalityMaxKm = 100;
        /// <summary>hent_loc and rk use the nearest known place within this distance.</summary>
        public const double PlaceMaxKm = 2;
        public const int PointsForReport = 10, PointsForConfirmation = 2, PurchaseDays = 31;

        internal readonly object Lock = new();
        internal readonly List<County> Counties = new();
        internal readonly List<Municipality> Municipalities = new();
        internal readonly List<Category> Categories = new();
        internal readonly List<Fine> Fines = new();
        internal readonly List<Place> Places = new();

        internal readonly List<User> Users = new();
        internal readonly Dictionary<int, Checkpoint> Checkpoints = new();
        internal readonly Dictionary<int, CustomMap> Maps = new();
        internal readonly Dictionary<string, Car> Cars = new();
        internal readonly Dictionary<string, Coupon> Coupons = new(StringComparer.OrdinalIgnoreCase);
        internal readonly List<(int User, string Store, string Token, DateTime Time)> Purchases = new();
        /// <summary>
        /// The store's answer to a purchase token. The real back end asks the store, which can't be had
        /// here, so every purchase is refused; only a test's own call may set this.
        /// </summary>
        internal bool StoreConfirmsPurchases;
        internal readonly List<string> ErrorReports = new();
        internal readonly List<string> Sms = new();
        /// <summary>Uploaded files by "kontroller/name" or "sivilbiler/name".</summary>
        internal readonly Dictionary<string, byte[]> Files = new();
        /// <summary>upload_kontroll: (user id, original file name) → stored name.</summary>
        internal readonly Dictionary<(int, string), string> CheckpointPhotos = new();
        internal int NextUserId = 1, NextCheckpointId = 1001, NextMapId = 1, NextFileId = 1;
        internal readonly Random Rng = new();

        internal State()
        {
            using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("TalsaliaServer.data.txt");
            using var r = new StreamReader(s);
            for (string line; (line = r.ReadLine()) != null;)
            {
                if (line.Trim() == "" || line.StartsWith("#")) continue;
                var f = line.Split('|');
                switch (f[0])
                {
                    case "county": Counties.Add(new County(I(f[1]), I(f[2]), f[3], f[4], I(f[5]))); break;
                    case "muni": Municipalities.Add(new Municipality(I(f[1]), Counties.First(c => c.Id == I(f[2])), f[3], D(f[4]), D(f[5]))); break;
                    case "category": Categories.Add(new Category(I(f[1]), f[2], f[3])); break;
                    case "fine":
                        foreach (var limit in f[2].Split(','))
                            Fines.Add(new Fine(I(f[1]), I(limit), I(f[3]), I(f[4]), I(f[5]), I(f[6]), f[7]));
                        break;
                    case "place": Places.Add(new Place(f[1], D(f[2]), D(f[3]), I(f[4]))); break;
                    default: throw new InvalidDataException("data.txt: " + line);
                }
            }
        }

        /// <summary>The user with this phone number (any form; digits count), preferring the calling code if given.</summary>
        public User FindUser(string phone, string countryCode = null)
        {
            lock (Lock)
            {
                string p = NormPhone(phone);
                var all = Users.Where(u => u.Phone == p).ToList();
                return all.FirstOrDefault(u => u.CountryCode == (countryCode ?? "").Trim()) ?? all.FirstOrDefault();
            }
        }

        /// <summary>Adds a coupon for p=losinnkupong: `days` of premium or SMS alerts, redeemable `uses` times.</summary>
        public void AddCoupon(string code, CouponKind kind, int days, int uses)
        {
            lock (Lock) Coupons[code.Trim()] = new Coupon { Code = code.Trim(), Kind = kind, Days = days, UsesLeft = uses };
        }

        internal IList<string> SmsSnapshot() { lock (Lock) return Sms.ToList(); }

        internal void SendSms(User u, string text)
        {
            string line = $"SMS to +{u.CountryCode} {u.Phone}: {text}";
            Sms.Add(line);
            Console.WriteLine(line);
        }

        internal string NewCode() => Rng.Next(1000, 10000).ToString(CultureInfo.InvariantCulture);

        internal bool Active(Checkpoint k, DateTime now) =>
            now - k.LastSighting < CheckpointLifetime && k.Ended.Count < EndedReportsToEnd;

        internal Municipality NearestMunicipality(double lat, double lon, double maxKm, bool norwayOnly = false) =>
            Municipalities.Where(m => !norwayOnly || m.County.Country == 0)
                .OrderBy(m => Km(lat, lon, m.Lat, m.Lon)).FirstOrDefault(m => Km(lat, lon, m.Lat, m.Lon) <= maxKm);

        internal Place NearestPlace(double lat, double lon) =>
            Places.OrderBy(p => Km(lat, lon, p.Lat, p.Lon)).FirstOrDefault(p => Km(lat, lon, p.Lat, p.Lon) <= PlaceMaxKm);

        internal void DeleteUser(User u)
        {
            Users.Remove(u);
            foreach (var k in Checkpoints.Values)
            {
                k.Comments.RemoveAll(c => c.AuthorId == u.Id);
                k.Confirmed.Remove(u.Id); k.Ended.Remove(u.Id); k.CommentWatchers.Remove(u.Id);
                if (k.ReporterId == u.Id) k.ReporterId = 0;     // the checkpoint stays for other drivers
            }
            foreach (var m in Maps.Values.Where(m => m.Owner == u.Id).ToList()) Maps.Remove(m.Id);
            foreach (var key in CheckpointPhotos.Keys.Where(k => k.Item1 == u.Id).ToList()) CheckpointPhotos.Remove(key);
            Purchases.RemoveAll(p => p.User == u.Id);
        }

        // Helpers
        internal static int I(string s) => int.Parse(s.Trim(), CultureInfo.InvariantCulture);
        internal static double D(string s) => double.Parse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        internal static long Unix(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();
        internal static string NormPhone(string s) => new string((s ?? "").Where(char.IsAsciiDigit).ToArray()).TrimStart('0');
        /// <summary>The app turns | # ' " into '-' in every app.php value; uploads send the password raw.</summary>
        internal static string Sanitise(string s) => (s ?? "").Replace('|', '-').Replace('#', '-').Replace('\'', '-').Replace('"', '-');

        internal static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>Ray casting with latitude as y and longitude as x.</summary>
        internal static bool Inside(List<(double Lat, double Lon)> poly, double lat, double lon)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Lat > lat) != (poly[j].Lat > lat) &&
                    lon < (poly[j].Lon - poly[i].Lon) * (lat - poly[i].Lat) / (poly[j].Lat - poly[i].Lat) + poly[i].Lon)
                    inside = !inside;
            return inside;
        }
    }
}
