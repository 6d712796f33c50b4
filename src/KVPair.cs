using System;

/// <summary>
/// Serializable string pair used for endpoint headers.
/// </summary>
[Serializable]
public class KVPair
{
    public string key;
    public string value;
}
