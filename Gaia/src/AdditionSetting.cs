/*
 * Lets the user place or remove extra scene objects by tapping the 3D scene. A press stores its
 * screen position. On release, a small move that ray-hits a collider not covered by UI either
 * spawns the prefab for the panel's active toggle at the hit point or, with no toggle on, shows an
 * erase button beside a hit object tagged Additional. EraseButtonClick destroys that object and
 * sets skipCount so one following gesture callback is ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TouchScript.Gestures;

public class AdditionSetting : MonoBehaviour
{
    public GameObject eraseButton;
    public PressGesture pressGesture;
    public ReleaseGesture releaseGesture;

    private Vector3 startPosition;

    private GameObject eraseGameObject;

    /// <summary>
    /// Counts upcoming press or release callbacks to ignore; a callback that sees it above zero
    /// decrements it and returns.
    /// </summary>
    private int skipCount;

    void OnEnable ()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handlers from being attached
        // twice across enable cycles.
        pressGesture.Pressed += manipulationPressedHandler;
        releaseGesture.Released += manipulationReleasedHandler;
    }


    void OnDisable ()
    {
        pressGesture.Pressed -= manipulationPressedHandler;
        releaseGesture.Released -= manipulationReleasedHandler;

        // A reopened panel thus doesn't start with an erase button left from an earlier tap.
        eraseButton.SetActive (false);
    }

    private void manipulationPressedHandler (object sender, System.EventArgs e)
    {
        if (skipCount > 0) {
            skipCount--;
            return;
        }

        Vector3 pos = pressGesture.ScreenPosition;
        // The release handler compares against this to tell a tap from a drag.
        startPosition = pos;
    }

    private void manipulationReleasedHandler (object sender, System.EventArgs e)
    {
        if (skipCount > 0) {
            skipCount--;
            return;
        }

        Vector3 pos = releaseGesture.ScreenPosition;

        // Every release that isn't skipped first hides an erase button shown by an earlier tap.
        eraseButton.SetActive (false);

        Vector3 point = Vector3.zero;
        GameObject gameObject = null;
        if (!IntersectObject (pos, ref point, ref gameObject)) {
            return;
        }

        Vector3 eraseButtonPosition = pos;

        // Moves over 5 screen units count as drags; a press at (100,100) and release at (104,103)
        // is exactly 5 away and still a tap.
        if ((eraseButtonPosition - startPosition).magnitude > 5) {
            return;
        }

        // Placement takes priority; only when no toggle is on does the tap fall through to
        // offering erase.
        if (InsertAdditionalGameObject (point)) {
            return;
        }

        EraseAdditionalGameObject (eraseButtonPosition, gameObject);
    }

    private bool IsGUIHit (Vector3 pos)
    {
        PointerEventData eventData = new PointerEventData (UnityEngine.EventSystems.EventSystem.current);
        eventData.position = pos;
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult> ();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll (eventData, results);

        for (int i = 0; i < results.Count; i++) {
            // Hits tagged VideoUI are dropped so they don't block taps; RemoveAt(i--) steps back
            // so the element shifted into slot i is still checked.
            if (results [i].gameObject.tag == "VideoUI") {
                results.RemoveAt (i--);
            }
        }

        return results.Count > 0;
    }

    private bool IntersectObject (Vector3 pos, ref Vector3 point, ref GameObject gameObject)
    {
        if (!IsGUIHit (pos)) {
            RaycastHit hit;
            if (Physics.Raycast (Camera.main.ScreenPointToRay (pos), out hit, 1000.0f)) {
                point = hit.point;
                gameObject = hit.collider.gameObject;

                return true;
            }
        }

        return false;
    }


    private bool InsertAdditionalGameObject (Vector3 point)
    {
        GameObject container = transform.Find ("Scroll View").Find ("Viewport").Find ("Container").gameObject;

        // オンとなっているトグルを探す
        int index = 0;
        // Turns off the first toggle found on, so each selection places one object; index ends
        // equal to childCount when none is on.
        for (; index < container.transform.childCount; index++) {
            Toggle toggle = container.transform.GetChild (index).gameObject.GetComponent<Toggle> ();
            if (toggle.isOn) {
                toggle.isOn = false;
                break;
            }
        }

        if (index == container.transform.childCount) {
            return false;
        }

        // オンとなっているボタンに該当するオブジェクトを配置する
        string buttonName = container.transform.GetChild (index).gameObject.name;

        // An empty root, named after the toggle and tagged Additional, holds the prefab copy so
        // the erase walk can climb back to it.
        GameObject rootAdditionObject = new GameObject (buttonName);
        rootAdditionObject.transform.position = point;
        rootAdditionObject.tag = "Additional";
        GameObject obj = Resources.Load ("Prefab/" + buttonName, typeof(GameObject)) as GameObject;
        Instantiate (obj, rootAdditionObject.transform);
        return true;
    }

    private void EraseAdditionalGameObject (Vector3 point, GameObject gameObject)
    {
        if (gameObject.tag != "Additional") {
            return;
        }

        RectTransform eraseButtonTransform = eraseButton.GetComponent<RectTransform> ();
        // Offsets the button 35 right and 10 up: a release at (200,300) puts it at (235,310).
        eraseButtonTransform.position = new Vector3 (point.x + 35, point.y + 10, point.z);

        eraseButton.SetActive (true);

        eraseGameObject = gameObject;
    }

    public void EraseButtonClick ()
    {
        GameObject gameObject = eraseGameObject;
        // Destroys the hit object, then each ancestor tagged Additional, stopping at the first
        // untagged ancestor or the scene root.
        while (gameObject != null && gameObject.tag == "Additional") {
            Transform parentTransform = gameObject.transform.parent;
            GameObject parent = (parentTransform == null) ? null : parentTransform.gameObject;

            Destroy (gameObject);

            gameObject = parent;
        }

        eraseButton.SetActive (false);

        // Makes the next press or release callback, whichever fires first, return early.
        skipCount = 1;
    }
}
