/*
 * Typed wrapper over CollectionBase that keeps CDownloadedCustomJobRecord items in the inherited
 * List, so callers can index, add, find and remove records without casting.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Obrefen.UAT.BusinessObjects;


namespace Obrefen.UAT.ServerCore
{
    /// <summary>
    /// Represent a collection of downloaded custom job records.
    /// </summary>
    class CDownloadedCustomJobRecordCollection : CollectionBase
    {
        public CDownloadedCustomJobRecordCollection()
        {
        }

        public CDownloadedCustomJobRecord this[int index]
        {
            get
            {
                // Each stored item is cast back to the record type on the way out.
                return (CDownloadedCustomJobRecord)List[index];
            }

            set
            {
                List[index] = value;
            }
        }


        /// <summary>
        /// Add an element to the collection.
        /// </summary>
        public int Add(CDownloadedCustomJobRecord aJobRecord)
        {
            // Returns the zero-based position of the new record, which equals the Count before the
            // call.
            return (List.Add(aJobRecord));
        }

        public int IndexOf(CDownloadedCustomJobRecord aJobRecord)
        {
            return (List.IndexOf(aJobRecord));
        }

        public void Insert(int index, CDownloadedCustomJobRecord aJobRecord)
        {
            List.Insert(index, aJobRecord);
        }

        public void Remove(int index)
        {
            // An index outside 0..Count-1 is ignored without an exception, unlike Insert and the
            // indexer, which pass bad indexes straight to the list.
            if ((index >= Count) || (index < 0))
            {
                return;
            }

            List.RemoveAt(index);
        }

        public bool Contains(CDownloadedCustomJobRecord aJobRecord)
        {
            return (List.Contains(aJobRecord));
        }

    }

}
