/*
 * Saves a PNG of the screen, without the three controller canvases, into a Gaia folder under the
 * user's pictures folder. It then shows a dialog, which completeScreenshot hides.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class Screenshot : MonoBehaviour
{

    public GameObject screenshotDialog;

    // Use this for initialization
    void Start()
    {
        Application.RequestUserAuthorization(UserAuthorization.WebCam);
        UnityiOS.RequestPermissions();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void takeAScreenshot()
    {
        StartCoroutine(_CaptureScreenShot());
    }

    IEnumerator _CaptureScreenShot()
    {
        Canvas gui1 = GameObject.Find("Controller").GetComponent<Canvas>();
        Canvas gui2 = GameObject.Find("Controller2").GetComponent<Canvas>();
        Canvas gui3 = GameObject.Find("Controller3").GetComponent<Canvas>();
        // The canvases are hidden before the frame renders and re-enabled after WaitForEndOfFrame.
        // ReadPixels still reads that UI-free frame, because re-enabling only shows on the next
        // render.
        gui1.enabled = false;
        gui2.enabled = false;
        gui3.enabled = false;

        yield return new WaitForEndOfFrame();
 
        gui1.enabled = true;
        gui2.enabled = true;
        gui3.enabled = true;

        int width = Screen.width;
        int height = Screen.height;
        Texture2D screenImage = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenImage.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screenImage.Apply();
        var bytes = screenImage.EncodeToPNG();
        Destroy(screenImage);

        var dir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures), "Gaia");
        System.IO.Directory.CreateDirectory(dir);

        
        // The file name has one-second resolution, so two shots within the same second overwrite
        // each other.
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, string.Format("Gaia {0:yyyy-MM-dd HHmmss}.png", System.DateTime.Now)), bytes);

        screenshotDialog.SetActive(true);
    }

    public void completeScreenshot()
    {
        screenshotDialog.SetActive(false);
    }

}
