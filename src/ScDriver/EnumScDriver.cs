/*
 * Numbers the products so that settings, URI tables and CID bases can key on them, with each range
 * grouping one family. Each second-instance VOICEVOX family member sits exactly 10 above its
 * first-instance member, for example API_VOICEVOX 41 and API_VOICEVOX_2ND 51.
 */
namespace ScDriver
{
    /// <summary>
    /// 製品(ドライバ)番号。設定には数値で保存されるので、番号は変えないこと。
    /// ENM_TYPE_* の多くは製品カタログ側の名前の別名。
    /// </summary>
    public enum EnumScDriver
    {
        // 空白(チェックボックスを作らない)
        ENM_TYPE_NONE = 0,

        // VOICEROID
        V2_64 = 1,
        V6_64 = 2,
        ND_64 = 3,

        // AITALK
        AIVOICE1_64 = 11,
        AIVOICE5_64 = 12,
        AI_32 = 13,
        AI_32_Ver6 = 14,

        // CeVIO
        CeVIO_64_V4 = 21,
        CEVIO_64 = 22,

        // OTHER
        VPK_64 = 31,
        BOUYOMICHAN = 32,
        SOFTALK = 33,

        // VOICEVOX family
        API_VOICEVOX = 41,
        API_COEIROINK = 42,
        API_COEIROINK_V2 = 43,
        API_LMROID = 44,
        API_SHAREVOX = 45,
        API_ITVOICE = 46,
        API_AIVIS_SPEECH = 47,

        // VOICEVOX family 2nd
        API_VOICEVOX_2ND = 51,
        API_COEIROINK_2ND = 52,
        API_COEIROINK_V2_2ND = 53,
        API_LMROID_2ND = 54,
        API_SHAREVOX_2ND = 55,
        API_ITVOICE_2ND = 56,
        API_AIVIS_SPEECH_2ND = 57,

        // SAPI5
        SAPI_32 = 61,
        SAPI_64 = 62,

        // 廃止製品(保存済み設定の引継ぎ用)
        ENM_TYPE_KS_QSM_MSSAPI = 901,
        ENM_TYPE_COEIROINK = 902,

        // 画面側の呼び名(カタログの製品の別名)
        ENM_TYPE_VOICEVOX = API_VOICEVOX,
        ENM_TYPE_VOICEVOXNEMO = API_COEIROINK,
        ENM_TYPE_COEIROINKV2 = API_COEIROINK_V2,
        ENM_TYPE_LMROID = API_LMROID,
        ENM_TYPE_SHAREVOX = API_SHAREVOX,
        ENM_TYPE_ITVOICE = API_ITVOICE,
        ENM_TYPE_AIVISSPEECH = API_AIVIS_SPEECH,
        ENM_TYPE_VOICEPEAK_WEB = VPK_64,
        ENM_TYPE_KS_SAPI = SAPI_32,
        /// <summary>
        /// This name and the next both equal SAPI_64 (62), so Enum.ToString on 62 may return any of
        /// the names that share it, while parsing either name gives the same value.
        /// </summary>
        ENM_TYPE_KS_SAPI_AZ_ONLY = SAPI_64,
        ENM_TYPE_KS_QSM_MSSAPI_GRADE2 = SAPI_64,
    }
}
