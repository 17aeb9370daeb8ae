// Stand-ins for the camera image effects (Amplify Color grading, motion blur, contrast stretch, wiggle):
// plain components holding the settings the game sets; nothing is rendered.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public float BlendAmount;
	public Texture LutTexture;
	public Texture LutBlendTexture;
	public Texture MaskTexture;
}

public class MotionBlur : MonoBehaviour
{
	public float blurAmount;
}

public class ContrastStretchEffect : MonoBehaviour { }

public class PP_Wiggle : MonoBehaviour
{
	public Shader shader;
	public float speed;
	public float amplitude;
}
