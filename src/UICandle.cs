/*
 * A candle decoration. The flame is hidden when enabled, takes the candle's sorting order on
 * spawn, and is shown when the cook lab is confirmed.
 */
using UnityEngine;

[AddComponentMenu("UI/UICandle")]
[RequireComponent(typeof(UIDecoration))]
public class UICandle : MonoBehaviour
{
    protected SpriteRenderer flame;

    void OnEnable()
    {
        flame = transform.FindChild("flame").gameObject.GetComponent<SpriteRenderer>();
        flame.gameObject.SetActive(false);
    }

    void OnSpawn(UIDecorationPool.SpawnData data)
    {
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        flame.sortingOrder = sr.sortingOrder;
    }

    void OnConfirmCookLab()
    {
        flame.gameObject.SetActive(true);
    }
}
