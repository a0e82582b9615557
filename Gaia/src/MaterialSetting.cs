/*
 * Builds the material picker: one thumbnail button per stone entry of the MaterialInfo on
 * tombstone. Each button is labelled from the estimates' material table when an entry matches its
 * id, and tinted when that entry is marked IsAppend. A click finds the clicked button's index and
 * applies the stone material at that index to Estimates. If the estimate reports an update
 * description, the material is then applied to the tombstones it targets. Setup runs from Awake
 * and can be called again to rebuild the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using GaiaLib;

public class MaterialSetting : MonoBehaviour
{
    public GameObject tombstone;
    public GameObject estimates;

    GameObject[] thumbnailGameObjects;

    public Material dummy_cutout;


    public void Setup()
    {
        // load from MaterialInfo
        var materials = tombstone.GetComponent<MaterialInfo>().stoneMaterials;
        
        // Prepare for setup
        var containerGO = transform.Find("Scroll View").Find("Viewport").Find("Container").gameObject;
        var thumbnailGO = Resources.Load("Prefab/ThumbnailButton", typeof(GameObject)) as GameObject;
        // Old thumbnails are detached and then destroyed, so the container is empty before new
        // buttons are added.
        containerGO.transform.DetachChildren();

        if (thumbnailGameObjects != null)
        {
            foreach (GameObject gameObject in thumbnailGameObjects)
            {
                Destroy(gameObject);
            }
        }
        thumbnailGameObjects = new GameObject[materials.Count];

        // Create thumbnails for stone materials
        MaterialTable materialTable = estimates?.GetComponent<Estimates>()?.estimationService?.MaterialTable;
        // The null-conditional chain leaves materialTable null when estimates or any link is
        // missing. Labels then fall back to the stone entries' own names.
        for (int i = 0; i < materials.Count; i++)
        {
            GameObject go = Instantiate(thumbnailGO, containerGO.transform);
            // thumbnailGameObjects[i] ties each button to index i, which buttonClick passes to
            // GetStoneMaterialByIndex. The prefab's child 0 shows the texture and child 2 the
            // name.
            thumbnailGameObjects[i] = go;

            // Add texture
            go.transform.GetChild(0).gameObject.GetComponent<RawImage>().texture = materials[i].texture;

            // Add texts
            Text nameText = go.transform.GetChild(2).gameObject.GetComponent<Text>();
            var materialName = materials[i].name;
            bool isAppend = false;
            if (materialTable != null)
            {
                var materialId = materials[i].id;
                var primaryMaterial = materialTable.Entries.FirstOrDefault(x => x.Id == materialId);
                if(primaryMaterial != null)
                {
                    materialName = primaryMaterial.Name;
                    isAppend = primaryMaterial.IsAppend;
                }

            }
            nameText.text = materialName;

            Button thumbnailButton = go.GetComponent<Button>();
            thumbnailButton.onClick.AddListener(()=> buttonClick(go));
            if (isAppend)
            {
                ColorBlock colorBlock = thumbnailButton.colors;
                colorBlock.normalColor = new Color(0.5f, 0.6f, 0.7f, 1);
                thumbnailButton.colors = colorBlock;
            }
        }

    }




    void Awake()
    {
        Setup();
    }

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void buttonClick(GameObject gameObject)
    {
        // The index is found by comparing GameObject references, so the order of
        // thumbnailGameObjects must match the stone list.
        for (int i = 0; i < thumbnailGameObjects.Length; i++)
        {
            if (thumbnailGameObjects[i] == gameObject)
            {
                var ts = tombstone.GetComponent<Tombstone>();
                var es = estimates.GetComponent<Estimates>();
                var stoneMaterial = ts.GetStoneMaterialByIndex(i);
                es.ApplyStoneMaterial(stoneMaterial);
        
                var desc = es.GetLastMaterialUpdateDesc();
                if(desc != null)
                {
                    ts.ApplyStoneMaterial(desc.targetTombstones, stoneMaterial, desc.isPrimary);
                }
            }
        }
    }
}
