/*
 * Newtonsoft JSON model for a team's data: total score, fetch time and a game route. Each route
 * object carries an id, name, duration, coordinates, description, hints, media and a stats record.
 * ErrorPayloadDTO wraps a list of the same stats records under a payload key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class TeamsDTO
{
    [JsonProperty("total_score")] public long TotalScore;
    /// <summary>
    /// Parsed as a DateTimeOffset, which keeps the timestamp's offset.
    /// </summary>
    [JsonProperty("fetched_at")] public DateTimeOffset FetchedAt;
    [JsonProperty("game_route")] public GameRouteDTO GameRoute;

    [Serializable]
    public class GameRouteDTO
    {
        [JsonProperty("name")] public string Name;
        [JsonProperty("objects")] public List<ObjectDTO> Objects;
    }

    [Serializable]
    public class ObjectDTO
    {
        [JsonProperty("id")] public long ID;
        [JsonProperty("name")] public string Name;
        [JsonProperty("duration")] public long Duration;
        [JsonProperty("latitude")] public double Latitude;
        [JsonProperty("longitude")] public double Longitude;
        [JsonProperty("description")] public string Description;
        /// <summary>
        /// Without JsonProperty this maps by member name, and Newtonsoft falls back to
        /// case-insensitive matching, so a "stats" key also fills it.
        /// </summary>
        public StatsDTO Stats;
        [JsonProperty("hints")] public List<HintDTO> Hints;
        [JsonProperty("media")] public List<MediaDTO> Media;
    }

    [Serializable]
    public class HintDTO
    {
        [JsonProperty("duration")] public long Duration;
        [JsonProperty("description")] public string Description;
    }

    [Serializable]
    public class MediaDTO
    {
        [JsonProperty("order_column")] public long OrderColumn;
        [JsonProperty("url")] public Uri URL;
    }

    [Serializable]
    public class StatsDTO
    {
        [JsonProperty("marked_at")] public DateTimeOffset MarkedAt;
        [JsonProperty("created_at")] public DateTimeOffset CreatedAt;
        /// <summary>
        /// Unlike the other duration fields, this one is read as a date-time value, not a number.
        /// </summary>
        [JsonProperty("duration")] public DateTimeOffset Duration;
        [JsonProperty("object_id")] public long ObjectId;
        /// <summary>
        /// The JsonProperty attribute lets Newtonsoft fill this private field.
        /// </summary>
        [JsonProperty("found")] private int isFound;

        /// <summary>
        /// Any nonzero value counts as found, so 1 or 2 give true and 0 gives false.
        /// </summary>
        public bool Found => isFound != 0;
    }

}

[Serializable]
public class ErrorPayloadDTO
{
    [JsonProperty("payload")] public List<TeamsDTO.StatsDTO> Payload;
}
