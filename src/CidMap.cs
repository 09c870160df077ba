using System;
using System.Collections.Generic;

namespace AssistantSeika
{
    /// <summary>
    /// Maps old character IDs to current ones. IDs with no entry pass through unchanged.
    /// </summary>
    internal class CidMap
    {
        public Dictionary<Int32, Int32> Map { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CidMap()
        {
            Map = new Dictionary<Int32, Int32>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mapdata"></param>
        public CidMap(Dictionary<Int32, List<Int32>> mapdata)
        {
            Map = new Dictionary<Int32, Int32>();
            // mapdata must contain key 0, or this indexer throws. Key 0 lists IDs that map to
            // themselves, so the loop skips it. An old ID listed under several other keys maps to
            // the key visited last. For example, {0:[7],5:[1,2]} gives 7→7, 1→5 and 2→5.
            mapdata[0].ForEach(x => Map[x] = x);
            foreach (KeyValuePair<Int32, List<Int32>> entry in mapdata)
            {
                if (entry.Key == 0)
                {
                    continue;
                }
                foreach(var oldCid in  entry.Value)
                {
                    if(!Map.ContainsKey(oldCid))
                    {
                        Map.Add(oldCid, entry.Key);
                    } else
                    {
                        Map[oldCid] = entry.Key;
                    }
                }
            }
        }

        /// <summary>
        /// 検索、デフォルトはそのまま
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public Int32 ConvertCid(Int32 cid)
        {
            // An unknown ID is returned as is, so 9 gives 9.
            if (!Map.ContainsKey(cid))
            {
                return cid;
            }
            return Map[cid];
        }
    }
}
