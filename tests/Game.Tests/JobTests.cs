/*
 * Drives the game through its scenes as a player would. Each test feeds text commands to Do, such
 * as taps on a controller's named button, permission grants, GPS fixes, waits, the back key and
 * screen turns. It then checks the printout, where a loaded scene shows as its bracketed name
 * followed by its lines indented two spaces. Scene cuts one scene's block out of that printout,
 * and Enter's result is read as the routes screen for the given team code. Tests also read
 * singletons, PlayerPrefs, the log and live components.
 */
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Android;

namespace Game.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, through the Player's scenes and commands.
    /// </summary>
    public class JobTests : Play
    {
        [Test]
        public void StartShowsTheMainScreenAndAsksForLocation()
        {
            // No command runs first, so every check here is on what start-up alone leaves: the
            // location permission is already asked before any tap, and the navigation stack holds
            // just the main screen.
            string screen = host.Print();

            Assert.That(Scene(screen, "MainScreen"), Does.Contain("Pradėti"));
            Assert.That(screen, Does.Not.Contain("[TopBarScreen]").And.Contain("permission asked: " + Permission.FineLocation));
            Assert.That(Singleton<NavigationManager>.Instance.currentStack.Select(s => s.SceneName), Is.EqualTo(new[] { "MainScreen" }));
            Assert.That(Singleton<RouteManager>.Instance.dataLoaded, Is.True);
            Assert.That(Log, Does.Not.Contain("Firebase"));
        }

        [Test]
        public void BeginWithLocationReadyAsksForTheCode()
        {
            // With permission and a GPS fix in place before the tap, begin goes straight to the
            // team code dialog. With permission but no fix, the same tap shows the loading screen
            // instead.
            string screen = Do("permission grant", "gps 54 25", "tap MainController.BeginButton");

            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("Įveskite komandos kodą"));
        }

        [Test]
        public void AboutOpensAndCloses()
        {
            // Sets up start-up navigation by hand: the loading screen is loaded, SoftNavigate goes
            // to the main screen, then the loading screen is unloaded, leaving the main screen's
            // buttons to tap.
            NavigationManager navigation = Singleton<NavigationManager>.Instance;
            navigation.Load(navigation.Screens.LoadingScreen);
            navigation.SoftNavigate(navigation.Screens.MainScreen);
            navigation.Unload(navigation.Screens.LoadingScreen);

            Assert.That(Scene(Do("show", "tap MainController.AboutButton"), "DialogScreen"), Does.Contain("Apie žaidimą"));

            string screen = Do("tap DialogBase.ButtonCancel");

            Assert.That(screen, Does.Not.Contain("[DialogScreen]").And.Contain("sound: click"));
        }

        [Test]
        public void TheCodeOpensTheTeamsRoute()
        {
            // Sets the state that other tests reach by commands, straight on the stubs: a saved
            // code, the location permission and a position of 54, 25.
            PlayerPrefs.SetString("LastCode", "alfa");
            Permission.authorized.Add(Permission.FineLocation);
            Input.location.SetPosition(54f, 25f);
            // The saved code fills the code field before anything is typed, printed as input:
            // alfa.
            Assert.That(Do("tap MainController.BeginButton"), Does.Contain("input: alfa"));

            string screen = Do("tap DialogCode.UpperText", "tap DialogCode.ButtonConfirm");

            Assert.That(Scene(screen, "RoutesScreen"), Does.Contain("image: current"));
            Assert.That(Scene(screen, "TopBarScreen"), Does.Contain("Testo maršrutas"));
            Assert.That(screen, Does.Not.Contain("[DialogScreen]"));
            // The code is stored again in upper case after confirming: alfa was saved and ALFA is
            // read back.
            Assert.That(PlayerPrefs.GetString("LastCode"), Is.EqualTo("ALFA"));
        }

        [Test]
        public void TheRoutesScreenShowsTheCurrentObjectAndLocksTheRest()
        {
            string routes = Scene(Enter("ALFA"), "RoutesScreen");

            // The first item is current and unlocked, and its timer reads between 00:09:50 and
            // 00:09:59.
            Assert.That(routes, Does.Match(@"image: current\n  image: unlocked\n  00:09:5\d"));
            // Exactly two of the route's items are locked: each is not interactable and labelled
            // Užrakinta.
            Assert.That(Regex.Matches(routes, "not interactable: Route").Count, Is.EqualTo(2));
            Assert.That(Regex.Matches(routes, "Užrakinta").Count, Is.EqualTo(2));
            Assert.That(routes, Does.Contain("Atrakinta nauja užuomina!"));
            Assert.That(Singleton<RouteManager>.Instance.TotalTimer, Is.GreaterThan(0));
        }

        [Test]
        public void TheObjectScreenShowsTheObject()
        {
            Enter("ALFA");

            string screen = Do("tap Route#1.ShowInfo ObjectScreen");

            string objectScreen = Scene(screen, "ObjectScreen");
            Assert.That(objectScreen, Does.Contain("Pirmo aprašymas").And.Contain("image: wide.png").And.Contain("Radau").And.Contain("Užuominos"));
            // The first bubble is the selected one while the first image, wide.png, is shown, so
            // the left arrow is off and the right arrow on.
            Assert.That(objectScreen, Does.Contain("image: selected bubble\n  image: bubble\n"));
            Assert.That(objectScreen, Does.Contain("not interactable: LeftArrow").And.Not.Contain("not interactable: RightArrow"));
            Assert.That(Scene(screen, "TopBarScreen"), Does.Match(@"  \d+m\n  00:09:\d\d"));

            // Turning the bar's object off and on and showing the object info again must leave its
            // timer running, so after 1.1 s the top bar text differs from the printout just
            // before.
            BarController bar = Live<BarController>();
            bar.gameObject.SetActive(false);
            bar.gameObject.SetActive(true);
            bar.ShowObjectInfo();
            string running = Scene(Do("show"), "TopBarScreen");
            Assert.That(Scene(Do("wait 1.1"), "TopBarScreen"), Is.Not.EqualTo(running));

            // Runs the image coroutine directly. It has to reach its callback within one show
            // step, after which the loaded texture is looked up by GetImage(0, 1).
            ImageManager images = Singleton<ImageManager>.Instance;
            bool ready = false;
            images.StartCoroutine(images.GetImages(1, () => ready = true));
            Do("show");
            Assert.That(ready, Is.True);
            Assert.That(images.GetImage(0, 1).texture.name, Is.EqualTo("square.png"));
        }

        [Test]
        public void ImagesBrowseAndZoomOnTheSameImage()
        {
            Assert.That(Singleton<ImageManager>.Instance.GetImage(0), Is.Null);
            Assert.That(Singleton<ImageManager>.Instance.GetImageCount(), Is.EqualTo(-1));
            Enter("ALFA");
            Do("tap Route#1.ShowInfo ObjectScreen");

            string screen = Do("tap ObjectController.RightArrow");
            Assert.That(Scene(screen, "ObjectScreen"), Does.Contain("image: tall.png").And.Contain("image: bubble\n  image: selected bubble"));

            // Zoom opens on the image already shown, and since tall.png is the last one its right
            // arrow is off.
            screen = Do("tap ObjectController.ZoomButton ObjectZoomScreen");
            Assert.That(Scene(screen, "ObjectZoomScreen"), Does.Contain("image: tall.png").And.Contain("not interactable: RightArrow"));

            screen = Do("tap ObjectZoomController.LeftArrow");
            Assert.That(Scene(screen, "ObjectZoomScreen"), Does.Contain("image: wide.png").And.Contain("image: selected bubble\n  image: bubble"));

            Assert.That(Do("tap ObjectZoomController.BackButton"), Does.Not.Contain("[ObjectZoomScreen]").And.Contain("[ObjectScreen]"));
        }

        [Test]
        public void AnObjectFoundNearItIsMarkedAndTheNextIsCurrent()
        {
            Enter("ALFA");
            Do("tap Route#1.ShowInfo ObjectScreen");

            string screen = Do("tap ObjectController.FoundButton");

            Assert.That(screen, Does.Contain("sound: success"));
            // After a find, the first item shows the found image and the text Pirmas, and the
            // second item becomes current with its own timer.
            Assert.That(Scene(screen, "RoutesScreen"), Does.Match(@"image: found\n  image: unlocked\n  Pirmas\n  image: current\n  image: unlocked\n  00:00:\d\d"));
            Assert.That(Singleton<RouteManager>.Instance.data.GameRoute.Objects[0].Stats.Found, Is.True);
        }

        [Test]
        public void AnObjectWhoseTimeRunsOutIsNotFound()
        {
            // This route's timer starts below 00:00:20, short enough to run out within the 25
            // given to WaitFor.
            string routes = Scene(Enter("LAIKAS"), "RoutesScreen");
            Assert.That(routes, Does.Match(@"image: current\n  image: unlocked\n  00:00:[01]\d"));

            string screen = WaitFor("sound: fail", 25);

            Assert.That(screen, Does.Contain("sound: fail"));
            // A timed-out item shows the not found image, and the next item becomes current with a
            // timer back in the nine-minute range.
            Assert.That(Scene(Do("show"), "RoutesScreen"), Does.Match(@"image: not found\n  image: unlocked\n  Antras\n  image: current\n  image: unlocked\n  00:09:\d\d"));
            Assert.That(Scene(Do("tap Route#2.ShowInfo ObjectScreen"), "TopBarScreen"), Does.Contain("NERASTAS"));
        }

        [Test]
        public void LockedHintsCountDownAndOpenWhenDue()
        {
            Enter("UZUOMINA");
            Do("tap Route#1.ShowInfo ObjectScreen");

            // The first hint is open and the second is locked, with a countdown under a minute.
            string hints = Scene(Do("tap ObjectController.HintButton HintsScreen"), "HintsScreen");
            Assert.That(hints, Does.Match(@"Pirma užuomina\n  Užuomina užrakinta\n  00:00:\d\d\n  Atsirakins po:"));

            string screen = WaitFor("sound: new hint", 30);

            Assert.That(screen, Does.Contain("sound: new hint"));
            // Once the countdown ends, both hints are open, none is marked locked, and the
            // LastHint preference holds 2.
            Assert.That(Scene(Do("show"), "HintsScreen"), Does.Contain("Pirma užuomina\n  Antra užuomina").And.Not.Contain("užrakinta"));
            Assert.That(PlayerPrefs.GetInt("LastHint"), Is.EqualTo(2));
        }

        [Test]
        public void TheLastObjectLeadsToTheFinishAndRestartClearsAll()
        {
            Enter("GALAS");
            Do("gps 54.02 25", "wait 1.5", "tap Route#3.ShowInfo ObjectScreen");

            string screen = Do("tap ObjectController.FoundButton");

            Assert.That(Scene(screen, "FinishScreen"), Does.Contain("3/3\n  3\n"));
            Assert.That(screen, Does.Not.Contain("[TopBarScreen]"));

            screen = Do("tap FinishController.RestartButton MainScreen");

            Assert.That(screen, Does.Contain("[MainScreen]").And.Not.Contain("[FinishScreen]"));
            // Restart goes back to the main screen and deletes the saved code, so the next start
            // begins without one.
            Assert.That(PlayerPrefs.HasKey("LastCode"), Is.False);
        }

        [Test]
        public void TheLeaderboardListsTheRoutes()
        {
            string screen = Do("tap MainController.LeaderboardButton ScoresScreen");

            Assert.That(Scene(screen, "ScoresScreen"), Does.Contain("Testo maršrutas\n  Tuščias maršrutas"));
            Assert.That(Scene(screen, "TopBarScreen"), Does.Contain("TURNYRINĖ LENTELĖ"));
        }

        [Test]
        public void ARoutesLeaderboardPagesItsRows()
        {
            Do("tap MainController.LeaderboardButton ScoresScreen");

            // Rows come three to a page, so the five teams give page 1/2 with ranks 1 to 3 and
            // page 2/2 with ranks 4 and 5. The left button is off on the first page and the right
            // one on the last.
            string rows = Scene(Do("tap Score#1.LoadScene RoutesScoresScreen"), "RoutesScoresScreen");

            Assert.That(rows, Does.Contain("1/2\n  not interactable: LeftButton"));
            // The first row carries a star tinted RGBA(1, 0.84, 0, 1) ahead of its rank, team
            // name, time and count.
            Assert.That(rows, Does.Contain("image: star RGBA(1, 0.84, 0, 1)\n  1.\n  Komanda P1\n  Laikas: 00:03:00\n  3\n"));
            Assert.That(rows, Does.Contain("2.\n  Komanda GALAS\n  Laikas: 00:02:30\n  2\n").And.Contain("3.\n  Komanda P2"));

            rows = Scene(Do("tap RouteScoreController.IncreasePage"), "RoutesScoresScreen");

            Assert.That(rows, Does.Contain("2/2").And.Contain("not interactable: RightButton").And.Contain("4.\n  Komanda LAIKAS\n  Laikas: 00:05:00\n  1").And.Contain("5.\n  Komanda P3"));
            Assert.That(rows, Does.Not.Contain("Komanda P1"));

            rows = Scene(Do("tap RouteScoreController.DecreasePage"), "RoutesScoresScreen");

            Assert.That(rows, Does.Contain("1/2").And.Contain("1.\n  Komanda P1").And.Contain("2.\n  Komanda GALAS").And.Contain("3.\n  Komanda P2"));
            Assert.That(rows, Does.Not.Contain("Komanda LAIKAS"));
        }

        [Test]
        public void BackAsksBeforeLeavingTheRouteAndTwiceAtTheRootLeavesTheApp()
        {
            Enter("ALFA");

            Assert.That(Scene(Do("back"), "DialogScreen"), Does.Contain("Ar tikrai norite išeiti?"));
            Assert.That(Do("tap DialogBase.ButtonCancel"), Does.Contain("[RoutesScreen]").And.Not.Contain("[DialogScreen]"));

            Do("back");
            string screen = Do("tap DialogBase.ButtonConfirm");
            Assert.That(screen, Does.Contain("[MainScreen]").And.Not.Contain("[RoutesScreen]"));

            // At the main screen, the first back does nothing visible and the second sends the app
            // to the background.
            Assert.That(Do("back"), Does.Not.Contain("android:"));
            Assert.That(Do("back"), Does.Contain("android: moved to the background"));
        }

        [Test]
        public void ErrorToastsKeepTheNewestWithinTheirLimitAndTime()
        {
            Singleton<UIManager>.Instance.ShowError("pirma");
            Singleton<UIManager>.Instance.ShowError("antra");
            Singleton<UIManager>.Instance.ShowError("");

            string screen = Do("show");

            // Of three errors only the newest two show, so pirma drops out, and the empty message
            // is shown as Serverio klaida.
            Assert.That(Scene(screen, "BaseScreen"), Does.Contain("error: antra\n  error: Serverio klaida").And.Not.Contain("pirma"));
            Assert.That(Do("wait 3"), Does.Not.Contain("error:"));
        }

        [Test]
        public void TheLoadingScreenCoversTheWaitForLocationAndIgnoresBack()
        {
            Permission.authorized.Add(Permission.FineLocation);
            string screen = Do("tap MainController.BeginButton");
            Assert.That(Scene(screen, "LoadingScreen"), Does.Contain("Kraunama..."));
            float angle = Live<LoadingCircle>().transform.localEulerAngles.z;

            screen = Do("back");

            Assert.That(Live<LoadingCircle>().transform.localEulerAngles.z, Is.Not.EqualTo(angle));
            // Back is ignored while loading: the loading screen stays and the app is not sent to
            // the background, while the spinner's angle has moved on.
            Assert.That(screen, Does.Contain("[LoadingScreen]").And.Not.Contain("android:"));
            screen = Do("wait 4");
            // With no GPS fix, four seconds end the wait with the location error and remove the
            // loading screen.
            Assert.That(screen, Does.Not.Contain("[LoadingScreen]").And.Contain("error: Nepavyko prisijungti prie lokacijos sistemos"));
        }

        [Test]
        public void TheSafeZoneFollowsTheScreensTurn()
        {
            // The printed safe zone depends on the turn: (1920, 0) for 1920 by 1080 landscape and
            // (0, 1920) for 1080 by 1920 portrait.
            Assert.That(Do("screen 1920 1080 LandscapeLeft"), Does.Contain("safe zone: (1920, 0)"));
            Assert.That(Do("screen 1080 1920 Portrait"), Does.Contain("safe zone: (0, 1920)"));
        }

        [Test]
        public void AnInteractableRouteItemClicksAndALockedOneRefuses()
        {
            Enter("ALFA");

            // A locked item refuses the tap, so the printout starts with refused and no click
            // plays, while the current item clicks.
            Assert.That(Do("tap Route#2.ShowInfo ObjectScreen"), Does.StartWith("refused").And.Not.Contain("sound: click"));
            Assert.That(Do("tap Route#1.ShowInfo ObjectScreen"), Does.Contain("sound: click"));
        }
    }
}
