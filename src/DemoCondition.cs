/*
 * Unlock condition that is met only when the build's demo flag equals the serialized active flag,
 * giving a fill of 1 or 0 and no description text.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Conditions/Demo")]
public class DemoCondition : UnlockCondition
{
	[SerializeField] private bool active;

	public override bool IsMet(GlobalStatsSO globalStats)
	{
		return BuildInfo.IsDemo == this.active;
	}

	public override string GetDescription()
	{
		return "";
	}

	public override float GetFillAmount()
	{
		if (BuildInfo.IsDemo != this.active)
			return 0f;
		return 1f;
	}
}
