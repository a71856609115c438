/*
 * Pooled floating text that waits the given delay after SetUp, rises by targetOffsetY over
 * duration, then returns to its manager's pool. Initialise must run first.
 */
using UnityEngine;
using PrimeTween;
using TMPro;

public class DamageText : MonoBehaviour
{
	[SerializeField] private float targetOffsetY = 1;
	[SerializeField] private float duration = 1.5f;
	[SerializeField] private Ease ease = Ease.InOutCubic;
	private TextMeshProUGUI textMeshPro;
	private DamageTextManager damageTextManager;

	public void Initialise(DamageTextManager damageTextManager)
	{
		textMeshPro = GetComponent<TextMeshProUGUI>();
		this.damageTextManager = damageTextManager;
	}

	public void SetUp(Vector2 pos, string text, Color color, float textSize = 8, float delay = 0)
	{
		transform.localScale = Vector3.one;
		transform.position = pos;
		textMeshPro.text = text;
		textMeshPro.color = color;
		textMeshPro.fontSizeMax = textSize;
		// Invoke finds DoTween and Release by name, so renaming either breaks the sequence.
		Invoke("DoTween", delay);
	}

	private void DoTween()
	{
		gameObject.SetActive(true);
		float endPosY = transform.position.y + targetOffsetY;
		Tween.PositionY(transform, endPosY, duration, ease);
		// One extra frame's time past the tween lets the rise finish before the text is pooled.
		Invoke("Release", duration + Time.deltaTime);
	}

	public void Release()
	{
		damageTextManager.AddInPool(this);
	}
}
