/// <summary>
/// An asset gated by unlock conditions; GlobalStatsSO gathers them to unlock it.
/// </summary>
public interface IHasUnlockConditions
{
    UnlockCondition[] GetUnlockConditions();
}
