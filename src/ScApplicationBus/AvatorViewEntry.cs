/*
 * Describes one avatar row for the list grid and HTTP replies. The data contract attributes let
 * the serializer emit every property, including the alias rows the bridge adds for old CIDs.
 */
using System.Runtime.Serialization;

namespace ScApplicationBus
{
    /// <summary>
    /// アバター一覧のエントリー(グリッド表示とHTTPの応答に使う)
    /// </summary>
    [DataContract]
    public class AvatorViewEntry
    {
        [DataMember]
        public int cid { get; set; }

        [DataMember]
        public string AvatorName { get; set; }

        [DataMember]
        public string ProdName { get; set; }

        [DataMember]
        public string Platform { get; set; }

        // 旧CIDの別名エントリー
        [DataMember]
        public bool IsAlias { get; set; }
    }
}
