/*
 * Holds one part's mesh as position, normal and first-UV lists plus an index list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GaiaLib
{
    public class PartMeshData
    {
        public List<UnityEngine.Vector3> Positions;
        public List<UnityEngine.Vector3> Normals;
        public List<UnityEngine.Vector2> UVs1;
        public List<int> Indices;
    }
}
