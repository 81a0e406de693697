using System;
using System.Collections.Generic;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Class ColumnCollection containing a collection of columns
    /// </summary>
    public class ColumnCollection : System.Collections.CollectionBase
    {
        #region Constructors/Destructors
        public ColumnCollection()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Index for accessin the columns
        /// </summary>
        /// <param name="nColumnIndex">Value of the index</param>
        /// <returns> the column based on the input value</returns>
        public STColumn this[int nColumnIndex]
        {
            get
            {
                // An index out of range throws. Unlike TreeRows, this indexer does not return
                // null.
                return List[nColumnIndex] as STColumn;
            }
        }

        /// <summary>
        /// Property to calculate the width of the columns
        /// </summary>
        public int Width
        {
            get
            {
                // Adds up every column. Three default columns give 300.
                int nTotalWidth = 0;

                foreach (STColumn col in List)
                {
                    nTotalWidth += col.Width;
                }

                return nTotalWidth;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method to add a range of cells to the collection
        /// </summary>
        /// <param name="columns">Array of STColumns to be added</param>
        public void AddRange(STColumn[] columns)
        {
            // This goes through InnerList, so CollectionBase's OnInsert and OnValidate hooks are
            // not called for these columns.
            InnerList.AddRange(columns);
        }

        /// <summary>
        /// Method to remove the column from the 
        /// given index of the collection
        /// </summary>
        /// <param name="nColumnIndex">Column to delete</param>
        public void Remove(int nColumnIndex)
        {
            // An index out of range is ignored rather than throwing.
            if (nColumnIndex >= Count || nColumnIndex < 0)
                return;

            List.RemoveAt(nColumnIndex);
        }

        /// <summary>
        /// Method to clear the collection of the columns
        /// </summary>
        public new void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// Method to get the index of the given column from 
        /// the collection
        /// </summary>
        /// <param name="column">column whose index is to be found</param>
        /// <returns>index of the column as integer</returns>
        public int IndexOf(STColumn column)
        {
            return List.IndexOf(column);
        }
        #endregion
    }    

    public class STColumn
    {
        #region Private Members
        /// <summary>
        /// A new column is 100 wide and titled "Column" until set otherwise.
        /// </summary>
        private int m_nWidth = 100;
        private string m_strText = "Column";
        #endregion

        #region Constructors/Destructors
        public STColumn() 
        {
        }

        public STColumn(string name) 
        {
            this.Text = name;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Property for the width of the column for getting
        /// and setting the value
        /// </summary>
        public int Width 
        {
            get 
            {
                return m_nWidth;
            }
            set 
            {
                if (m_nWidth != value)
                    m_nWidth = value;
            }
        }

        /// <summary>
        /// Property for the Text of the column for getting 
        /// and setting the value
        /// </summary>
        public String Text 
        {
            get 
            {
                return m_strText;
            }
            set 
            {
                if (m_strText != value)
                    m_strText = value;
            }
        }
        #endregion
    }
}
