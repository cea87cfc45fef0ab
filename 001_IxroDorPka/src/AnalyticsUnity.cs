// Stand-in for the analytics service, which is not rebuilt here: it records each event and logs it.
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor
{
    public static class AnalyticsUnity
    {
        public static readonly List<string> Events = new List<string>();

        public static void EndTestPhase(int score, bool completed)
        {
            Record("EndTestPhase " + score + " " + completed);
        }

        public static void EndLearnPhase()
        {
            Record("EndLearnPhase");
        }

        static void Record(string analyticsEvent)
        {
            Events.Add(analyticsEvent);
            Debug.Log("Analytics: " + analyticsEvent);
        }
    }
}
