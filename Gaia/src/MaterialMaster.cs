/*
 * Settings panel for the material master file. The import button copies a chosen .mgt file over
 * GlobalData.MaterialMasterFileName, and the checkbox writes
 * GlobalData.Instance.usesMaterialMaster. UpdateUI shows the stored file's comment and enables the
 * checkbox only while that file exists. Otherwise the checkbox is greyed out and shown unchecked.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using GaiaLib.Serialization;
using WindowPlatform;

public class MaterialMaster : MonoBehaviour
{
    public Button importButton;
    public Text comment;
    public Toggle useCheckBox;
    public Text versionText;

    // Start is called before the first frame update
    void Start()
    {
    }

    void Awake()
    {
        importButton.gameObject.SetActive(true);
        SetUsesMaterialMaster(GlobalData.Instance.usesMaterialMaster);
        UpdateUI();
        versionText.text = "Ver " + Application.version;
    }

    public void OnUseChecked(bool check)
    {
        GlobalData.Instance.usesMaterialMaster = check;
    }

    public void OnImportClicked()
    {
        // The filter joins a label and the *.mgt pattern with a null character. An empty result or
        // a path that does not exist is ignored.
        var path = Dialogs.ShowFileDialog("インポート", "MGT ファイル(*.mgt)\0*.mgt", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), false);
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            // Overwrite is allowed, so each import replaces the previous master, and the master is
            // switched on at once.
            File.Copy(path, GlobalData.MaterialMasterFileName, true);
            GlobalData.Instance.usesMaterialMaster = true;
            UpdateUI();
        }
    }

    /// <summary>
    /// URLReceiver also calls this method by name through SendMessage after a .mgt file arrives, so
    /// renaming it breaks that refresh.
    /// </summary>
    private void UpdateUI()
    {
        var filename = GlobalData.MaterialMasterFileName;
        if (File.Exists(filename))
        {
            using (var master = GaiaLib.Serialization.MaterialMaster.Open(filename))
            {
                comment.text = "[" + master.Comment + "]";
                useCheckBox.interactable = true;
                useCheckBox.GetComponentInChildren<Text>().color = useCheckBox.colors.normalColor;
                SetUsesMaterialMaster(GlobalData.Instance.usesMaterialMaster);
            }
        }
        else
        {
            comment.text = "";
            useCheckBox.interactable = false;
            useCheckBox.GetComponentInChildren<Text>().color = useCheckBox.colors.disabledColor;
            SetUsesMaterialMaster(false);
        }
    }

    /// <summary>
    /// The listener added here is detached while isOn is set, so a change made from code does not
    /// reach OnUseChecked. When the box already shows v, nothing at all is done.
    /// </summary>
    private void SetUsesMaterialMaster(bool v)
    {
        if (useCheckBox.isOn == v) return;

        useCheckBox.onValueChanged.RemoveListener(OnUseChecked);
        useCheckBox.isOn = v;
        useCheckBox.onValueChanged.AddListener(OnUseChecked);
    }
}
