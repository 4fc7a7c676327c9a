// The provider calls that nothing in the game makes yet, through the components as the game joins them: a Rest
// on a GameObject, the provider with its Rest set, frames stepped until the reply's callback fired.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Providers;
using Assets.Scripts.Providers.Account;
using Assets.Scripts.Providers.User;
using Entities;
using LitJson;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test calls Setup, and the version test calls it once per case, so a test holds one
    /// server and one device at a time. Dispose stops whichever Play is left when the test ends.
    /// </summary>
    public sealed class ProviderTests : IDisposable
    {
        /// <summary>
        /// The running server and device for the current test; each Setup call replaces it.
        /// </summary>
        Play play;
        /// <summary>
        /// The registration reply for the test's user. Its Token is stored under "Authorization",
        /// and its UserId is what the assertions compare replies against.
        /// </summary>
        AuthenticationResponse me;

        /// <summary>A server with this lowest supported version, a new device, and a user registered there by HTTP.</summary>
        void Setup(int lowestVersion = 1)
        {
            // Disposing the earlier Play first lets a test call Setup again, as the version test
            // does for each lowest version, without two servers on Play.Port.
            play?.Dispose();
            var server = new GameServer.Server(Play.Port, lowestVersion);
            server.Start();
            // start: false is passed because the server was already started just above.
            play = new Play(server: server, start: false);
            // Pointing PERSISTENT_DATA_PATH at this Play's folder keeps the device's saved files
            // for the test there.
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", play.DataPath);
            UnityEngine.Debug.enabled = false;
            me = play.Register("pilot@moon.io");
            // Storing the token under "Authorization" logs the device in as this user; the Log
            // test empties it to get the login-required answer.
            PlayerPrefs.SetString("Authorization", me.Token);
        }

        public void Dispose() => play?.Dispose();

        /// <summary>
        /// Builds a Rest and the provider on one GameObject, then sets the provider's public field
        /// named Rest by reflection. A T without that field makes GetField return null, so SetValue
        /// throws.
        /// </summary>
        static T Provider<T>() where T : MonoBehaviour
        {
            Engine.BeginLoad();
            var go = new GameObject("Providers");
            var rest = go.AddComponent<Rest>();
            var provider = go.AddComponent<T>();
            typeof(T).GetField("Rest").SetValue(provider, rest);
            Engine.EndLoad();
            return provider;
        }

        /// <summary>Makes the call with a callback that keeps the reply, and steps frames until it fired.</summary>
        static T Reply<T>(Action<Action<T>> call)
        {
            T reply = default;
            bool fired = false;
            call(r => { reply = r; fired = true; });
            // Steps at most 100 frames and stops at the first frame after which the callback has
            // fired. A reply that never comes fails the assertion below instead of hanging the
            // test.
            for (int i = 0; i < 100 && !fired; i++) Engine.Step();
            Assert.True(fired, "the reply's callback did not fire");
            // A reply that arrives while the engine has logged errors still fails the test.
            Assert.Empty(Engine.Errors);
            return reply;
        }

        /// <summary>
        /// Adds a puzzle over HTTP as the test's user, then finds its Id by name among the user's
        /// puzzles. Names must be unique within a test, or Single throws.
        /// </summary>
        int AddPuzzle(string name, string data = "<g />")
        {
            play.Api("Puzzle/Add", new Dictionary<string, string> { ["Name"] = name, ["Data"] = data });
            return JsonMapper.ToObject<List<Puzzle>>(play.Api("Puzzle/GetAllByUser")).Single(p => p.Name == name).Id;
        }

        /// <summary>
        /// Records one attempt at a puzzle, with solved and rank sent as their ToString text.
        /// </summary>
        void AddStat(int puzzleId, bool solved, decimal rank) =>
            play.Api("PuzzleStat/Add", new Dictionary<string, string> { ["PuzzleId"] = puzzleId.ToString(), ["Solved"] = solved.ToString(), ["Rank"] = rank.ToString() });

        [Fact]
        public void GetVersion_RequiresUpdate_OnlyWhenTheGameIsBelowTheLowestSupportedVersion()
        {
            // There are two cases. With the game's own version as the lowest supported, no update
            // is required; with one above it, an update is.
            foreach (var (lowest, requiresUpdate) in new[] { (GameHelper.Singleton.Version, false), (GameHelper.Singleton.Version + 1, true) })
            {
                Setup(lowest);
                var provider = Provider<VersionInfoProvider>();
                Assert.Equal(requiresUpdate, Reply<VersionInfo>(done => { provider.onVersionInfoFetch += v => done(v); provider.GetVersion(); }).RequiresUpdate);
            }
        }

        [Fact]
        public void Log_CountsTheStreak_KeepsTheUserId_AndTellsLoginRequiredWithoutAToken()
        {
            Setup();
            // Setting the server's clock a day ahead makes this login fall on the day after
            // registration, which the assertions below expect as ConsecutiveDays 2 with 20 points.
            play.Server.Clock = () => DateTime.UtcNow.AddDays(1); // registered yesterday, back today
            var provider = Provider<UserProvider>();
            // done is reassigned by each Reply call. The handler is added only once, so it always
            // reaches the current call's callback.
            Action<(UserLogResponse log, bool loginRequired)> done = null;
            provider.onLogCallback += (log, loginRequired) => done((log, loginRequired));

            var (log, loginRequired) = Reply<(UserLogResponse, bool)>(d => { done = d; provider.Log(); });
            Assert.Equal((true, 2, 20, me.UserId, false), (log.Registered, log.ConsecutiveDays, log.Points, log.UserId, loginRequired));
            Assert.Equal(me.UserId, GameHelper.Singleton.UserId);
            // The same 20 points appear in the server's stats as TotalRetention.
            Assert.Equal(20m, JsonMapper.ToObject<UserStatDetailBase>(play.Api("UserStat/Get")).TotalRetention);

            // With an empty token, Log answers a null log and loginRequired true.
            PlayerPrefs.SetString("Authorization", "");
            Assert.Equal(((UserLogResponse)null, true), Reply<(UserLogResponse, bool)>(d => { done = d; provider.Log(); }));
        }

        [Fact]
        public void GetUserExtended_AnswersTheUser_ItsFreeSlotsAndTheItemsItsPointsUnlocked()
        {
            Setup();
            // After one solved stat with rank 10, the only item expected is "container", acquired
            // via points.
            AddStat(AddPuzzle("Orbit"), true, 10m);
            var provider = Provider<UserProvider>();

            var user = Reply<UserExtended>(done => { provider.onGetUserExtendedCallback += (u, _) => done(u); provider.GetUserExtended(); });
            // The user name is expected to be the part of the email before the @, with 2 free
            // slots for a Lite account.
            Assert.Equal((me.UserId, "pilot", "pilot@moon.io", AccountType.Lite, 2), (user.Id, user.UserName, user.Email, user.AccountType, user.AvailableSlots));
            Assert.Equal(new[] { ("container", AcquiredVia.Points) }, user.Items.Select(i => (i.Name, i.AcquiredVia)));
        }

        [Fact]
        public void GetUserStatDetail_CountsAttemptsSolvesAndStreak_AndListsTheUsersPuzzles()
        {
            Setup();
            int orbit = AddPuzzle("Orbit"), moon = AddPuzzle("Moon");
            AddStat(orbit, true, 4m);
            AddStat(moon, false, 0m);
            var provider = Provider<UserStatsProvider>();

            var detail = Reply<UserStatDetail>(done => { provider.onGetUserStatDetailCallback += d => done(d); provider.GetUserStatDetail(); });
            Assert.Equal((2, 1, 1), (detail.PuzzleStats.Attempted, detail.PuzzleStats.Solved, detail.PuzzleStats.Streak));
            Assert.Equal(new[] { (orbit, "Orbit"), (moon, "Moon") }, detail.Puzzles.Select(p => (p.Id, p.Name)));
        }

        [Fact]
        public void GetAttemptedPuzzleStats_ListsEachTriedPuzzle_SolvedOnceAnySolveCounted()
        {
            Setup();
            int orbit = AddPuzzle("Orbit"), moon = AddPuzzle("Moon");
            // "Untried" has no stat, so it must not appear among the attempted puzzles.
            AddPuzzle("Untried");
            AddStat(orbit, true, 4m);
            // Orbit is tried twice, solved once and then not. It still appears once, and as
            // solved.
            AddStat(orbit, false, 0m);
            AddStat(moon, false, 0m);
            var provider = Provider<PuzzleStatProvider>();

            var stats = Reply<List<PuzzleStat>>(done => { provider.onGetSolvedPuzzleStatsCallback += s => done(s); provider.GetAttemptedPuzzleStats(); });
            // OrderBy puts orbit first, because false sorts before true. This way the check does
            // not depend on the order the server returns.
            Assert.Equal(new[] { (orbit, true), (moon, false) }, stats.Select(s => (s.PuzzleId, s.Solved)).OrderBy(s => s.Item1 == moon));
        }

        [Fact]
        public void FetchPuzzle_AnswersThePuzzleAsAdded_WithItsAuthor()
        {
            Setup();
            AddPuzzle("Moon");
            // The bg attribute checks that Data comes back exactly as added. Adding "Moon" first
            // checks that the fetch picks Orbit's Id, not just the first puzzle.
            int orbit = AddPuzzle("Orbit", "<g bg=\"2\" />");
            var provider = Provider<PuzzleProvider>();

            var puzzle = Reply<Puzzle>(done => { provider.onFetchPuzzleCallback += p => done(p); provider.FetchPuzzle(orbit); });
            Assert.Equal((orbit, "Orbit", "<g bg=\"2\" />", "pilot", me.UserId), (puzzle.Id, puzzle.Name, puzzle.Data, puzzle.CreatedBy, puzzle.CreatedById));
        }

        [Fact]
        public void PurchaseItem_HashVerifiedByTheServer_TheItemIsThenTheUsers()
        {
            Setup();
            var provider = Provider<PurchaseProvider>();

            var response = Reply<Response>(done => { provider.onPurchaseItemCallback += r => done(r); provider.PurchaseItem("drone"); });
            Assert.Equal((true, "Thank you! drone is yours"), (response.Success, response.Message));
            // After the purchase, the server lists drone as the user's only item, acquired via
            // Purchase.
            Assert.Equal(new[] { ("drone", AcquiredVia.Purchase) }, JsonMapper.ToObject<List<UserItem>>(play.Api("Item/GetUsers")).Select(i => (i.Name, i.AcquiredVia)));
        }
    }
}
