/*
 * Moves a character with WASD or the arrow keys, turns it with the mouse, and keeps it inside a
 * floor-plan polygon. In each Update the CharacterController moves first. When at least three
 * boundary points are set, the position is projected onto the horizontal plane and tested by
 * counting ray crossings; if it is outside, it is snapped to the nearest point on any polygon
 * edge. Mouse movement tilts the camera child and turns the body, and Escape frees the cursor that
 * Start locks.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class FirstPersonController : MonoBehaviour
{
    [Header("移動設定")]
    public float moveSpeed = 5f;
    public float runSpeed = 10f;

    [Header("カメラ設定")]
    public float mouseSensitivity = 0.1f;


    [Header("移動範囲制限（多角形）")]
    [Tooltip("空のGameObjectを順番にアサイン（時計回り or 反時計回りどちらでもOK）")]
    public Transform[] boundaryPoints;
    /// <summary>
    /// Pitch goes to this transform while yaw turns the whole object, so movement follows only the
    /// horizontal heading.
    /// </summary>
    public Transform cameraTransform;

    private CharacterController controller;
    /// <summary>
    /// Accumulated camera pitch in degrees, kept within -80 to 80.
    /// </summary>
    private float xRotation = 0f;

    void Start()
    {
        controller = GetComponent<CharacterController>();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        HandleMovement();
        HandleCameraRotation();

        //　マウスのロック解除（Escキー）
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    void HandleMovement()
    {
        Vector2 input = Vector2.zero;

        if (Keyboard.current != null)
        {
            if (Keyboard.current.wKey.isPressed || Keyboard.current.upArrowKey.isPressed) input.y += 1;
            if (Keyboard.current.sKey.isPressed || Keyboard.current.downArrowKey.isPressed) input.y -= 1;
            if (Keyboard.current.dKey.isPressed || Keyboard.current.rightArrowKey.isPressed) input.x += 1;
            if (Keyboard.current.aKey.isPressed || Keyboard.current.leftArrowKey.isPressed) input.x -= 1;
        }

        float currentSpeed = moveSpeed;
        if (Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed))
        {
            // Shift raises the speed only while a direction key is also held.
            if (input != Vector2.zero) currentSpeed = runSpeed;
        }

        Vector3 move = transform.right * input.x + transform.forward * input.y;
        // Normalizing keeps diagonals from being faster: input (1,1) gives length 1, not about
        // 1.41. SimpleMove takes a velocity in units per second, ignores its vertical part and
        // applies gravity.
        controller.SimpleMove(move.normalized * currentSpeed);

        // 多角形境界チェック
        if (boundaryPoints == null || boundaryPoints.Length < 3) return;

        // Only x and z are used, so height never affects the boundary test.
        Vector2 playerXZ = new Vector2(transform.position.x, transform.position.z);
        Vector2[] polygon = GetPolygon();

        if (!IsInsidePolygon(playerXZ, polygon))
        {
            // Example: with corners (0,0), (4,0), (4,4), (0,4) and position (6,2), the nearest
            // edge point is (4,2), and the height is kept.
            Vector2 clamped = ClampToPolygon(playerXZ, polygon);
            // As in SaveLoadManager.ApplyLoad, the controller is off around the write so its next
            // move cannot restore the old position.
            controller.enabled = false;
            transform.position = new Vector3(clamped.x, transform.position.y, clamped.y);
            controller.enabled = true;
        }
    }

    void HandleCameraRotation()
    {
        if (Mouse.current == null) return;

        // The delta is the raw movement for this frame scaled by mouseSensitivity, with no
        // frame-time factor.
        Vector2 mouseDelta = Mouse.current.delta.ReadValue() * mouseSensitivity;

        xRotation -= mouseDelta.y;
        xRotation = Mathf.Clamp(xRotation, -80f, 80f);
        // Pitch is set outright from the clamped total, while yaw is added to the body each frame.
        cameraTransform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);

        transform.Rotate(Vector3.up * mouseDelta.x);
    }

    // boundaryPoints から Vector2[] を作る（Transform[] から配列化）
    Vector2[] GetPolygon()
    {
        Vector2[] polygon = new Vector2[boundaryPoints.Length];
        // The markers are read on each call, so moving them at run time moves the boundary.
        for (int i = 0; i < boundaryPoints.Length; i++)
            polygon[i] = new Vector2(boundaryPoints[i].position.x, boundaryPoints[i].position.z);
        return polygon;
    }

    /// <summary>
    /// レイキャスティング法で point が多角形の内側にあるか判定
    /// </summary>
    bool IsInsidePolygon(Vector2 point, Vector2[] polygon)
    {
        int n = polygon.Length;
        bool inside = false;

        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            // An edge counts only if it spans the point's y, so the division runs only when its
            // ends differ in y and never divides by zero. Each edge crossed to the right of the
            // point flips inside. Example: square (0,0),(4,0),(4,4),(0,4) and point (2,2): only
            // the edges at x=0 and x=4 span y=2, only x=4 lies to the right, and one crossing
            // means inside.
            if ((polygon[i].y > point.y) != (polygon[j].y > point.y) &&
                point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// point を多角形の境界線上（または内側）に最近接するよう制限
    /// </summary>
    Vector2 ClampToPolygon(Vector2 point, Vector2[] polygon)
    {
        float minDist = float.MaxValue;
        Vector2 clamped = point;
        int n = polygon.Length;

        // j trails i by one and starts at the last point, so the loop also covers the closing edge
        // from the last point back to the first.
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            Vector2 projected = NearestPointOnSegment(point, polygon[j], polygon[i]);
            float dist = Vector2.Distance(point, projected);
            if (dist < minDist)
            {
                minDist = dist;
                clamped = projected;
            }
        }
        return clamped;
    }

    /// <summary>
    /// 線分 ab 上の p に最も近い点を返す
    /// </summary>
    Vector2 NearestPointOnSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        // t is the projection of p onto ab as a fraction of its length, clamped to 0..1 so the
        // result stays between a and b.
        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
        return a + t * ab;
    }

    // Scene ビューで境界線を可視化
    void OnDrawGizmosSelected()
    {
        if (boundaryPoints == null || boundaryPoints.Length < 2) return;
        Gizmos.color = Color.cyan;
        int n = boundaryPoints.Length;
        for (int i = 0; i < n; i++)
        {
            // Null points are skipped so a partly assigned array still draws; the modulo closes
            // the loop from the last point to the first, drawn at the player's height.
            if (boundaryPoints[i] == null || boundaryPoints[(i + 1) % n] == null) continue;
            Vector3 a = new Vector3(boundaryPoints[i].position.x, transform.position.y, boundaryPoints[i].position.z);
            Vector3 b = new Vector3(boundaryPoints[(i + 1) % n].position.x, transform.position.y, boundaryPoints[(i + 1) % n].position.z);
            Gizmos.DrawLine(a, b);
            Gizmos.DrawSphere(a, 0.3f);
        }
    }
}
