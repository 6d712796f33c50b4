/*
 * Spins its RectTransform by rotationValue every rotateDelay seconds for as long as the object
 * stays active.
 */
using System.Collections;
using UnityEngine;

public class LoadingCircle : MonoBehaviour
{
    [SerializeField]
    [Range(0f, 1f)]
    private float rotateDelay;
    [SerializeField]
    private Vector3 rotationValue;

    private void Start()
    {
        RectTransform rect = gameObject.GetComponent<RectTransform>();

        StartCoroutine(Rotate(rect));
    }

    private IEnumerator Rotate(RectTransform rect)
    {
        while (true)
        {
            rect.Rotate(rotationValue);

            // A delay of 0 still waits until the next frame, giving one rotation step per frame.
            yield return new WaitForSeconds(rotateDelay);
        }
    }
}
