/*
 * Destroys this component's whole GameObject when Destory is called.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class DestroySelf : MonoBehaviour {
		public void Destory()
		{
			Destroy(gameObject);
		}
	}
}
