/*
 * A component that keeps an array of Unity objects set in the inspector.
 */
using UnityEngine;

public class CollectionLauncherAssets : MonoBehaviour 
{
	public Object[] assets;
}
