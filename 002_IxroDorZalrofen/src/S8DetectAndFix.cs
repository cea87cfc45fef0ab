/*
 * At startup, compares screen width over height against 0.49 and, when the screen is narrower,
 * sets the reference height of both canvas scalers to one fixed value while keeping their
 * reference widths.
 */
using IxroDor.Zalrofen;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Zalrofen
{

	public class S8DetectAndFix : MonoBehaviour
	{
		public CanvasScaler _MainCanvasScaler;
		public CanvasScaler _ScreensCanvasScaler;

		const int _S8RefResY = 2701;		

		void Awake()
		{
			float width = Screen.width;
			float height = Screen.height;
			float aspect = width / height;

			Debug.Log("Width = " + width);
			Debug.Log("Height = " + height);
			Debug.Log("Aspect = " + aspect);
			// For example, 1080 by 2220 gives about 0.486 and applies the change, while 1080 by
			// 1920 gives 0.5625 and leaves both scalers as they are.
			if (aspect < 0.49f)
			{
				Debug.Log( "S8 style aspect detected, applying fixes" );
				Vector2 t;
				t = _MainCanvasScaler.referenceResolution;
				t.y = _S8RefResY;
				_MainCanvasScaler.referenceResolution = t;

				t = _ScreensCanvasScaler.referenceResolution;
				t.y = _S8RefResY;
				_ScreensCanvasScaler.referenceResolution = t;				
			}
		}
	}
}
