/// <summary>
/// Receives the stone material chosen for the current selection.
/// </summary>
public interface IStoneMaterialHandler
{
    void ApplyStoneMaterial(StoneMaterial material);
}
