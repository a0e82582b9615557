/*
 * Orbit-style camera rig driven by TouchScript gestures. Start puts the pan pivot at the
 * tombstone's bounds center, widens the pan limits to contain it, and sets the camera's starting
 * distance so the bounds fit the view. It also derives the zoom limit and the fog density from
 * that distance. Two-finger drags rotate the rig; with left Shift or the middle button they pan
 * it, and with right Shift or the right button they move the camera along its local z.
 * Three-finger gestures pan and pinch-zoom. Panning and zoom go through translationAndScale, which
 * clamps both the camera and the pivot, while uiarea limits where a two-finger gesture may begin.
 */
using UnityEngine;
using TouchScript.Hit;
using TouchScript.Pointers;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;

/// <summary>
/// カメラコントローラ．GameObject（メインカメラ）にアタッチされる
/// <see cref="ScreenTransformGesture" />を使ってカメラの位置を変更する
/// </summary>
public class CameraController : MonoBehaviour
{
    private enum Mode
    {
        NONE,
        SWIPE,
        PINCH
    }
    /// <summary>2本指ドラッグに対応する<see cref="ScreenTransformGesture" />を設定する</summary>
    public ScreenTransformGesture TwoFingerMoveGesture;

    /// <summary>カメラの移動範囲の制限に使用するX座標の最大値</summary>
    private float MaxPanX = 2.0f;
    /// <summary>カメラの移動範囲の制限に使用するX座標の最小値</summary>
    private float MinPanX = -2.0f;
    /// <summary>カメラの移動範囲の制限に使用するY座標の最大値</summary>
    private float MaxPanY = 2.0f;
    /// <summary>カメラの移動範囲の制限に使用するY座標の最小値</summary>
    private float MinPanY = -0.3f;
    /// <summary>カメラの移動範囲の制限に使用するZ座標の最大値</summary>
    private float MaxPanZ = 2.0f;
    /// <summary>カメラの移動範囲の制限に使用するZ座標の最小値</summary>
    private float MinPanZ = -2.0f;
    /// <summary>3本指ドラッグに対応する<see cref="ScreenTransformGesture" />を設定する</summary>
    public ScreenTransformGesture ManipulationGesture;
    /// <summary>カメラ本体</summary>
    public GameObject pan;
    /// <summary>カメラの視点</summary>
    public GameObject tilt;
    /// <summary>墓石のGameObject</summary>
    public GameObject tombstone;

    private Mode mode = Mode.NONE;
    /// <summary>
    /// Farthest camera distance; Start replaces it with the larger of initialDist + 1 and 10.
    /// </summary>
    private float MaxDist = 2.0f;
    /// <summary>
    /// Normalized screen rectangle in which a two-finger gesture may begin; it covers the full
    /// screen until SetUIArea narrows it.
    /// </summary>
    private Rect uiarea = new Rect(0,0,1,1);

    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    void Start()
    {
        //ステージの中心位置をカメラ焦点に設定する
        Bounds tsBounds = tombstone.GetComponent<Tombstone>().bounds;
        Vector3 center = tsBounds.center;
        Vector3 ext = tsBounds.extents;
        // Lowers the focus point to 80% of the bounds center height, e.g. center.y 1.0 becomes
        // 0.8.
        center.y -= center.y * 0.2f;
        pan.transform.localPosition = center;
        // Each limit is widened only as far as needed to contain the center and otherwise reset to
        // its default, e.g. center.x 3.0 gives MaxPanX 3.0 and MinPanX -2.0.
        MaxPanX = center.x > MaxPanX ? (center.x) : 2.0f;
        MinPanX = center.x < MinPanX ? (center.x) : -2.0f;
        MaxPanY = center.y > MaxPanY ? (center.y) : 2.0f;
        MinPanY = center.y < MinPanY ? (center.y) : -0.3f;
        MaxPanZ = center.z > MaxPanZ ? (center.z) : 2.0f;
        MinPanZ = center.z < MinPanZ ? (center.z) : -2.0f;

        //カメラの初期距離を設定する
        Camera cam = GetComponent<Camera>();

        // fieldOfView is Unity's vertical angle in degrees; the second angle is that value divided
        // by aspect, and both are then halved.
        float halfFOV_V = cam.fieldOfView;
        float halfFOV_H = halfFOV_V / cam.aspect;
        halfFOV_V *= 0.5f;
        halfFOV_H *= 0.5f;
        // Distance at which an extent plus a 0.2 margin spans the half angle: with a 60 degree
        // field of view and ext.x 1.0, 1.2 / tan(30°) ≈ 2.08.
        float distX = (ext.x + 0.2f) / Mathf.Tan(Mathf.Deg2Rad * halfFOV_V);
        float distY = (ext.y + 0.2f) / Mathf.Tan(Mathf.Deg2Rad * halfFOV_H);

        // The larger distance is kept so that both extents fit.
        float initialDist = distX > distY ? distX : distY;

        //ズームの限界をバウンディングボックスサイズから取得する      
        MaxDist = (initialDist + 1.0f) > 10.0f ? initialDist + 1.0f : 10.0f;


        // The camera sits on its parent's local -z axis; translationAndScale treats local z as
        // minus the distance to the pivot.
        Vector3 tmpPosition = transform.localPosition;
        tmpPosition.z = -initialDist;
        transform.localPosition = tmpPosition;

        //フォグの設定を行う
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        // Exponential-squared fog is exp(-(density*d)^2), so this density leaves 95% visibility
        // exactly at MaxDist; e.g. MaxDist 10 gives density ≈ 0.0226.
        RenderSettings.fogDensity = Mathf.Sqrt(-Mathf.Log(0.95f) / Mathf.Pow(MaxDist, 2));
    }

    private void OnEnable()
    {
        // Both events share one handler, so the start-of-gesture area check can cancel a drag
        // before it moves anything.
        TwoFingerMoveGesture.TransformStarted += twoFingerTransformHandler;
        TwoFingerMoveGesture.Transformed += twoFingerTransformHandler;
        ManipulationGesture.Transformed += manipulationTransformedHandler;
    }
    private void OnDisable()
    {
        // Removes the same handlers so a disabled controller stops reacting to gestures.
        TwoFingerMoveGesture.TransformStarted -= twoFingerTransformHandler;
        TwoFingerMoveGesture.Transformed -= twoFingerTransformHandler;
        ManipulationGesture.Transformed -= manipulationTransformedHandler;
    }

    private void manipulationTransformedHandler(object sender, System.EventArgs e)
    {
        // Screen movement is scaled like Shift panning, and pinch becomes zoom: DeltaScale 1.02
        // gives z +0.14, moving the camera 0.14 closer.
        Vector3 deltaPosition = ManipulationGesture.DeltaPosition;
        deltaPosition.x *= 0.0003f;
        deltaPosition.y *= 0.0003f;
        deltaPosition.z = (ManipulationGesture.DeltaScale - 1.0f) * 7.0f;
        translationAndScale(deltaPosition);
    }

    /// <summary>
    /// カメラ操作ジェスチャ（ドラッグ）に対するイベントハンドラ
    /// </summary>
    /// <param name="sender"><see cref="ScreenTransformGesture" /></param>
    /// <param name="e"><see cref="System.EventArgs" /></param>
    private void twoFingerTransformHandler(object sender, System.EventArgs e)
    {
        //ドラッグの移動分を取得する
        Vector3 deltaPosition = TwoFingerMoveGesture.DeltaPosition;
        // A drag that begins outside uiarea is cancelled, for example one over an open selection
        // panel, so it never moves the camera.
        if (TwoFingerMoveGesture.State == Gesture.GestureState.Began)
        {
            if (!uiarea.Contains(TwoFingerMoveGesture.NormalizedScreenPosition))
            {
                TwoFingerMoveGesture.Cancel();
                return;
            }
        }
        

        //左Shift＋ドラッグ・マウスホィールドラッグで平行移動
        //4:  マウスミドルボタン
        //文字キーはPCで動作確認するとき用
        if (Input.GetKey(KeyCode.LeftShift) || (TwoFingerMoveGesture.ActivePointers[0].Buttons & Pointer.PointerButtonState.ThirdButtonPressed) != 0)
        {
            //微調整
            deltaPosition.x *= 0.0003f;
            deltaPosition.y *= 0.0003f;
            deltaPosition.z = 0.0f;
            translationAndScale(deltaPosition);
        }
        //右Shift＋ドラッグ・マウス右ボタンドラッグでカメラを前後に移動させる
        //2:  マウス右ボタン
        //文字キーはPCで動作確認するとき用
        else if (Input.GetKey(KeyCode.RightShift) || (TwoFingerMoveGesture.ActivePointers[0].Buttons & Pointer.PointerButtonState.SecondButtonPressed) != 0)
        {
            // Dolly: vertical drag becomes z movement, e.g. dy -50 gives z +0.5, which is closer;
            // x and y are cleared so the pivot does not pan.
            deltaPosition.x *= 0;
            deltaPosition.z = -deltaPosition.y * 0.01f;
            deltaPosition.y = 0;
            translationAndScale(deltaPosition);
        }
        else
        {
            //微調整
            deltaPosition *= 0.1f;
            //回転
            rotation(deltaPosition);
        }
    }

    /// <summary>
    /// カメラの平行移動とズーム処理を行う
    /// </summary>
    /// <param name="deltaPosition">カメラ移動量</param>
    private void translationAndScale(Vector3 deltaPosition)
    {
        //ズーム（ホイール）処理
        Vector3 cameraPosition = transform.localPosition;
        // Zoom happens first, then the clamp keeps the camera between 1 and MaxDist units behind
        // the pivot.
        cameraPosition.z += deltaPosition.z;

        if (cameraPosition.z > -1.0f)
        {
            cameraPosition.z = -1.0f;
        }
        else if (cameraPosition.z < -MaxDist)
        {
            cameraPosition.z = -MaxDist;
        }

        transform.localPosition = cameraPosition;

        Vector3 moveVector = new Vector3(-deltaPosition.x, -deltaPosition.y, 0);
        // Rotating by pan's rotation makes screen drags move along the rig's current facing.
        moveVector = pan.transform.rotation * moveVector;

        //平行移動
        Vector3 ParentCameraPos = pan.transform.localPosition;
        // Local z is negative, so the pivot moves opposite to the drag by |z| times the delta and
        // far cameras pan faster; e.g. delta x 0.03 at z -5 shifts it 0.15.
        ParentCameraPos -= moveVector * transform.localPosition.z;

        //平行移動制限（上下左右）
        if (ParentCameraPos.x < MinPanX)
        {
            ParentCameraPos.x = MinPanX;
        }
        else if (ParentCameraPos.x > MaxPanX)
        {
            ParentCameraPos.x = MaxPanX;
        }

        if (ParentCameraPos.y < MinPanY)
        {
            ParentCameraPos.y = MinPanY;
        }
        else if (ParentCameraPos.y > MaxPanY)
        {
            ParentCameraPos.y = MaxPanY;
        }

        if (ParentCameraPos.z < MinPanZ)
        {
            ParentCameraPos.z = MinPanZ;
        }
        else if (ParentCameraPos.z > MaxPanZ)
        {
            ParentCameraPos.z = MaxPanZ;
        }

        //カメラの移動
        pan.transform.localPosition = ParentCameraPos;

    }

    /// <summary>
    /// カメラの回転処理を行う
    /// </summary>
    /// <param name="deltaPosition">回転量</param>
    private void rotation(Vector3 deltaPosition)
    {
        // Yaw: the horizontal drag is added to pan's world y angle.
        Vector3 euler = pan.transform.rotation.eulerAngles;
        euler.y += deltaPosition.x;
        pan.transform.rotation = Quaternion.Euler(euler);

        // Pitch: the vertical drag lowers tilt's x angle, and y and z are forced to 0 so tilt only
        // pitches relative to pan.
        euler = tilt.transform.localRotation.eulerAngles;
        euler.x -= deltaPosition.y;
        if (euler.y != 0)
        {
            euler.y = 0;
        }

        if (euler.z != 0)
        {
            euler.z = 0;
        }

        tilt.transform.localRotation = Quaternion.Euler(euler);
    }

    public void SetUIArea(Rect rect)
    {
        // Takes effect when the next two-finger gesture begins; a gesture already running is not
        // cancelled.
        uiarea = rect;
    }

    public bool CheckArea(Vector2 ptNormalized)
    {
        // The same normalized containment test that decides whether a two-finger gesture may
        // start.
        return uiarea.Contains(ptNormalized);
    }
}
