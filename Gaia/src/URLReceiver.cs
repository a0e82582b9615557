/*
 * Turns incoming files and links into app actions. Start opens a .mgs file passed as the first
 * command-line argument, once per process. Update polls the native plugin for a pending URL each
 * frame and resets it. A tombstonedownload link puts its url query value into GlobalData for
 * TombstoneList to download in the Selection scene. A file URL either imports a .mgs design under
 * a free name and opens it, or installs a .mgt material master.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public class URLReceiver : MonoBehaviour
{
    [DllImport("__Internal")]
    static extern string nativeGetUrl();
    [DllImport("__Internal")]
    static extern void nativeResetUrl();

    /// <summary>
    /// This flag is static, so the command-line file opens only on the first Start and not again
    /// when the scene reloads.
    /// </summary>
    static bool _launch = true;

    void Start()
    {
        // check parameter
        var args = Environment.GetCommandLineArgs();
        if (_launch && args.Length > 1)
        {
            // The fuse is cleared whatever the argument is, so an argument that is not .mgs is
            // ignored for good.
            _launch = false;        // logical fuse
            var ext = Path.GetExtension(args[1]);
            var filename = args[1];
            if (string.Equals(ext, ".mgs", StringComparison.OrdinalIgnoreCase))
            {
                GlobalData.Instance.targetFilename = filename;
                SceneManager.LoadScene("Integration");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        var url = nativeGetUrl();

        // An empty string from nativeGetUrl means nothing is pending.
        if (url.Length == 0)
        {
            return;
        }
        // The native URL is reset before it is parsed, so each URL is handled once.
        nativeResetUrl();
        var uri = new Uri(url);

        Debug.Log("uri-scheme:" + uri.Scheme + "  uri-abs-path:" + uri.AbsolutePath);
        if (uri.Scheme == "tombstonedownload")
        {
            var qs = ParseQueryString(uri.Query);
            // TombstoneList.Update picks this value up and clears it after starting the download.
            GlobalData.Instance.downloadURL = qs["url"];
            // Confirm to Selection scene
            if (SceneManager.GetActiveScene().name != "Selection")
            {
                SceneManager.LoadScene("Selection");
            }
        }
        else if (uri.Scheme == Uri.UriSchemeFile)
        {
            Debug.Log("OpenURL(File): " + WWW.UnEscapeURL(url));
            // AbsolutePath is unescaped to give a local path, so %20 becomes a space.
            var unescaped_url = WWW.UnEscapeURL(uri.AbsolutePath);
            Debug.Log(unescaped_url);

            var extension = Path.GetExtension(unescaped_url);

            // 墓石データ
            if (string.Equals(extension, ".mgs", StringComparison.OrdinalIgnoreCase))
            {
                System.IO.Directory.CreateDirectory(GlobalData.TombstonesDirectory);
                var destfile = Path.Combine(GlobalData.TombstonesDirectory, Path.GetFileName(unescaped_url));
                if (System.IO.File.Exists(destfile))
                {
                    var dir = GlobalData.TombstonesDirectory;
                    var filename = Path.GetFileNameWithoutExtension(unescaped_url);
                    // Numbering starts at 1 and takes the first free name. With abc.mgs and
                    // abc-1.mgs already present, the copy becomes abc-2.mgs.
                    for (var i = 1; ; i++)
                    {
                        // abc-1.mgs
                        var localfile = Path.Combine(dir, string.Format("{0}-{1}{2}", filename,i, extension));
                        if(!System.IO.File.Exists(localfile))
                        {
                            destfile = localfile;
                            break;
                        }
                    }
                }
                System.IO.File.Copy(unescaped_url, destfile, true);
                // Clearing downloadURL drops any link still waiting for TombstoneList.
                GlobalData.Instance.downloadURL = "";
                GlobalData.Instance.targetFilename = destfile;
                if (SceneManager.GetActiveScene().name != "Integration")
                {
                    SceneManager.LoadScene("Integration");
                }
            }
            // 素材マスター
            else if (string.Equals(extension, ".mgt", StringComparison.OrdinalIgnoreCase))
            {
                System.IO.File.Copy(unescaped_url, GlobalData.MaterialMasterFileName, true);
                // Unlike a .mgs file, the source .mgt file is deleted after it is copied.
                System.IO.File.Delete(unescaped_url);
                GlobalData.Instance.usesMaterialMaster = true;
                if (SceneManager.GetActiveScene().name == "Selection")
                {
                    // SendMessage calls UpdateUI by name on the GameObject named Master.
                    GameObject.Find("Master").SendMessage("UpdateUI");
                }
            }
        }
    }
    /// <summary>
    /// Request parameterをDictionary化する
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    static Dictionary<string, string> ParseQueryString(string query)
    {
        // For "?url=a%2Fb&x=1,2" the result is url mapped to "a/b" and x mapped to "1,2". The
        // comma-split values are added one by one, and the collection's indexer joins them with
        // commas again. A repeated key, as in a=1&a=2, joins the same way to "1,2".
        var nv = new NameValueCollection();
        var isFirst = true;
        foreach (var parts in query.Split('&'))
        {
            var xs = parts.Split('=');
            // A part without '=' gets an empty key and the whole part as its value. An empty query
            // therefore gives one entry whose key and value are both empty.
            var key = xs.Length == 1 ? string.Empty : Uri.UnescapeDataString(xs[0]).Replace('+', ' ');
            if (isFirst)
            {
                // Only the first key loses its "?", which Uri.Query keeps at the front. If that
                // first part has no '=', the "?" stays in its value.
                if (!string.IsNullOrEmpty(key) && key.Contains("?"))
                    key = key.Replace("?", "");
                isFirst = false;
            }
            foreach (var val in Uri.UnescapeDataString(xs.Length == 1 ? xs[0] : xs[1]).Replace('+', ' ').Split(','))
                nv.Add(key, val);
        }
        return nv.Cast<string>().ToDictionary(n => n, m => nv[m]);
    }
}
