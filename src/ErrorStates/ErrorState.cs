/*
 * Holds five process-wide error levels, one per setup phase, as static integers that start at
 * zero. Setters overwrite rather than accumulate, and ErrorLevelCollected adds all five into one
 * total.
 */
namespace torneTec.SetupGen.Bootstrapper.ErrorStates
{
    public class ErrorState
    {
        #region Private data
        private static int m_PreMsiErrorLevel_3 = 0;
        private static int m_GuiMsiErrorLevel_6 = 0;
        private static int m_PostMsiErrorLevel_7 = 0;
        private static int m_ExecuteErrorLevel_4 = 0;
        private static int m_InternalBSActionStoreErrorLevel_5 = 0;
        #endregion

        #region Public data
        public static int PreMsiErrorLevel_3
        {
            get { return m_PreMsiErrorLevel_3; }
            set { m_PreMsiErrorLevel_3 = value; }
        }
        
        public static int GuiMsiErrorLevel_6
        {
            get { return m_GuiMsiErrorLevel_6; }
            set { m_GuiMsiErrorLevel_6 = value; }
        }
        
        public static int PostMsiErrorLevel_7
        {
            get { return m_PostMsiErrorLevel_7; }
            set { m_PostMsiErrorLevel_7 = value; }
        }
        
        public static int ExecuteErrorLevel_4
        {
            get { return m_ExecuteErrorLevel_4; }
            set { m_ExecuteErrorLevel_4 = value; }
        }
        
        public static int InternalBSActionStoreErrorLevel_5
        {
            get { return m_InternalBSActionStoreErrorLevel_5; }
            set { m_InternalBSActionStoreErrorLevel_5 = value; }
        }
        
        /// <summary>
        /// The total is a plain sum. With the values VariablePattern writes, a GUI/MSI failure
        /// (-100000) plus an execute failure (-1000) gives -101000.
        /// </summary>
        public static int ErrorLevelCollected
        {
            get { return PreMsiErrorLevel_3 + ExecuteErrorLevel_4 + InternalBSActionStoreErrorLevel_5 + GuiMsiErrorLevel_6 + PostMsiErrorLevel_7; }
        }
        #endregion
    }
}
