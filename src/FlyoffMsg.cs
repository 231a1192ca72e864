/*
 * Holds the data for one floating text message. It pairs that data with its key and with its
 * on-screen component once one exists. The wrapper's UpdateAndExtend changes the stored text. When
 * a text component is live, it also pushes the text to it and restarts its lifetime.
 */
using UnityEngine;

public class FlyoffMsg
{
	public string PrefabName;
	public string Text;
	public Vector3 Pos;
	public int Hash;
	public StatScalarLocal ValI;

	public FlyoffMsg(string text, Vector3 pos, string prefabName = null, int hash = 0)
	{
		Text = text;
		Pos = pos;
		PrefabName = prefabName;
		Hash = hash;
	}

	public override string ToString()
	{
		return Text;
	}

	public void UpdateAndExtend(string text, StatScalarLocal valI)
	{
		Text = text;
		ValI = valI;
	}
}

public class FlyoffMsgWrapped
{
	public FlyoffKey key;
	public FlyoffMsg msg;
	public FlyoffText textComponent;
	public FlyoffMsgWrapped()
	{
	}

	public void UpdateAndExtend(string newText, StatScalarLocal valI)
	{
		msg.UpdateAndExtend(newText, valI);
		// A message still pending has no component. Its new text is shown when Bind reads it at
		// fire time.
		if (textComponent != null)
		{
			textComponent.UpdateAndExtend(msg);
		}
	}
}
