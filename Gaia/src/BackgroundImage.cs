/*
 * Shows a user-chosen picture as the full-screen background and keeps it across runs. Awake
 * connects the picker's Completed event to LoadImage and reloads the path saved under the
 * "SelectionBackground" PlayerPrefs key. LoadImage reads the file through UnityWebRequest, swaps
 * the RawImage texture and sizes the panel and the canvas reference resolution to the image. It
 * saves the path only after a usable texture arrives. OnResetClicked removes that key, restores
 * the inspector's default texture the same way and hides the reset button that LoadImage shows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using WindowPlatform;

public class BackgroundImage : MonoBehaviour
{
    public GameObject canvas;
    public GameObject backgroundPanel;    // BackgroundImageComponent
    public GameObject resetButton;
    public Texture defaultImage;

    [SerializeField]
    Kakera.Unimgpicker imagePicker;

    void Awake()
    {
        // A picked path goes through the same coroutine as the saved one, and an empty path is
        // ignored there.
        imagePicker.Completed += (string path) =>
        {
            StartCoroutine(LoadImage(path));
        };

        // GetString returns an empty string when the key was never set or was reset, and LoadImage
        // treats that as nothing to load.
        var backgroundPath = PlayerPrefs.GetString("SelectionBackground");
        Debug.Log("Background image path: " + backgroundPath);
        StartCoroutine(LoadImage(backgroundPath));
    }

    void Start()
    {
    }

    void Update()
    {
    }

    //============ ボタン処理

    //
    //  "背景画像の選択"ボタンのハンドラ
    //
    public void OnBackgroundClicked()
    {
        imagePicker.Show("Select Image", "unimgpicker", 1024);
    }

    //
    // "初期画像に戻す"ボタンのハンドラ
    //
    public void OnResetClicked()
    {
        PlayerPrefs.DeleteKey("SelectionBackground");
        // Without a default texture only the saved key is removed, and the panel keeps showing the
        // current image.
        if (defaultImage != null) {
            var image = backgroundPanel.GetComponent<RawImage>();
            image.texture = defaultImage;       // 背景画像を差し替え
            // The UV rectangle spans 0 to 5 on each axis, unlike the 0-to-1 rectangle used for
            // picked images, so with a repeating wrap mode the default texture tiles five times
            // across and down.
            image.uvRect = new Rect(0, 0, 5, 5);    // テクスチャの中から画像部分を抽出する

            var scaler = canvas.GetComponent<CanvasScaler>();
            var rect = backgroundPanel.GetComponent<RectTransform>();
            var fitter = backgroundPanel.GetComponent<AspectRatioFitter>();
            if (fitter != null)
            {
                // EnvelopeParent makes the default image cover the whole parent and crop the
                // overflow, while picked images use FitInParent.
                fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                fitter.aspectRatio = (float)defaultImage.width / defaultImage.height;
            }
            scaler.referenceResolution = new Vector2(defaultImage.width, defaultImage.height);
            rect.sizeDelta = new Vector2(defaultImage.width, defaultImage.height);

            backgroundPanel.SetActive(true);
            resetButton.SetActive(false);
        }
    }

    //
    // "背景画像の選択" にて選択した画像の読み込み
    //
    private IEnumerator LoadImage(string path)
    {
        if (path.Length == 0)
        {
            yield break;   // no action if canceled.
        }

        string url = "file://" + path;

        // 画像読みこみコルーチン
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
        yield return request.SendWebRequest();
        Texture2D texture = DownloadHandlerTexture.GetContent(request);
        request.Dispose();
        float width = texture.width;
        float height = texture.height;

        // 画素数が極端に少ない場合は、背景画面とみなさない
        if (width <= 8 && height <= 8)
        {
            yield break;
        }

        // 画像をオブジェクトに設定
        var image = backgroundPanel.GetComponent<RawImage>();
        image.texture = texture;       // 背景画像を差し替え
        image.uvRect = new Rect(0, 0, 1, 1);    // テクスチャの中から画像部分を抽出する


        var scaler = canvas.GetComponent<CanvasScaler>();
        var rect = backgroundPanel.GetComponent<RectTransform>();
        // For a 1920x1080 picture the canvas reference resolution and the panel size both become
        // 1920x1080, so layout is done in image pixels.
        scaler.referenceResolution = new Vector2(width, height);
        rect.sizeDelta = new Vector2(width, height);

        // Orientationに昔似合わせて、RawImageの画像サイズを計算する。
        var fitter = backgroundPanel.GetComponent<AspectRatioFitter>();
        if (fitter != null)
        {
            fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            // With 1920x1080 the ratio is about 1.78, and FitInParent fits the whole picture
            // inside the parent.
            fitter.aspectRatio = width / height;
        }

        backgroundPanel.SetActive(true);
        resetButton.SetActive(true);

        // 画像を読み込んだら、PlayerPrefsに登録する。
        PlayerPrefs.SetString("SelectionBackground", path);
    }
}
