/*
 * Newtonsoft JSON shapes for route scoreboards: a route's id and name, one page of scores with
 * page numbers, links and totals, and each score's name, total time and total score.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace API.DTOs
{
    [Serializable]
    public class GameRoutesDTO
    {
        [JsonProperty("id")] public long Id;
        [JsonProperty("name")] public string Name;
    }

    [Serializable]
    public class RouteScoresDTO
    {
        [JsonProperty("current_page")] public long CurrentPage;
        [JsonProperty("data")] public List<ScoreDTO> Data;
        [JsonProperty("first_page_url")] public Uri FirstPageUrl;
        [JsonProperty("from")] public long From;
        [JsonProperty("last_page")] public long LastPage;
        [JsonProperty("last_page_url")] public Uri LastPageUrl;
        /// <summary>
        /// Typed as object, so the deserialized value is kept whatever it holds, such as a string
        /// or null.
        /// </summary>
        [JsonProperty("next_page_url")] public object NextPageUrl;
        [JsonProperty("path")] public Uri Path;
        [JsonProperty("per_page")] public long PerPage;
        [JsonProperty("prev_page_url")] public object PrevPageUrl;
        [JsonProperty("to")] public long To;
        [JsonProperty("total")] public long Total;
    }

    [Serializable]
    public class ScoreDTO
    {
        [JsonProperty("name")] public string Name;
        [JsonProperty("total_time")] public long TotalTime;
        [JsonProperty("total_score")] public long TotalScore;
    }
}
