/*
 * Typed CollectionBase list of CDownloadedJobRecord objects; DownloadJobRecords adds one per job
 * it keeps and clears the list when the user cancels.
 */
using System;
using System.Collections;


namespace Obrefen.UAT.ServerCore
{
    /// <summary>
    /// Represent a collection of downloaded job records.
    /// </summary>
    class CDownloadedJobRecordCollection : CollectionBase
    {
        public CDownloadedJobRecordCollection()
        {
        }

        public CDownloadedJobRecord this[int index]
        {
            get
            {
                // Items are cast back to the record type on read.
                return (CDownloadedJobRecord)List[index];
            }

            set
            {
                List[index] = value;
            }
        }


        /// <summary>
        /// Add an element to the collection.
        /// </summary>
        public int Add(CDownloadedJobRecord aJobRecord)
        {
            // Returns the zero-based position of the added record.
            return (List.Add(aJobRecord));
        }

        public int IndexOf(CDownloadedJobRecord aJobRecord)
        {
            return (List.IndexOf(aJobRecord));
        }

        public void Insert(int index, CDownloadedJobRecord aJobRecord)
        {
            List.Insert(index, aJobRecord);
        }

        public void Remove(int index)
        {
            // Out-of-range indexes are ignored without an exception; Insert and the indexer do not
            // check.
            if ((index >= Count) || (index < 0))
            {
                return;
            }

            List.RemoveAt(index);
        }

        public bool Contains(CDownloadedJobRecord aJobRecord)
        {
            return (List.Contains(aJobRecord));
        }

    }

}
