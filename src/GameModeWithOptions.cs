/*
 * Serializable game mode and game modifier records with text forms for logging.
 */
using System;

[Serializable]
[PlayerAccountData(false, false)]
public class GameModeWithOptions {
	public string modeId;

	[ServerFieldInit("new float[0]")]
	public float[] options = new float[0];

	public GameModeWithOptions() {
	}

	public GameModeWithOptions(string mode, params float[] modeOptions) {
		this.modeId = mode;
		this.options = modeOptions;
	}

	public override string ToString() {
		// An empty options array prints as "Default Options" in place of a list.
		return string.Format("[{0} | {1}]", this.modeId, (this.options.Length == 0 ? "Default Options" : "Options : " + this.options.StringJoin(",")));
	}
}

[Serializable]
[PlayerAccountData(false, false)]
public class GameModifier {
	public string id;
	[ServerFieldInit("string.Empty")]
	public string param = string.Empty;

	public GameModifier() {
	}

	public override string ToString() {
		// An id "a" with param "b" prints "[a:b]"; a null or empty param prints "[a]".
		return string.Format("[{0}{1}]", this.id, string.IsNullOrEmpty(this.param) ? string.Empty : ":" + this.param);
	}
}
