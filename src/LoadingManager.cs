/*
 * Shows or hides one serialized screen object on request.
 */
using UnityEngine;

public class LoadingManager : Singleton<LoadingManager>
{
    [SerializeField]
    private GameObject screen;

    public void SetState(bool state)
    {
        this.screen.SetActive(state);
    }
}
