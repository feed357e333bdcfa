// Stand-in for UnityEngine.EventSystems: the UI base class.
namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Empty here; Unity's UIBehaviour is abstract and adds IsActive and other virtual callbacks.
	/// </summary>
	public class UIBehaviour : MonoBehaviour { }
}
