/*
 * One entry in the design list. TombstoneList sets Filename and launcherGameObject right after
 * instantiating it. Start then opens that package to fill in the label, title, comment, date and
 * thumbnail image, and wires the button so that it shows the Launcher panel for this entry.
 */
using UnityEngine;
using UnityEngine.UI;
using GaiaLib.Serialization;
using System.IO;

public class Thumbnail : MonoBehaviour
{
    public GameObject launcherGameObject;

    public string Filename = "";
    public string Name = "";
    public string Date = "";
    public string Comment = "";
    
    void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            buttonClick();
        });

        // This runs in Start rather than Awake because Awake already runs inside Instantiate,
        // before Filename is assigned.
        using (var package = ZipPackage.Open(Filename))
        {
            transform.GetChild(0).gameObject.GetComponent<Text>().text = Path.GetFileNameWithoutExtension(Filename);
            Name = package.Title;
            Comment = package.Comment;
            Date = package.OutputDateTime;
            var rawImage = transform.GetChild(1).gameObject.GetComponent<RawImage>();
            var bytes = package.LoadThumbnail();
            if (bytes != null)
            {
                // The 4x4 size is only a starting size, since LoadImage resizes it. The true
                // argument drops the CPU-side copy of the pixels.
                var texture = new Texture2D(4, 4);
                texture.LoadImage(bytes, true);      // automatically resizes the texture dimensions
                rawImage.texture = texture;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void buttonClick()
    {
        launcherGameObject.SetActive(true);
        launcherGameObject.GetComponent<Launcher>().SetData(this);
    }
}
