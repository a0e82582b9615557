/*
 * Shows a live camera feed on a UI panel while this component is enabled, and swaps the panel with
 * a ground object when toggled. OnEnable picks a camera, creates and plays a 1280x720
 * WebCamTexture, and sets the panel's flip and rotation from the feed's mirroring and rotation
 * angle. Update reapplies the flip and rotation whenever the device orientation changes.
 * changeCameraDevice steps to the next device, saves that choice and, if the feed is playing,
 * restarts it through OnDisable and then OnEnable. cameraName and webCamTexture carry the current
 * choice across these calls.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WebCamCanvas : MonoBehaviour
{
    public GameObject groundBase;

    public GameObject videoRenderPanel;
    public GameObject changeCameraButton;

    private bool isFrontFacing;
    /// <summary>
    /// Empty means no camera has been chosen in this instance yet, so OnEnable loads the saved name
    /// instead.
    /// </summary>
    private string cameraName = "";
    private WebCamTexture webCamTexture;
    /// <summary>
    /// Reset to Unknown at the end of OnEnable so the next Update with a ready texture reapplies
    /// the transform, unless the reported orientation is itself Unknown.
    /// </summary>
    private DeviceOrientation prevOrientation;

    void OnEnable()
    {
        // With no cameras or no webcam permission, OnEnable returns before creating a texture or
        // showing the switch button.
        if(WebCamTexture.devices.Length == 0)
        {
            return;
        }

        if(Application.HasUserAuthorization(UserAuthorization.WebCam) == false)
        {
            return;
        }

        List<WebCamDevice> devices = WebCamTexture.devices.ToList();

        // The remembered camera, the saved one on a fresh start, is reused only if it is still
        // present; device index 0 is treated as the front-facing one.
        if(cameraName == "")
        {
            cameraName = GlobalData.Instance.camera;
        }
        int index = devices.FindIndex(device => device.name == cameraName);
        // The texture of an earlier start is released before a new one takes its place.
        if(webCamTexture != null)
        {
            Destroy(webCamTexture);
        }
        // A saved name that matches no current device falls back to the first device, and that
        // name is recorded so later switching starts from it.
        if(index != -1)
        {
            webCamTexture = new WebCamTexture(cameraName, 1280, 720);
            isFrontFacing = index == 0;
        }
        else
        {
            webCamTexture = new WebCamTexture(WebCamTexture.devices[0].name, 1280, 720);
            cameraName = WebCamTexture.devices[0].name;
            isFrontFacing = true;
        }

        videoRenderPanel.GetComponent<RawImage>().texture = webCamTexture;

        webCamTexture.Play();

        // The switch button appears only when there are two or more devices, and OnDisable hides
        // it again.
        if(devices.Count > 1)
        {
            changeCameraButton?.SetActive(true);
        }

        // The four branches combine vertical mirroring with front or back facing to choose which
        // axis to flip and the sign of videoRotationAngle.
        var parentRect = videoRenderPanel.GetComponent<RectTransform>();
        if(webCamTexture.videoVerticallyMirrored)
        {
            if(isFrontFacing)
            {
                parentRect.localScale = new Vector3(-1, 1, 1);
                parentRect.localRotation = Quaternion.Euler(0, 0, -webCamTexture.videoRotationAngle);
            }
            else
            {
                parentRect.localScale = new Vector3(1, -1, 1);
                parentRect.localRotation = Quaternion.Euler(0, 0, webCamTexture.videoRotationAngle);
            }
        }
        else
        {
            if(isFrontFacing)
            {
                parentRect.localScale = new Vector3(1, 1, 1);
                parentRect.localRotation = Quaternion.Euler(0, 0, webCamTexture.videoRotationAngle);
            }
            else
            {
                parentRect.localScale = new Vector3(-1, 1, 1);
                parentRect.localRotation = Quaternion.Euler(0, 0, -webCamTexture.videoRotationAngle);
            }
        }
        prevOrientation = DeviceOrientation.Unknown;
    }

    void OnDisable()
    {
        if(webCamTexture != null)
        {
            webCamTexture.Stop();
        }
        changeCameraButton?.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // A width of 16 or less is taken as the feed not having started, so orientation handling
        // waits for real frames.
        if(webCamTexture == null || webCamTexture.width <= 16)
        {
            return;
        }
        var orient = Input.deviceOrientation;
        if(prevOrientation != orient)
        {
            var parentRect = videoRenderPanel.GetComponent<RectTransform>();
            if(webCamTexture.videoVerticallyMirrored)
            {
                if(isFrontFacing)
                {
                    parentRect.localScale = new Vector3(1, -1, 1);
                    parentRect.localRotation = Quaternion.Euler(0, 0, webCamTexture.videoRotationAngle);
                }
                else
                {
                    parentRect.localScale = new Vector3(-1, -1, 1);
                    parentRect.localRotation = Quaternion.Euler(0, 0, -webCamTexture.videoRotationAngle);
                }
            }
            else
            {
                if(isFrontFacing)
                {
                    parentRect.localScale = new Vector3(1, 1, 1);
                    parentRect.localRotation = Quaternion.Euler(0, 0, webCamTexture.videoRotationAngle);
                }
                else
                {
                    parentRect.localScale = new Vector3(-1, 1, 1);
                    parentRect.localRotation = Quaternion.Euler(0, 0, -webCamTexture.videoRotationAngle);
                }
            }
            prevOrientation = orient;
        }

    }

    /// <summary>
    /// When this canvas is active it is hidden and groundBase is shown, and the reverse; hiding it
    /// runs OnDisable, which stops the feed.
    /// </summary>
    public void superimposeStartStop()
    {
        bool isActive = gameObject.activeSelf;
        gameObject.SetActive(!isActive);
        groundBase.SetActive(isActive);
    }

    public void changeCameraDevice()
    {
        if(Application.HasUserAuthorization(UserAuthorization.WebCam) == false)
        {
            return;
        }

        List<WebCamDevice> devices = WebCamTexture.devices.ToList();
        if(devices.Count == 0)
        {
            return;
        }

        // Before any texture exists the saved name is the starting point; after that the name
        // actually in use is.
        string currentName = GlobalData.Instance.camera;
        if(webCamTexture != null)
        {
            currentName = cameraName;
        }

        int index = devices.FindIndex(device => currentName == device.name);
        // For example, with three devices and the current one at index 2, the next is (2+1)%3 = 0;
        // a name not found also gives 0.
        index = index != -1 ? (index + 1) % devices.Count : 0;
        if(index < devices.Count)
        {
            cameraName = devices[index].name;
            GlobalData.Instance.camera = devices[index].name;
            GlobalData.Instance.SavePrefs();
            // If the feed is not playing, only the saved choice changes and OnEnable uses it
            // later. OnDisable stops the old texture before OnEnable destroys it and creates the
            // new one.
            if(webCamTexture?.isPlaying == true)
            {
                OnDisable();
                OnEnable();
            }
        }
    }
}
