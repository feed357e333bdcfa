// Stand-in for the CurvedUI package: keeps the angle the UI would be curved by.
using UnityEngine;

namespace CurvedUI
{
	public class CurvedUISettings : MonoBehaviour
	{
		public int Angle = 90;
		public void SetUIAngle(int angle) { Angle = angle; }
	}
}
