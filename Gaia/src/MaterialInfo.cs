/*
 * Loads stone and accessory materials in one coroutine started by Setup. It fetches a CSV catalog,
 * or reads the copy cached by the last good download, and parses it into parallel name,
 * texture-URL, metallic and smoothness lists. It first registers an entry in stoneMaterials for
 * each requested stone name the catalog knows. It then walks usedMaterials together with those
 * names and gets each texture from a local '@' file, the PNG cache or a download. For each one it
 * builds a Material and passes the result to the callback, and a final callback(null) marks the
 * end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

public class MaterialInfo : MonoBehaviour
{
    /// <summary>
    /// Entries for requested stone names found in the catalog, in request order. Each is created
    /// with unitPrice 100 in the first pass and given its texture and material in the second.
    /// </summary>
    public List<StoneMaterial> stoneMaterials = new List<StoneMaterial>();
    /// <summary>
    /// Non-stone materials: local '@' files and extra catalog names from usedMaterials.
    /// </summary>
    public List<StoneMaterial> loadedMaterials = new List<StoneMaterial>();

    const string CatalogURL = "http://gaia.example/texture/material_catalog.csv";

    Texture2D notReady;


    /// <summary>
    /// The billboard, decal and decal-repeat lists only change the shader for names starting with
    /// '@'. Catalog names always get Standard.
    /// </summary>
    IEnumerator DownloadMaterials(string[] materialNames, string[] usedMaterials, string[] billboardMaterials, string[] decalMaterials, string[] decalRepeatMaterials, Action<StoneMaterial> callback)
    {
        if(notReady == null)
        {
            notReady = new Texture2D(4, 4);
        }

        // The materials folder holds the cached catalog and one PNG per catalog name. The
        // resources folder is only read, as the source of '@' files.
        string texturePath = System.IO.Path.Combine(Application.temporaryCachePath, "materials");
        if (!Directory.Exists(texturePath))
        {
            Directory.CreateDirectory(texturePath);
        }
        string resourcePath = System.IO.Path.Combine(Application.temporaryCachePath, "resources");
        if (!Directory.Exists(resourcePath))
        {
            Directory.CreateDirectory(resourcePath);
        }

        WWW www = new WWW(CatalogURL);
        while (!www.isDone)
        {
            yield return null;
        }

        string localPath = System.IO.Path.Combine(texturePath, "catalog.csv");
        // An empty or failed response is treated as offline, so the catalog cached by the last
        // successful run is read instead.
        if (www.text == "" || !string.IsNullOrEmpty(www.error))
        {
            www.Dispose();
            www = new WWW("file://" + localPath);
            while (!www.isDone)
            {
                yield return null;
            }
        }
        else
        {
            // The cache is overwritten only when the download succeeded with text, so an outage
            // or an error page never erases the last good catalog.
            File.WriteAllBytes(localPath, www.bytes);
            Debug.Log("Update Catalog File (cache)");
        }

        // CSVファイルからキャタログ一覧が取得できる
        StringReader sr = new StringReader(www.text);
        // These four lists stay index-aligned: index i of each describes the i-th accepted row.
        List<string> catalogNames = new List<string>();
        List<string> catalogTexNames = new List<string>();
        List<float> metallics = new List<float>();
        List<float> smoothnesses = new List<float>();
        string line;
        // Rows are split on plain commas with no quote handling. Example: the row A,url,x,0.2,0.5
        // adds name A, texture URL url, metallic 0.2 and smoothness 0.5; the third column is never
        // read.
        while ((line = sr.ReadLine()) != null)
        {
            // A row with fewer than two columns names no texture and is skipped. Columns 3 and 4
            // are metallic and smoothness.
            var sp = line.Split(',');
            if (sp.Length < 2)
            {
                continue;
            }
            catalogNames.Add(sp[0]);
            catalogTexNames.Add(sp[1]);

            // A malformed or missing number falls back to 0 for both values, which keeps the four
            // lists index-aligned with catalogNames.
            try
            {
                var metallic = float.Parse(sp[3]);
                var smoothness = float.Parse(sp[4]);
                metallics.Add(metallic);
                smoothnesses.Add(smoothness);
            } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                // ignored
                metallics.Add(0f);
                smoothnesses.Add(0f);
            }
        }

        stoneMaterials.Capacity = materialNames.Length;
        foreach (var mn in materialNames)
        {
            // IndexOf takes the first matching row, so a duplicated catalog name uses its first
            // row. Names absent from the catalog get no entry and no callback.
            var idx = catalogNames.IndexOf(mn);
            if (idx != -1)
            {
                var tmp = new StoneMaterial();
                tmp.id = catalogNames[idx];
                tmp.name = catalogNames[idx];
                // At this point www is the catalog request, so srcUrl is its URL. The texture set
                // below is replaced in the second pass before the callback sees the entry.
                tmp.srcUrl = www.url;
                tmp.metallic = metallics[idx];
                tmp.smoothness = smoothnesses[idx];
                tmp.unitPrice = 100;

                tmp.texture = www.texture;

                    stoneMaterials.Add(tmp);
            }
        }
        // Narrowing materialNames to the ids actually registered means the stone branch below only
        // sees names that have an entry, so its Find has a result.
        materialNames = stoneMaterials.Select(x => x.id).ToArray();

        // 基本外構(AdditionalExtnalFactor/BasicVENEERList.csv)に定義されたテクスチャを追加で読み込む
        var allMaterials = usedMaterials.Concat(materialNames).Distinct().ToArray();

        // Used names come first and Distinct drops repeats, so a name in both lists is loaded once
        // and takes the stone branch. Example: used [@a.png, B] and stone [A, B] give [@a.png, B,
        // A].
        foreach (var materialName in allMaterials)
        {
            var embed = false;
            Texture2D tex = null;
            String catalogName;
            float metallic;
            float smoothness;

            // Local '@' names skip the catalog: metallic and smoothness are fixed at 0.5, and
            // embed enables the special shaders below. Any read or decode error leaves tex null.
            if (materialName.StartsWith("@"))
            {
                // ローカルのファイルは名前の先頭に@が付く
                var filename = materialName.Substring(1);

                try
                {
                    var resourceFile = System.IO.Path.Combine(resourcePath, filename);
                    // Rejects names such as @../x.png whose full path leaves the resources folder,
                    // which also leaves tex null.
                    if (IsInsideFolder(resourcePath, resourceFile))
                    {
                        var bin = File.ReadAllBytes(resourceFile);
                        var texture = new Texture2D(2, 2);
                        if (ImageConversion.LoadImage(texture, bin))
                        {
                            tex = texture;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignore
                    tex = null;
                }

                catalogName = materialName;
                metallic = 0.5f;
                smoothness = 0.5f;
                embed = true;
            }
            else
            {
                var idx = catalogNames.IndexOf(materialName);
                if (idx == -1)
                {
                    continue;
                }
                catalogName = catalogNames[idx];
                metallic = metallics[idx];
                smoothness = smoothnesses[idx];

                // キャッシュディレクトリにないかチェック
                localPath = System.IO.Path.Combine(texturePath, catalogNames[idx] + ".png");
                // cacheable is false when the catalog name resolves outside the materials folder.
                // Such a texture is still downloaded, but it is never read from or written to
                // disk.
                bool cacheable = IsInsideFolder(texturePath, localPath);
                if (cacheable && File.Exists(localPath))
                {
                    try
                    {
                        var bin = File.ReadAllBytes(localPath);
                        if (bin != null)
                        {
                            var texture = new Texture2D(2, 2);
                            if (ImageConversion.LoadImage(texture, bin))
                            {
                                tex = texture;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                        tex = null;
                    }
                }

                if (tex == null)
                {
                    // ダウンロード
                    www.Dispose();
                    www = new WWW(catalogTexNames[idx]);
                    while (!www.isDone)
                    {
                        yield return null;
                    }
                    
                    // ローカルにキャッシュ
                    if (cacheable)
                    {
                        File.WriteAllBytes(localPath, www.bytes);
                    }

                    Debug.Log("Downloaded File :" + www.url);
                }
            }


            // 使い分けが必要
            if (materialNames.Contains(materialName))
            {
                // 石材（壁石）は select_albedo_standard になります。
                var material = new Material(Shader.Find("Standard"));
                // Stone branch. If tex is still null, the texture comes from the most recent
                // response, which for a freshly downloaded name is that download.
                if (tex == null && www != null)
                {
                    tex = www.texture;
                }

                // Find returns the first entry with this id, created in the first pass. That same
                // object, now with its texture and material, is what the callback receives.
                var foundTmp = stoneMaterials.Find(x => x.id == materialName);
                foundTmp.texture = tex;
                foundTmp.material = material;
                foundTmp.material.SetTexture(Shader.PropertyToID("_MainTex"), foundTmp.texture);
                foundTmp.material.SetFloat(Shader.PropertyToID("_Metallic"), foundTmp.metallic);
                foundTmp.material.SetFloat(Shader.PropertyToID("_Glossiness"), foundTmp.smoothness);

                callback(foundTmp);
            } else
            {
                // A local '@' file that fails to load gets no texture.
                if (tex == null && www != null && !embed)
                {
                    tex = www.texture;
                }

                // 石積みをのぞく外構部（外柵，アーチポール，玉垣）は select_albedo_decal になります。
                Material material;
                // The lists are checked in order billboard, decal, decal-repeat, so a name in
                // several lists gets the first match.
                if ( embed && billboardMaterials.Contains(materialName))
                {
                    material = new Material(Shader.Find("Unlit/Transparent"));
                } else
                if (embed && decalMaterials.Contains(materialName))
                {
                    material = new Material(Shader.Find("Custom/DecalShader"));
                }
                else if (embed && decalRepeatMaterials.Contains(materialName))
                {
                    material = new Material(Shader.Find("Custom/DecalRepeatShader"));
                }
                else {
                    material = new Material(Shader.Find("Standard"));
                }

                var tmp = new StoneMaterial();
                tmp.id = catalogName;
                tmp.name = catalogName;
                tmp.srcUrl = www.url;
                tmp.metallic = metallic;
                tmp.smoothness = smoothness;
                tmp.unitPrice = 0;

                tmp.texture = tex;

                tmp.material = material;
                tmp.material.SetTexture(Shader.PropertyToID("_MainTex"), tmp.texture);
                tmp.material.SetFloat(Shader.PropertyToID("_Metallic"), tmp.metallic);
                tmp.material.SetFloat(Shader.PropertyToID("_Glossiness"), tmp.smoothness);

                loadedMaterials.Add(tmp);
                callback(tmp);
            }
            tex = null;
        }


        // Sent once after all materials, even when none loaded, so callers must treat null as the
        // end signal.
        callback(null);

        yield break;
    }


    /// <summary>
    /// Both paths are made absolute and the root gets exactly one trailing separator, so a sibling
    /// folder like materials2 does not count as inside materials. Example: base /c/materials and
    /// path /c/materials/../x.png resolve to /c/x.png, which lacks the prefix /c/materials/, so the
    /// result is false. The comparison is ordinal.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        var root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns at once, and results arrive through the callback over later frames. StartCoroutine
    /// needs this component's GameObject to be active.
    /// </summary>
    public void Setup(string[] materialNames, string[] usedMaterials, string[] billboardMaterials, string[] decalMaterials, string[] decalRepeatMaterials, Action<StoneMaterial> callback)
    {
        StartCoroutine(DownloadMaterials(materialNames, usedMaterials, billboardMaterials, decalMaterials, decalRepeatMaterials, callback));
    }

}
