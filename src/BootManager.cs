using UnityEngine;
using UnityEngine.SceneManagement;

public class BootManager : MonoBehaviour
{

	// Use this for initialization
	void Awake ()
	{
		// Check command line
		bool isServer = CommandLineManager.Instance.isServer;
        // LoadScene in single mode unloads this boot scene. Both scene names must be in the build
        // settings.
        if (isServer)
		{
			SceneManager.LoadScene("ServerBoot");
		}
		else
		{
			SceneManager.LoadScene("ClientBoot");
		}
	}

}
