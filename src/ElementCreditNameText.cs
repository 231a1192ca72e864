/*
 * Pooled label row that shows one credits entry string through SetExact.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementCreditNameText : UIPoolObject
{
    [SerializeField] private Label label = null;

    public void Init(string text)
    {
        label.SetExact(text);
    }
}
