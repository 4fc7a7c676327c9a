// Stands in for the game's server (the real one can't be had here): its endpoints, state (in
// memory, lost when it stops) and rules. Every answer is computed from the stored state and the
// request. Answers are the Entities types written with LitJson, as the scripts read them back.
//
// Rules (each one line of logic):
//  R1  login streak: UserRetention.ConsecutiveDays = the number of days, ending today, on each of
//      which the user signed in (Register, Login, guest login, AutoRegister, LoginWithFB, User/Log).
//  R2  retention points: the first sign-in of a day pays ConsecutiveDays * 10 points
//      (RewardType.Retention) when ConsecutiveDays > 1; any other sign-in pays 0.
//  R3  levels: the level is the last row of Levels whose mark is at most the user's total points;
//      the next mark is the next row's (the top level's is double its own).
//  R4  items by points: a catalogue item with PointsToUnlock (container 10, incubator 20, ... 10 more
//      each ..., teleportation 90; proversion none) is the user's (AcquiredVia.Points) once the user's
//      total points reach it; bought or promoted items keep how they came.
//  R5  free slots: an account without "proversion" keeps at most FreeSlots (3) puzzles
//      (UserExtended.AvailableSlots = 3 - its puzzles; int.MaxValue with proversion).
//  R6  rating = the average of the puzzle's rates (1..5), 1 decimal; 0 while unrated.
//  R7  difficulty = 10 * (1 - solvers / (attempters + 1)), 1 decimal (10 for an untried puzzle).
//  R8  rank = (difficulty + 2 * rating) / 2, 1 decimal: 0..10, the scale the client draws.
//  R9  days out = whole days from the puzzle's creation to today; average daily downloads =
//      downloads / max(1, days out), 2 decimals.
//  R10 first solve: a user's first solved PuzzleStat of a puzzle earns the form's Rank (the
//      puzzle's rank as the client listed it), clamped to 0..10, as RewardType.Earned; a later
//      solve or a failed attempt earns nothing. The answer lists the items these points unlocked (R4).
//  R11 purchase: Hash = salt (its first 64 characters) + lowercase SHA-256 hex of salt +
//      "$#$^Item={StoreItemId}^Store={StoreType}^PurchaseDate={PurchaseDate as MMddyyyyhhmm}^$#$"
//      (PurchaseProvider's text); when it verifies, the item with that store id is the user's.
//  R12 promo codes: none is known unless added with AddPromoCode; a known code gives its items to a
//      user once (AcquiredVia.Promocode).
//  R13 unique names: an email among accounts, a user name among users, a puzzle name among puzzles
//      (all case-insensitive).
//  R14 only a puzzle's author deletes it (NotPrivileged otherwise).
//  R15 one rate per user and puzzle (Duplicate for a second).
//  R16 version: RequiresUpdate when the client's version is below the lowest supported one.
//  R17 top users: every user by total points, highest first (ties: older account first); Rank is
//      the position from 1.
//  R18 solve streak (UserPuzzleStat.Streak): the days, ending today, on each of which the user
//      earned points for a first solve.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Entities;

namespace GameServer
{
    public partial class Server
    {
        public const int FreeSlots = 3;
        private const string ProVersion = "proversion";

        // The store's items; each store id is the product id that PurchaseHelper buys (the name).
        private static readonly Item[] Catalogue = new[]
        {
            NewItem(1, ProVersion, null, ItemType.Slot, 2.99m),
            NewItem(2, "container", 10, ItemType.Box, 0.99m),
            NewItem(3, "incubator", 20, ItemType.Box, 0.99m),
            NewItem(4, "asteroid", 30, ItemType.Box, 0.99m),
            NewItem(5, "drone", 40, ItemType.Box, 0.99m),
            NewItem(6, "police", 50, ItemType.Box, 0.99m),
            NewItem(7, "magnet", 60, ItemType.Box, 0.99m),
            NewItem(8, "bomb", 70, ItemType.Box, 0.99m),
            NewItem(9, "clone", 80, ItemType.Box, 0.99m),
            NewItem(10, "teleportation", 90, ItemType.Box, 0.99m),
        };

        private static readonly LevelInfo[] Levels = new[] { 0, 20, 50, 100, 200, 400, 800, 1600 }
            .Select((mark, i) => new LevelInfo { Level = i + 1, Points = mark }).ToArray();

        private class Account
        {
            public User User;   // Password holds the SHA-256 hex of the password
            public HashSet<DateTime> SignInDays = new HashSet<DateTime>();
            public Dictionary<string, AcquiredVia> Granted = new Dictionary<string, AcquiredVia>();
            public HashSet<string> PromoCodesUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        private class StoredPuzzle
        {
            public Puzzle Puzzle;
            public int Downloads;
        }

        private readonly List<Account> accounts = new List<Account>();
        private readonly Dictionary<string, int> tokens = new Dictionary<string, int>();
        private readonly List<StoredPuzzle> puzzles = new List<StoredPuzzle>();
        private readonly Dictionary<(int User, int Puzzle), bool> stats = new Dictionary<(int, int), bool>();
        private readonly Dictionary<(int User, int Puzzle), byte> rates = new Dictionary<(int, int), byte>();
        private readonly List<UserStat> points = new List<UserStat>();
        private readonly Dictionary<string, string[]> promoCodes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private int nextUserId = 1;
        private int nextPuzzleId = 1;

        // Makes a promo code known: consuming it gives these catalogue items (R12).
        public void AddPromoCode(string code, params string[] itemNames)
        {
            string[] names = itemNames.Select(n => Catalogue.FirstOrDefault(x => Same(x.Name, n))?.Name ?? throw new ArgumentException("no such item: " + n)).ToArray();
            lock (gate) promoCodes[code] = names;
        }

        private object Dispatch(string method, string[] route, Request q)
        {
            switch (method + " " + string.Join("/", route))
            {
                case "POST account/register": return Register(q);
                case "POST account/login": return Login(q);
                case "GET account/login": return SignedIn(Me(q), q.Token);
                case "POST account/autoregister": return SignedIn(NewAccount(null, null, null), null);
                case "POST account/loginwithfb": return LoginWithFB(q);
                case "POST account/forget": return Forget(q);
                case "GET account/logout": Me(q); tokens.Remove(q.Token); return Ok("You are logged out");
                case "GET user": return PublicUser(Me(q));
                case "POST user/updateusername": return UpdateUserName(Me(q), q);
                case "POST user/update": return UpdateUser(Me(q), q);
                case "GET user/getextended": return GetExtended(Me(q));
                case "POST user/log": return Log(Me(q));
                case "GET item/getusers": return ItemsOf(Me(q));
                case "POST puzzle/getall": return GetAll(Me(q), q);
                case "GET puzzle/getallbyuser": { int me = Me(q).User.Id; return puzzles.Where(p => p.Puzzle.CreatedById == me).Select(p => CopyPuzzle(p)).ToList(); }
                case "POST puzzle/add": return AddPuzzle(Me(q), q);
                case "POST puzzle/adddownloadcount": Me(q); return AddDownloadCount(q.Int("PuzzleId"));
                case "POST puzzle/delete": return DeletePuzzle(Me(q), q.Int("PuzzleId"));
                case "POST puzzlerate/add": return AddRate(Me(q), q);
                case "POST puzzlestat/add": return AddStat(Me(q), q);
                case "GET puzzlestat/getattempted": { int me = Me(q).User.Id; return stats.Where(s => s.Key.User == me).Select(s => new PuzzleStat { PuzzleId = s.Key.Puzzle, Solved = s.Value }).ToList(); }
                case "GET userstat/gettopusers": return TopUsers(Me(q));
                case "GET userstat/get": return LevelOf(Me(q).User.Id);
                case "GET userstatdetail/get": return StatDetail(Me(q).User.Id);
                case "POST promocode/consume": return ConsumePromoCode(Me(q), q["PromoCode"]);
                case "POST purchase/add": return Purchase(Me(q), q);
            }

            int id;
            if (method == "GET" && route.Length == 3 && route[1] == "get" && int.TryParse(route[2], out id))
            {
                if (route[0] == "puzzle") { Me(q); return CopyPuzzle(Find(id)); }
                if (route[0] == "puzzlestat") { Me(q); return PuzzleStatDetail(Find(id)); }
            }
            if (method == "GET" && route.Length == 2 && route[0] == "versioninfo")
            {
                if (!int.TryParse(route[1], out int version)) throw new HttpError(400, "The version is a whole number");
                return new VersionInfo { RequiresUpdate = version < lowestVersion };
            }
            throw new HttpError(404, "Not found");
        }

        private AuthenticationResponse Register(Request q)
        {
            string email = q.Text("Email");
            string password = q["Password"];
            string problem = CheckEmailAndPassword(email, password, q["ConfirmPassword"], 0);
            if (problem != null) return new AuthenticationResponse { Message = problem };
            return SignedIn(NewAccount(email, password, null), null);
        }

        private AuthenticationResponse Login(Request q)
        {
            string email = q.Text("Email");
            Account account = accounts.FirstOrDefault(a => Same(a.User.Email, email));
            if (account == null || string.IsNullOrEmpty(email) || account.User.Password != Sha256Hex(q["Password"]))
            {
                return new AuthenticationResponse { Message = "Invalid email or password" };
            }
            return SignedIn(account, null);
        }

        // The Facebook id's account; else the account of that email, which takes the id; else a new one.
        private AuthenticationResponse LoginWithFB(Request q)
        {
            string fbId = q["Id"];
            string email = q.Text("Email");
            if (string.IsNullOrEmpty(fbId)) return new AuthenticationResponse { Message = "Facebook id is missing" };
            Account account = accounts.FirstOrDefault(a => a.User.FB_UserId == fbId)
                ?? accounts.FirstOrDefault(a => email.Length > 0 && Same(a.User.Email, email));
            if (account == null) account = NewAccount(email.Length > 0 ? email : null, null, fbId);
            account.User.FB_UserId = fbId;
            return SignedIn(account, null);
        }

        private Response Forget(Request q)
        {
            string email = q.Text("Email");
            if (accounts.Any(a => email.Length > 0 && Same(a.User.Email, email))) return Ok("A password reset link was sent to " + email);
            return Fail(ResponseStatusCode.NonExistent, "No account uses " + email);
        }

        private Response UpdateUserName(Account me, Request q)
        {
            string name = q.Text("UserName");
            Response problem = CheckUserName(me, name);
            if (problem != null) return problem;
            me.User.UserName = name;
            return Ok("Your user name is now " + name);
        }

        // Sets name, email and password: a guest becomes registered.
        private Response UpdateUser(Account me, Request q)
        {
            string name = q.Text("UserName");
            string email = q.Text("Email");
            string password = q["Password"];
            Response problem = CheckUserName(me, name);
            if (problem != null) return problem;
            string message = CheckEmailAndPassword(email, password, q["ConfirmPassword"], me.User.Id);
            if (message != null) return Fail(ResponseStatusCode.Invalid, message);
            me.User.UserName = name;
            me.User.Email = email;
            me.User.Password = Sha256Hex(password);
            return Ok("Your profile is saved");
        }

        private UserExtended GetExtended(Account me)
        {
            UserExtended user = new UserExtended(PublicUser(me));
            user.Items = ItemsOf(me);
            int own = puzzles.Count(p => p.Puzzle.CreatedById == me.User.Id);
            user.AvailableSlots = IsPro(me) ? int.MaxValue : Math.Max(0, FreeSlots - own);
            return user;
        }

        private UserLogResponse Log(Account me)
        {
            return new UserLogResponse(SignIn(me), !string.IsNullOrEmpty(me.User.Email), me.User.Id);
        }

        private Account NewAccount(string email, string password, string fbId)
        {
            int id = nextUserId++;
            // A guest gets a ship name; a registered user the part of the email before '@'.
            string userName = string.IsNullOrEmpty(email) ? "Ship-" + (1000 + id) : email.Split('@')[0];
            User user = new User { Id = id, Email = email, Password = password == null ? null : Sha256Hex(password), FB_UserId = fbId, CreatedDate = Clock(), UserName = userName };
            Account account = new Account { User = user };
            accounts.Add(account);
            return account;
        }

        // Signs the account in (R1, R2) with the given token or a new one.
        private AuthenticationResponse SignedIn(Account account, string token)
        {
            if (token == null)
            {
                token = Guid.NewGuid().ToString("N");
                tokens[token] = account.User.Id;
            }
            UserRetention retention = SignIn(account);
            return new AuthenticationResponse(token, retention, account.User.UserName, account.User.Id, ItemsOf(account).ToArray());
        }

        private UserRetention SignIn(Account account)
        {
            DateTime today = Clock().Date;
            bool firstToday = account.SignInDays.Add(today);
            int days = DaysInARow(account.SignInDays, today);
            int reward = firstToday && days > 1 ? days * 10 : 0;
            if (reward > 0) AddPoints(account.User.Id, reward, RewardType.Retention, null);
            return new UserRetention { ConsecutiveDays = days, Points = reward };
        }

        private string CheckEmailAndPassword(string email, string password, string confirm, int userId)
        {
            if (email.Length == 0 || !email.Contains("@")) return "Enter a valid email address";
            if (accounts.Any(a => a.User.Id != userId && Same(a.User.Email, email))) return "The email " + email + " is already registered";
            if (password.Length < 6 || password.Length > 12) return "The password must have 6 to 12 characters";
            if (password != confirm) return "The passwords do not match";
            return null;
        }

        private Response CheckUserName(Account me, string name)
        {
            if (name.Length == 0 || name.Length > 30) return Fail(ResponseStatusCode.Invalid, "The user name must have 1 to 30 characters");
            if (accounts.Any(a => a != me && Same(a.User.UserName, name))) return Fail(ResponseStatusCode.Duplicate, "The user name " + name + " is taken");
            return null;
        }

        private Account Me(Request q)
        {
            int id;
            if (q.Token == null || !tokens.TryGetValue(q.Token, out id)) throw new HttpError(401, "Unauthorized");
            return accounts.First(a => a.User.Id == id);
        }

        // The user as answered: without the password, Pro when it owns "proversion".
        private static User PublicUser(Account account)
        {
            User u = account.User;
            return new User { Id = u.Id, Email = u.Email, FB_UserId = u.FB_UserId, CreatedDate = u.CreatedDate, UserName = u.UserName, AccountType = IsPro(account) ? AccountType.Pro : AccountType.Lite };
        }

        // Bought and promoted items, and the items the user's points unlock (R4).
        private List<UserItem> ItemsOf(Account account)
        {
            decimal total = TotalPoints(account.User.Id);
            List<UserItem> items = new List<UserItem>();
            foreach (Item item in Catalogue)
            {
                AcquiredVia via;
                if (!account.Granted.TryGetValue(item.Name, out via))
                {
                    if (item.PointsToUnlock == null || total < item.PointsToUnlock) continue;
                    via = AcquiredVia.Points;
                }
                items.Add(new UserItem { Name = item.Name, PointsToUnlock = item.PointsToUnlock, Type = item.Type, Value = item.Value, AcquiredVia = via });
            }
            return items;
        }

        private static bool IsPro(Account account)
            => account.Granted.ContainsKey(ProVersion);

        private GenericResponse<List<ItemBase>> ConsumePromoCode(Account me, string code)
        {
            string[] names;
            if (!promoCodes.TryGetValue(code.Trim(), out names)) return Answer(false, ResponseStatusCode.NonExistent, "The promo code is not valid", new List<ItemBase>());
            if (!me.PromoCodesUsed.Add(code.Trim())) return Answer(false, ResponseStatusCode.Duplicate, "You have already used this promo code", new List<ItemBase>());
            foreach (string name in names)
            {
                if (!me.Granted.ContainsKey(name)) me.Granted[name] = AcquiredVia.Promocode;
            }
            return Answer(true, ResponseStatusCode.None, "Promo code accepted: " + string.Join(", ", names), Catalogue.Where(x => names.Contains(x.Name)).Select(BaseOf).ToList());
        }

        private Response Purchase(Account me, Request q)
        {
            string storeItemId = q["StoreItemId"];
            string storeType = q["StoreType"];
            string hash = q["Hash"];
            Store store;
            DateTime date;
            if (!Enum.TryParse(storeType, true, out store)) return Fail(ResponseStatusCode.Invalid, "Unknown store " + storeType);
            // PurchaseProvider writes the date in the culture of its process, which here is this one's.
            if (!DateTime.TryParse(q["PurchaseDate"], out date)) return Fail(ResponseStatusCode.Invalid, "The purchase date is not valid");
            Item item = Catalogue.FirstOrDefault(x => Same(store == Store.iOS ? x.iOSId : x.AndroidId, storeItemId));
            if (item == null) return Fail(ResponseStatusCode.NonExistent, "Unknown item " + storeItemId);

            string text = string.Format("$#$^Item={0}^Store={1}^PurchaseDate={2}^$#$", storeItemId, storeType, date.ToString("MMddyyyyhhmm"));
            if (hash.Length <= 64 || hash.Substring(64) != Sha256Hex(hash.Substring(0, 64) + text)) return Fail(ResponseStatusCode.Invalid, "The purchase could not be verified");
            me.Granted[item.Name] = AcquiredVia.Purchase;
            return Ok("Thank you! " + item.Name + " is yours");
        }

        private List<PuzzleExtended> GetAll(Account me, Request q)
        {
            PageSize pageSize;
            SearchOrder order;
            bool solved;
            if (!Enum.TryParse(q["PageSize"], true, out pageSize)) pageSize = PageSize.TwentyFive;
            if (!Enum.TryParse(q["SearchOrder"], true, out order)) order = SearchOrder.DESC;
            bool.TryParse(q["Solved"], out solved);
            string term = q.Text("SearchTerm");
            PropertyInfo key = typeof(PuzzleExtended).GetProperty(q["OrderBy"], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? typeof(PuzzleExtended).GetProperty("CreatedDate");

            IEnumerable<PuzzleExtended> found = puzzles
                .Where(p => p.Puzzle.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(p => SolvedBy(me.User.Id, p.Puzzle.Id) == solved)
                .Select(Extend);
            found = order == SearchOrder.ASC
                ? found.OrderBy(p => key.GetValue(p)).ThenBy(p => p.Id)
                : found.OrderByDescending(p => key.GetValue(p)).ThenByDescending(p => p.Id);
            return found.Skip(Math.Max(0, q.Int("PageIndex")) * (int)pageSize).Take((int)pageSize).ToList();
        }

        private Response AddPuzzle(Account me, Request q)
        {
            string name = q.Text("Name");
            string data = q["Data"];
            if (name.Length == 0 || string.IsNullOrEmpty(data)) return Fail(ResponseStatusCode.Invalid, "A puzzle needs a name and data");
            if (!IsPro(me) && puzzles.Count(p => p.Puzzle.CreatedById == me.User.Id) >= FreeSlots) return Fail(ResponseStatusCode.MaximumPuzzleQuotaReached, "All your " + FreeSlots + " free puzzle slots are taken");
            if (puzzles.Any(p => Same(p.Puzzle.Name, name))) return Fail(ResponseStatusCode.Duplicate, "The name " + name + " is taken, please choose another");
            Puzzle puzzle = new Puzzle { Id = nextPuzzleId++, Name = name, Data = data, CreatedById = me.User.Id, CreatedBy = me.User.UserName, CreatedDate = Clock() };
            puzzles.Add(new StoredPuzzle { Puzzle = puzzle });
            return Ok("Puzzle " + name + " is saved");
        }

        private Response AddDownloadCount(int puzzleId)
        {
            StoredPuzzle stored = PuzzleOf(puzzleId);
            if (stored == null) return Fail(ResponseStatusCode.NonExistent, "No such puzzle");
            stored.Downloads++;
            return Ok("Downloads: " + stored.Downloads);
        }

        private Response DeletePuzzle(Account me, int puzzleId)
        {
            StoredPuzzle stored = PuzzleOf(puzzleId);
            if (stored == null) return Fail(ResponseStatusCode.NonExistent, "No such puzzle");
            if (stored.Puzzle.CreatedById != me.User.Id) return Fail(ResponseStatusCode.NotPrivileged, "Only its author can delete a puzzle");
            puzzles.Remove(stored);
            foreach (var k in stats.Keys.Where(k => k.Puzzle == puzzleId).ToList()) stats.Remove(k);
            foreach (var k in rates.Keys.Where(k => k.Puzzle == puzzleId).ToList()) rates.Remove(k);
            return Ok("Puzzle " + stored.Puzzle.Name + " is deleted");
        }

        private Response AddRate(Account me, Request q)
        {
            int puzzleId = q.Int("PuzzleId");
            int rate = q.Int("Rate");
            if (PuzzleOf(puzzleId) == null) return Fail(ResponseStatusCode.NonExistent, "No such puzzle");
            if (rate < 1 || rate > 5) return Fail(ResponseStatusCode.Invalid, "A rate is 1 to 5 stars");
            if (rates.ContainsKey((me.User.Id, puzzleId))) return Fail(ResponseStatusCode.Duplicate, "You have already rated this puzzle");
            rates[(me.User.Id, puzzleId)] = (byte)rate;
            return Ok("Thank you for rating");
        }

        private GenericResponse<PuzzleReward> AddStat(Account me, Request q)
        {
            int puzzleId = q.Int("PuzzleId");
            bool solved;
            decimal rank;
            bool.TryParse(q["Solved"], out solved);
            if (!decimal.TryParse(q["Rank"], NumberStyles.Number, CultureInfo.InvariantCulture, out rank)) decimal.TryParse(q["Rank"], out rank);
            if (PuzzleOf(puzzleId) == null) return Answer<PuzzleReward>(false, ResponseStatusCode.NonExistent, "No such puzzle", null);

            int userId = me.User.Id;
            bool firstSolve = solved && !SolvedBy(userId, puzzleId);
            stats[(userId, puzzleId)] = solved || SolvedBy(userId, puzzleId);
            decimal before = TotalPoints(userId);
            decimal won = firstSolve ? Math.Min(10m, Math.Max(0m, rank)) : 0m;
            if (won > 0) AddPoints(userId, won, RewardType.Earned, puzzleId);
            decimal after = TotalPoints(userId);

            List<ItemBase> unlocked = Catalogue.Where(x => x.PointsToUnlock > before && x.PointsToUnlock <= after && !me.Granted.ContainsKey(x.Name)).Select(BaseOf).ToList();
            string message = firstSolve ? "You earned " + won + " points" : solved ? "Already solved" : "Attempt recorded";
            return Answer(true, ResponseStatusCode.None, message, new PuzzleReward { PointsWon = won, UserStat = LevelOf(userId), ItemsUnlocked = unlocked });
        }

        private PuzzleStatDetail PuzzleStatDetail(StoredPuzzle stored)
        {
            PuzzleExtended p = Extend(stored);
            DateTime today = Clock().Date;
            IEnumerable<UserStat> earned = points.Where(s => s.PuzzleId == p.Id && s.Type == RewardType.Earned);
            return new PuzzleStatDetail
            {
                PuzzleId = p.Id, PuzzleName = p.Name, TotalDownloads = p.TotalDownloads, Solved = p.TimesSolved, Difficulty = p.Difficulty, Rank = p.Rank, Rating = p.Rating,
                TotalEarned = earned.Sum(s => s.Points),
                DailyEarned = earned.Where(s => s.CreatedDate.Date == today).Sum(s => s.Points)
            };
        }

        // The puzzle with its derived figures (R6 to R9).
        private PuzzleExtended Extend(StoredPuzzle stored)
        {
            Puzzle p = stored.Puzzle;
            int id = p.Id;
            List<byte> rated = rates.Where(r => r.Key.Puzzle == id).Select(r => r.Value).ToList();
            int attempters = stats.Count(s => s.Key.Puzzle == id);
            int solvers = stats.Count(s => s.Key.Puzzle == id && s.Value);
            decimal rating = rated.Count == 0 ? 0m : Math.Round(rated.Average(r => (decimal)r), 1);
            decimal difficulty = Math.Round(10m * (1m - (decimal)solvers / (attempters + 1)), 1);
            int daysOut = Math.Max(0, (Clock().Date - p.CreatedDate.Date).Days);
            string author = AuthorOf(p);
            return new PuzzleExtended
            {
                Id = id, Name = p.Name, Data = p.Data, CreatedBy = author, CreatedById = p.CreatedById, CreatedDate = p.CreatedDate, CreatedByName = author,
                TotalDownloads = stored.Downloads, DaysOutSinceRelease = daysOut, TimesSolved = solvers, Rating = rating, Difficulty = difficulty,
                AverageDailyDownloads = Math.Round((decimal)stored.Downloads / Math.Max(1, daysOut), 2),
                Rank = Math.Round((difficulty + 2m * rating) / 2m, 1)
            };
        }

        private Puzzle CopyPuzzle(StoredPuzzle stored)
        {
            Puzzle p = stored.Puzzle;
            return new Puzzle { Id = p.Id, Name = p.Name, Data = p.Data, CreatedBy = AuthorOf(p), CreatedById = p.CreatedById, CreatedDate = p.CreatedDate };
        }

        // The author's name as it is now (a user may rename).
        private string AuthorOf(Puzzle p)
        {
            return accounts.Where(a => a.User.Id == p.CreatedById).Select(a => a.User.UserName).FirstOrDefault();
        }

        private StoredPuzzle PuzzleOf(int id)
        {
            return puzzles.FirstOrDefault(p => p.Puzzle.Id == id);
        }

        private StoredPuzzle Find(int id)
        {
            return PuzzleOf(id) ?? throw new HttpError(404, "No such puzzle");
        }

        private bool SolvedBy(int userId, int puzzleId)
        {
            bool solved;
            return stats.TryGetValue((userId, puzzleId), out solved) && solved;
        }

        private void AddPoints(int userId, decimal amount, RewardType type, int? puzzleId)
        {
            points.Add(new UserStat { UserId = userId, Points = amount, Type = type, PuzzleId = puzzleId, CreatedDate = Clock() });
        }

        private decimal TotalPoints(int userId)
        {
            return points.Where(s => s.UserId == userId).Sum(s => s.Points);
        }

        // The level view (R3) and the totals by reward type.
        private UserStatDetailBase LevelOf(int userId)
        {
            IEnumerable<UserStat> mine = points.Where(s => s.UserId == userId);
            decimal total = mine.Sum(s => s.Points);
            int index = Levels.Count(l => l.Points <= total) - 1;
            return new UserStatDetailBase
            {
                CurrentLevel = Levels[index].Level,
                CurrentLevelMark = Levels[index].Points,
                NextLevelMark = index + 1 < Levels.Length ? Levels[index + 1].Points : Levels[index].Points * 2,
                TotalEarned = mine.Where(s => s.Type == RewardType.Earned).Sum(s => s.Points),
                TotalWon = mine.Where(s => s.Type == RewardType.Won).Sum(s => s.Points),
                TotalRetention = mine.Where(s => s.Type == RewardType.Retention).Sum(s => s.Points)
            };
        }

        private List<UserStatBase> TopUsers(Account me)
        {
            // accounts are kept oldest first and OrderByDescending is stable, so ties keep that order.
            return accounts
                .Select(a => new UserStatBase { UserName = a.User.UserName, Points = TotalPoints(a.User.Id), BelongsToUser = a == me })
                .OrderByDescending(row => row.Points)
                .Select((row, position) => { row.Rank = position + 1; return row; })
                .ToList();
        }

        private UserStatDetail StatDetail(int userId)
        {
            DateTime today = Clock().Date;
            HashSet<DateTime> solveDays = new HashSet<DateTime>(points.Where(s => s.UserId == userId && s.Type == RewardType.Earned).Select(s => s.CreatedDate.Date));
            return new UserStatDetail
            {
                PuzzleStats = new UserPuzzleStat
                {
                    Attempted = stats.Count(s => s.Key.User == userId),
                    Solved = stats.Count(s => s.Key.User == userId && s.Value),
                    Streak = DaysInARow(solveDays, today)
                },
                Puzzles = puzzles.Where(p => p.Puzzle.CreatedById == userId).Select(p => new PuzzleBase { Id = p.Puzzle.Id, Name = p.Puzzle.Name }).ToList()
            };
        }

        // How many days in a row, ending today, are in the set.
        private static int DaysInARow(HashSet<DateTime> days, DateTime today)
        {
            int count = 0;
            while (days.Contains(today.AddDays(-count))) count++;
            return count;
        }

        private static Item NewItem(int id, string name, int? pointsToUnlock, ItemType type, decimal price)
            => new Item { Id = id, Name = name, iOSId = name, AndroidId = name, PointsToUnlock = pointsToUnlock, Type = type, Price = price };

        private static ItemBase BaseOf(Item x)
            => new ItemBase { Name = x.Name, PointsToUnlock = x.PointsToUnlock, Type = x.Type, Value = x.Value };

        private static GenericResponse<T> Answer<T>(bool success, ResponseStatusCode status, string message, T result)
            => new GenericResponse<T> { Success = success, StatusCode = status, Message = message, Result = result };

        private static Response Ok(string message)
            => new Response { Success = true, Message = message, StatusCode = ResponseStatusCode.None };

        private static Response Fail(ResponseStatusCode status, string message)
            => new Response { Success = false, Message = message, StatusCode = status };

        private static bool Same(string a, string b)
            => a != null && b != null && a.Equals(b, StringComparison.OrdinalIgnoreCase);

        private static string Sha256Hex(string text)
            => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
