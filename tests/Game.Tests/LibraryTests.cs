/*
 * Exercises library parts one at a time rather than through a player's jobs. ApiInterface's
 * requests are caught by a local HttpListener, and its retries are watched with the server
 * stopped. The Stack Remove extension, NavigationManager's stack moves, the sprite colour tweens
 * and a few small components are driven directly. Steps that wait on a coroutine, tween or scene
 * change are followed by host.Run for a set span before checking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using API;
using DG.Tweening;
using NUnit.Framework;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The library calls that no job of the game makes yet (job 19), and ApiInterface's request building.
    /// </summary>
    public class LibraryTests : Play
    {
        [Test]
        public void ApiInterfaceSendsEachCallTypeAsBuilt()
        {
            int capturePort = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + capturePort + "/");
            listener.Start();
            var seen = new List<string>();
            // Records each request as method, path with query, content type and body. The lock is
            // needed because this loop runs on a pool thread while the test thread reads the list
            // afterwards.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    lock (seen)
                        seen.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.ContentType
                            + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
                    // Closing the response answers the request, which lets the waiting Call helper
                    // finish before the next call is made.
                    context.Response.Close();
                }
            });
            ApiInterface api = Singleton<ApiInterface>.Instance;
            api.hostURL = "http://127.0.0.1:" + capturePort;
            var form = new WWWForm();
            form.AddField("game_code", "ALFA");
            form.AddField("object_id", 11);
            var path = new EndpointSO { method = HTTPMethod.GET, URI = "/teams/" };

            Call(path, ApiInterface.CallType.Path, new List<string> { "A", "B" });
            Call(new EndpointSO { method = HTTPMethod.GET, URI = "/scores" }, ApiInterface.CallType.Query, new Dictionary<string, string> { ["route_id"] = "1", ["page"] = "2" });
            Call(new EndpointSO { method = HTTPMethod.GET, URI = "/marks/" }, ApiInterface.CallType.Form, form);
            Call(new EndpointSO { method = HTTPMethod.POST, URI = "/json" }, ApiInterface.CallType.JSON, new { a = 1 });
            listener.Close();

            // Path appends the list joined by commas to the URI, and Query appends the dictionary
            // as key=value pairs joined by &. Form posts even on a GET endpoint and drops the
            // URI's trailing slash, and JSON posts the serialized object as
            // application/json-patch+json. The two spaces ending each GET line are its empty
            // content type and body.
            Assert.That(seen, Is.EqualTo(new[]
            {
                "GET /teams/A,B  ",
                "GET /scores?route_id=1&page=2  ",
                "POST /marks application/x-www-form-urlencoded game_code=ALFA&object_id=11",
                "POST /json application/json-patch+json {\"a\":1}"
            }));
            // Building the path leaves the shared endpoint's URI as it was, so later calls do not
            // see A,B already added.
            Assert.That(path.URI, Is.EqualTo("/teams/"));
        }

        [Test]
        public void ApiInterfaceTriesARefusedConnectionThreeTimes()
        {
            ApiInterface api = Singleton<ApiInterface>.Instance;
            // With the server stopped, each connection is refused: the call ends in the failure
            // callback after three attempts, each logged as a network error.
            StopServer();

            string answer = Call(Instantiate(api.TeamEndpointSO), ApiInterface.CallType.Path, new List<string> { "ALFA" });

            Assert.That(answer, Is.EqualTo("failure"));
            Assert.That(Regex.Matches(Log, "isNetworkError:\nTrue").Count, Is.EqualTo(3));
        }

        [Test]
        public void RemoveTakesOneScreenOutOfTheStackKeepingTheOrder()
        {
            ScreenSO a = new ScreenSO(), b = new ScreenSO(), c = new ScreenSO();
            var stack = new Stack<ScreenSO>(new[] { a, b, c });

            // The array is pushed in order, so c is on top and ToArray reads c, b, a. Taking out b
            // keeps c above a, and removing b again changes nothing.
            stack.Remove(b);
            Assert.That(stack.ToArray(), Is.EqualTo(new[] { c, a }));

            stack.Remove(b);
            Assert.That(stack.ToArray(), Is.EqualTo(new[] { c, a }));
        }

        [Test]
        public void NavigationPushPopReloadAndClears()
        {
            NavigationManager navigation = Singleton<NavigationManager>.Instance;
            navigation.Push(navigation.Screens.MainScreen);
            navigation.Push(navigation.Screens.ScoresScreen);
            Assert.That(navigation.nav.Count, Is.EqualTo(2));
            navigation.Pop();
            // Runs 0.2 s after Pop so the unload has time to finish before the top is checked.
            host.Run(0.2);
            Assert.That(navigation.nav.Peek(), Is.SameAs(navigation.Screens.MainScreen));

            MainController main = Live<MainController>();
            navigation.Reload();
            Assert.That(Do("show"), Does.Contain("[MainScreen]"));
            Assert.That(Live<MainController>(), Is.Not.SameAs(main));

            // SoftClear takes the screen off the display but keeps one entry on the stack, while
            // HardClear, given time, empties it.
            navigation.SoftClear();
            Assert.That(Do("show"), Does.Not.Contain("[MainScreen]"));
            Assert.That(navigation.nav.Count, Is.EqualTo(1));
            navigation.HardClear();
            host.Run(0.2);
            Assert.That(navigation.nav.Count, Is.EqualTo(0));

            // The list given to HardNavigate sits under the target, so backing out of the route
            // scores reaches scores and then the main screen.
            navigation.HardNavigate(navigation.Screens.ScoresScreen, new List<ScreenSO> { navigation.Screens.MainScreen });
            Do("show", "tap Score#1.LoadScene RoutesScoresScreen", "back");
            Assert.That(Do("back"), Does.Contain("[MainScreen]").And.Not.Contain("[ScoresScreen]"));

            navigation.HardNavigate(navigation.Screens.ScoresScreen);
            Do("show", "tap Score#1.LoadScene RoutesScoresScreen");
            // Back with a target returns straight to the main screen, closing the route scores on
            // the way.
            navigation.Back(navigation.Screens.MainScreen);
            Assert.That(Do("show"), Does.Contain("[MainScreen]").And.Not.Contain("[RoutesScoresScreen]"));
            Do("back");
            Assert.That(Do("back"), Does.Contain("android: moved to the background"));
        }

        [Test]
        public void SpriteTweensReachTheirEnds()
        {
            var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            // Each tween lasts 0.2 s and the host runs 0.4 s, so every end value is checked after
            // its tween has finished.
            sprite.DOColor(new Color(1, 0, 0), 0.2f);
            host.Run(0.4);
            AssertColor(sprite.color, new Color(1, 0, 0));

            sprite.DOFade(0.5f, 0.2f);
            host.Run(0.4);
            AssertColor(sprite.color, new Color(1, 0, 0, 0.5f));

            sprite.DOGradientColor(new Gradient { colorKeys = new[] { new GradientColorKey(new Color(0, 1, 0), 0), new GradientColorKey(new Color(0, 0, 1), 1) } }, 0.2f);
            AssertColor(sprite.color, new Color(0, 1, 0));
            host.Run(0.4);
            AssertColor(sprite.color, new Color(0, 0, 1));

            sprite.DOBlendableColor(new Color(0.5f, 0.5f, 0.5f), 0.2f);
            host.Run(0.4);
            AssertColor(sprite.color, new Color(0.5f, 0.5f, 0.5f));
        }

        [Test]
        public void SmallPiecesDoTheirWork()
        {
            Do("tap MainController.LeaderboardButton ScoresScreen", "tap Score#1.LoadScene RoutesScoresScreen");
            var page = Instantiate((GameObject)Field(Live<RouteScoreController>(), "pageButtonPrefab")).GetComponent<PageButton>();
            page.SetValues(2, true);
            Assert.That(Do("show"), Does.Contain("image: active page\n  2"));
            page.Deactivate();
            Assert.That(Do("show"), Does.Contain("image: page\n  2"));

            Live<BarController>().UnloadMe();
            Assert.That(Do("show"), Does.Not.Contain("[TopBarScreen]"));

            Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
            host.Run(0.2);
            Live<LoadingManager>().SetState(false);
            Assert.That(Do("show"), Does.Contain("[LoadingScreen]").And.Not.Contain("Kraunama"));

            Singleton<UIManager>.Instance.ShowError("klaida");
            host.Run(0.1);
            // Destroying the toast's object removes it within 0.1 s, well before the three seconds
            // after which toasts go by themselves.
            Live<Destroy>().DestroyNow();
            host.Run(0.1);
            Assert.That(host.Print(), Does.Not.Contain("error:"));
        }

        private static T Instantiate<T>(T original) where T : UnityEngine.Object => UnityEngine.Object.Instantiate(original);

        private string Call(EndpointSO endpoint, ApiInterface.CallType type, object data)
        {
            string answer = null;
            ApiInterface api = Singleton<ApiInterface>.Instance;
            api.StartCoroutine(api.Call(endpoint, type, data, s => answer = "success", f => answer = "failure"));
            // At most 100 steps of 0.05 s, five seconds of host time, give the callbacks a chance
            // to fire. If neither does, null comes back.
            for (int i = 0; i < 100 && answer == null; i++)
                host.Run(0.05);
            return answer;
        }

        private static void AssertColor(Color actual, Color expected)
        {
            Assert.That(new[] { actual.r, actual.g, actual.b, actual.a }, Is.EqualTo(new[] { expected.r, expected.g, expected.b, expected.a }).Within(0.01f));
        }
    }
}
