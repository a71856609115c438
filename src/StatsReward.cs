using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Rewards-screen panel with the finished puzzle's stats: its place, the time it took and the
/// mistakes made. The numbers count up once the screen has moved in.
/// </summary>
public class StatsReward : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nodeNameText;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI mistakesText;
    [SerializeField] private float countDuration = 1f;

    [SerializeField] private LocalizedString ID_Time;
    [SerializeField] private LocalizedString ID_Mistakes;
    [SerializeField] private LocalizedString ID_Minutes;
    [SerializeField] private LocalizedString ID_Seconds;

    public void SetUp(MapNodeSO node, int timeTookSeconds, int mistakes, float delay)
    {
        nodeNameText.text = node.nodeName.GetLocalizedString();
        SetTimeText(0);
        SetMistakesText(0);
        Tween.Custom(0, timeTookSeconds, countDuration, newVal => SetTimeText((int)newVal), Ease.Linear, startDelay: delay);
        Tween.Custom(0, mistakes, countDuration, newVal => SetMistakesText((int)newVal), Ease.Linear, startDelay: delay);
    }

    private void SetTimeText(int time)
    {
        // 125 s shows as "2 min 5s", as Main.ConvertAmountString writes times.
        timeText.text = $"{ID_Time.GetLocalizedString()} {time / 60} {ID_Minutes.GetLocalizedString()} {time % 60}{ID_Seconds.GetLocalizedString()}";
    }

    private void SetMistakesText(int mistakes)
    {
        mistakesText.text = $"{ID_Mistakes.GetLocalizedString()} {mistakes}";
    }
}
