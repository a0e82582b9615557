/*
 * A serializable box with min and max lists, a matrix, global bounds and a color; only min and max
 * start as empty lists.
 */
using System;
using System.Collections.Generic;
using Ionic;
using Ionic.Zip;
using UnityEngine;
using CsvHelper;

namespace GaiaLib.Serialization
{
    [Serializable]
    public class CutBox
    {
        public List<float> max = new List<float>();
        public List<float> min = new List<float>();
        public List<float> matrix;
        public List<float> global_max;
        public List<float> global_min;
        public List<float> color;
    }
}
