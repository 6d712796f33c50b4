/*
 * Empty component with no fields or behavior of its own.
 */
using UnityEngine;

public class NotificationController : MonoBehaviour
{
    #region Variables
    
    #endregion

    #region Methods
    #endregion
}
