using UnityEngine;

/* This class should be attached to each of your Trees (or anything else that should billboard */
 public class Billboard : MonoBehaviour {
 
    public Vector3 pivot = Vector3.zero;
    void Start () {
    }
 
    void Update () {
        // The target's height is matched to this object's, so it turns only about the vertical
        // axis.
        Vector3 lookAt=Camera.main.transform.position;
        transform.localPosition = pivot;
        lookAt.y = transform.position.y;
        transform.LookAt(lookAt);
        // Applying the pivot and then translating back by it in local space makes the turn happen
        // around the pivot.
        transform.Translate(-pivot, Space.Self);
    }
 }
