/*
 * Chooses the starting scene from the device's screen. On the third Update it sets
 * DeviceScreenManager.DeviceMode and loads one of three scenes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxroDor.Zalrofen
{
    public class BootApp : MonoBehaviour
    {
        public int TestDpi = 264;
        int counter = 0;
        public bool CheckForTabletVersionAtBoot;

        // Update is called once per frame
        void Update()
        {
            // The load happens only when counter equals 2, that is on the third Update call. Later
            // calls just increment past 2.
            if (counter == 2)
            {
                string sceneName = "MainScene";

                DeviceScreenManager.DeviceMode = DeviceModeId.Phone;

                if (CheckForTabletVersionAtBoot && AreWeRunningOnLargeTouchscreenDevice())
                {
                    sceneName = "TestIpadVersion";
                    DeviceScreenManager.DeviceMode = DeviceModeId.Tablet;
                }

                float w = Screen.width;
                float h = Screen.height;

                // The aspect check runs last and overrides the tablet choice. For example,
                // 1080x2220 gives 0.486, which is below 0.49, so it selects "S8Scene" as a phone.
                if (w/h<0.49f)
                {
                    Debug.Log("S8 style aspect detected, loading that scene");
                    sceneName = "S8Scene";
                    DeviceScreenManager.DeviceMode = DeviceModeId.Phone;
                }

                SceneManager.LoadScene(sceneName);
            }
            counter++;
        }

        /// <summary>
        /// Returns true for a matching model string or a diagonal of at least 6 inches. A dpi
        /// outside (25, 1000) is replaced by 150. For example, 1080x1920 at 440 dpi gives 2.45 by
        /// 4.36 inches, about 5.0 inches, so it returns false.
        /// </summary>
        public bool AreWeRunningOnLargeTouchscreenDevice() 
        {
            if (SystemInfo.deviceModel.Contains("iPad"))
                return true;

            // The number of backing pixels per real-world inch.
            var dpi = Screen.dpi;

            // Screen size in inches
            if (dpi <= 25 || dpi >= 1000)
                dpi = 150f;

            float width_inches = Screen.width / dpi;
            float height_inches = Screen.height / dpi;

            // Inches from corner to center
            float size_inches =
                Mathf.Sqrt(
                    Mathf.Pow(width_inches, 2) +
                    Mathf.Pow(height_inches, 2));

            Debug.Log("Getting device inches: " + size_inches);

            if (size_inches >= 6)
                return true;

            return false;
        }
    }
}
