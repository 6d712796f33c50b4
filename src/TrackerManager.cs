using UnityEngine;

/// <summary>
/// Has an empty Start and Update.
/// </summary>
public class TrackerManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
