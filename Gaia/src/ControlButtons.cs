/*
 * Script shared by the selection screen's buttons, with each button wired to one of the public
 * handlers. showPanel leaves at most one of the three selection cameras active, toggling the
 * chosen one. While a panel is open it has the main camera's CameraController cancel gestures that
 * begin below normalized y 0.2. Update shows the cut-box button only while the tombstone has a cut
 * box, and greys the button whose name matches an active camera. Other handlers toggle sun shadows
 * and the cut box, and show, hide or accept an exit dialog that loads the Selection scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 選定画面の操作ボタンのスクリプト
/// 各ボタンにアタッチされる
/// <see cref="MonoBehaviour" />を継承する
/// </summary>
public class ControlButtons : MonoBehaviour
{
    /// <summary>メインカメラのGameObject</summary>
    public GameObject mainCamera;
    /// <summary>見積りカメラのGameObject</summary>
    public GameObject estimateCamera;
    /// <summary>石種選定カメラのGameObject</summary>
    public GameObject materialCamera;
    /// <summary>背景選定カメラのGameObject</summary>
    public GameObject backgroundCamera;
    /// <summary>付属品選定カメラのGameObject</summary>
    public GameObject additionCamera;
    /// <summary>選定画面を終了する際の確認ダイアログのGameObject</summary>
    public GameObject confirmDialog;
    /// <summary>Sunライト（光源）のGameObject</summary>
    public GameObject sunLight;
    /// <summary>墓石のGameObject</summary>
    public GameObject tombstone;
    /// <summary>切断ミニマルボックス表示ボタンのGameObject</summary>
    public GameObject cutBoxButton;

    /// <summary>
    /// Last result of CheckActiveSelf; it is set in Awake so that Update writes the Image color
    /// only when the state changes.
    /// </summary>
    private bool prevActiveSelf;
    void Awake()
    {
        prevActiveSelf = CheckActiveSelf();
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // 切断ミニマルボックス表示ボタンの表示切替
        if (cutBoxButton != null && tombstone != null)
        {
            // Re-evaluated every frame so the button follows the tombstone's HasCutBox.
            cutBoxButton.SetActive(tombstone.GetComponent<Tombstone>().HasCutBox);
        }

        // 背景色の設定
        bool curr = CheckActiveSelf();
        if(curr != prevActiveSelf )
        {
            prevActiveSelf = curr;
            Image ig = gameObject.GetComponent<Image>();
            if (curr)
            {
                // Grey while this button's panel is open, white once it closes.
                ig.color = new Color(0.7f, 0.7f, 0.7f);
            }
            else
            {
                ig.color = new Color(1f, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// UIボタン押下処理
    /// </summary>
    /// <param name="number">ボタンID</param>
    /// ボタンIDは、0 = 石種選定、1 = 背景種選定、2 = 付属品配置
    public void showPanel(int number)
    {
        // All three panel cameras are required; otherwise the press is ignored.
        if (backgroundCamera == null || materialCamera == null || additionCamera == null)
        {
            return;
        }
        Camera mainCam = mainCamera.GetComponent<Camera>();

        switch(number)
        {
            // The chosen camera toggles and the other two are turned off, so pressing an open
            // panel's button closes it; numbers other than 0 to 2 change no camera.
            case 0:
                materialCamera.SetActive(!materialCamera.activeSelf);
                backgroundCamera.SetActive(false);
                additionCamera.SetActive(false);
                break;
            case 1:
                materialCamera.SetActive(false);
                backgroundCamera.SetActive(!backgroundCamera.activeSelf);
                additionCamera.SetActive(false);
                break;
            case 2:
                materialCamera.SetActive(false);
                backgroundCamera.SetActive(false);
                additionCamera.SetActive(!additionCamera.activeSelf);
                break;
        }

        // Rect(0, 0.2, 1, 0.8) spans normalized y 0.2 to 1.0, so while any panel is open,
        // two-finger gestures starting below 0.2 are cancelled.
        if (materialCamera.activeSelf || backgroundCamera.activeSelf || additionCamera.activeSelf)
        {
            mainCamera.GetComponent<CameraController>().SetUIArea(new Rect(0, 0.2f, 1f, 0.8f));
        }
        else
        {
            mainCamera.GetComponent<CameraController>().SetUIArea(new Rect(0, 0, 1f, 1f));
        }
    }

    /// <summary>
    /// 画質調整ボタンのイベントハンドラ
    /// </summary>
    public void changeQuality()
    {
        Light sun = sunLight.GetComponent<Light>();
        // Alternates between Soft and None; any other shadow mode, such as Hard, is left
        // unchanged.
        if (sun.shadows == LightShadows.Soft)
        {
            sun.shadows = LightShadows.None;
        }
        else if (sun.shadows == LightShadows.None)
        {
            sun.shadows = LightShadows.Soft;
        }
    }

    public void changeCutBox()
    {
        if (tombstone != null)
        {
            var ts = tombstone.GetComponent<Tombstone>();
            // Flips the current state through the tombstone's own enable method.
            ts.EnableCutBox(!ts.IsCutBoxEnabled);
        }
    }
    /// <summary>
    /// 終了ボタンのイベントハンドラ
    /// </summary>
    public void confirmExitScene()
    {
        confirmDialog.SetActive(true);
    }

    /// <summary>
    /// はいボタンのイベントハンドラ.選定画面を終了する
    /// </summary>
    public void applyExitScene()
    {
        // Loads by scene name, which Unity requires to be listed in the build's scenes.
        SceneManager.LoadScene("Selection");
    }

    /// <summary>
    /// キャンセルボタンのイベントハンドラ
    /// </summary>
    public void cancelExitScene()
    {
        //confirmDialogを消す
        confirmDialog.SetActive(false);
    }

    private bool CheckActiveSelf()
    {
        // Matches by GameObject name; a button with any other name always returns false, so its
        // color stays white.
        if (gameObject.name == "MaterialButton")
        {
            return materialCamera.activeSelf;
        }else if(gameObject.name == "BackgroundButton")
        {
            return backgroundCamera.activeSelf;
        }else if (gameObject.name == "AdditionButton")
        {
            return additionCamera.activeSelf;
        }
        return false;
    }
}
