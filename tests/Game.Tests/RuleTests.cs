/*
 * Tests for the player's branches, error paths and display rules, each run against the fixture
 * server and its generated data. Most of them enter a team code, tap through the screens with text
 * commands and assert on parts of the printed screens. A few check singleton state, PlayerPrefs
 * and formatting helpers directly, and some stop the server partway through to reach the
 * no-internet paths.
 */
using Connection;
using NUnit.Framework;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The branches, error paths and rules that the jobs rest on.
    /// </summary>
    public class RuleTests : Play
    {
        [Test]
        public void BeginWithoutPermissionAsksForItUntilItIsGranted()
        {
            string screen = Do("gps 54 25", "tap MainController.BeginButton");
            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("sutikimas naudoti lokacijos duomenis").And.Contain("Suteikti leidimą"));
            // No location startup may begin while permission is missing.
            Assert.That(Singleton<LocationManager>.Instance.isInitializing, Is.False);

            screen = Do("tap DialogGPSPermission.ButtonConfirm");
            Assert.That(screen, Does.Contain("android: opened android.settings.APPLICATION_DETAILS_SETTINGS package:").And.Contain("sutikimas"));

            // Resuming without granting keeps the permission dialog up, and the code dialog stays
            // hidden.
            Assert.That(Do("resume"), Does.Contain("sutikimas").And.Not.Contain("komandos kodą"));
            screen = Do("permission grant", "resume");
            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("Įveskite komandos kodą").And.Not.Contain("sutikimas"));
        }

        [Test]
        public void BeginWithServicesOffAsksForThemUntilTheyAreOn()
        {
            // Permission is granted first so that the check reaches the services step and not the
            // permission dialog.
            string screen = Do("permission grant", "gps 54 25", "gps off", "tap MainController.BeginButton");
            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("aktyvi globalios padėties nustatymo sistema"));

            screen = Do("tap DialogGPSPermission.ButtonConfirm", "gps on", "resume");

            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("Įveskite komandos kodą").And.Not.Contain("aktyvi"));
        }

        [Test]
        public void AnUnknownOrEmptyCodeShowsTheServersErrorAndStaysOnTheDialog()
        {
            Enter("NEZINOMAS");
            // After the unknown code fails, the confirm is repeated with empty text. The dialog
            // must stay interactable so the player can retype.
            string screen = Do("type DialogCode.codeText", "tap DialogCode.ButtonConfirm");

            Assert.That(screen, Does.Contain("error: Komanda su tokiu kodu nerasta."));
            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("Įveskite komandos kodą").And.Not.Contain("not interactable"));
            Assert.That(screen, Does.Not.Contain("[RoutesScreen]"));
        }

        [Test]
        public void RouteItemsOnReloadFollowTheEarlierMarksAndScrollToTheCurrent()
        {
            string routes = Scene(Enter("GALAS"), "RoutesScreen");

            // GALAS marked objects 11 and 12, so both show as found and object 13 is current. Its
            // last mark came 150 s after a start 10 minutes ago, so 450 s have passed since then,
            // and the pattern allows a timer from 00:02:20 to 00:02:39.
            Assert.That(routes, Does.Match(@"image: found\n  image: unlocked\n  Pirmas\n  image: found\n  image: unlocked\n  Antras\n  image: current\n  image: unlocked\n  00:02:[23]\d"));
            // In a Unity ScrollRect, 1 is the top and 0 the bottom, so a value below 0.5 means the
            // list has scrolled down toward the current third item.
            Assert.That(Live<RoutesController>().scrollRect.verticalNormalizedPosition, Is.LessThan(0.5f));
        }

        [Test]
        public void WithoutTheServerTheRoutesScreenShowsNoInternet()
        {
            Enter("ALFA");
            Do("tap Route#1.ShowInfo ObjectScreen");
            // The server is stopped only after the object screen has loaded. The found tap still
            // succeeds on screen, while the reload on going back fails.
            StopServer();

            Assert.That(Do("tap ObjectController.FoundButton"), Does.Contain("sound: success").And.Contain("[ObjectScreen]"));
            Assert.That(Scene(Do("back"), "RoutesScreen"), Does.Contain("Nėra interneto ryšio").And.Not.Contain("image: current"));
        }

        [Test]
        public void ADoneObjectShowsItsResultWithoutFoundOrHintButtons()
        {
            Enter("GALAS");

            string screen = Do("tap Route#1.ShowInfo ObjectScreen");

            Assert.That(Scene(screen, "TopBarScreen"), Does.Contain("image: found\n  RASTAS"));
            Assert.That(Scene(screen, "ObjectScreen"), Does.Contain("Pirmo aprašymas").And.Not.Contain("Radau").And.Not.Contain("Užuominos"));
        }

        [Test]
        public void TooFarOrWithServicesOffTheObjectIsNotMarked()
        {
            Enter("ALFA");
            // A latitude of 54.1 is 0.1 degree north of object 11, about 11.1 km. The wait gives
            // the position time to update.
            Do("tap Route#1.ShowInfo ObjectScreen", "gps 54.1 25", "wait 1.2");

            string screen = Do("tap ObjectController.FoundButton");
            Assert.That(Scene(screen, "TopBarScreen"), Does.Contain("11.1km"));
            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("Esate per toli nuo objekto."));

            screen = Do("tap DialogBase.ButtonCancel", "gps off", "tap ObjectController.FoundButton");
            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("aktyvi globalios padėties nustatymo sistema"));
            Assert.That(screen, Does.Not.Contain("sound: success"));
        }

        [Test]
        public void AnObjectWithoutHintsWarnsInsteadOfOpeningThem()
        {
            Enter("GALAS");
            // Route#3 is object 13, which has no hints in the data.
            Do("tap Route#3.ShowInfo ObjectScreen");

            string screen = Do("tap ObjectController.HintButton HintsScreen");

            Assert.That(Scene(screen, "DialogScreen"), Does.Contain("Šis objektas neturi užuominų"));
            Assert.That(screen, Does.Not.Contain("[HintsScreen]"));
        }

        [Test]
        public void TheNotificationOpensTheHintsWithTheObjectBehind()
        {
            Enter("ALFA");

            string screen = Do("tap PopUp.PressButton");
            // ALFA has no marks, so this is object 11. Its 0-minute hint is listed first even
            // though the data lists it second.
            Assert.That(Scene(screen, "HintsScreen"), Does.Contain("Pirma užuomina\n  Užuomina užrakinta"));

            Assert.That(Scene(Do("back"), "ObjectScreen"), Does.Contain("Pirmo aprašymas"));
        }

        [Test]
        public void AHintUnlockingOnTheObjectScreenIsRemembered()
        {
            // UZUOMINA started 40 s ago, so object 11's 1-minute hint unlocks about 20 s into the
            // test. The 30-second wait covers that.
            Enter("UZUOMINA");
            Do("tap Route#1.ShowInfo ObjectScreen");
            Assert.That(PlayerPrefs.GetInt("LastHint"), Is.EqualTo(0));

            string screen = WaitFor("sound: new hint", 30);

            Assert.That(screen, Does.Contain("sound: new hint"));
            Assert.That(PlayerPrefs.GetInt("LastHint"), Is.EqualTo(1));
            Assert.That(Singleton<TimerManager>.Instance.GetLastUnlockedHintIndex(), Is.EqualTo(2));
        }

        [Test]
        public void LeaderboardsShowTheEmptyTextOrNoInternet()
        {
            Do("tap MainController.LeaderboardButton ScoresScreen");
            // No team is on route 2, so its leaderboard has no rows.
            Assert.That(Scene(Do("tap Score#2.LoadScene RoutesScoresScreen"), "RoutesScoresScreen"), Does.Contain("Rezultatų dar nėra").And.Not.Contain("1/"));

            StopServer();
            Assert.That(Scene(Do("back"), "ScoresScreen"), Does.Contain("Nėra interneto ryšio"));
        }

        [Test]
        public void TimeAndDistanceTexts()
        {
            RouteManager route = Singleton<RouteManager>.Instance;
            // 3725.9 s is 1 h 2 min 5 s once the fraction is dropped; 59.9 also truncates, to 59
            // s.
            Assert.That(route.GetTimeText(3725.9f), Is.EqualTo("01:02:05"));
            Assert.That(new GameObject("Row").AddComponent<RouteScore>().GetTimeText(59.9f), Is.EqualTo("00:00:59"));
            Assert.That(route.GetDistanceText(0), Is.EqualTo("0m"));
            // These pin the rounding: 120 m shows as 200m, 2460 as 2.5km, and both 2040 and 2960
            // as whole kilometres.
            Assert.That(route.GetDistanceText(120), Is.EqualTo("200m"));
            Assert.That(route.GetDistanceText(2040), Is.EqualTo("2km"));
            Assert.That(route.GetDistanceText(2460), Is.EqualTo("2.5km"));
            Assert.That(route.GetDistanceText(2960), Is.EqualTo("3km"));
        }

        [Test]
        public void ConnectionCheckShowsEachErrorOrAGenericOne()
        {
            // Each field's messages appear on one line after the field name, followed by the
            // general message. A null error falls back to the generic connection text.
            ConnectionCheck.OnFailure(new ErrorsDto { errors = { ["code"] = new[] { "privalomas", "per trumpas" } }, message = "Klaida" });
            Assert.That(Do("show"), Does.Contain("error: code privalomas per trumpas\n  error: Klaida"));

            ConnectionCheck.OnFailure(null);
            Assert.That(Do("show"), Does.Contain("error: Nepavyko prisijungti prie serverio"));
        }
    }
}
