/*
 * Holds one entry of the fixed CID list. The bridge gives the dictionary key's CID to a scanned
 * avatar whose product name and avatar name equal Title and AvatorName, and its lookup reads only
 * those two properties.
 */
namespace ScApplicationBus
{
    /// <summary>
    /// アバター固定CIDリストのエントリー。Title(製品名)とAvatorNameが一致したアバターにキーのCIDを割り当てる
    /// </summary>
    public class ScProdAvator2Driver
    {
        public int Preset { get; set; }
        public string Title { get; set; }
        public string AvatorName { get; set; }
        public int Index { get; set; }
        public int DisplayIndex { get; set; }

        public ScProdAvator2Driver(int preset, string title, string avatorname, int index, int dispidx)
        {
            Preset = preset;
            Title = title;
            AvatorName = avatorname;
            Index = index;
            DisplayIndex = dispidx;
        }
    }
}
