/*
 * Turns its object every frame to point along the main camera's forward direction.
 */
using UnityEngine;

public class BillboardFace : MonoBehaviour
{
    void LateUpdate()
    {
        if (Camera.main == null) return;
        transform.forward = Camera.main.transform.forward;
    }
}
