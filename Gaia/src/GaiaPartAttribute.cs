/*
 * Per-part material identity, a primary flag, and a no-cut-box flag.
 */
using UnityEngine;

public class GaiaPartAttribute : MonoBehaviour
{
    public string originalMaterialName;
    public string materialId;
    public string originalMaterialId;
    public bool isPrimary;
    public bool noCutBox;
}
