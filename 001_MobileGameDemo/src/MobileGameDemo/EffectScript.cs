/*
 * Holds a lifeTime value for other code to read; Start does nothing.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class EffectScript : MonoBehaviour {
		public float lifeTime = 2.0f;

		void Start () {

		}
	}
}
