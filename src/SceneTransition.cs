/*
 * Slides full-screen UI roots into and out of view by tweening their local positions to or from
 * zero, and remembers the last root moved in as the current window. Moving in the node map also
 * runs its end-of-move coroutine. The rewards root switches the inventory navigation index, to 1
 * on entry and 0 on exit, and a root carrying a RedirectNavigation redirects selection when it
 * enters through MoveIn.
 */
using PrimeTween;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransition : MonoBehaviour
{
    [SerializeField]
    private Vector2 moveTweenVector;

    [SerializeField]
    private float moveTweenDuration;

    [SerializeField]
    private Vector2 incomingPos;

    [SerializeField]
    private RedirectNavigation redirectNavigation;

    [SerializeField]
    private SwitchExplicitNavigation inventoryCasesSwitch;

    [Header("ROOT Transform")]
    public Transform picrossRoot;
    public Transform nodeMapRoot;
    public Transform rewardsRoot;
    public Transform campfireRoot;
    public Transform defeatScreenRoot;
    public Transform endStatsScreenRoot;
    public Transform shopRoot;
    public Transform floorIncreaseRoot;
    public Transform uiRoot;
    public Transform xpScreenRoot;
    public Transform altarRoot;
    public Transform defeatStatsRoot;
    public Transform chamberOfTimeRoot;
    public Transform workshopRoot;

    private NodeMap nodeMap;

    private Transform currentWindow;

    /// <summary>
    /// Only in the scene named Main, the node map is looked up and the UI and node map slide in
    /// from their two different start positions.
    /// </summary>
    private void Start()
    {
        if (SceneManager.GetActiveScene().name == "Main")
        {
            nodeMap = FindFirstObjectByType<NodeMap>();
            MoveInInverse(uiRoot);
            MoveIn(nodeMapRoot);
        }
    }

    /// <summary>
    /// The parameter shadows the field: the serialized redirect receives the entering root's
    /// Selectable, and then the root's own component performs the redirect.
    /// </summary>
    public void SetRedirect(RedirectNavigation redirectNavigation)
    {
        this.redirectNavigation.SetRedirectSelectable(
            redirectNavigation.GetComponent<UnityEngine.UI.Selectable>()
        );
        redirectNavigation.Redirect();
    }

    public Transform GetCurrentWindow()
    {
        return currentWindow;
    }

    public float GetMoveDuration()
    {
        return moveTweenDuration;
    }

    /// <summary>
    /// The root jumps to incomingPos before easing to zero, so every MoveIn starts from the same
    /// place whatever the root's previous position.
    /// </summary>
    public void MoveIn(Transform target)
    {
        target.localPosition = incomingPos;
        Tween.LocalPosition(target, Vector3.zero, moveTweenDuration, Ease.InOutCubic);
        currentWindow = target;
        SoundManager.Instance.PlaySound2D("MoveScreen");
        if (target == nodeMapRoot)
        {
            StartCoroutine(nodeMap.MoveEndEnumerator(moveTweenDuration));
        }

        if (target == rewardsRoot)
        {
            inventoryCasesSwitch.SetNavigationIndex(1);
        }

        if (target.TryGetComponent<RedirectNavigation>(out var redirect))
        {
            SetRedirect(redirect);
        }
    }

    /// <summary>
    /// Starts the root at +moveTweenVector, the side MoveOut sends roots to, so it reverses a
    /// MoveOut.
    /// </summary>
    public void MoveInInverse(Transform target)
    {
        target.localPosition = moveTweenVector;
        Tween.LocalPosition(target, Vector3.zero, moveTweenDuration, Ease.InOutCubic);
        currentWindow = target;

        if (target == nodeMapRoot)
        {
            StartCoroutine(nodeMap.MoveEndEnumerator(moveTweenDuration));
        }
    }

    /// <summary>
    /// The incoming root starts at -direction, and MoveOutCustom moves by +direction, so both
    /// travel the same way. With (300, 0), one enters from (-300, 0) while the other leaves toward
    /// (300, 0).
    /// </summary>
    public void MoveInCustom(Transform target, Vector2 direction)
    {
        target.localPosition = -(Vector3)direction;
        Tween.LocalPosition(target, Vector3.zero, moveTweenDuration, Ease.InOutCubic);
        currentWindow = target;
        if (target == nodeMapRoot)
        {
            StartCoroutine(nodeMap.MoveEndEnumerator(moveTweenDuration));
        }
    }

    public void MoveOutCustom(Transform target, Vector2 direction)
    {
        Tween.LocalPosition(
            target,
            target.localPosition + (Vector3)direction,
            moveTweenDuration,
            Ease.InOutCubic
        );
    }

    /// <summary>
    /// Moves relative to the current position, so calling it twice pushes the root twice as far.
    /// </summary>
    public void MoveOut(Transform target)
    {
        if (target == rewardsRoot)
        {
            inventoryCasesSwitch.SetNavigationIndex(0);
        }

        Tween.LocalPosition(
            target,
            target.localPosition + (Vector3)moveTweenVector,
            moveTweenDuration,
            Ease.InOutCubic
        );
    }

    /// <summary>
    /// Moves by -moveTweenVector, the side opposite MoveOut.
    /// </summary>
    public void MoveOutInverse(Transform target)
    {
        Tween.LocalPosition(
            target,
            target.localPosition - (Vector3)moveTweenVector,
            moveTweenDuration,
            Ease.InOutCubic
        );
    }

    /// <summary>
    /// Only y is compared, with exact equality. A finished tween ends at exactly 0, and a root
    /// shifted only along x still reports true.
    /// </summary>
    public bool IsTransformRootFocus(Transform tr)
    {
        return tr.localPosition.y == 0;
    }
}
