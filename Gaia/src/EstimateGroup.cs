/*
 * Collapsible UI group: Awake finds the Caption, Container and Visible children at any depth,
 * groupName reads and writes the caption Text, and UpdateVisibility shows or hides the container
 * to match the Visible toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class EstimateGroup : MonoBehaviour
{
    private GameObject captionGO;
    private GameObject containerGO;
    private GameObject visibleGO;

    public string groupName
    {
        set { captionGO.GetComponent<Text>().text = value; }
        get { return captionGO.GetComponent<Text>().text; }
    }

    private void Awake()
    {
        Transform tr = transform;
        // FindRecursive returns null for a missing child and .gameObject then throws, so all three
        // names must exist beneath this object.
        captionGO = FindRecursive(tr, "Caption").gameObject;
        containerGO = FindRecursive(tr, "Container").gameObject;
        visibleGO = FindRecursive(tr, "Visible").gameObject;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateVisibility()
    {
        if (visibleGO == null)
        {
            return;
        }

        Toggle toggle = visibleGO.GetComponent<Toggle>();

        containerGO.SetActive(toggle.isOn);

        // Recomputes the layout at once so the group's size reflects the shown or hidden container
        // in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
    Transform FindRecursive(Transform t, string name)
    {
        // Direct children are checked first, then each child's subtree in order, and the first
        // match is returned.
        Transform t_result = t.Find(name);
        if (t_result != null)
        {
            return t_result;
        }

        int children = t.childCount;
        for (int i = 0; i < children; i++)
        {
            t_result = FindRecursive(t.GetChild(i), name);
            if (t_result != null)
            {
                return t_result;
            }
        }

        return null;

    }
}
