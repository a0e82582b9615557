/*
 * Clears the generated mesh so this UI graphic draws nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiCast : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);

        vh.Clear();
    }
}
