/*
 * Persists the sun light's shadow mode. Awake applies soft shadows unless the saved value is
 * something other than soft, and OnDisable stores the current mode.
 */
using UnityEngine;
using UnityEngine.UI;


public class SunLight : MonoBehaviour
{
    // Start is called before the first frame update
    void Awake()
    {
        var light = GetComponent<Light>();
        if (PlayerPrefs.GetString("LightShadow", "soft") == "soft")
        {
            light.shadows = LightShadows.Soft;
        }
        else
        {
            light.shadows = LightShadows.None;
        }
    }

    void OnDisable()
    {
        var light = GetComponent<Light>();
        // Any mode other than Soft, including Hard, is stored as none.
        if (light.shadows == LightShadows.Soft)
        {
            PlayerPrefs.SetString("LightShadow", "soft");
        }
        else
        {
            PlayerPrefs.SetString("LightShadow", "none");
        }

    }
}
