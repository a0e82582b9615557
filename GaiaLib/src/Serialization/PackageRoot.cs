/*
 * A serializable root descriptor for a package, naming its scene file and material CSV (default
 * scene.gltf and material.csv), plus lists of estimation strings and cut boxes.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using UnityEngine;

namespace GaiaLib.Serialization
{
    [Serializable]
    public class PackageRoot
    {
        public string version = "0";
        public string id;
        public string title = string.Empty;
        public string comment = string.Empty;
        public string output_datetime = string.Empty;
        public string scene = "scene.gltf";
        public string material = "material.csv";
        public List<string> estimations;
        public List<CutBox> cutboxes;
    }
}
