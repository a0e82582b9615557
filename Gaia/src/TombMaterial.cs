/*
 * Material copy that also carries a string id, empty by default.
 */
using UnityEngine;


public class TombMaterial : Material
{
    public string GaiaMaterialId = string.Empty;

    public TombMaterial(Material source) : base(source)
    {
    }
}
