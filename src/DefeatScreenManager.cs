/*
 * Runs the defeat sequence: timed animator triggers, an optional XP screen, then saving progress
 * and showing the defeat stats. The scene objects it needs are found once in Awake, so they must
 * already exist then.
 */
using UnityEngine;
using System.Collections;

public class DefeatScreenManager : MonoBehaviour
{
	[SerializeField] private Animator manAnimator;
	[SerializeField] private Animator textAnimator;
	private SceneTransition sceneTransition;
	private ClassLevel classLevel;
	private Main main;
	private FloorDock floorDock;
	private DefeatStats defeatStats;

	public void Awake()
	{
		sceneTransition = FindFirstObjectByType<SceneTransition>();
		classLevel = FindFirstObjectByType<ClassLevel>();
		main = FindFirstObjectByType<Main>();
		floorDock = FindFirstObjectByType<FloorDock>();
		defeatStats = FindFirstObjectByType<DefeatStats>();
	}

	public void StartDefeatScreen()
	{
		StartCoroutine(DefeatScreenCoroutine());
	}

	private IEnumerator DefeatScreenCoroutine()
	{
		yield return new WaitForSeconds(1f);
		manAnimator.SetTrigger("NextStep");
		yield return new WaitForSeconds(1f);
		textAnimator.SetTrigger("NextStep");
		yield return new WaitForSeconds(2f);
		textAnimator.SetTrigger("NextStep");
		yield return new WaitForSeconds(1f);
		manAnimator.SetTrigger("NextStep");
		yield return new WaitForSeconds(3f);
		// The XP screen is skipped when the class is at maximum XP; otherwise the fill is set only
		// after the screen has moved in.
		if (!main.GetClassSO().IsXPMax())
		{
			sceneTransition.MoveIn(sceneTransition.xpScreenRoot);
			yield return new WaitForSeconds(sceneTransition.GetMoveDuration());
			classLevel.SetProgressFill(main.GetClassSO());
			classLevel.SetLevelRewards(main.GetClassSO());
			yield return new WaitForSeconds(1);
			classLevel.AddXP();
			SoundManager.Instance.PlaySound2D("XP_Increase", 0);
			yield return new WaitForSeconds(2);
			sceneTransition.MoveOut(sceneTransition.xpScreenRoot);
		}
		main.GetClassSO().IncreaseGamePlayedCount();
		main.GetClassSO().SaveJSON();
		// Keeps the best floor reached: with 12 stored and floor 9 now, it stays 12.
		main.globalStatsSO.stats.maxFloorReach =
			Mathf.Max(floorDock.GetFloor(),
				main.globalStatsSO.stats.maxFloorReach);
		main.globalStatsSO.SaveJSON();
		sceneTransition.MoveIn(sceneTransition.defeatStatsRoot);
		defeatStats.SetStats();
		// StartFill waits for the transition, so the stats fill only once the screen is in.
		yield return new WaitForSeconds(sceneTransition.GetMoveDuration());
		defeatStats.StartFill();
	}
}
