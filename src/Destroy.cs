/*
 * Removes its GameObject timeToDestroy seconds after Start, or at once through DestroyNow.
 */
using UnityEngine;

public class Destroy : MonoBehaviour
{
    [SerializeField]
    private float timeToDestroy = 2f;

    private void Start()
    {
        Destroy(gameObject, timeToDestroy);
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }
}
