/*
 * Holds one process-wide list of application items, kept unique by their combined name-version
 * key, and hands back the stored instance for any duplicate.
 */
using System.Collections.Generic;

namespace Valtevia.Client.AutoCAD
{
    public static class History
    {
        public static List<AppItem> HistoryList = new List<AppItem>();

        /// <summary>
        /// Callers should keep the returned item, since a duplicate argument is not stored.
        /// </summary>
        public static AppItem AddItem(AppItem item)
        {
            AppItem existItem = IsExist(item);

            if (existItem == null)
            {
                HistoryList.Add(item);
                return item;
            }
            else 
            { 
                return existItem;
            }
        }

        /// <summary>
        /// Linear scan returning the first match, or null when none matches.
        /// </summary>
        public static AppItem IsExist(AppItem item)
        {
            AppItem existItem = null;

            foreach (AppItem i in HistoryList)
            {
                if (i.IsEquals(item))
                {
                    existItem = i;
                    break;
                }
            }

            return existItem;
        }
    }
}
