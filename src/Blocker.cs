/*
 * An invisible graphic: it builds no mesh and skips geometry updates, so it draws nothing while
 * still being a Graphic the UI can raycast against.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[ExecuteInEditMode]
public class Blocker : MaskableGraphic
{
    protected override void UpdateGeometry()
    {
    }
	protected override void OnPopulateMesh(VertexHelper toFill)
	{

	}
}
