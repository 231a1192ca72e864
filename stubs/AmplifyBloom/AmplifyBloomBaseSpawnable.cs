// Stand-in for the Amplify Bloom camera image effect (AmplifyBloom; not the real library): a
// component on the camera that draws nothing here.
using UnityEngine;

namespace AmplifyBloom
{
	public class AmplifyBloomBaseSpawnable : MonoBehaviour
	{
	}
}
