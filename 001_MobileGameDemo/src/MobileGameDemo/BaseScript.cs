/*
 * Empty MonoBehaviour base that CollisionScript derives from.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class BaseScript : MonoBehaviour {
	}
}
