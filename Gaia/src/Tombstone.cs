/*
 * Builds a tombstone model in the scene from a packed .mgs file, and lets the user change stone
 * materials and switch a cut-box section view on and off. Awake picks the target file, falling
 * back to the first .mgs in the tombstones directory. It then calls LoadScene to create the group
 * and part objects, material lists, estimation UI and cached resources, and SetupMaterial to pass
 * the material ids to MaterialInfo with MaterialUpdated as the callback. Next it recentres the
 * model, slices eligible parts against the first cut-box description, and keeps original and cut
 * meshes in two dictionaries keyed by part object. EnableCutBox swaps between those meshes, and
 * the material methods add cutboxMaterial as a second slot whenever a mesh has more than one
 * sub-mesh.
 */
using GaiaLib;
using GaiaLib.Serialization;
using MeshCut;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Tombstone : MonoBehaviour
{
	/// <summary>
	/// Replaced in Awake by the material built from the cut box colour; it is the second material
	/// slot for the sliced faces of cut meshes.
	/// </summary>
	public Material cutboxMaterial;
	public Material baseMaterial;
	public GameObject materialSetting;
	public GameObject estimates;
	public GameObject tombstoneName;
	public new Bounds bounds;
	public MaterialTable materialTable;
	/// <summary>
	/// Mesh of every MeshFilter as loaded, including the temporary cut box, so EnableCutBox(false)
	/// can restore it.
	/// </summary>
	private Dictionary<GameObject, Mesh> originalMeshes = new Dictionary<GameObject, Mesh>();
	/// <summary>
	/// Sliced mesh per part, or null when slicing failed; EnableCutBox skips null entries, so those
	/// parts keep their original mesh.
	/// </summary>
	private Dictionary<GameObject, Mesh> cutMeshes = new Dictionary<GameObject, Mesh>();
	/// <summary>
	/// Filled by LoadScene; an empty list when the pack has no cut boxes.
	/// </summary>
	private List<CutBoxDesc> cutboxes;

	public bool IsCutBoxEnabled { get; private set; } = true;

	public bool HasCutBox => cutMeshes.Count > 0;

	/// <summary>
	/// Keyed by the scene material name, so Dictionary.Add throws if two scene materials share a
	/// name; GaiaMaterialId holds the catalog id that parts and the material table use.
	/// </summary>
	public Dictionary<string, TombMaterial> gaiaOriginalMaterials = new Dictionary<string, TombMaterial>();

	/// <summary>
	/// Material ids per part option; an id repeats when several flagged parts share a material.
	/// </summary>
	private List<string> billboardMaterials = new List<string>();
	private List<string> decalMaterials = new List<string>();
	private List<string> decalRepeatMaterials = new List<string>();

	void Awake()
	{
		string targetTombstone = GlobalData.Instance.targetFilename;
		if (!File.Exists(targetTombstone))
		{
			targetTombstone = Directory.EnumerateFiles(GlobalData.TombstonesDirectory, "*.mgs", SearchOption.TopDirectoryOnly).FirstOrDefault();
		}
		// LoadScene must run first, because it fills materialTable and the billboard and decal
		// lists that SetupMaterial reads.
		LoadScene(targetTombstone);
		SetupMaterial(materialTable);

		// 回転によるズレを矯正する
		bounds = GetBounds();
		// Centres the combined bounds on x and z and keeps the height, e.g. a centre of (2, 1, -3)
		// puts the root at (-2, 0, 3); renderer bounds are in world space, so they are read again
		// after the move.
		transform.position = new Vector3(-bounds.center.x, 0, -bounds.center.z);

		// カットボックスの矯正後に更新
		bounds = GetBounds();

		cutMeshes.Clear();
		if (cutboxes?.Count > 0)
		{
			List<GameObject> cutBoxList = new List<GameObject>();
			foreach (var box in cutboxes)
			{
				var newCutBox = GameObject.CreatePrimitive(PrimitiveType.Cube);
				var mesh = MonoBehaviour.Instantiate(newCutBox.GetComponent<MeshFilter>().sharedMesh);
				var vertices = mesh.vertices;
				// The cube primitive has 24 vertices (four per face) at ±0.5, so the sign of each
				// coordinate chooses the box's min or max on that axis.
				for (int i = 0; i < 24; i++)
				{
					vertices[i].x = vertices[i].x > 0 ? box.bounds.max.x : box.bounds.min.x;
					vertices[i].y = vertices[i].y > 0 ? box.bounds.max.y : box.bounds.min.y;
					// z takes the opposite extent from x and y, and after the box matrix is
					// applied z is negated, so the box is mirrored along z.
					vertices[i].z = vertices[i].z > 0 ? box.bounds.min.z : box.bounds.max.z;
					vertices[i] = box.transform.MultiplyPoint(vertices[i]);
					vertices[i].z = -vertices[i].z;
				}
				mesh.vertices = vertices;
				mesh.RecalculateBounds();
				mesh.RecalculateNormals();
				newCutBox.GetComponent<MeshFilter>().sharedMesh = mesh;
				var material = new Material(Shader.Find("Standard"));
				material.color = box.color;
				newCutBox.GetComponent<MeshRenderer>().sharedMaterial = material;

				cutboxMaterial = material;

				newCutBox.transform.SetParent(transform);
				// Local placement is reset to identity, because the vertices already carry the box
				// transform.
				Matrix4x4.identity.Decompose(out var pos, out var rot, out var scale);
				newCutBox.transform.localPosition = pos;
				newCutBox.transform.localRotation = rot;
				newCutBox.transform.localScale = scale;

				cutBoxList.Add(newCutBox);
				break;
			}


			foreach (MeshFilter cut in GetComponentsInChildren<MeshFilter>(true))
			{
				var cutBox = cutBoxList[0];
				// Every filter's mesh is recorded, including the cut box's own, before deciding
				// whether to slice it.
				originalMeshes.Add(cut.gameObject, cut.sharedMesh);
				// カットボックスは除外
				if (cut != cutBox.GetComponent<MeshFilter>())
				{
					GaiaPartAttribute gaia = cut.gameObject.GetComponent<GaiaPartAttribute>();
					// Parts without GaiaPartAttribute or flagged noCutBox are never sliced, so
					// they have no cutMeshes entry.
					if (gaia != null && !gaia.noCutBox)
					{
						var boundBox = cutBox.GetComponent<MeshRenderer>().bounds;
						var boundCut = cut.GetComponent<MeshRenderer>().bounds;

						bool intersects = false;
						try
						{
							if (boundBox.Intersects(boundCut))
							{
								intersects = true;
							}
							else if (boundBox.Contains(boundBox.min) && boundBox.Contains(boundCut.max))
							{
								intersects = true;
							}
						}
						catch (System.Exception e) { intersects = false; }

						{
							Debug.Log("Proccess Cutbox " + cut.name);
							try
							{
								var cutboxManager = new MeshCutManager();
								// The slice uses the first cut-box description's local bounds and
								// matrix, with this object's transform as the reference.
								cutboxManager.SetUp(cut.gameObject.transform, cutboxes[0].bounds, cutboxes[0].transform, transform);
								var result = cutboxManager.Slice(cut.sharedMesh);
								if (result.mesh != null)
								{
									// カット用マテリアルを削除
									cut.gameObject.GetComponent<MeshRenderer>().sharedMaterials =
										new Material[] { cut.gameObject.GetComponent<MeshRenderer>().sharedMaterial };
									cutMeshes.Add(cut.gameObject, result.mesh);
								}
								else
								{
									cutMeshes.Add(cut.gameObject, null);
									Debug.LogWarning("Cutbox failed - " + cut.name);
								}
							}
							catch (System.Exception e)
							{
								cutMeshes.Add(cut.gameObject, null);
								Debug.LogWarning("Cutbox failed - " + cut.name);
							}

						}
					}
				}
			}
			foreach (var cb in cutBoxList)
			{
				// The temporary cut box is removed right away, so later child searches such as
				// GetBounds no longer see it.
				DestroyImmediate(cb);
			}
		}
		Debug.Log("Cutbox process finished");
		// The model starts with the original meshes shown and IsCutBoxEnabled false.
		EnableCutBox(false);
	}

	void LoadScene(string fileName)
	{
		var pack = ZipPackage.Open(fileName);

		var scene = pack.LoadScene();

		// マテリアル準備
		foreach(var mat in scene.Materials)
		{
			TombMaterial tombMat = null;
			if(!string.IsNullOrEmpty(mat.TypeHint))
			{
				var loadmat = Resources.Load<Material>("Materials/" + mat.TypeHint);
				if (loadmat != null)
				{
					// A TypeHint that names a material under Resources/Materials replaces the base
					// material and keeps its own colour; otherwise the base material is tinted
					// with the scene colour.
					tombMat = new TombMaterial(loadmat);
				}
			}
			if(!tombMat)
			{
				tombMat = new TombMaterial(baseMaterial);
				tombMat.color = mat.BaseColor;
			}
			tombMat.GaiaMaterialId = mat.CatalogId;
			gaiaOriginalMaterials.Add(mat.Name, tombMat);
		}

		billboardMaterials.Clear();
		decalMaterials.Clear();
		decalRepeatMaterials.Clear();

		if (pack.CutBoxes?.Count > 0)
		{
			cutboxes = new List<CutBoxDesc>();
			try
			{
				foreach (var cb in pack.CutBoxes)
				{
					Bounds bounds = new Bounds();
					bounds.SetMinMax
					(
						new Vector3(cb.min[0], cb.min[1], cb.min[2]),
						new Vector3(cb.max[0], cb.max[1], cb.max[2])
					);
					// Unity's single-index matrix accessor runs down the columns, so the 16 values
					// fill column by column; any other count gives the identity.
					Matrix4x4 mat = new Matrix4x4();
					if (cb.matrix != null && cb.matrix.Count == 16)
					{
						for (int i = 0; i < 16; i++)
						{
							mat[i] = cb.matrix[i];
						}
					}
					else
					{
						mat = Matrix4x4.identity;
					}

					// Colour stays black unless exactly three components are given.
					Color colors = new Color(0, 0, 0f);
					if (cb.color != null && cb.color.Count == 3)
					{
						colors.r = cb.color[0];
						colors.g = cb.color[1];
						colors.b = cb.color[2];
					}

					// Left as an empty box at the origin when either global extent is missing.
					Bounds globalBounds = new Bounds();
					if (cb.global_max != null && cb.global_min != null)
					{
						globalBounds.SetMinMax
						(
							new Vector3(cb.global_min[0], cb.global_min[1], cb.global_min[2]),
							new Vector3(cb.global_max[0], cb.global_max[1], cb.global_max[2])
						);
					}

					cutboxes.Add(new CutBoxDesc
					{
						bounds = bounds,
						transform = mat,
						boundsGlobal = globalBounds,
						color = colors,
					});
					break;
				}

				Debug.Log("CutBox added");
			}
			catch (System.Exception e)
			{
				// A failure here leaves cutboxes with whatever was added before the exception, so
				// Awake still runs with that list.
				Debug.LogError("CutBox failed");
				Debug.LogError(e.Message);
				Debug.LogError(e.StackTrace);
			}
		}
		else
		{
			cutboxes = new List<CutBoxDesc>();
		}

		// メッシュを準備
		foreach (var group in scene.Groups)
		{
			var groupObject = new GameObject(group.Name);
			groupObject.tag = "TombstoneGroup";
			foreach (var part in group.Parts)
			{
				var partObject = new GameObject(part.Id);
				var partData = partObject.AddComponent<GaiaPartAttribute>();
				partData.originalMaterialName = part.Material;
				// The indexer throws if a part names a material that is not in the scene's
				// material list.
				partData.materialId = gaiaOriginalMaterials[part.Material].GaiaMaterialId;
				partData.originalMaterialId = partData.materialId;
				partData.isPrimary = true;
				partData.noCutBox = part.Options.HasFlag(PartOption.NoCutBox);
				// Decal and repeating-decal parts get no MeshCollider.
				var useCollider = !part.Options.HasFlag(PartOption.Decal) && !part.Options.HasFlag(PartOption.DecalRepeat);

				var pmd = pack.LoadPartMesh(part);
				LoadMesh(partObject, pmd, useCollider);
				partObject.transform.parent = groupObject.transform;
				partObject.tag = "Tombstone";

				if (part.Options.HasFlag(PartOption.Billboard))
				{
					var billboard = partObject.AddComponent<Billboard>();
					var mr = partObject.GetComponent<MeshRenderer>();
					var centerVec = mr == null ? Vector3.zero : mr.bounds.center;
					// The pivot is the part's bounds centre dropped to y = 0, or the origin if
					// there is no renderer.
					billboard.pivot = new Vector3(centerVec.x, 0, centerVec.z);
					billboardMaterials.Add(partData.materialId);
				}
				if (part.Options.HasFlag(PartOption.Decal))
				{
					decalMaterials.Add(partData.materialId);
				}
				if (part.Options.HasFlag(PartOption.DecalRepeat))
				{
					decalRepeatMaterials.Add(partData.materialId);
				}
			}
			groupObject.transform.SetParent(gameObject.transform, false);
		}

		materialTable = pack.LoadMaterialTable();
		if (GlobalData.Instance.usesMaterialMaster)
		{
			using (var masterBuilder = GaiaLib.Serialization.MaterialMaster.Open(GlobalData.MaterialMasterFileName))
			{
				var master = masterBuilder.Load();
				var usings = new HashSet<string>(GetSceneUsedMaterials());
				// With the material master in use, only entries whose ids the scene uses are kept;
				// they are marked IsAppend and merged into the master, which then becomes
				// materialTable.
				materialTable.Entries = materialTable.Entries.Where(x => usings.Contains(x.Id)).ToList();
				foreach (var x in materialTable.Entries)
				{
					x.IsAppend = true;
				}
				master.Merge(materialTable);
				materialTable = master;
			}
		}

		var estData = pack.LoadEstimation();

		var service = new EstimationService(estData, scene, materialTable);
		var imageService = new EstimationImageService(pack, estData);

		if (materialTable?.IsMaster ?? false)
		{
			service.UpdateMaterialTable(materialTable);
		}

		estimates.GetComponent<Estimates>().SetUp(service, imageService, GetComponent<MaterialInfo>());

		// Direct children are the group objects named after scene groups; each part is primary
		// when its material id equals the group item's primary material, and groups whose item is
		// not visible are deactivated.
		for (int i = 0; i < transform.childCount; i++)
		{
			var t = transform.GetChild(i);
			var item = service.FindItemByGroup(t.name);
			if (item != null)
			{
				var matForPrimary = item.GetPrimaryMaterial();
				for (int j = 0; j < t.childCount; j++)
				{
					var partData = t.GetChild(j).GetComponent<GaiaPartAttribute>();
					if(partData!=null)
					{
						partData.isPrimary = partData.materialId == matForPrimary;
					}
				}

				if (!item.Visible)
				{
					t.gameObject.SetActive(false);
				}
			}
		}
		tombstoneName.GetComponent<Text>().text = pack.Title;

		var cacheDir = Path.Combine(Application.temporaryCachePath, "resources");
		if (!Directory.Exists(cacheDir))
		{
			Directory.CreateDirectory(cacheDir);
		}
		// The trailing separator stops the prefix test from accepting a sibling folder, e.g. a
		// path in ".../resources2" does not start with ".../resources/".
		var cacheRoot = Path.GetFullPath(cacheDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		// Material ids beginning with "@" name resources in the package; "@stone.png" is extracted
		// to the cache root as "stone.png".
		var usedResources = GetSceneUsedMaterials().Where(x => x.StartsWith("@"));
		foreach (var resourceId in usedResources)
		{
			var name = resourceId.Substring(1);
			var resourcePath = Path.GetFullPath(Path.Combine(cacheRoot, name));
			// Names whose full path resolves outside the cache root, for example through "..", are
			// logged and skipped.
			if (!resourcePath.StartsWith(cacheRoot, System.StringComparison.Ordinal))
			{
				Debug.LogWarning("Resource skipped - " + name);
				continue;
			}
			var bytes = pack.LoadResource(name);
			if (bytes != null)
			{
				File.WriteAllBytes(resourcePath, bytes);
			}
		}

		pack.Dispose();
	}

	void LoadMesh(GameObject partObject, PartMeshData data, bool useCollider)
	{
		// Only the first UV channel and a single sub-mesh are filled from the part data.
		var mesh = new Mesh();
		mesh.SetVertices(data.Positions);
		mesh.SetNormals(data.Normals);
		mesh.SetUVs(0, data.UVs1);
		mesh.SetTriangles(data.Indices, 0);

		var part = partObject.GetComponent<GaiaPartAttribute>();
		TombMaterial tombMaterial = null;
		gaiaOriginalMaterials.TryGetValue(part.originalMaterialName, out tombMaterial);

		partObject.AddComponent<MeshFilter>().mesh = mesh;
		// Falls back to baseMaterial when the part's material name has no entry.
		partObject.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { tombMaterial ?? baseMaterial };
		if (useCollider)
		{
			partObject.AddComponent<MeshCollider>().sharedMesh = mesh;
		}
	}

	private Bounds GetBounds()
	{
		var rends = gameObject.GetComponentsInChildren<MeshRenderer>();
		// Needs at least one MeshRenderer below this object, otherwise rends[0] throws; the first
		// renderer's bounds are the seed, so the result does not stretch to the origin.
		Bounds bounds = new Bounds(rends[0].bounds.center, rends[0].bounds.size);
		foreach (var c in rends)
		{
			bounds.Encapsulate(c.bounds);
		}
		return bounds;
	}

	private string[] GetSceneUsedMaterials()
	{
		// Catalog ids of all scene materials, with empty ids and duplicates removed.
		return gaiaOriginalMaterials.Select(x => x.Value.GaiaMaterialId)
		.Where(x => !(string.IsNullOrEmpty(x))).Distinct().ToArray();
	}

	private void SetupMaterial(MaterialTable materialTable)
	{
		var materials = materialTable.Entries.Select(x => x.Id).ToArray();
		var used = GetSceneUsedMaterials();
		GetComponent<MaterialInfo>().Setup(materials, used, billboardMaterials.ToArray(), decalMaterials.ToArray(),
			decalRepeatMaterials.ToArray(), MaterialUpdated);
	}

	/// <summary>
	/// 石材が更新された時の処理
	/// </summary>
	private void MaterialUpdated(StoneMaterial stoneMaterial)
	{
		if (stoneMaterial == null) return;
		for (int i = 0; i < transform.childCount; i++)
		{
			var group = transform.GetChild(i).gameObject;
			for (int j = 0; j < group.transform.childCount; j++)
			{
				var part = group.transform.GetChild(j).gameObject;
				var mr = part.GetComponent<MeshRenderer>();
				// Only parts whose first slot still holds a TombMaterial from loading are updated,
				// so parts already given another material keep it.
				if (mr.sharedMaterials[0] is TombMaterial)
				{
					var partData = part.GetComponent<GaiaPartAttribute>();
					if (stoneMaterial.id == partData.materialId)
					{
						// A mesh with a second sub-mesh is a cut mesh, so cutboxMaterial stays in
						// the second slot.
						if (part.GetComponent<MeshFilter>().sharedMesh.subMeshCount <= 1)

							mr.sharedMaterials = (new Material[] { stoneMaterial.material });
						else
							mr.sharedMaterials = (new Material[] { stoneMaterial.material, cutboxMaterial });
					}
				}
			}
		}
		// Estimates and the material settings UI are refreshed after every part has been updated.
		estimates.GetComponent<Estimates>().MaterialUpdated();
		materialSetting.GetComponent<MaterialSetting>().Setup();
	}

	#region 外部からの操作
	/// <summary>
	/// インデックスからストーンマテリアルを返します
	/// </summary>
	public StoneMaterial GetStoneMaterialByIndex(int idx)
	{
		// Throws if idx is outside MaterialInfo's stoneMaterials.
		return GetComponent<MaterialInfo>().stoneMaterials[idx];
	}

	/// <summary>
	/// グループまたはパートにストーンマテリアルを適用する
	/// </summary>
	public void ApplyStoneMaterial(IList<GameObject> targets, StoneMaterial material, bool applyPrimary)
	{
		foreach (var target in targets)
		{
			var t = target.transform;
			// Groups are direct children of this object, so any other target is treated as a
			// single part.
			if (t.parent != transform) // パートは単体
			{
				var part = target;
				var partData = part.GetComponent<GaiaPartAttribute>();
				var mr = part.GetComponent<MeshRenderer>();
				// With applyPrimary true only primary parts change; with false every targeted part
				// changes.
				if (partData.isPrimary || !applyPrimary)
				{
					if (part.GetComponent<MeshFilter>().sharedMesh.subMeshCount == 1)
						mr.sharedMaterials = (new Material[] { material.material });
					else
						mr.sharedMaterials = (new Material[] { material.material, cutboxMaterial });
				}
			}
			else // 子もまとめて対象
			{
				for (int j = 0; j < target.transform.childCount; j++)
				{
					var part = target.transform.GetChild(j).gameObject;
					var partData = part.GetComponent<GaiaPartAttribute>();
					var mr = part.GetComponent<MeshRenderer>();
					if (partData.isPrimary || !applyPrimary)
					{
						if (part.GetComponent<MeshFilter>().sharedMesh.subMeshCount == 1)
							mr.sharedMaterials = (new Material[] { material.material });
						else
							mr.sharedMaterials = (new Material[] { material.material, cutboxMaterial });
					}
				}
			}
		}
	}

	public void EnableCutBox(bool val)
	{
		// Inactive children are included, so hidden groups switch with the rest.
		foreach (MeshFilter mesh in GetComponentsInChildren<MeshFilter>(true))
		{
			if (val)
			{
				// Only parts with a successful slice are swapped; cutboxMaterial is added as the
				// second slot when the cut mesh has more sub-meshes.
				if (cutMeshes.TryGetValue(mesh.gameObject, out var cutMesh) && cutMesh != null)
				{
					mesh.sharedMesh = cutMesh;
					if (cutMesh.subMeshCount > 1)
					{
						var mr = mesh.GetComponent<MeshRenderer>();
						mr.sharedMaterials = new Material[] { mr.sharedMaterials[0], cutboxMaterial };
					}
				}
			}
			else
			{
				if (originalMeshes.TryGetValue(mesh.gameObject, out var origMesh))
				{
					// The sub-mesh count is read before the swap, so the extra material slot is
					// removed only when a cut mesh was showing.
					var cutSubMeshCount = mesh.sharedMesh.subMeshCount;
					mesh.sharedMesh = origMesh;
					if (cutSubMeshCount > origMesh.subMeshCount)
					{
						var mr = mesh.GetComponent<MeshRenderer>();
						// The cut mesh's second slot is dropped when the original mesh is restored.
						mr.sharedMaterials = new Material[] { mr.sharedMaterials[0] };
					}
				}
			}
		}

		IsCutBoxEnabled = val;
	}
	#endregion
}
