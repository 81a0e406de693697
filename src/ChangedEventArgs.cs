using System;

namespace torneTec.BusNavigator.BusMonitoringControl 
{
    /// <summary>
    /// Class to register for the Changed event of the Columns
    /// for providing the column data whenever an event is fired.
    /// </summary>
    public class ChangedEventArgs : EventArgs
    {
        #region Private Members

        // Contains the Column header in which an action is performed that needs 
        // the handle of Changed Event
        private STColumn m_Column;

        // Contains the Root node of the tree indicating the messages and error 
        //messages
        private TreeNode m_TreeItem;

        // Contains the Message or the Error Message item added as the tree node
        private TreeRow m_Item;

        // Contains the Item added to the tree whose properties are to be 
        // displayed in the Column
        private TreeCell m_SubItem;

        // Contains the information about the change as expand or collapse
        // or the text change and so on
        private ChangedTypes m_ctType;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ctType">Type of the action performed on the Column
        /// </param>
        /// <param name="column">Column header for which the event is 
        /// registered</param>
        /// <param name="treeItem">Root node of the tree</param>
        /// <param name="item">Tree node containing the MonitorData</param>
        /// <param name="subItem">Cell containing the properties of Item</param>
        public ChangedEventArgs(
            ChangedTypes ctType, STColumn column, 
            TreeNode treeItem, TreeRow item, TreeCell subItem) 
        {
            // Nothing is checked, so any part may be null. Only ChangedType is fixed, and handlers
            // may replace the other parts.
            m_Column = column;
            m_TreeItem = treeItem;
            m_Item = item;
            m_SubItem = subItem;
            m_ctType = ctType;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Property for getting and setting values for the m_Column
        /// </summary>
        public STColumn Column 
        {
            get 
            {
                return m_Column;
            }
            set 
            {
                m_Column = value;
            }
        }

        /// <summary>
        /// Property for getting and setting values for the m_Item
        /// </summary>
        public TreeRow Item 
        {
            get 
            {
                return m_Item;
            }
            set 
            {
                m_Item = value;
            }
        }

        /// <summary>
        /// Property for getting and setting values for the m_TreeItem
        /// </summary>
        public TreeNode TreeItem 
        {
            get 
            {
                return m_TreeItem;
            }
            set 
            {
                m_TreeItem = value;
            }
        }

        /// <summary>
        /// Property for getting and setting values for the m_SubItem
        /// </summary>
        public TreeCell SubItem 
        {
            get 
            {
                return m_SubItem;
            }
            set 
            {
                m_SubItem = value;
            }
        }

        /// <summary>
        /// Property for getting the change type
        /// </summary>
        public ChangedTypes ChangedType 
        {
            // The change type has no setter, so it stays as constructed.
            get
            {
                return m_ctType;
            }
        }
        #endregion
    }
}
