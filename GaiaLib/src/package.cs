/*
 * Declares the contract that a scene package source fulfils: manifest metadata, plus loaders for
 * scene, meshes, materials, estimation, thumbnails and named resources. It also declares two enums
 * used by package data.
 */
using System.Collections.Generic;
using GaiaLib.Serialization;

namespace GaiaLib
{
    /// <summary>
    /// Each option is a distinct bit so options can combine, for example Billboard | NoCutBox is 9.
    /// </summary>
    [System.Flags]
    public enum PartOption
    {
        None = 0,

        Billboard = 1 << 0,
        Decal = 1 << 1,
        DecalRepeat = 1 << 2,
        NoCutBox = 1 << 3
    }

    public enum EstimationAccountType
    {
        Volume,
        Item
    }

    /// <summary>
    /// シーンを提供するインターフェース
    /// </summary>
    public interface IPackage
    {
        string Version { get; }
        string Id { get; }
        string Title { get; }
        string OutputDateTime { get; }
        string Comment { get; }
        List<CutBox> CutBoxes { get; }

        SceneData LoadScene();
        PartMeshData LoadPartMesh(Part part);
        MaterialTable LoadMaterialTable();
        Estimation LoadEstimation();
        byte[] LoadResource(string name);
        byte[] LoadThumbnail();

        byte[] LoadItemThumbnail(string name, int idx);
    }
}
