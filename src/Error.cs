/*
 * Shows a given error message in its assigned text label.
 */
using TMPro;
using UnityEngine;

public class Error : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI errorText;

    public void SetValues(string error)
    {
        errorText.text = error;
    }
}
