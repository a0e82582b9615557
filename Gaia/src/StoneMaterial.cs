/*
 * One stone material's id, name, source, texture, render material, unit price and surface values.
 */
using GaiaLib;
using UnityEngine;

public class StoneMaterial
{
    public string id;
    public string name;
    public string srcUrl;
    public Texture2D texture;
    public Material material;
    public decimal unitPrice;
    public float metallic;
    public float smoothness;
}
