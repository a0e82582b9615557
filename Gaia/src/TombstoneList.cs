/*
 * Builds the list of saved designs from the .mgs files in GlobalData.TombstonesDirectory. Awake
 * first copies bundled samples from StreamingAssets/Samples once per process, then creates one
 * Thumbnail prefab per file. Each frame, Update checks GlobalData.Instance.downloadURL, which
 * URLReceiver fills from a tombstonedownload link. A non-empty value starts a coroutine that saves
 * the downloaded file and rebuilds the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using GaiaLib.Serialization;
using System.IO;

public class TombstoneList : MonoBehaviour
{
    public GameObject launcherGameObject;     // Launcher's GameObject
    private GameObject[] thumbnailGameObjects;
    public GameObject closeButton;

    /// <summary>
    /// This flag is static, so it survives scene reloads. Samples are copied only on the first load
    /// in a process, and a deleted sample comes back only on the next launch.
    /// </summary>
    private static bool _atStartUp = true;

    // Start is called before the first frame update
    void Awake()
    {
        CopySampleData();
        SetupTombstones();
        // The close button appears only in fullscreen, on the Windows player or in the editor.
        // Elsewhere it keeps the state set in the scene.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.isEditor)
        {
            if (Screen.fullScreen)
            {
                closeButton?.SetActive(true);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        DownloadTombstone();
    }

    private List<FileInfo> GetDataFiles(string dir)
    {
        var dinfo = new DirectoryInfo(dir);
        var files = new List<FileInfo>(24);

        foreach (var finfo in dinfo.EnumerateFiles())
        {
            // The extension match ignores case, so b.MGS counts as well as b.mgs.
            if (string.Equals(Path.GetExtension(finfo.Name), ".mgs", StringComparison.OrdinalIgnoreCase))
            {
                files.Add(finfo);
            }
        }
        return files;
    }

    private void SetupTombstones()
    {
        var dir = GlobalData.TombstonesDirectory;
        var prefab = Resources.Load("Prefab/Thumbnail", typeof(GameObject)) as GameObject;

        // Destroy takes effect only at the end of the frame. Children are therefore detached
        // first, so that only the new thumbnails sit under this transform after the rebuild.
        transform.DetachChildren();
        if (thumbnailGameObjects != null)
        {
            foreach (var thumbnailGameObject in thumbnailGameObjects)
            {
                Destroy(thumbnailGameObject);
            }
        }

        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Files are ordered by name with the default string comparison, and each thumbnail's array
        // index follows that order.
        var fileInfos = GetDataFiles(dir).OrderBy(x => x.Name).ToArray();
        thumbnailGameObjects = new GameObject[fileInfos.Length];

        for (int i = 0; i < fileInfos.Length; i++)
        {
            var go = Instantiate(prefab, transform);
            thumbnailGameObjects[i] = go;
            var thumbnail = go.GetComponent<Thumbnail>();
            // These values must be set before the thumbnail's Start runs, because Start is where
            // it opens the file.
            thumbnail.Filename = fileInfos[i].FullName;
            thumbnail.launcherGameObject = launcherGameObject;
        }
    }

    private void CopySampleData()
    {
        if (!_atStartUp)
        {
            return;
        }
        var tombstonePath = GlobalData.TombstonesDirectory;
        if (!Directory.Exists(tombstonePath))
        {
            Directory.CreateDirectory(tombstonePath);
        }

        var pattern = "*.mgs";
        var samleDirPath = Path.Combine(Application.streamingAssetsPath, "Samples");
        foreach (string path in Directory.EnumerateFiles(samleDirPath, pattern))
        {
            var destPath = Path.Combine(tombstonePath, Path.GetFileName(path));
            // Existing files are never overwritten, so a user's file with a sample's name is kept.
            if (!File.Exists(destPath))
            {
                try
                {
                    File.Copy(path, destPath);
                }
                catch (IOException)
                {
                    Debug.LogError("Copy to " + destPath + " has failed.");
                }
            }
            else
            {
                Debug.Log(destPath + " is already exists. Skip it.");
            }
        }
        _atStartUp = false;
    }

    /// <summary>
    /// 他社レポジトリからの墓石情報を取得する。
    /// </summary>
    private void DownloadTombstone()
    {
        if (GlobalData.Instance.downloadURL.Length == 0)
        {
            return;
        }
        Debug.Log("DownloadTombstone() called. start co-routine.");
        StartCoroutine(DownloadTombstoneCo(GlobalData.Instance.downloadURL));
        // Clearing the URL right after the coroutine starts means each link is downloaded once
        // rather than every frame.
        GlobalData.Instance.downloadURL = "";
    }

    private IEnumerator DownloadTombstoneCo(string url)
    {
        var tombstonePath = GlobalData.TombstonesDirectory;
        if (!Directory.Exists(tombstonePath))
        {
            Directory.CreateDirectory(tombstonePath);
        }

        var www = new WWW(url);
        while (!www.isDone) yield return null;
        // The name is the URL's last segment, so a saved design with the same name is overwritten;
        // a failed download writes nothing.
        var filename = Path.GetFileName(url);
        if (string.IsNullOrEmpty(www.error))
        {
            File.WriteAllBytes(Path.Combine(tombstonePath, filename), www.bytes);
        }
        // The list is rebuilt after this whether or not the download succeeded.
        www.Dispose();

        // 墓石データの作り直し
        SetupTombstones();
    }

}
