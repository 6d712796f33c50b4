/*
 * Asset describing one HTTP endpoint by its method, URI and header key-value pairs.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class EndpointSO : ScriptableObject
{
    public HTTPMethod method;
    public string URI;
    [SerializeField]
    public List<KVPair> headers;
}
