using IxroDor.Zalrofen;
using UIFramework;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Zalrofen
{
	public class DeviceScreenManager : MonoBehaviour
	{
		public GameObject RotateDeviceUI;
		public GameObject LandscapeUI;
		public GameObject PortaitUI;
		public DeviceModeId DefaultStartingMode;

        private enum ListeningModeId
        {
            None,
            WaitingForPortait,
            WaitingForLandscape,
		}

		private ListeningModeId ListeningMode;		
		/// <summary>
		/// A static value survives scene loads. Awake therefore seeds it only while it is still
		/// Uninitialized, and later instances never override an existing mode.
		/// </summary>
		public static DeviceModeId DeviceMode {get; set;}
		public int TestDpi;

        private void Awake()
        {
			if (DeviceMode == DeviceModeId.Uninitialized)
			{
				DeviceMode = DefaultStartingMode;
			}
        }

        private void Update()
        {
            switch (ListeningMode)
            {
                case ListeningModeId.None:
                    break;
                case ListeningModeId.WaitingForPortait:
                    // Reads the physical device orientation, not Screen.orientation. Waiting ends
                    // only when the device is actually turned. FaceUp, FaceDown and Unknown match
                    // neither check.
                    if (IsScreenInPortaitMode())
                        ListeningMode = ListeningModeId.None;
                    break;
                case ListeningModeId.WaitingForLandscape:
                    if (IsScreenInLandscapeMode())
                        ListeningMode = ListeningModeId.None;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets a flag to keep watching if screen orientation has changed to landscape
        /// </summary>
		public void WaitForLandscapeMode()
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			ListeningMode = ListeningModeId.WaitingForLandscape;
		}

		public void WaitForPortaitMode()
		{
			Screen.orientation = ScreenOrientation.Portrait;
			ListeningMode = ListeningModeId.WaitingForPortait;
		}
		/// <summary>
		/// Sets the visibility of both landscape and portait specific content so we can make sure everything is ready with the antialising and
		/// whever the geometry won't flicker on the user when she tries to rotate the screen manually.
		/// </summary>
		/// <param name="isVisible">If set to <c>true</c> is visible.</param>
		public void SetVisibilityOfContents(bool isVisible)
		{
			// Only direct children are toggled. The LandscapeUI and PortaitUI containers
			// themselves stay active.
			for (int i = 0; i < LandscapeUI.transform.childCount; i++)
			{
				LandscapeUI.transform.GetChild(i).gameObject.SetActive(isVisible);
			}

			for (int i = 0; i < PortaitUI.transform.childCount; i++)
			{
				PortaitUI.transform.GetChild(i).gameObject.SetActive(isVisible);
			}
		}
		/// <summary>
		/// Returns true if the mobile device orientation is landscape.
		/// </summary>
		/// <returns></returns>
		public bool IsScreenInLandscapeMode()
		{
			if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
			{
				return true;
			}
			return false;
		}

		public bool IsScreenInPortaitMode()
		{
			if (Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
			{
				return true;
			}
			return false;
		}
	}
}
