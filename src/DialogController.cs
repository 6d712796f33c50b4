/*
 * Holds only a public dialogHolder transform; it has no behavior.
 */
using UnityEngine;

public class DialogController : MonoBehaviour
{
    #region Variables

    [SerializeField] public Transform dialogHolder;
    #endregion

    #region Methods

    #endregion
}
