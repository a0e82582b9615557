using System.IO;
using UnityEngine;

/// <summary>
/// Global data.
/// Singleton whose settings are persisted in PlayerPrefs.
/// </summary>
public class GlobalData
{
	/// <summary>
	/// Gets a value indicating whether the app uses the material master.
	/// </summary>
	public bool usesMaterialMaster;

	public string targetFilename = "Haka1.zip";
	public string downloadURL = "";
	public string camera = "";

	/// <summary>
	/// Created lazily on first access to Instance, which is the only way to obtain an object.
	/// </summary>
	static GlobalData _instance;

	/// <summary>
	/// UsesMaterialMaster and Camera are loaded from PlayerPrefs on first access.
	/// Call SavePrefs() explicitly to persist changes.
	/// </summary>
	private GlobalData ()
	{
		// PlayerPrefs has no bool, so the flag is stored as an int; a missing key reads as false
		// and any nonzero value reads as true.
		usesMaterialMaster = PlayerPrefs.GetInt (UsesMaterialMasterKey, 0) != 0;
		camera = PlayerPrefs.GetString (CameraKey, "");
	}

	public static GlobalData Instance {
		get {
			if (_instance == null) {
				// The constructor reads PlayerPrefs, so the first access must happen on the Unity
				// main thread.
				_instance = new GlobalData ();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Persists usesMaterialMaster and Camera to PlayerPrefs.
	/// </summary>
	public void SavePrefs ()
	{
		PlayerPrefs.SetInt (UsesMaterialMasterKey, usesMaterialMaster ? 1 : 0);
		// A null camera is stored as an empty string, so after reloading it is "" rather than
		// null.
		PlayerPrefs.SetString (CameraKey, camera ?? "");
		// Writes the prefs to disk now rather than only when the app quits.
		PlayerPrefs.Save ();
	}

	// ---------------------------------------------------------------------
	// Path helpers
	// ---------------------------------------------------------------------

	/// <summary>
	/// Directory for tombstones in persistentDataPath.
	/// </summary> 
	public static string TombstonesDirectory = Path.Combine (Application.persistentDataPath, "tombstones");

	/// <summary>
	/// Path for the local material master file in persistentDataPath.
	/// </summary>
	public static string MaterialMasterFileName = Path.Combine (Application.persistentDataPath, "material_master.mgt");

	// ---------------------------------------------------------------------
	// PlayerPrefs keys
	// ---------------------------------------------------------------------

	static readonly string UsesMaterialMasterKey = "gaia.usesMaterialMaster";
	/// <summary>
	/// Changing either key orphans previously saved values, which then read as their defaults.
	/// </summary>
	static readonly string CameraKey = "gaia.camera";
}
