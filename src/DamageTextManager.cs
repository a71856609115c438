using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of floating damage texts. A released text waits inactive in the pool for the next call.
/// </summary>
public class DamageTextManager : MonoBehaviour
{
    [SerializeField] private GameObject damageTextPrefab;

    private List<DamageText> pool = new List<DamageText>();

    public void CreateDamageText(Vector2 pos, string text, Color color, float textSize, float delay = 0)
    {
        DamageText damageText;
        if (pool.Count > 0)
        {
            damageText = pool[0];
            pool.RemoveAt(0);
        }
        else
        {
            damageText = Instantiate(damageTextPrefab, transform).GetComponent<DamageText>();
            damageText.Initialise(this);
            // Hidden like a pooled one; the text shows itself once its delay is over.
            damageText.gameObject.SetActive(false);
        }
        damageText.SetUp(pos, text, color, textSize, delay);
    }

    public void AddInPool(DamageText damageText)
    {
        if (!pool.Contains(damageText))
        {
            pool.Add(damageText);
            damageText.gameObject.SetActive(false);
        }
    }
}
