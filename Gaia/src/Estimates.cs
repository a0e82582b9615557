/*
 * Runs the estimate panel. It builds one list row per estimation item, turns press and release
 * gestures into tombstone part picks by raycast, and highlights picked parts by appending a
 * highlight material. It also ties the current selection to the matching list row and applies
 * stone material changes to the estimation, while keeping the total label current. SetUp must run
 * before any selection is cleared, because it fills the tombstones and row arrays. The selected
 * groups and parts are shared between picking and ApplyStoneMaterial, and the last material change
 * is kept until the selection is cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TouchScript.Gestures;
using GaiaLib;

public class Estimates : MonoBehaviour, IStoneMaterialHandler
{
    /// <summary>
    /// Records what the last ApplyStoneMaterial targeted: with isPrimary true these are the item's
    /// primary groups, otherwise the selected groups or the selected parts.
    /// </summary>
    public class MaterialUpdateDesc
    {
        public bool isPrimary = false;
        public List<GameObject> targetTombstones = new List<GameObject>();
    }

    public GameObject additionCamera;
    public GameObject estimateList;

    /// <summary>
    /// selectedTombstones holds group objects, while selectedTombstoneParts holds the child part
    /// objects that currently carry the highlight.
    /// </summary>
    public List<GameObject> selectedTombstones = new List<GameObject>();
    public List<GameObject> selectedTombstoneParts = new List<GameObject>();

    public PressGesture pressGesture;
    public ReleaseGesture releaseGesture;
    /// <summary>
    /// Press state that the release handler compares against to tell a tap from a drag.
    /// </summary>
    private GameObject startIsectGameObject;
    private Vector3 startPosition;

    private Material highlight;

    /// <summary>
    /// Every Tombstone-tagged object found at SetUp; each one is reset when the selection is
    /// cleared.
    /// </summary>
    GameObject[] tombstones;
    /// <summary>
    /// TombstoneGroup objects that no estimation item detail names.
    /// </summary>
    GameObject[] nonGroupedTombstones;
    GameObject[] estimateItems;

    MaterialInfo materialInfo;

    private MaterialUpdateDesc lastMaterialUpdateDesc = null;

    /// <summary>
    /// Persisted under the PriceVisible preference as 1 or 0, defaulting to shown.
    /// </summary>
    public bool priceVisible = true;
    public EstimationService estimationService;
    public EstimationImageService estimationImageService;

    // Use this for initialization
    void Awake()
    {
        highlight = Resources.Load("Materials/Highlight", typeof(Material)) as Material;

        priceVisible = (PlayerPrefs.GetInt("PriceVisible", 1) == 1);
    }

    private void OnEnable()
    {
        pressGesture.Pressed += manipulationPressedHandler;
        releaseGesture.Released += manipulationReleasedHandler;
    }

    private void OnDisable()
    {
        PlayerPrefs.SetInt("PriceVisible", priceVisible ? 1 : 0);

        pressGesture.Pressed -= manipulationPressedHandler;
        releaseGesture.Released -= manipulationReleasedHandler;
    }

    private void manipulationPressedHandler(object sender, System.EventArgs e)
    {
        // While the addition camera is active, gestures only sync the list row with the existing
        // selection.
        if (additionCamera.activeSelf)
        {
            SelectEstimateItem();
            return;
        }

        Vector3 pos = pressGesture.ScreenPosition;
        startIsectGameObject = IntersectTombstonePart(pos);
        startPosition = pos;
    }

    private void manipulationReleasedHandler(object sender, System.EventArgs e)
    {
        if (additionCamera.activeSelf)
        {
            SelectEstimateItem();
            return;
        }

        Vector3 pos = releaseGesture.ScreenPosition;
        GameObject target = IntersectTombstonePart(pos);

        // A press and release within 5 pixels count as a tap: press at (100,100) and release at
        // (103,104) is exactly 5 away and counts, while (104,104) is about 5.66 away and counts as
        // a drag.
        bool theSamePosition = ((pos - startPosition).magnitude <= 5.0f);
        if (!theSamePosition)
        {
            SelectEstimateItem();
            return;
        }

        // 墓石以外クリックで墓石非選択
        if (target == null)
        {
            var controller = Camera.main.GetComponent<CameraController>();
            // Only a release inside the camera controller's area clears the selection; the empty
            // selection then makes SelectEstimateItem return at once.
            if (controller.CheckArea(releaseGesture.NormalizedScreenPosition))
            {
                UnselectTombstoneAll();
            }
        }

        // Press and release must land on the same part, and the new pick replaces the selection
        // rather than extending it.
        if (target != null && target == startIsectGameObject)
        {
            UnselectTombstoneAll();
            SelectTombstoneWithMaterialGroup(target);
        }
        else
        {
            SelectEstimateItem();
        }
    }

    public void SetUp(
        EstimationService service,
        EstimationImageService estimationImageService,
        MaterialInfo materialInfo)
    {
        this.estimationService = service;
        this.estimationImageService = estimationImageService;
        tombstones = GameObject.FindGameObjectsWithTag("Tombstone");
        this.materialInfo = materialInfo;
        SetupEstimateList();
    }

    /// <summary>
    /// Consecutive items with the same group share one group container, because only the most
    /// recent container is compared; groups A, B, A give three containers.
    /// </summary>
    private void SetupEstimateList()
    {
        var list = GameObject.Find("EstimateContent");
        var estimation = this.estimationService.Estimation;
        var itemLen = estimation.Items.Count;
        estimateItems = new GameObject[itemLen];
        var allGroups = GameObject.FindGameObjectsWithTag("TombstoneGroup");
        // Group object names must be unique, because ToDictionary throws on a duplicate key.
        var tombstoneGroups = allGroups.ToDictionary(x => x.name, x => x);

        var prefab_estimate = Resources.Load("Prefab/EstimateItem", typeof(GameObject)) as GameObject;
        var prefab_group = Resources.Load("Prefab/EstimateGroup", typeof(GameObject)) as GameObject;

        GameObject currentGroupItem = null;
        GameObject item = null;
        for (int i = 0; i < estimation.Items.Count; i++)
        {
            string group = estimation.Items[i].Group;
            if (group == null || group.Length == 0)
            {
                item = GameObject.Instantiate(prefab_estimate, list.transform);
            }
            else if (IsSameGroup(currentGroupItem, group))
            {
                item = GameObject.Instantiate(prefab_estimate, currentGroupItem.transform.Find("Container"));
            }
            else
            {
                currentGroupItem = GameObject.Instantiate(prefab_group, list.transform);
                item = GameObject.Instantiate(prefab_estimate, currentGroupItem.transform.Find("Container"));
                currentGroupItem.GetComponent<EstimateGroup>().groupName = group;
            }

            var estimateItemUI = item.GetComponent<EstimateItem>();
            estimateItemUI.name = estimation.Items[i].Name;
            estimateItemUI.estimationItem = estimation.Items[i];
            estimateItemUI.materialInfo = materialInfo;
            estimateItemUI.estimates = this.gameObject;
            estimateItemUI.estimationImageService = estimationImageService;

            // Each detail's group name maps to its scene object, and names with no object are
            // dropped.
            estimateItemUI.tombstoneGroups =
                estimation.Items[i].Details.Select(
                    x =>
                    {
                        GameObject g = null;
                        tombstoneGroups.TryGetValue(x.Group, out g);
                        return g;
                    }).Where(x => x != null).ToArray();
            // Removing the used names leaves only unreferenced groups for nonGroupedTombstones,
            // and an item that names a group already removed by an earlier item does not get that
            // object.
            foreach(var detail in estimation.Items[i].Details)
            {
                tombstoneGroups.Remove(detail.Group);
            }

            // 工事明細行選択ボタンに登録
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                EstimateItemButtonClick(estimateItemUI);
            });

            estimateItemUI.UpdateUI(estimationService);
            estimateItems[i] = item;
        }

        nonGroupedTombstones = tombstoneGroups.Values.ToArray();

        UpdateTotal();
    }

    private void EstimateItemButtonClick(EstimateItem itemUi)
    {
        UnselectTombstoneAll();
        // Volume items highlight only their primary parts, while item-count items highlight every
        // part.
        var primaryOnly = (itemUi.estimationItem.AccountType == EstimationAccountType.Volume);

        foreach (var g in itemUi.tombstoneGroups)
        {
            SelectPart(g, primaryOnly);
        }
    }

    /// <summary>
    /// Raycasts the UI at the point and ignores VideoUI-tagged hits; RemoveAt with i-- keeps the
    /// index on the element that shifted down.
    /// </summary>
    private bool IsGUIHit(Vector3 pos)
    {
        var ped = new PointerEventData(EventSystem.current);
        ped.position = pos;
        List<RaycastResult> result = new List<RaycastResult>();
        EventSystem.current.RaycastAll(ped, result);

        for (int i = 0; i < result.Count; i++)
        {
            if (result[i].gameObject.tag == "VideoUI")
            {
                result.RemoveAt(i--);
            }
        }

        return result.Count > 0;
    }

    /// <summary>
    /// Returns a Tombstone-tagged hit within 1000 units, or null when UI covers the point or
    /// something else is hit first.
    /// </summary>
    private GameObject IntersectTombstonePart(Vector3 pos)
    {
        if (!IsGUIHit(pos))
        {
            RaycastHit rayCastHit;
            var ray = Camera.main.ScreenPointToRay(pos);

            if (Physics.Raycast(ray, out rayCastHit, 1000.0f))
            {
                var g = rayCastHit.collider.gameObject;
                if (g.tag != "Tombstone")
                {
                    return null;
                }
                return g;
            }
        }
        return null;
    }

    /// <summary>
    /// Highlights by adding the highlight as an extra material slot, which Unity draws over the
    /// last submesh; when primaryOnly is true every child needs a GaiaPartAttribute.
    /// </summary>
    private void SelectPart(GameObject target, bool primaryOnly)
    {
        selectedTombstones.Add(target);
        
        for (int j = 0; j < target.transform.childCount; j++)
        {
            GameObject t = target.transform.GetChild(j).gameObject;

            GaiaPartAttribute partAttribute = t.GetComponent<GaiaPartAttribute>();

            if (!primaryOnly || partAttribute.isPrimary)
            {
                MeshRenderer meshRenderer = t.GetComponent<MeshRenderer>();
                // A part with one submesh and material M becomes [M, highlight];
                // UnselectTombstoneAll trims it back to [M], and multi-submesh parts keep their
                // first two slots.
                if (t.GetComponent<MeshFilter>().sharedMesh.subMeshCount <= 1)
                {
                    meshRenderer.sharedMaterials = new Material[]
                    {
                    meshRenderer.sharedMaterial,
                    highlight
                    };
                }
                else
                {
                    meshRenderer.sharedMaterials = new Material[]
                    {
                    meshRenderer.sharedMaterials[0],
                    meshRenderer.sharedMaterials[1],
                    highlight
                    };
                }
                selectedTombstoneParts.Add(t);
            }

        }
    }

    /// <summary>
    /// Uses the same highlighting as SelectPart, but adds the group only when at least one part
    /// matched; a null matcher changes nothing.
    /// </summary>
    private void SelectMatchedParts(GameObject group, System.Func<GaiaPartAttribute,bool> matcher)
    {
        if (matcher == null)
        {
            return;
        }

        bool matched = false;
        for (int j = 0; j < group.transform.childCount; j++)
        {
            GameObject t = group.transform.GetChild(j).gameObject;

            GaiaPartAttribute partAttribute = t.GetComponent<GaiaPartAttribute>();

            if (matcher(partAttribute))
            {
                matched = true;
                MeshRenderer meshRenderer = t.GetComponent<MeshRenderer>();
                if (t.GetComponent<MeshFilter>().sharedMesh.subMeshCount <= 1)
                {
                    meshRenderer.sharedMaterials = new Material[]
                    {
                    meshRenderer.sharedMaterial,
                    highlight
                    };
                }
                else
                {
                    meshRenderer.sharedMaterials = new Material[]
                    {
                    meshRenderer.sharedMaterials[0],
                    meshRenderer.sharedMaterials[1],
                    highlight
                    };
                }
                selectedTombstoneParts.Add(t);
            }

        }
        if (matched)
        {
            selectedTombstones.Add(group);
        }
    }


    /// <summary>
    /// Trims every tombstone part back to its first one or two materials, which removes any
    /// highlight, and forgets the last material change so a later ApplyStoneMaterial with no
    /// selection does nothing.
    /// </summary>
    public void UnselectTombstoneAll()
    {
        selectedTombstones.Clear();
        selectedTombstoneParts.Clear();

        for (int i = 0; i < tombstones.Length; i++)
        {
            GameObject tombstone = tombstones[i];

            MeshRenderer meshRenderer = tombstone.GetComponent<MeshRenderer>();
            if (tombstone.GetComponent<MeshFilter>().sharedMesh.subMeshCount <= 1)
            {
                meshRenderer.sharedMaterials = new Material[]
                {
                    meshRenderer.sharedMaterial
                };
            }
            else
            {
                meshRenderer.sharedMaterials = new Material[]
                {
                    meshRenderer.sharedMaterials[0],
                    meshRenderer.sharedMaterials[1]
                };
            }
        }

        lastMaterialUpdateDesc = null;
    }

    /// <summary>
    /// Focuses the list row of the item that owns the most recently selected group, without
    /// changing which tombstones are highlighted.
    /// </summary>
    private void SelectEstimateItem()
    {
        if (selectedTombstones.Count == 0)
        {
            return;
        }

        var groupName = selectedTombstones.Last().name;
        var item = estimationService.FindItemByGroup(groupName);
        if (item != null)
        {
            for (int n = 0; n < estimateItems.Length; n++)
            {
                if (estimateItems[n].GetComponent<EstimateItem>().estimationItem == item)
                {
                    estimateItems[n].GetComponent<Button>().Select();
                }
            }
        }
    }

    private void SelectTombstoneWithMaterialGroup(GameObject targetPart)
    {
        // The clicked part's parent is its group, so the parent's name is the group looked up in
        // the estimation.
        var groupName = targetPart.transform.parent.gameObject.name;
        var material = targetPart.GetComponent<GaiaPartAttribute>().originalMaterialId;

        var item = estimationService.FindItemByGroup(groupName);
        if (item != null)
        {
            var detail = item.Details.First(x=>x.Group == groupName);

            // マテリアル指定の場合は、工事明細が持つ全墓石グループから指定マテリアル部分を選択
            if (!string.IsNullOrEmpty(material))
            {
                // Every group linked to the item is scanned, so clicking one part highlights all
                // parts of that material across the item.
                for (int x = 0; x < estimateItems.Length; x++)
                {
                    var ui = estimateItems[x].GetComponent<EstimateItem>();
                    if (ui.estimationItem == item)
                    {
                        for (int n = 0; n < ui.tombstoneGroups.Length; n++)
                        {
                            SelectMatchedParts(ui.tombstoneGroups[n],
                                attr => attr.originalMaterialId == material);
                        }
                    }
                }
            }
            else
            {
                // A part with no material id selects its whole parent group.
                SelectPart(targetPart.transform.parent.gameObject, false);
            }

            for (int n = 0; n < estimateItems.Length; n++)
            {
                var ui = estimateItems[n].GetComponent<EstimateItem>();
                if (ui.estimationItem == item)
                {
                    ui.GetComponent<Button>().Select();
                }
            }
        }
        else
        {
            // 工事明細外の墓石グループの場合
            if (nonGroupedTombstones != null)
            {
                // Outside the estimate, parts are matched by material id when the clicked part has
                // one, and by material name otherwise.
                if (!string.IsNullOrEmpty(material))
                {
                    foreach (var g in nonGroupedTombstones)
                    {
                        SelectMatchedParts(g,
                            attr => attr.originalMaterialId == material);
                    }
                }
                else
                {
                    var materialName = targetPart.GetComponent<GaiaPartAttribute>().originalMaterialName;
                    foreach (var g in nonGroupedTombstones)
                    {
                        SelectMatchedParts(g,
                            attr => attr.originalMaterialName == materialName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing before SetUp and finds its labels by the fixed MainPanel/TotalPanel path.
    /// </summary>
    void UpdateTotal()
    {
        if (estimationService == null)
        {
            return;
        }

        GameObject total = transform.Find("MainPanel").Find("TotalPanel").Find("TotalValue").gameObject;
        GameObject header = transform.Find("MainPanel").Find("TotalPanel").Find("TotalLabel").gameObject;

        Text totalText = total.GetComponent<Text>();
        Text headerText = header.GetComponent<Text>();

        if (priceVisible)
        {
            headerText.text = "見積合計";
            // A total of 1234567 shows as "￥1,234,567-" under a comma-grouping culture.
            totalText.text = string.Format("￥{0:n0}-", estimationService.GetTotal());
        }
        else
        {
            headerText.text = "- - - -";
            totalText.text = "- - - -";
        }
    }

    /// <summary>
    /// Starts a new record when something is selected, reuses the previous record's targets as the
    /// selection when nothing is, and otherwise returns.
    /// </summary>
    public void ApplyStoneMaterial(StoneMaterial material)
    {
        if (estimationService == null) return;

        if (selectedTombstones.Count > 0)
        {
            lastMaterialUpdateDesc = new MaterialUpdateDesc();
        }
        else if (lastMaterialUpdateDesc != null)
        {
            selectedTombstones = lastMaterialUpdateDesc.targetTombstones;
        }
        else
        {
            return;
        }

        var groupName = selectedTombstones.Last().name;
        var item = estimationService.FindItemByGroup(groupName);
        // A group outside the estimate leaves the service untouched and records the selected
        // groups as non-primary targets.
        if (item == null)
        {
            lastMaterialUpdateDesc.targetTombstones.Clear();
            lastMaterialUpdateDesc.targetTombstones.AddRange(selectedTombstones);
            lastMaterialUpdateDesc.isPrimary = false;
            return;
        }

        lastMaterialUpdateDesc.targetTombstones.Clear();

        // A selection of groups without a primary part has no parts, and is taken as non-primary.
        var partAttr = selectedTombstoneParts.LastOrDefault()?.GetComponent<GaiaPartAttribute>();
        // When the last selected part is primary, the item's primary material is replaced in the
        // service, every row and the total are refreshed, and the item's primary groups are
        // recorded.
        if (partAttr != null && partAttr.isPrimary)
        {
            var primaryMaterialName = item.GetPrimaryMaterial();

            var targets = item.Details.Where(x => x.IsPrimary).ToDictionary(x => x.Group, x => x);

            estimationService.ReplaceMaterial(item, primaryMaterialName, material.id);

            foreach (var t in estimateItems)
            {
                t.GetComponent<EstimateItem>().UpdateUI(estimationService);
            }

            UpdateTotal();

            // 自分の墓石を特定する
            EstimateItem ui = null;
            // If several rows show the same item, the last one wins.
            for (int n = 0; n < estimateItems.Length; n++)
            {
                if (estimateItems[n].GetComponent<EstimateItem>().estimationItem == item)
                {
                    ui = estimateItems[n].GetComponent<EstimateItem>();
                }
            }
            if (ui != null)
            {
                var candidates = ui.tombstoneGroups.Where(x => targets.ContainsKey(x.name));

                lastMaterialUpdateDesc.targetTombstones.AddRange(candidates);
                lastMaterialUpdateDesc.isPrimary = true;
            }
        }
        else
        {
            // In this case the recorded targets are the selected parts rather than groups.
            lastMaterialUpdateDesc.targetTombstones.Clear();
            lastMaterialUpdateDesc.targetTombstones.AddRange(selectedTombstoneParts);
            lastMaterialUpdateDesc.isPrimary = false;
        }
    }

    void OnRectTransformDimensionsChange()
    {
        var rt = GetComponent<RectTransform>();
        var listRt = estimateList.GetComponent<RectTransform>();

        // Keeps the list width and makes it 90 units shorter than the panel, so an 800-high panel
        // gives a 710-high list.
        listRt.sizeDelta = new Vector2(listRt.rect.width, rt.rect.height - 90);
    }

    /// <summary>
    /// Refreshes rows only; the total label is left as it was.
    /// </summary>
    public void MaterialUpdated()
    {
        if (estimationService == null)
        {
            return;
        }

        foreach (var i in estimateItems)
        {
            var itemUi = i.GetComponent<EstimateItem>();
            itemUi.UpdateUI(estimationService);
        }
    }

    public void UpdateTombstoneVisibility()
    {
        if (estimationService == null)
        {
            return;
        }

        // Rows first push their visibility to the scene, then the estimation recomputes its total,
        // and only then is the label rewritten.
        foreach (var i in estimateItems)
        {
            var itemUi = i.GetComponent<EstimateItem>();
            itemUi.UpdateVisibility(estimationService);
        }
        estimationService.Estimation.UpdateTotal();
        UpdateTotal();
    }

    public void UpdatePriceVisibility()
    {
        // Flips the flag and redraws rows and total; the preference is only written in OnDisable.
        priceVisible = !priceVisible;
        foreach (var i in estimateItems)
        {
            var itemUi = i.GetComponent<EstimateItem>();
            itemUi.UpdateUI(estimationService);
        }

        UpdateTotal();
    }

    public MaterialUpdateDesc GetLastMaterialUpdateDesc()
    {
        return lastMaterialUpdateDesc;
    }

    /// <summary>
    /// Compares against the current group container's name and is false when there is none yet.
    /// </summary>
    private bool IsSameGroup(GameObject gameObject, string groupName)
    {
        if(gameObject == null)
        {
            return false;
        }
        return (gameObject.GetComponent<EstimateGroup>().groupName == groupName);
    }
}
