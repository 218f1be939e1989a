/*
 * Pushes the ambient color and intensity into global shader values at start. In the editor outside
 * play mode, it pushes them again whenever either inspector value changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WJAmbient : MonoBehaviour
{
	public Color Ambient;
	public float Indensity;

	private Color mOldAmbient;
	private float mOldIndensity;

	[HideInInspector]public static Light mDirLight;
	// Use this for initialization
	void Start ()
	{
		mDirLight = GetComponent<Light>();
		SetShader();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!Application.isPlaying)
		{
			// Comparing with the cached copies avoids setting the globals every frame.
			if(mOldAmbient != Ambient ||
				mOldIndensity != Indensity)
			{
				SetShader();
			}
		}
	}

	void SetShader()
	{
		Shader.SetGlobalColor("_AmbientWJ", Ambient);
		Shader.SetGlobalFloat("_AmbientWJIntensity", Indensity);
		mOldAmbient = Ambient;
		mOldIndensity = Indensity;
	}
}
