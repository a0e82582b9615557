/*
 * Shows a texture in a panel at its pixel size and sets the CanvasScaler's reference resolution to
 * the same size, so the panel matches the canvas reference area.
 */
using UnityEngine;
using UnityEngine.UI;

public class PictureCanvas : MonoBehaviour
{

    public GameObject pictureRenderPanel;

    public void pictureShow(Texture texture)
    {
        gameObject.SetActive(true);

        pictureRenderPanel.GetComponent<RawImage>().texture = texture;
        var w = texture.width;
        var h = texture.height;
        var scaler = gameObject.GetComponent<CanvasScaler>();
        var rectTransform = pictureRenderPanel.GetComponent<RectTransform>();
        scaler.referenceResolution = new Vector2(w, h);
        rectTransform.sizeDelta = new Vector2(w, h);
    }

    public void pictureHide()
    {
        gameObject.SetActive(false);
    }

}
