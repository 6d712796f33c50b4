/// <summary>
/// Request methods of an endpoint, spelt as they are sent.
/// </summary>
public enum HTTPMethod
{
    GET,
    POST
}
