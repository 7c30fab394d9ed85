/*
 * Broadcasts a Fungus message when a collider with the configured tag enters this trigger, and
 * floats a "?" text above the object until it fires. The marker is a separate, unparented
 * GameObject built in Start, so Update moves it to the offset and turns it toward the camera each
 * frame. OnEnable, OnDisable and OnDestroy keep its visibility and lifetime in step with this
 * component. Setting Fired from outside hides or re-shows the marker on the next Update.
 */
using Fungus;
using UnityEngine;
using TMPro;

public class ColliderFungusTrigger : MonoBehaviour
{
    [Header("Fungus設定")]
    [SerializeField] private string messageName = "OnPlayerEnter";
    [SerializeField] private string triggerTag = "Player";
    [SerializeField] private bool onceOnly = true;

    [Header("?マーク設定")]
    [SerializeField] private Vector3 indicatorOffset = new Vector3(0, 2.5f, 0);
    [SerializeField] private float indicatorSize = 5f;
    [SerializeField] private Color indicatorColor = Color.white;
    [SerializeField] private bool showIndicator = true;

    private bool fired = false;
    private GameObject indicatorObj;

    // 外部から実行済みかどうかを操作できるプロパティ
    public bool Fired { get { return fired; } set { fired = value; } }

    void Start()
    {
        if (showIndicator)
            BuildIndicator();
    }

    void Update()
    {
        // No marker exists when showIndicator was off at Start, and Update then does nothing.
        if (indicatorObj == null) return;

        // 実行済みならマーク非表示
        if (onceOnly && fired)
        {
            if (indicatorObj.activeSelf)
                indicatorObj.SetActive(false);
            return;
        }

        // 実行済みでなければ表示
        if (!indicatorObj.activeSelf)
            indicatorObj.SetActive(true);

        // カメラを常に向く
        Vector3 pos = transform.position + indicatorOffset;
        indicatorObj.transform.position = pos;
        if (Camera.main != null)
            indicatorObj.transform.forward = Camera.main.transform.forward;
    }

    void OnTriggerEnter(Collider other)
    {
        // With onceOnly off, every tagged collider that enters broadcasts again.
        if (onceOnly && fired) return;
        if (!other.CompareTag(triggerTag)) return;

        fired = true;

        // ?マークを即座に非表示
        if (indicatorObj != null)
            indicatorObj.SetActive(false);

        // Flowcharts whose message handlers wait for messageName react to this broadcast.
        Flowchart.BroadcastFungusMessage(messageName);
    }

    void BuildIndicator()
    {
        indicatorObj = new GameObject("FungusIndicator_" + gameObject.name);
        indicatorObj.transform.position = transform.position + indicatorOffset;

        TextMeshPro tmp = indicatorObj.AddComponent<TextMeshPro>();
        tmp.text = "?";
        tmp.fontSize = indicatorSize;
        tmp.color = indicatorColor;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.fontStyle = FontStyles.Bold;
        tmp.sortingOrder = 10;
    }

    // 初期化のタイミングで非アクティブなら消す
    void OnEnable()
    {
        if (indicatorObj != null)
            indicatorObj.SetActive(showIndicator && (!onceOnly || !fired));
    }

    void OnDisable()
    {
        if (indicatorObj != null)
            indicatorObj.SetActive(false);
    }

    void OnDestroy()
    {
        if (indicatorObj != null)
            Destroy(indicatorObj);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
