/*
 * Keeps one process-wide table of engine base URIs for the VOICEVOX family and their second
 * instances, starting from fixed loopback defaults. Reads and writes of the current table lock on
 * that table. The default table never changes after construction and is read without locking.
 * Callers get a copy of the current table, so edits they make to it do not reach this table.
 */
using System.Collections.Generic;

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// VOICEVOX系製品の接続先URI管理(インスタンスは一つ)
    /// </summary>
    public class UriManage
    {
        /// <summary>
        /// Field initializers run before the constructor body, so DefaultURIs is already filled
        /// when the private constructor copies it.
        /// </summary>
        private static readonly UriManage Instance = new UriManage();

        // 既定のURI
        private readonly Dictionary<EnumScDriver, string> DefaultURIs = new Dictionary<EnumScDriver, string>()
        {
            { EnumScDriver.API_VOICEVOX, "http://127.0.0.1:50021" },
            { EnumScDriver.API_COEIROINK, "http://127.0.0.1:50121" },
            { EnumScDriver.API_COEIROINK_V2, "http://127.0.0.1:50032" },
            { EnumScDriver.API_LMROID, "http://127.0.0.1:50073" },
            { EnumScDriver.API_SHAREVOX, "http://127.0.0.1:50025" },
            { EnumScDriver.API_ITVOICE, "http://127.0.0.1:49540" },
            { EnumScDriver.API_AIVIS_SPEECH, "http://127.0.0.1:10101" },
            { EnumScDriver.API_VOICEVOX_2ND, "http://127.0.0.1:50022" },
            { EnumScDriver.API_COEIROINK_2ND, "http://127.0.0.1:50122" },
            { EnumScDriver.API_COEIROINK_V2_2ND, "http://127.0.0.1:50033" },
            { EnumScDriver.API_LMROID_2ND, "http://127.0.0.1:50074" },
            { EnumScDriver.API_SHAREVOX_2ND, "http://127.0.0.1:50026" },
            { EnumScDriver.API_ITVOICE_2ND, "http://127.0.0.1:49541" },
            { EnumScDriver.API_AIVIS_SPEECH_2ND, "http://127.0.0.1:10102" },
        };

        // 現在のURI
        private readonly Dictionary<EnumScDriver, string> URIs;

        private UriManage()
        {
            URIs = new Dictionary<EnumScDriver, string>(DefaultURIs);
        }

        public static UriManage GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// 現在のURI一覧(写し)
        /// </summary>
        public Dictionary<EnumScDriver, string> GetURIs
        {
            get
            {
                lock (URIs)
                {
                    // Returns a new dictionary so callers can change or enumerate it without
                    // holding the lock.
                    return new Dictionary<EnumScDriver, string>(URIs);
                }
            }
        }

        public string GetURIString(EnumScDriver prod)
        {
            lock (URIs)
            {
                // Gives null rather than an exception for a product without an entry, such as any
                // SAPI or VOICEROID value.
                return URIs.ContainsKey(prod) ? URIs[prod] : null;
            }
        }

        public string GetDefaultURIString(EnumScDriver prod)
        {
            return DefaultURIs.ContainsKey(prod) ? DefaultURIs[prod] : null;
        }

        /// <summary>
        /// VOICEVOX系製品以外は無視する
        /// </summary>
        public void ChangeURIString(EnumScDriver prod, string uri)
        {
            lock (URIs)
            {
                // Only products present in the default table can be changed, which keeps the
                // current table's keys fixed at those 14 products.
                if (DefaultURIs.ContainsKey(prod))
                {
                    URIs[prod] = uri;
                }
            }
        }
    }
}
