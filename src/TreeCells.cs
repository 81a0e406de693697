using System;
using System.Collections.Generic;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class TreeCells : System.Collections.CollectionBase
    {
        /// <summary>
        ///		Retrieves the TreeCell at the index, adding empty cells as needed
        /// </summary>
        public TreeCell this[int index]
        {
            get
            {
                int i = 0;
                // Pads the collection with empty cells so that reading past the end extends the
                // row instead of throwing.
                while (this.List.Count <= index)
                {
                    TreeCell pCell = new TreeCell();
                    this.List.Add(pCell);

                    // Adds at most 27 cells per call. For a larger gap, the cast below throws
                    // ArgumentOutOfRangeException. A negative index also throws there.
                    if (i++ > 25)
                    {
                        break;
                    }
                }

                return (TreeCell)this.List[index];
            }
        }

        /// <summary>
        ///		Appends the cell to the end of the collection
        /// </summary>
        /// <param name="subItem">Cell to append</param>
        /// <returns>Index of the location where appended</returns>
        public int Add(TreeCell subItem)
        {
            return this.Insert(-1, subItem);
        }

        /// <summary>
        ///	Inserts the cell at a nIndex
        /// </summary>
        /// <param name="nIndex">Index at which to be inserted</param>
        /// <param name="subItem">Cell to insert</param>
        /// <returns>Index of the location where inserted</returns>
        public int Insert(int nIndex, TreeCell subItem)
        {
            // Any negative index means append, and the returned position is then the actual index
            // that was added.
            if (nIndex < 0)
            {
                nIndex = this.List.Add(subItem);
            }
            else
            {
                this.List.Insert(nIndex, subItem);
            }

            return nIndex;
        }
    }
}
