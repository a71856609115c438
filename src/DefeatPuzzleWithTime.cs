/// <summary>
/// A puzzle or boss beaten during the run and the Time.time it was beaten at, for the defeat
/// screen's timeline.
/// </summary>
public class DefeatPuzzleWithTime
{
    public MapNodeSO mnso;
    public float time;
}
