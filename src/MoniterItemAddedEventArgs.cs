using System;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusMonitoringControl 
{
    /// <summary>
    /// Class to register for the MonitorItemAdded event of the MonitoringGUI
    /// for providing the CAN data whenever an event is fired.
    /// </summary>
    public class MoniterItemAddedEventArgs : EventArgs
    {
        #region Private Members

        /// <summary>
        /// m_MonitorItemData contains the data to be added to the tree
        /// </summary>
        private IMonitorData[] m_MonitorItemData;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="monitorData">CAN data</param>
        public MoniterItemAddedEventArgs(IMonitorData[] monitorData) 
        {
            // The array is kept as passed, not copied, so later changes by the sender show
            // through.
            m_MonitorItemData = monitorData;
        }

        /// <summary>
        /// Property to get and set the m_MonitorItemData
        /// </summary>
        public IMonitorData[] MonitorItemData 
        {
            get 
            {
                return m_MonitorItemData;
            }
            set 
            {
                m_MonitorItemData = value;            
            }
        }
        #endregion
    }
}
