/*
 * Provides a single public static slot holding a FriendsCharacterController reference.
 */
using UnityEngine;
using DG.Tweening;

namespace Friends2d
{
	public class Inventory : MonoBehaviour
	{
		public static FriendsCharacterController currentObjScrt;
	}
}
