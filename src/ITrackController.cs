/// <summary>
/// Contract for any controller that can reset its lane items on request.
/// </summary>
public interface ITrackController
{
    void ResetLaneItems();
}
