/*
 * Checks Firebase dependencies once at start. When they are available it fetches the default app
 * instance; otherwise it logs the dependency status as an error.
 */
using Firebase;
using UnityEngine;

public class FirebaseInit : MonoBehaviour
{
    void Start()
    {
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            // The continuation runs after the check has finished, so reading Result here returns
            // at once.
            Firebase.DependencyStatus dependencyStatus = task.Result;

            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                Firebase.FirebaseApp appInstance = Firebase.FirebaseApp.DefaultInstance;
            }
            else
            {
                Debug.LogError(System.String.Format(
                 "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });
    }
}
