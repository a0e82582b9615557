/*
 * Loads a thumbnail texture for each estimation item that has a group and a thumbnail, and serves
 * it by item name; GetImage returns null when none was loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using GaiaLib;

public class EstimationImageService : MonoBehaviour
{
    public Estimation estimation;
    public Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();

    public EstimationImageService(IPackage package, Estimation estimation)
    {
        this.estimation = estimation;
        for (int i = 0; i < estimation.Items.Count; ++i)
        {
            var item = estimation.Items[i];
            if (item.Group != "" && item.Thumbnail != "")
            {
                var buffer = package.LoadItemThumbnail(item.Thumbnail, i);
                if (buffer != null)
                {
                    // LoadImage resizes the 4x4 placeholder to the image, and item names must be
                    // unique because Add throws on a duplicate key.
                    var tex = new Texture2D(4, 4);
                    tex.LoadImage(buffer, true);
                    images.Add(item.Name, tex);
                }
            }
        }
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public Texture2D GetImage(string itemName)
    {
        Texture2D tex;
        if (images.TryGetValue(itemName, out tex))
        {
            return tex;
        }
        else
        {
            return null;
        }
    }
}
