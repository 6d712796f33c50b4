/*
 * Serializable record of a duration on one route object, with team, route and object ids and a
 * hash, mapped to JSON keys by Newtonsoft attributes.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class TeamsStatistics
{
    [JsonProperty("team_id")] public long teamID;
    [JsonProperty("route_id")] public long routeID;
    [JsonProperty("object_id")] public long objectID;
    [JsonProperty("duration")] public long duration;
    [JsonProperty("hash")] public string hash;
}
