/*
 * Detail panel for one saved design. SetData receives a Thumbnail and fills the info text with its
 * name, date and comment. The buttons then act on that thumbnail: they open its file in the
 * Integration scene or delete it after a confirmation dialog.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Launcher : MonoBehaviour
{
    public GameObject infoText;
    public GameObject confirmDialog;
    private Thumbnail _thumbnail;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void BackgroundOnClick()
    {
        this.gameObject.SetActive(false);
    }

    public void OpenButtonOnClick()
    {
        // SetData must have run first. The filename goes into GlobalData and is saved to prefs
        // before the scene changes.
        GlobalData.Instance.targetFilename = _thumbnail.Filename;
        GlobalData.Instance.SavePrefs();
        SceneManager.LoadScene("Integration");
    }

    public void DeleteButtonOnClick()
    {
        confirmDialog.SetActive(true);
    }

    public void DeleteOkButtonClick()
    {
        // 墓石データの削除
        Destroy(_thumbnail.gameObject);
        // Only this entry is destroyed and its file deleted, so the design leaves the list without
        // a rebuild.
        File.Delete(_thumbnail.Filename);
        confirmDialog.SetActive(false);
        gameObject.SetActive(false);
    }

    public void DeleteCancelButtonClick()
    {
        confirmDialog.SetActive(false);
    }

    public void SetData(Thumbnail thumbnail)
    {
        _thumbnail = thumbnail;
        var text = infoText.GetComponent<Text>();
        var newText = "墓石名：\u3000 " + thumbnail.Name + "\n";
        newText += "作成日時： " + thumbnail.Date + "\n";
        newText += "コメント： " + "\n" + thumbnail.Comment + "\n";
        text.text = newText;
    }

    public void CloseButtonClick()
    {
        Application.Quit();
    }
}
