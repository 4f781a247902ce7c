/*
 * Declares an empty internal MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace CommonCode {
	internal class GlbUpdater : MonoBehaviour {

	}
}
