/*
 * Serializable container for a list of steps whose fields, including the step ID, are all strings.
 */
using System.Collections.Generic;

namespace IxroDor.Pka
{
   [System.Serializable]
   public class StepData
   {
      public List<Step> Steps { get; set; }

      /// <summary>
      /// Starts with an empty list, so Steps is not null right after construction.
      /// </summary>
      public StepData()
      {
         Steps = new List<Step>();
      }

      [System.Serializable]
      public struct Step
      {
         public string Text { get; set; }
         public string Testable { get; set; }
         public string TestText { get; set; }
         public string StepId { get; set; }
         public string MoreInfoLabel { get; set; }
      }
   }
}
