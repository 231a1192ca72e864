/*
 * Pooled credits section: sets the section title and spawns one name row per entry.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementCreditsField : UIPoolObject
{
    [SerializeField] private Label sectionLabel = null; 
    [SerializeField] private Preview entriesPreview = null;

    public void Init(ProtoCreditsTuning.Section section)
    {
        sectionLabel.SetExact(section.title);
        // Removes rows left from an earlier use of this pooled field.
        UnspawnChildrenOfParent(entriesPreview.transform);
        for (int i = 0; i < section.entries.Length; i++)
        {
            // Loop-local copy so each callback reads its own entry.
            int index = i;
            this.SpawnChild<ElementCreditNameText>(entriesPreview, (ElementCreditNameText ecnt) =>
            {
                ecnt.Init(section.entries[index]);
            });
        }
        
    }
}
