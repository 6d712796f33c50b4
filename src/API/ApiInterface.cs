/*
 * Sends HTTP requests for EndpointSO assets against hostURL and reports results only through
 * callbacks. Call builds one UnityWebRequest and shapes its body or address by CallType. It then
 * adds the endpoint's headers, sends the request and logs it through LogResponse. On status 200 it
 * gives onSuccess the body text; otherwise it gives onFailure an ErrorsDto. GetImage does the same
 * for textures, without logging, and on network errors both start a fresh coroutine with the try
 * count raised, up to maxTries sends in all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace API
{
    public class ApiInterface : Singleton<ApiInterface>
    {
        /// <summary>
        /// Joined to each endpoint URI with no separator added, so one of the two must supply the
        /// slash.
        /// </summary>
        public string hostURL;

        [Header("Endpoints")] public EndpointSO TeamEndpointSO;
        public EndpointSO TeamStatisticsPOSTEndpointSO;
        public EndpointSO TeamStatisticsGETEndpointSO;
        public EndpointSO LeaderboardSO;
        public EndpointSO GameRoutesSO;

        public bool enableLogging = true;
        public bool verifySSL = true;
        
        [SerializeField]
        private int maxTries = 3;

        protected ApiInterface()
        {
        }

        /// <summary>
        /// Results arrive only through the callbacks. A retry runs as its own coroutine on this
        /// component, so a caller yielding on Call resumes after the first attempt, not after the
        /// retry. data must match type: WWWForm for Form, Dictionary&lt;string, string&gt; for
        /// Query, List&lt;string&gt; for Path; any other non-null object makes the cast throw.
        /// </summary>
        public IEnumerator Call(EndpointSO endpoint, CallType type, object data, Action<string> onSuccess,
            Action<ErrorsDto> onFailure, int currentTry = 0)
        {
            // The address is built apart from the endpoint, so a retry asks the same address as
            // the first try.
            var uri = hostURL + endpoint.URI;
            // Starts with an empty raw upload handler so LogResponse can read uploadHandler.data
            // even when no body is sent.
            var www = new UnityWebRequest
            {
                uploadHandler = new UploadHandlerRaw(null),
                downloadHandler = new DownloadHandlerBuffer(),
                method = endpoint.method.ToString()
            };

            switch (type)
            {
                case CallType.JSON:
                    var jsonString = default(string);
                    if (data != null)
                        jsonString = JsonConvert.SerializeObject(data);

                    var outBytes = new byte[]{};
                    if (!string.IsNullOrEmpty(jsonString))
                        outBytes = Encoding.UTF8.GetBytes(jsonString);

                    // Null data, or data serializing to an empty string, sends no body and no
                    // Content-Type header.
                    if (outBytes.Length > 0)
                    {
                        www.uploadHandler = new UploadHandlerRaw(outBytes);
                        www.SetRequestHeader("Content-Type", "application/json-patch+json");
                    }
                    break;
                case CallType.Form:
                    WWWForm form = (WWWForm) data;
                    // A non-null form replaces the request with one from UnityWebRequest.Post, so
                    // the method becomes POST whatever the endpoint says; its empty URL is
                    // overwritten further down. A null form keeps the plain request without a
                    // body.
                    if (form != null)
                    {
                        uri = uri.TrimEnd('/');
                        www.Dispose();
                        www = UnityWebRequest.Post("", form);
                    }

                    break;
                case CallType.Query:
                    var dictionary = (Dictionary<string, string>) data;
                    if (dictionary != null && dictionary.Count > 0)
                    {
                        uri = uri.TrimEnd('/');
                        var index = 0;
                        foreach (var pair in dictionary)
                        {
                            // Pairs go in dictionary order, unchanged: a base of "/routes/" with
                            // team=5 and page=2 becomes "/routes?team=5&page=2".
                            uri += index == 0 ? "?" : "&";
                            uri += pair.Key + "=" + pair.Value;
                            index++;
                        }
                    }

                    break;
                case CallType.Path:
                    var list = (List<string>) data;
                    if (list != null && list.Count > 0)
                    {
                        // One slash, then the items joined by commas: "/stats/" with ["4", "7"]
                        // becomes "/stats/4,7". The TrimEnd also strips commas that end the last
                        // item itself.
                        uri = uri.TrimEnd('/');
                        uri += "/";
                        foreach (var str in list)
                        {
                            uri += str + ",";
                        }

                        uri = uri.TrimEnd(',');
                    }

                    break;
            }

            // Applied after the switch so the headers also reach the request built for forms.
            if (endpoint.headers != null)
            {
                foreach (var header in endpoint.headers)
                {
                    www.SetRequestHeader(header.key, header.value);
                }
            }

            www.url = uri;

            yield return www.SendWebRequest();
            currentTry++;
            LogResponse(www, endpoint, data);
            // Only 200 counts as success; 201, 204 and every other code take the error path.
            if (www.responseCode == 200)
                onSuccess(www.downloadHandler.text);
            else
            {
                var errorsDto = new ErrorsDto();
                try
                {
                    // A body that fails to parse, or parses to null so the next line throws, goes
                    // to the catch; onFailure then gets the blank ErrorsDto in the first case and
                    // null in the second, unless a network retry starts.
                    errorsDto = JsonConvert.DeserializeObject<ErrorsDto>(www.downloadHandler.text);
                    errorsDto.ResponseString = www.responseCode.ToString();
                }
                catch
                {
                    if (www.isNetworkError && currentTry < maxTries)
                    {
                        Debug.Log(currentTry);
                        // The retry builds its own request, so this one is disposed and this
                        // coroutine ends without calling either callback.
                        StartCoroutine(Call(endpoint, type, data, onSuccess, onFailure, currentTry));
                        www.Dispose();
                        yield break;
                    }

                    onFailure(errorsDto);
                    www.Dispose();
                    yield break;
                }

                if (www.isNetworkError && currentTry < maxTries)
                {
                    Debug.Log(currentTry);
                    StartCoroutine(Call(endpoint, type, data, onSuccess, onFailure, currentTry));
                }
                else
                {
                    onFailure(errorsDto);
                }
            }
            www.Dispose();
        }
        /// <summary>
        /// Same flow as Call for one texture, without logging; the long sortIndex is cast to int
        /// for SortedImage. The using declaration disposes the request on every exit, including
        /// yield break.
        /// </summary>
        public IEnumerator GetImage(Uri URL,long sortIndex, Action<SortedImage> onSuccess, Action<ErrorsDto> onFailure, int currentTry = 0)
        {
            using var www = UnityWebRequestTexture.GetTexture(URL);
            yield return www.SendWebRequest();
            currentTry++;
            if (www.responseCode == 200)
            {
                var texture = DownloadHandlerTexture.GetContent(www);
                onSuccess(new SortedImage(texture, (int)sortIndex));
            }
            else
            {
                var errorsDto = new ErrorsDto();
                try
                {
                    errorsDto = JsonConvert.DeserializeObject<ErrorsDto>(www.downloadHandler.text);
                }
                catch
                {
                    // Status is filled only when the body did not parse; a parsed body keeps its
                    // own status, and one parsing to null reaches onFailure as null when no retry
                    // starts.
                    errorsDto.status = www.responseCode;
                    if (www.isNetworkError && currentTry < maxTries)
                    {
                        StartCoroutine(GetImage(URL, sortIndex, onSuccess, onFailure, currentTry));
                        yield break;
                    }
                    onFailure(errorsDto);
                    yield break;
                }
                

                if (www.isNetworkError && currentTry < maxTries)
                {
                    StartCoroutine(GetImage(URL, sortIndex, onSuccess, onFailure, currentTry));
                }
                else
                {
                    onFailure(errorsDto);
                }
            }
        }
        
        /// <summary>
        /// Does nothing unless enableLogging is set. The request body is shown through JsonUtility
        /// rather than the Newtonsoft serializer Call sends with. The URI omits hostURL and any
        /// query or path additions, and only the endpoint's own headers are listed, not ones Call
        /// sets itself.
        /// </summary>
        private void LogResponse(UnityWebRequest www, EndpointSO endpoint, object body)
        {
            if (!enableLogging)
                return;

            Debug.Log("Date:\n[" + System.DateTime.Now + "]\n");
            Debug.Log("Call received:\n" + endpoint.method + " " + endpoint.URI + "\n" + JsonUtility.ToJson(body) + "\n\n");
            Debug.Log("isNetworkError:\n" + www.isNetworkError + "\n");
            Debug.Log("isHttpError:\n" + www.isHttpError + "\n");

            if (!string.IsNullOrEmpty(www.error))
                Debug.Log("error:\n" + www.error + "\n");

            if (endpoint.headers != null)
            {
                var requestHeaders = new StringBuilder();
                requestHeaders.Append("requestHeaders:\n");
                foreach (var header in endpoint.headers)
                {
                    requestHeaders.Append(header.key).Append(": \t[").Append(header.value).Append("]\n");
                }

                Debug.Log(requestHeaders + "\n");
            }

            var requestStr = www.uploadHandler.data != null ? Encoding.UTF8.GetString(www.uploadHandler.data) : null;
            if (!string.IsNullOrEmpty(requestStr))
                Debug.Log("requestString:\n" + requestStr + "\n\n");

            if (!www.isNetworkError)
            {
                var responseHeaders = new StringBuilder();
                responseHeaders.Append("responseHeaders:\n");
                var dictionary = www.GetResponseHeaders();
                if (dictionary != null)
                {
                    foreach (var kvPair in dictionary)
                    {
                        responseHeaders.Append(kvPair.Key).Append(": \t[").Append(kvPair.Value).Append("]\n");
                    }
                }

                Debug.Log(responseHeaders + "\n");
            }

            if (www.downloadHandler.data == null) return;

            var str = Encoding.UTF8.GetString(www.downloadHandler.data);
            Debug.Log("responseString:\n" + str + "\n\n");
        }

        public enum CallType
        {
            JSON,
            Form,
            Query,
            Path
        }
    }
}
