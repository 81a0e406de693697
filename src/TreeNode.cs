/*
 * One node of the monitor tree. It is identified by a key fixed at construction and holds its
 * child rows, its expanded state and the latest monitor data shown for it. Assigning different
 * data sets IsDirty, which the view updaters read and clear after they redraw.
 */
#region Using directives

using System;

#endregion
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class TreeNode
    {
        private string key;
        private TreeRows m_TreeRows;
        private TreeRow m_Row;
        private String m_Text ;
        /// <summary>
        /// Decides whether child rows count as visible; a node starts collapsed.
        /// </summary>
        private bool m_IsExpanded = false;
        private IMonitorData m_MonitorData;
        private Boolean m_IsDirty = false;

        #region Construction/Destruction
        public TreeNode(string key)
        {
            this.key = key;
            // The row collection is created with this node as its owner.
            this.m_TreeRows = new TreeRows(this);
        }
        #endregion

        #region Public Properties
        public string Key
        {
            get
            {
                return key;
            }
        }

        public TreeRow Row
        {
            get
            {
                // Created on first read and reused after that.
                if (m_Row == null)
                    m_Row = new TreeRow(this);

                return m_Row;
            }
        }

        public TreeRows TreeRows
        {
            get
            {
                return m_TreeRows;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return m_IsExpanded;
            }
            set
            {
                m_IsExpanded = value;
            }
        }

        public String Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
            }
        }

        public IMonitorData MonitorData
        {
            get
            {
                return m_MonitorData;
            }
            set
            {
                // Reference comparison: assigning the same object again does not mark the node
                // dirty.
                if (this.m_MonitorData != value)
                {
                    this.m_MonitorData = value;
                    this.m_IsDirty = true;
                }
            }
        }

        public bool IsDirty
        {
            get
            {
                return m_IsDirty;
            }
            set
            {
                m_IsDirty = value;
            }
        }
        #endregion
    }
}
