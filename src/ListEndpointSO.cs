using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Asset that groups several endpoints.
/// </summary>
[CreateAssetMenu]
public class ListEndpointSO : ScriptableObject
{
    public List<EndpointSO> endpointList;
}
