// Stand-in for the game's server: answers the paths the game's endpoints ask, computing every answer from
// its data file and what it is sent. State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Server
{
    public class GameServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Data data;
        private readonly string mediaFolder;

        public GameServer(int port, string dataFile)
        {
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
            mediaFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "media");
            foreach (TeamData team in data.teams)
            {
                List<MarkData> given = team.marks;
                team.marks = new List<MarkData>();
                given.ForEach(m => Mark(team, Object(team, m.object_id), m.marked_at));
            }
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    lock (data)
                        Answer(context);
                }
            });
        }

        public void Stop() => listener.Close();

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string host = "http://" + request.Url.Authority;
            (int status, object body) answer;
            if (path[0] == "media" && path.Length == 2 && File.Exists(Path.Combine(mediaFolder, path[1])))
            {
                Send(context, 200, "image/png", File.ReadAllBytes(Path.Combine(mediaFolder, path[1])));
                return;
            }
            string key = request.HttpMethod + " " + string.Join("/", path.Take(2));
            string last = path.Length > 2 ? WebUtility.UrlDecode(path[2]) : "";
            switch (key)
            {
                case "GET api/teams":
                    answer = GetTeam(last, host);
                    break;
                case "POST api/statistics":
                    var form = new StreamReader(request.InputStream).ReadToEnd().Split('&')
                        .Select(p => p.Split('=')).Where(p => p.Length == 2)
                        .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
                    answer = PostMark(form.GetValueOrDefault("game_code"), form.GetValueOrDefault("object_id"));
                    break;
                case "GET api/statistics":
                    TeamData team = Team(last);
                    answer = team == null ? NoTeam() : (200, team.marks);
                    break;
                case "GET api/routes":
                    answer = (200, data.routes.Select(r => new { id = r.id, name = r.name }));
                    break;
                case "GET api/leaderboard":
                    var query = request.QueryString;
                    answer = Leaderboard(query["route_id"], query["count"], query["page"], host + "/api/leaderboard");
                    break;
                default:
                    answer = (404, new { message = "Nerasta" });
                    break;
            }
            string json = JsonConvert.SerializeObject(answer.body, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'" });
            Send(context, answer.status, "application/json", Encoding.UTF8.GetBytes(json));
        }

        private static void Send(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private (int, object) GetTeam(string code, string host)
        {
            TeamData team = Team(code);
            if (team == null)
                return NoTeam();
            team.started_at = team.started_at ?? DateTime.UtcNow;
            RouteData route = data.routes.First(r => r.id == team.route_id);
            return (200, new
            {
                total_score = team.marks.Sum(m => m.found),
                fetched_at = team.started_at,
                game_route = new
                {
                    name = route.name,
                    objects = route.objects.Select(o => new
                    {
                        o.id,
                        o.name,
                        o.duration,
                        o.latitude,
                        o.longitude,
                        o.description,
                        o.hints,
                        media = o.media.Select(m => new { m.order_column, url = host + "/media/" + m.file })
                    })
                }
            });
        }

        private (int, object) PostMark(string code, string objectId)
        {
            TeamData team = Team(code);
            if (team == null)
                return Invalid("game_code", "Komanda su tokiu kodu nerasta.");
            ObjectData target = long.TryParse(objectId, out long id) ? Object(team, id) : null;
            if (target == null || team.marks.Any(m => m.object_id == id))
                return Invalid("object_id", "Netinkamas objektas.");
            return (200, Mark(team, target, DateTime.UtcNow));
        }

        /// <summary>
        /// Records a mark: its time since the team's start plus the earlier marks' durations as sent (as the
        /// game counts its deadlines), found when that is within the object's minutes.
        /// </summary>
        private static MarkData Mark(TeamData team, ObjectData target, DateTime at)
        {
            team.started_at = team.started_at ?? at;
            DateTime previous = team.started_at.Value + team.marks.Aggregate(TimeSpan.Zero, (sum, m) => sum + TimeSpan.Parse(m.duration));
            TimeSpan taken = at - previous;
            var mark = new MarkData
            {
                object_id = target.id,
                marked_at = at,
                created_at = at,
                duration = new TimeSpan(taken.Hours, taken.Minutes, taken.Seconds).ToString(),
                found = taken < TimeSpan.FromMinutes(target.duration) ? 1 : 0
            };
            team.marks.Add(mark);
            return mark;
        }

        private (int, object) Leaderboard(string routeId, string count, string page, string path)
        {
            if (!long.TryParse(routeId, out long id) || data.routes.All(r => r.id != id))
                return Invalid("route_id", "Maršrutas nerastas.");
            int perPage = int.TryParse(count, out int c) && c > 0 ? c : 10;
            int current = int.TryParse(page, out int p) && p > 0 ? p : 1;
            var rows = data.teams.Where(t => t.route_id == id && t.marks.Count > 0)
                .Select(t => new
                {
                    name = t.name,
                    total_time = (long)(t.marks.Last().marked_at - t.started_at.Value).TotalSeconds,
                    total_score = t.marks.Sum(m => m.found)
                })
                .OrderByDescending(r => r.total_score).ThenBy(r => r.total_time).ToList();
            int last = Math.Max(1, (rows.Count + perPage - 1) / perPage);
            var pageRows = rows.Skip((current - 1) * perPage).Take(perPage).ToList();
            string Url(int n) => path + "?route_id=" + id + "&count=" + perPage + "&page=" + n;
            return (200, new
            {
                current_page = current,
                data = pageRows,
                first_page_url = Url(1),
                from = pageRows.Count > 0 ? (current - 1) * perPage + 1 : 0,
                last_page = last,
                last_page_url = Url(last),
                next_page_url = current < last ? Url(current + 1) : null,
                path,
                per_page = perPage,
                prev_page_url = current > 1 ? Url(current - 1) : null,
                to = (current - 1) * perPage + pageRows.Count,
                total = rows.Count
            });
        }

        private TeamData Team(string code) => data.teams.FirstOrDefault(t => !string.IsNullOrEmpty(code) && t.code == code);

        private ObjectData Object(TeamData team, long id) =>
            data.routes.First(r => r.id == team.route_id).objects.FirstOrDefault(o => o.id == id);

        private static (int, object) NoTeam() => (404, new { message = "Komanda su tokiu kodu nerasta." });

        private static (int, object) Invalid(string field, string error) =>
            (422, new { message = "Neteisingi duomenys.", errors = new Dictionary<string, string[]> { [field] = new[] { error } } });

        private class Data
        {
            public List<RouteData> routes;
            public List<TeamData> teams;
        }

        private class RouteData
        {
            public long id;
            public string name;
            public List<ObjectData> objects;
        }

        private class ObjectData
        {
            public long id;
            public string name;
            public long duration;
            public double latitude;
            public double longitude;
            public string description;
            public List<HintData> hints = new List<HintData>();
            public List<MediaData> media = new List<MediaData>();
        }

        private class HintData
        {
            public long duration;
            public string description;
        }

        private class MediaData
        {
            public long order_column;
            public string file;
        }

        private class TeamData
        {
            public string code;
            public string name;
            public long route_id;
            public DateTime? started_at;
            public List<MarkData> marks = new List<MarkData>();
        }

        private class MarkData
        {
            public DateTime marked_at;
            public DateTime created_at;
            public string duration;
            public long object_id;
            public int found;
        }
    }
}
