/*
 * A mutable holder for a named internal action: its name, a method string and an argument string,
 * plus a helper that splits the argument string and a delegate type for a method that takes that
 * string and reports success as bool.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Is using for description of dependencies.
    /// </summary>
    public class InternalBSAction
    {
        #region Local variables
        private string m_name;
        private string m_arguments;
        private string m_method;
        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InternalBSAction()
        {
            // Only this constructor initialises the argument string; with the other two Args stays
            // null until set, and here Method stays null.
            m_name = string.Empty;
            m_arguments = string.Empty;
        }

        /// <summary>
        /// Constructor with arguments.
        /// </summary>
        /// <param name="name">InternalBSActions name.</param>
        public InternalBSAction(string name)
        {
            m_name = name;
        }

        public InternalBSAction(string name,string method)
        {
            m_method = method;
            m_name = name;
        }
        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Args
        {
            get { return m_arguments; }
            set { m_arguments = value; }
        }

        public string Method
        {
            get { return m_method; }
            set { m_method = value; }
        }
        #endregion

        #region Callable Methods
        /// <summary>
        /// A method matching this takes the raw argument string, as held in Args, and returns true
        /// or false.
        /// </summary>
        public delegate bool ExecuteInternalBSActionMethod(string args);
        #endregion

        #region Inner Functions

        /// <summary>
        /// Splits on every single space, so consecutive spaces yield empty entries: "a  b" gives a,
        /// an empty string and b. A null argument throws NullReferenceException.
        /// </summary>
        public string[] parseArgs(string arguments)
        {
            return arguments.Split(' ');
        }
        #endregion
    }

}
