/*
 * Drives one row of the estimate list, which shows an estimation item's caption, description,
 * volume, subtotal, material and group thumbnails, plus a visibility toggle. Awake finds the child
 * widgets by name anywhere below the row. Estimates fills the public fields after instantiating
 * the row and then calls UpdateUI. A toggle change reports back to the Estimates component on the
 * `estimates` object, which calls UpdateVisibility on every row and so resets each toggle without
 * firing it again.
 */
using UnityEngine;
using UnityEngine.UI;
using GaiaLib;

public class EstimateItem : MonoBehaviour
{
    Text CaptionText;
    Text VolumeText;
    Text SubtotalText;
    Text MaterialName;
    Text Description;
    RawImage MaterialThumbnail;
    RawImage GroupThumbnail;
    Toggle Visible;

    /// <summary>
    /// Assigned by Estimates when the row is built; tombstoneGroups are the scene group objects
    /// whose names match this item's detail groups.
    /// </summary>
    public EstimationItem estimationItem;
    public GameObject[] tombstoneGroups;
    public MaterialInfo materialInfo;
    public GameObject estimates;
    public EstimationImageService estimationImageService;

	// Use this for initialization
	void Awake ()
    {
        var t = transform;
        // Every named child must exist somewhere below the row, because GetComponent is called on
        // the search result with no null check.
        CaptionText = FindRecursive(t, "Caption").GetComponent<Text>();
        VolumeText = FindRecursive(t, "VolumeValue").GetComponent<Text>();
        SubtotalText = FindRecursive(t, "SubtotalValue").GetComponent<Text>();
        MaterialName = FindRecursive(t, "MaterialName").GetComponent<Text>();
        MaterialThumbnail = FindRecursive(t, "MaterialThumbnail").GetComponent<RawImage>();
        GroupThumbnail = FindRecursive(t, "GroupThumbnail").GetComponent<RawImage>();
        Description = FindRecursive(t, "Description").GetComponent<Text>();
        Visible = FindRecursive(t, "Visible").GetComponent<Toggle>();
        Visible.onValueChanged.AddListener(VisibleChanged);
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    /// <summary>
    /// Checks the direct children first through Transform.Find, then searches each child
    /// depth-first in index order, returning the first match or null.
    /// </summary>
    private Transform FindRecursive(Transform t, string name)
    {
        var result = t.Find(name);
        if (result != null)
        {
            return result;
        }

        var childCount = t.childCount;
        for (var i=0; i<childCount; ++i)
        {
            result = FindRecursive(t.GetChild(i), name);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the material and the volume format from the item's account type; for any other type
    /// the volume stays empty and the material stays null, so the name falls back to an empty id.
    /// </summary>
    public void UpdateUI(EstimationService service)
    {
        MaterialEntry material = null;
        CaptionText.text = estimationItem.Name;
        Description.text = estimationItem.Description;
        string volumeText = "";

        string materialId = "";
        switch(estimationItem.AccountType)
        {
            case EstimationAccountType.Item:
                {
                    materialId = estimationItem.GetSimpleItemMaterial();
                    material = service.GetMaterialEntryById(materialId);
                    // Item counts print with no decimals (3.0 gives "3 "), while volumes below
                    // print three decimals (0.1234 gives "0.123 ").
                    volumeText = string.Format("{0:F0} {1}", estimationItem.GetTotalVolume(), "(個)");
                }
                break;
            case EstimationAccountType.Volume:
                {
                    materialId = estimationItem.GetPrimaryMaterial();
                    material = service.GetMaterialEntryById(materialId);
                    volumeText = string.Format("{0:F3} {1}", estimationItem.GetTotalVolume(), "(切)");
                }
                break;
        }

        VolumeText.text = volumeText;

        if (estimates.GetComponent<Estimates>().priceVisible)
        {
            // The n0 format adds group separators and no decimals, so a subtotal of 123456 shows
            // as "￥123,456" under a comma-grouping culture.
            SubtotalText.text = string.Format("￥{0:n0}", estimationItem.Subtotal);
        }
        else
        {
            SubtotalText.text = "";
        }

        // A known entry looks up its thumbnail among stoneMaterials by the entry's Id; an unknown
        // id is shown raw and looked up among loadedMaterials, and a miss leaves the texture null.
        if (material != null)
        {
            MaterialName.text = material.Name;
            var stoneMaterial = materialInfo.stoneMaterials.Find(x => x.id == material.Id);
            MaterialThumbnail.texture = stoneMaterial?.texture;
        }
        else
        {
            MaterialName.text = materialId;
            var stoneMaterial = materialInfo.loadedMaterials.Find(x => x.id == materialId);
            MaterialThumbnail.texture = stoneMaterial?.texture;
         }

        // Ungrouped rows hide the group image and keep the material thumbnail at full size;
        // grouped rows shrink it to a third so the group image dominates.
        if (string.IsNullOrEmpty(estimationItem.Group))
        {
            GroupThumbnail.gameObject.SetActive(false);
            MaterialThumbnail.transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            MaterialThumbnail.transform.localScale = new Vector3(0.33f, 0.33f, 1);
            // Images are keyed by item name, and when none is found the previous group texture is
            // left in place.
            var texture = estimationImageService.GetImage(estimationItem.Name);
            if (texture!=null)
            {
                GroupThumbnail.texture = texture;
            }
        }
        SetVisibleWithoutEvent(estimationItem.Visible);
    }

    /// <summary>
    /// Writes the new state to the service, clears every tombstone highlight, and then lets
    /// Estimates reapply visibility to all rows and refresh the total.
    /// </summary>
    public void VisibleChanged(bool active)
    {
        this.estimates.GetComponent<Estimates>().estimationService.SetEnabled(estimationItem, active);

        estimates.GetComponent<Estimates>().UnselectTombstoneAll();
        estimates.GetComponent<Estimates>().UpdateTombstoneVisibility();

        var animator = GetComponent<Animator>();
        if (!active)
        {
            // Disabling and re-enabling the Button and firing the Normal trigger resets the row's
            // visual state; a hidden row drops UI focus and a shown row takes it.
            var b = GetComponent<Button>();
            b.enabled = false;
            b.enabled = true;

            animator.SetTrigger("Normal");
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
        else
        {
            var b = GetComponent<Button>();
            b.enabled = false;
            b.enabled = true;

            animator.SetTrigger("Normal");
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>
    /// Reads Visible back from the item instead of the toggle, and shows or hides every linked
    /// tombstone group to match.
    /// </summary>
    internal void UpdateVisibility(EstimationService service)
    {
        var enabled = estimationItem.Visible;
        SetVisibleWithoutEvent(enabled);
        foreach (var groupGameObject in tombstoneGroups)
        {
            groupGameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Setting isOn raises onValueChanged when the value changes, so the listener is detached
    /// around the assignment to keep VisibleChanged from running again.
    /// </summary>
    public void SetVisibleWithoutEvent(bool on)
    {
        Visible.onValueChanged.RemoveListener(VisibleChanged);
        Visible.isOn = on;
        Visible.onValueChanged.AddListener(VisibleChanged);
    }
}
