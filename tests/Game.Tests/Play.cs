/*
 * Base NUnit fixture for the game tests. Before every test it picks a free loopback port, writes a
 * JSON file of routes and teams whose times are counted back from now, starts a GameServer on that
 * port with the file, redirects standard error into a buffer and builds a Host aimed at the
 * server. Tests drive the player through Do with text commands and read the printed screens, which
 * Scene cuts up by their bracketed headers. After each test the server is stopped, standard error
 * is restored, and the test fails if the captured text contains "Exception:".
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using NUnit.Framework;
using Player;
using Server;
using UnityEngine;
using UnityEngine.Android;

namespace Game.Tests
{
    /// <summary>
    /// Each test: the server's stand-in on a free loopback port with this data, and the Player's host.
    /// </summary>
    public abstract class Play
    {
        protected Host host;
        protected int port;
        private GameServer server;
        private StringWriter log;
        private TextWriter standardError;

        [SetUp]
        public void Start()
        {
            // The port is taken first because both the server and the host's base address need it.
            port = FreePort();
            server = new GameServer(port, WriteData());
            server.Start();
            // The real error stream is kept so Stop can put it back.
            standardError = Console.Error;
            log = new StringWriter();
            Console.SetError(log);
            // The server is already started here, and the host gets a fresh temporary file path
            // for each test.
            host = new Host("http://127.0.0.1:" + port, Path.GetTempFileName());
        }

        [TearDown]
        public void Stop()
        {
            server.Stop();
            // The stream is restored before the assertion, because a failing Assert throws and
            // would otherwise leave later tests writing into this test's buffer.
            Console.SetError(standardError);
            Assert.That(log.ToString(), Does.Not.Contain("Exception:"));
        }

        protected string Log => log.ToString();

        protected void StopServer() => server.Stop();

        /// <summary>
        /// Each line is run in order and only the screen after the last one is returned; with no
        /// lines the result is null.
        /// </summary>
        protected string Do(params string[] lines)
        {
            string screen = null;
            foreach (string line in lines)
                screen = host.Do(line);
            return screen;
        }

        /// <summary>
        /// Lets a second pass at a time until the screen says what is awaited; all the screens between.
        /// </summary>
        protected string WaitFor(string awaited, int seconds)
        {
            string screens = "";
            // At most `seconds` waits are made, and the loop stops early once the collected text
            // contains `awaited`. If time runs out, the returned text simply lacks it, so callers
            // must check.
            for (int i = 0; i < seconds && !screens.Contains(awaited); i++)
                screens += Do("wait 1");
            return screens;
        }

        /// <summary>
        /// Location allowed and on at the first object, then the code entered on the main screen.
        /// </summary>
        protected string Enter(string code)
        {
            // Granting permission and placing the device at 54, 25, the coordinates of object 11,
            // lets the begin tap go straight to the code dialog instead of the permission or
            // services dialogs.
            Permission.authorized.Add(Permission.FineLocation);
            Input.location.SetPosition(54f, 25f);
            return Do("tap MainController.BeginButton", "type DialogCode.codeText " + code, "tap DialogCode.ButtonConfirm");
        }

        /// <summary>
        /// The lines under one scene of a printed screen.
        /// </summary>
        protected static string Scene(string screen, string name)
        {
            // Returns null when the header is absent; otherwise the text runs from "[name]" up to
            // the next line that starts with "[", or to the end. For "[A]\n x\n[B]\n y" and "A" it
            // gives "[A]\n x".
            int start = screen.IndexOf("[" + name + "]", StringComparison.Ordinal);
            if (start < 0)
                return null;
            int end = screen.IndexOf("\n[", start + 1, StringComparison.Ordinal);
            return end < 0 ? screen.Substring(start) : screen.Substring(start, end - start);
        }

        /// <summary>
        /// Passes the type's simple name and the index n to Host.Find and casts the result, so a
        /// wrong type throws InvalidCastException.
        /// </summary>
        protected static T Live<T>(int n = 1) where T : Component => (T)Host.Find(typeof(T).Name, n);

        /// <summary>
        /// Reads a public or non-public instance field through reflection; an unknown name makes
        /// GetField return null and the call throw.
        /// </summary>
        protected static object Field(object target, string name) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        protected static int FreePort()
        {
            // Binding port 0 makes the OS choose an unused port, and the listener is stopped so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// Route 1 with objects of 10, 1 and 10 minutes; teams whose start lies in the past so that
        /// deadlines fall within seconds of the test.
        /// </summary>
        private static string WriteData()
        {
            DateTime now = DateTime.UtcNow;
            // Teams started a day ago have finished long before the test runs.
            DateTime day = now.AddDays(-1);
            var data = new
            {
                routes = new object[]
                {
                    new
                    {
                        // The route's objects last 10, 1 and 10 minutes, and they lie 0.01 degrees
                        // of latitude apart.
                        id = 1, name = "Testo maršrutas", objects = new object[]
                        {
                            new
                            {
                                // Hints are listed with durations 1 then 0 and media with
                                // order_column 2 then 1, which is the reverse of ascending order.
                                id = 11, name = "Pirmas", duration = 10, latitude = 54.0, longitude = 25.0, description = "Pirmo aprašymas",
                                hints = new[] { new { duration = 1, description = "Antra užuomina" }, new { duration = 0, description = "Pirma užuomina" } },
                                media = new[] { new { order_column = 2, file = "tall.png" }, new { order_column = 1, file = "wide.png" } }
                            },
                            new
                            {
                                id = 12, name = "Antras", duration = 1, latitude = 54.01, longitude = 25.0, description = "Antro aprašymas",
                                hints = new[] { new { duration = 0, description = "Vienintelė užuomina" } },
                                media = new[] { new { order_column = 1, file = "square.png" } }
                            },
                            new
                            {
                                id = 13, name = "Trečias", duration = 10, latitude = 54.02, longitude = 25.0, description = "Trečio aprašymas",
                                hints = new object[0], media = new object[0]
                            }
                        }
                    },
                    new { id = 2, name = "Tuščias maršrutas", objects = new object[0] }
                },
                teams = new[]
                {
                    Team("ALFA", null),
                    Team("LAIKAS", now.AddSeconds(-340), (11, 300.6)),
                    Team("UZUOMINA", now.AddSeconds(-40)),
                    Team("GALAS", now.AddMinutes(-10), (11, 120), (12, 150)),
                    Team("P1", day, (11, 60), (12, 90), (13, 180)),
                    Team("P2", day, (11, 120), (12, 300), (13, 360)),
                    Team("P3", day, (11, 1200), (12, 1230))
                }
            };
            // The file lies in the test output directory and is rewritten at every setup.
            string file = Path.Combine(AppContext.BaseDirectory, "test-data.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(data));
            return file;
        }

        /// <summary>
        /// Every team is on route 1, and each mark's marked_at is the start plus its seconds.
        /// start.Value is read only inside the conversion, so a null start is allowed only when
        /// there are no marks.
        /// </summary>
        private static object Team(string code, DateTime? start, params (long id, double seconds)[] marks) => new
        {
            code,
            name = "Komanda " + code,
            route_id = 1,
            started_at = start,
            marks = Array.ConvertAll(marks, m => new { object_id = m.id, marked_at = start.Value.AddSeconds(m.seconds) })
        };
    }
}
