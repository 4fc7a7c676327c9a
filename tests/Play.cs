// Test helper: a fresh start of the game as a new process would make it, with the server stand-in in-process
// on a free port, the player's scene and its commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.Scripts;
using Entities;
using LitJson;
using Player;
using UnityEngine;

namespace Tests
{
    public sealed class Play : IDisposable
    {
        public readonly GameServer.Server Server;
        public readonly string DataPath;
        public Scene Scene { get; private set; }
        readonly StringWriter _out = new StringWriter();
        Commands _commands;

        /// <summary>Every test's server listens on this port, which the game's settings name.</summary>
        public static readonly int Port = GameServer.Server.FreePort();
        static readonly List<(FieldInfo field, object value)> Fresh = new List<(FieldInfo, object)>();

        /// <summary>
        /// Before any test runs: the settings that point the game at the server, and the scripts' static
        /// state as a new process has it, kept to be put back at each start.
        /// </summary>
        [ModuleInitializer]
        internal static void Settings()
        {
            Environment.SetEnvironmentVariable("PUZZLE_API_URL", $"http://127.0.0.1:{Port}/api/");
            Environment.SetEnvironmentVariable("CONNECTION_CHECK_URL", $"http://127.0.0.1:{Port}/");
            foreach (var type in typeof(GameHelper).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly))
                    Fresh.Add((f, f.GetValue(null)));
            }
        }

        /// <summary>Starts the server and the game; a data path given again is the same player's device.</summary>
        public Play(string dataPath = null, GameServer.Server server = null, bool start = true)
        {
            Server = server ?? new GameServer.Server(Port);
            if (server == null) Server.Start();
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "puzzle-test-" + Guid.NewGuid().ToString("N"));
            if (start) Start();
        }

        /// <summary>A new start of the game: the scripts' static state as a new process has it, the scene loaded, 2 s run.</summary>
        public void Start(float seconds = Commands.SecondsAfterEachCommand)
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
            UnityEngine.Debug.enabled = false;
            Application.platform = RuntimePlatform.Android;
            foreach (var (field, value) in Fresh) field.SetValue(null, value);
            Scene = Scene.Load();
            _commands = new Commands(_out);
            Commands.Frames(seconds);
        }

        /// <summary>Runs the commands and answers what `show` then prints (after a new line), with anything the commands printed before it.</summary>
        public string Run(params string[] lines)
        {
            foreach (var line in lines) _commands.Run(line);
            _commands.Run("show");
            string text = "\n" + _out.ToString();
            _out.GetStringBuilder().Clear();
            if (Engine.Errors.Count > 0) throw new Exception("a script threw", Engine.Errors[0]);
            return text;
        }

        /// <summary>A form of name and value pairs.</summary>
        public static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        // XmlSerializerWrapper is internal to the game's assembly; the game saves through it.
        public static string Save(Game game) => (string)typeof(Game).Assembly.GetType("Assets.Scripts.XmlSerializerWrapper")
            .GetMethods().Single(m => m.Name == "SerializeToXml" && m.GetParameters().Length == 1)
            .MakeGenericMethod(typeof(Game)).Invoke(null, new object[] { game });

        /// <summary>A small valid game: three greens on the bottom row with a gap, one move to close it.</summary>
        public static readonly string PuzzleData = Save(SmallGame());

        static Game SmallGame()
        {
            var game = new Game { BackgroundIndex = 1 };
            var move = new GameMove { Move = 1 };
            foreach (int column in new[] { 0, 1, 3 }) move.GameBoxes.Add(new Assets.Scripts.Box { Type = BoxTypeEnum.Green, Row = 0, Column = column });
            game.GameMoves.Add(move);
            return game;
        }

        /// <summary>The line `show` prints for an open message box's text.</summary>
        public static string Message(string text) => "Message: \"" + text + "\"";

        /// <summary>The rows the list shows, top first: the texts of their Name labels.</summary>
        public static List<string> Rows(string shown) => shown.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Name: \""))
            .Select(l => l.Substring(7, l.Length - 8)).ToList();

        /// <summary>What shows, a line each, without the names of the objects that only hold what shows.</summary>
        public static string Flat(string shown) => string.Join("|", shown.Split('\n').Select(l => l.Trim()).Where(l => l.Contains(": ")));

        /// <summary>A new account, made through the server as the Register screen makes one.</summary>
        public AuthenticationResponse Register(string email, string password = "secret1") => JsonMapper.ToObject<AuthenticationResponse>(
            Api("Account/Register", Form("Email", email, "Password", password, "ConfirmPassword", password, "DeviceType", "Android"), ""));

        /// <summary>Logs in from the intro with email and password, as a user does.</summary>
        public string LogIn(string email, string password = "secret1") =>
            Run("click LoginButton", "type Email " + email, "type Password " + password, "click LogIn");

        /// <summary>Plays as a new guest from the intro, as a user does.</summary>
        public string Guest() => Run("click LoginButton", "click Guest", "click Yes");

        /// <summary>A request to the server stand-in as the token's user, answering the body.</summary>
        public string Api(string path, Dictionary<string, string> form = null, string token = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Server.Url + "api/" + path);
            if (form != null) request.Content = new FormUrlEncodedContent(form);
            request.Headers.TryAddWithoutValidation("Authorization", "Authorization " + (token ?? PlayerPrefs.GetString("Authorization")));
            return client.Send(request).Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            Server.Stop();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
