/*
 * Builds a panel of background choices from description files in StreamingAssets/Backgrounds and
 * applies the chosen one to the scene. Awake reads the .txt files in name order into parallel
 * arrays and creates a thumbnail button per entry, so file order, array index and button order
 * match. A click either turns the entry's image into a cubemap skybox with matching reflection and
 * ambient settings, or, for picture entries, opens the image picker, whose result LoadImage shows
 * on the picture canvas.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Kakera;
using Random=System.Random;


public class BackgroundSetting : MonoBehaviour
{
	public GameObject ground;
	public GameObject sunLight;
	public GameObject pictureCanvas;
	[SerializeField] public
	Cubemap grayCubemap;

    /// <summary>
    /// Indexed by sorted file position; a null texture means the entry uses the default skybox.
    /// </summary>
    Texture2D[] textures;

    Vector3[] directions;

    bool[] groundOns;

    bool[] pictureOns;

    GameObject[] thumbnailGameObjects;

    Material defaultSkybox;

	public Cubemap reflectionFor2D;

    [SerializeField]
    Unimgpicker imagePicker;

    /// <summary>
    /// Set when the picker opens and read later by LoadImage for light angles and ground state.
    /// </summary>
    int textureIndex;

	void Awake ()
	{
		// FileInfo の取り出し（ファイル名でソートしておく）
		DirectoryInfo dirInfo = new DirectoryInfo(Application.streamingAssetsPath + "/Backgrounds");
		FileInfo[] fileInfos = dirInfo.GetFiles("*.txt");
		// Sorting by name fixes entry order, and with it thumbnail order and the meaning of each
		// index.
		Array.Sort(fileInfos, delegate (FileInfo a, FileInfo b) {
			return a.Name.CompareTo(b.Name);
		});

		// 背景画像とライトの向きの情報をロードしていく
		textures = new Texture2D[fileInfos.Length];
		directions = new Vector3[fileInfos.Length];
		groundOns = new bool[fileInfos.Length];
		pictureOns = new bool[fileInfos.Length];

		thumbnailGameObjects = new GameObject[fileInfos.Length];

        for (int i = 0; i < fileInfos.Length; ++i) {
            var wwwt = new WWW("file://" + Path.Combine(Application.streamingAssetsPath + "/Backgrounds", fileInfos[i].Name));
            var sr = new StringReader(wwwt.text);
            // The first line names an image in the same folder; an empty line leaves the texture
            // null.
            string imageFileName = sr.ReadLine();
            if (imageFileName.Length > 0)
            {
                WWW www = new WWW("file://" + Path.Combine(Application.streamingAssetsPath + "/Backgrounds", imageFileName));
                textures[i] = www.texture;
            } else {
                textures[i] = null;
            }
			// 光の方向を取得
            string[] xyz = sr.ReadLine().Split(' ');
            directions[i].x = float.Parse(xyz[0]);
            directions[i].y = float.Parse(xyz[1]);
            directions[i].z = float.Parse(xyz[2]);

			// 地面フラグを取得
			string onOff = sr.ReadLine();
			// The third and fourth lines are flags; only the exact text "1" turns one on.
			groundOns[i] = (onOff == "1") ? true : false;

			// Pictureフラグを取得
			onOff = sr.ReadLine();
			pictureOns[i] = (onOff == "1") ? true : false;
        }

        // サムネイル用に使う画像とボタンを生成し、クリック時に使えるようにしておく
        GameObject container = transform.Find("Scroll View").Find("Viewport").Find("Container").gameObject;
        GameObject thumbnailGameObjectPrefab = Resources.Load("Prefab/ThumbnailButton", typeof(GameObject)) as GameObject;
        for (int i = 0; i < textures.Length; ++i) {
			// サムネイル用に左下の画像を抜き出していく
			Texture2D texture;
			if (textures[i] != null) {
				// The image counts as four faces wide: a 2048-wide image gives 512-pixel faces,
				// and the thumbnail copies the square starting at (512,512).
				int length = textures[i].width / 4;
				texture = new Texture2D (length, length, textures[i].format, false);
				for (int y = 0; y < length; ++y) {
					for (int x = 0; x < length; ++x) {
						texture.SetPixel (x, y, textures[i].GetPixel (length+x, length+y));
					}
				}
				texture.Apply ();
			} else {
				// Entries without an image show the sky texture from Resources.
				texture = Resources.Load ("Textures/sky", typeof(Texture2D)) as Texture2D;
			}

            // サムネイル用のボタンを生成し、コールバックを登録していく
            GameObject thumbnailGameObject = Instantiate(thumbnailGameObjectPrefab, container.transform);
            thumbnailGameObjects[i] = thumbnailGameObject;
            thumbnailGameObject.transform.GetChild(0).gameObject.GetComponent<RawImage>().texture = texture;
            thumbnailGameObject.transform.GetChild(1).gameObject.SetActive(false);
            // The lambda captures this iteration's button, which buttonClick matches by reference
            // to find the index.
            thumbnailGameObject.GetComponent<Button>().onClick.AddListener(() => { buttonClick(thumbnailGameObject); });
        }

        defaultSkybox = RenderSettings.skybox;

        // Picker results go through LoadImage, which depends on textureIndex set in buttonClick.
        imagePicker.Completed += (string path) => {
            StartCoroutine(LoadImage(path));
        };
    }

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update () {
	}

    void buttonClick(GameObject gameObject)
    {
        // 該当IDを見つけることができないときはリターン
        for (int i = 0; i < thumbnailGameObjects.Length; ++i) {
            // A button missing from the array matches nothing, so the click changes nothing.
            if (thumbnailGameObjects[i] != gameObject) {
                continue;
            }

            // それがpictureOn場合は、Pictureを有効にして終了
            if(pictureOns[i]){
                // textureIndex must be set before Show, because the Completed callback reads it.
                this.textureIndex = i;
                this.imagePicker.Show("Select Image", "unimgpicker", 1024);
                return;
            }

			if (textures [i] != null) {
				// ボタンに該当する画像をテクスチャに展開
				Texture2D texture = textures [i];
				int length = textures [i].width / 4;

				// 展開したテクスチャをCubemapに書き込んで、スカイボックスにする
				Cubemap cubemap = new Cubemap (length, texture.format, true);

				// Reads a cross four faces wide and three tall: the middle band holds +X, -Z, -X,
				// +Z from the left, -Y lies below the second column and +Y above it. Side faces
				// are written with rows flipped (length-1-y), Y faces with columns flipped
				// (length-1-x).
				for (int y = 0; y < length; ++y) {
					for (int x = 0; x < length; ++x) {
						cubemap.SetPixel (CubemapFace.PositiveX, x, -y + length - 1, texture.GetPixel (x, length + y));
						cubemap.SetPixel (CubemapFace.NegativeX, x, -y + length - 1, texture.GetPixel (x + length * 2, length + y));
						cubemap.SetPixel (CubemapFace.NegativeZ, x, -y + length - 1, texture.GetPixel (x + length, length + y));
						cubemap.SetPixel (CubemapFace.PositiveZ, x, -y + length - 1, texture.GetPixel (x + length * 3, length + y));
						cubemap.SetPixel (CubemapFace.NegativeY, -x + length - 1, y, texture.GetPixel (x + length, y));
						cubemap.SetPixel (CubemapFace.PositiveY, -x + length - 1, y, texture.GetPixel (x + length, length * 2 + y));
					}
				}
					
				cubemap.Apply ();

				Material skyboxMaterial = new Material(Shader.Find("SkyboxPlus/Cubemap"));
				skyboxMaterial.SetTexture(Shader.PropertyToID("_Tex"), cubemap);
			
                RenderSettings.skybox = skyboxMaterial;
				// Entries 4 and 5 take reflections from the gray cubemap and a flat 0.15 gray
				// ambient instead of the skybox.
				if (i == 4 || i == 5) {
					RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Custom;
					RenderSettings.customReflection = this.grayCubemap;
					RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
					RenderSettings.ambientSkyColor = new Color(0.15f,0.15f,0.15f);
				} 
				else if (groundOns [i] == true) {
					RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Custom;
					RenderSettings.customReflection = cubemap;
					RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
				} 
				else {
					RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
					RenderSettings.customReflection = cubemap;
					RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
				}
				// Recomputes ambient lighting and reflections after the skybox change.
				DynamicGI.UpdateEnvironment();
			} else {
				// Without an image, the skybox saved in Awake and skybox-based lighting come back.
				RenderSettings.skybox = defaultSkybox;
				RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
				RenderSettings.customReflection = null;
				RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
			}

            // 向きもそれに従って変更していく
            sunLight.transform.rotation = Quaternion.Euler(directions[i]);
			ground.SetActive (this.groundOns [i]);
            GameObject canvas = this.pictureCanvas;
            PictureCanvas pictureCanvasScript = canvas.GetComponent<PictureCanvas> ();
            // Choosing a background this way hides any picture shown through the picker.
            pictureCanvasScript.pictureHide ();

            return;
        }
    }

    private IEnumerator LoadImage(string path)
    {
        var url = "file://" + path;
        var loader = new WWW(url);
        yield return loader;

        var tex = loader.texture;
        // On failure the URL is logged and scene settings stay as they were.
        if (tex == null || !string.IsNullOrEmpty(loader.error))
        {
            Debug.LogError("Failed to load texture url:" + url);
            yield break;
        }

        // ーーーーーーーーーーーーーーーーーーーー
        // Panoramic Parameters Reset
        // ーーーーーーーーーーーーーーーーーーーー
        RenderSettings.skybox = defaultSkybox;
        RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
        RenderSettings.customReflection = null;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
        // ーーーーーーーーーーーーーーーーーーーー

        sunLight.transform.rotation = Quaternion.Euler(directions[this.textureIndex]);
        ground.SetActive (this.groundOns [this.textureIndex]);

        GameObject canvas = this.pictureCanvas;
        PictureCanvas pictureCanvasScript = canvas.GetComponent<PictureCanvas> ();
        pictureCanvasScript.pictureShow (tex);
    }
}
