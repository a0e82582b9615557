/*
 * Toggles a side panel by resizing camera viewports. Four left cameras share the screen with a
 * right camera. Each click swaps between the right camera being hidden and the right camera
 * filling the strip past rightOpen, and it also switches the button's sprite between two images.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenCloseAnimator : MonoBehaviour
{
    public GameObject left1GameObject;
    public GameObject left2GameObject;
    public GameObject left3GameObject;
    public GameObject left4GameObject;
    public GameObject rightGameObject;

    /// <summary>
    /// Normalized viewport x where the right camera starts when opened. With 0.6, the left cameras
    /// get 60% of the width and the right camera the remaining 40%.
    /// </summary>
    public float rightOpen = 0.6f;

    private bool rightOpened = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void buttonClick()
    {
        var button = gameObject.GetComponent<Image>();
        var left1Cam = left1GameObject.GetComponent<Camera>();
        var left2Cam = left2GameObject.GetComponent<Camera>();
        var left3Cam = left3GameObject.GetComponent<Camera>();
        var left4Cam = left4GameObject.GetComponent<Camera>();
        var rightCam = rightGameObject.GetComponent<Camera>();
        if (rightOpened)
        {
            rightOpened = false;

            // Only x and width change, so each camera keeps its own y and height. Closing gives
            // the right camera x 1 and width 0, so it draws nothing.
            left1Cam.rect = new Rect(0, left1Cam.rect.y, 1, left1Cam.rect.height);
            left2Cam.rect = new Rect(0, left2Cam.rect.y, 1, left2Cam.rect.height);
            left3Cam.rect = new Rect(0, left3Cam.rect.y, 1, left3Cam.rect.height);
            left4Cam.rect = new Rect(0, left4Cam.rect.y, 1, left4Cam.rect.height);
            rightCam.rect = new Rect(1, rightCam.rect.y, 0, rightCam.rect.height);

            button.sprite = Resources.Load("Sprites/見積", typeof(Sprite)) as Sprite;
        }
        else
        {
            rightOpened = true;
            
            left1Cam.rect = new Rect(0, left1Cam.rect.y, rightOpen, left1Cam.rect.height);
            left2Cam.rect = new Rect(0, left2Cam.rect.y, rightOpen, left2Cam.rect.height);
            left3Cam.rect = new Rect(0, left3Cam.rect.y, rightOpen, left3Cam.rect.height);
            left4Cam.rect = new Rect(0, left4Cam.rect.y, rightOpen, left4Cam.rect.height);
            rightCam.rect = new Rect(rightOpen, rightCam.rect.y, 1-rightOpen, rightCam.rect.height);

            button.sprite = Resources.Load("Sprites/隠す", typeof(Sprite)) as Sprite;
        }
    }
}
