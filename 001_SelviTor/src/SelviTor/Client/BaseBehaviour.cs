/*
 * Common base class for the client's MonoBehaviour components.
 */
using UnityEngine;

namespace SelviTor.Client {
	public class BaseBehaviour : MonoBehaviour {
	}
}
