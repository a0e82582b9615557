using UnityEngine;

namespace MeshCut
{
    /// <summary>
    /// One cut box of a design: its bounds in the box's own space, the matrix that places it, its
    /// bounds in the design's space and its colour.
    /// </summary>
    public class CutBoxDesc
    {
        public Bounds bounds;
        public Matrix4x4 transform;
        public Bounds boundsGlobal;
        public Color color;
    }
}
