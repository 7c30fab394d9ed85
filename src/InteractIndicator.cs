/*
 * Shows a bobbing text marker above this object that fades in while any collider tagged "Player"
 * is within showDistance. A coroutine polls an overlap sphere every 0.3 s to set playerNearby, and
 * Update eases the alpha toward 1 or 0 and moves the marker along a sine wave around offset. The
 * marker is a child, so it is removed with this object.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class InteractIndicator : MonoBehaviour
{
    [Header("表示設定")]
    public string indicatorText = "！";
    public float showDistance = 4f;
    public Vector3 offset = new Vector3(0f, 2.5f, 0f);

    [Header("アニメーション")]
    public float bobSpeed = 2f;
    public float bobAmount = 0.15f;

    [Header("フェード")]
    public float fadeSpeed = 5f;

    private GameObject indicatorObj;
    private TextMeshPro tmp;
    private float currentAlpha = 0f;
    private bool playerNearby = false;

    void Start()
    {
        CreateIndicator();
        StartCoroutine(CheckPlayerLoop());
    }

    void CreateIndicator()
    {
        indicatorObj = new GameObject("InteractIndicator");
        // World position is kept on parenting, so localPosition is set next to place it at offset.
        indicatorObj.transform.SetParent(transform);
        indicatorObj.transform.localPosition = offset;

        tmp = indicatorObj.AddComponent<TextMeshPro>();
        tmp.text = indicatorText;
        tmp.fontSize = 5f;
        tmp.alignment = TextAlignmentOptions.Center;
        // Alpha starts at zero, matching currentAlpha, so nothing shows until the player is near.
        tmp.color = new Color(1f, 0.9f, 0f, 0f);
        tmp.fontStyle = FontStyles.Bold;

        indicatorObj.AddComponent<BillboardFace>();
    }

    IEnumerator CheckPlayerLoop()
    {
        while (true)
        {
            Collider[] hits = Physics.OverlapSphere(transform.position, showDistance);
            playerNearby = false;
            foreach (Collider col in hits)
            {
                if (col.CompareTag("Player"))
                {
                    playerNearby = true;
                    break;
                }
            }
            // Polling instead of checking every frame means the fade can start up to 0.3 s late.
            yield return new WaitForSeconds(0.3f);
        }
    }

    void Update()
    {
        if (tmp == null) return;

        float targetAlpha = playerNearby ? 1f : 0f;
        // Alpha moves at most fadeSpeed per second; with fadeSpeed 5 a full fade takes 0.2 s.
        currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, fadeSpeed * Time.deltaTime);
        tmp.color = new Color(1f, 0.9f, 0f, currentAlpha);

        // Example: offset.y 2.5 and bobAmount 0.15 keep y between 2.35 and 2.65.
        float bob = offset.y + Mathf.Sin(Time.time * bobSpeed) * bobAmount;
        indicatorObj.transform.localPosition = new Vector3(offset.x, bob, offset.z);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, showDistance);
    }
}
