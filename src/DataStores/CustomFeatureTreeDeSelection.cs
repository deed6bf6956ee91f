using System.Collections.Generic;

namespace torneTec.SetupGen.Bootstrapper.Datastores
{
   /// <summary>
   /// Holds the custom feature tree deselection.
   /// </summary>
   public static class CustomFeatureTreeDeSelection
   {
      /// <summary>
      /// The loaded custom feature tree deselection.
      /// </summary>
      public static IList<string> LoadedCustomFeatureTreeDeSelection
      {
         // Both members are static, so every caller shares one list and one flag for the whole
         // process.
         get { return m_LoadedCustomFeatureTreeDeSelection; }
         set { m_LoadedCustomFeatureTreeDeSelection = value; }
      }

      /// <summary>
      /// True if the custom deselection succeeded.
      /// </summary>
      public static bool CustumDeSelectionSucceeded
      {
         get { return mCustumDeSelectionSucceeded; }
         set { mCustumDeSelectionSucceeded = value; }
      }

      private static IList<string> m_LoadedCustomFeatureTreeDeSelection = new List<string>();
      /// <summary>
      /// The flag starts as true, so it reads as succeeded until some caller sets it to false.
      /// </summary>
      private static bool mCustumDeSelectionSucceeded = true;
   }
}
