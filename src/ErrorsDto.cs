/*
 * Serializable error details: message lists, string arrays keyed by name, title, status, message,
 * trace id and the raw response string.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ErrorsDto
{
    public List<string> messages = new List<string>();
    public Dictionary<string, string[]> errors = new Dictionary<string, string[]>();
    public string title;
    public long status;
    public string message;
    public string traceId;
    public string ResponseString;
}
