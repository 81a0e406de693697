/*
 * Keeps the tree's nodes in list order and, beside the list, a dictionary from key to node so Find
 * does not scan the list. Add and Remove keep the two in step. Sort reorders only the list through
 * TreeNodeComparer. Clearing empties both and asks the owning view to repaint.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

#endregion
namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Summary description for TreeNodes.
    /// </summary>
    public class TreeNodes : CollectionBase
    {
        private Dictionary<string, TreeNode> m_InternalLookup = new Dictionary<string, TreeNode>();
        private BusMonitoringControlView m_Parent;

        #region Construction/Destruction
        public TreeNodes(BusMonitoringControlView newParent)
        {
            Parent = newParent;
        }
        #endregion

        #region Public methods and properties
        public TreeNode Find(string key)
        {
            // A missing key returns null rather than throwing.
            if (m_InternalLookup.ContainsKey(key))
            {
                return m_InternalLookup[key];
            }
            return null;
        }

        public void Sort(ColumnName nameOfColumn, SortDirection ascDesc, Internal.IBnMonitoringConfigurationProvider monitoringConfigurationProvider)
        {
            TreeNodeComparer comp = null;

            try
            {
                comp = new TreeNodeComparer(nameOfColumn, ascDesc, monitoringConfigurationProvider);
                // Sorts the inner list directly; the lookup is keyed, not indexed, so reordering
                // leaves it valid.
                InnerList.Sort(comp);
            }
            catch (Exception ex)
            {
                // Sort failures are reported here and not rethrown.
                torneTec.BusNavigator.BusConfigurationDocument.ErrorHandler.SetStackTraceMessage("Unknown error occured while sorting" + Environment.NewLine + ex.Message);
            }
        }

        public void Remove(TreeNode itemToRemove)
        {
            try
            {
                if (itemToRemove.Key != null)
                {
                    // Removes the entry only when it maps to this very node, so removing an older
                    // node with a duplicate key keeps the newer one findable.
                    if (m_InternalLookup.ContainsKey(itemToRemove.Key) && m_InternalLookup[itemToRemove.Key] == itemToRemove)
                    {
                        m_InternalLookup.Remove(itemToRemove.Key);
                    }
                }
                InnerList.Remove(itemToRemove);
            }
            catch { }
        }

        public int Add(TreeNode newNode)
        {
            // Nodes added while the view is FloatingNormal go into the list only, so Find cannot
            // return them.
            int index = List.Add(newNode);
            // As in Remove, only a node whose key is set goes into the lookup.
            if (this.Parent.MonitoringView != MonitoringViewType.FloatingNormal && newNode.Key != null)
            {
                // A duplicate key points the lookup at the newest node; the older node stays in
                // the list.
                if (m_InternalLookup.ContainsKey(newNode.Key))
                    m_InternalLookup[newNode.Key] = newNode;
                else
                    m_InternalLookup.Add(newNode.Key, newNode);
            }
            return index;
        }

        public BusMonitoringControlView Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                if (value != m_Parent)
                {
                    m_Parent = value;
                }
            }
        }
        #endregion

        #region Overrides
        protected override void OnClear()
        {
            // CollectionBase.Clear calls this before its own clearing; the view is invalidated so
            // the emptied tree is repainted.
            if (m_Parent != null)
                m_Parent.Invalidate();

            m_InternalLookup.Clear();
            InnerList.Clear();
        }
        #endregion

        public TreeNode this[int index]
        {
            get
            {
                // An index out of range returns null instead of throwing.
                try
                {
                    return (TreeNode)List[index];
                }
                catch { return null; }
            }
        }
    }
}
