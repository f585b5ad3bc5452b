// Stand-in for the Standard Assets blur image effect (UnityStandardAssets.ImageEffects.BlurOptimized): a component to enable; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour { }
}
