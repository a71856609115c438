/*
 * On press, pages the artifact dock by one: goLeft, set in the Inspector, moves by -1, otherwise
 * by +1, and MoveContainer clamps at the ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class ArtifactMoveArrow : MonoBehaviour, IPointerDownHandler
{
    private ArtifactManager artifactManager;
    [SerializeField] bool goLeft = false;

    private void Awake()
    {
        artifactManager = FindFirstObjectByType<ArtifactManager>();
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        artifactManager.MoveContainer(goLeft == true ? - 1 : 1);
    }
}
