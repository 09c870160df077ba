/*
 * Holds the supported speech products grouped by category with their display labels, a per-driver
 * flag for whether that product was connected, and a per-driver connection URI. Two property pairs
 * turn the flag and URI dictionaries into JSON strings and back, so they can be stored in settings
 * as text. The constructor fills the product list and sets every flag false, while the URI
 * dictionary stays null until ToVoxFamilyUris is assigned.
 */
using ScDriver;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace AssistantSeika
{
    internal class ProductOptions
    {
        /// <summary>
        /// The outer key is a group name such as "VOICEVOX", and each inner dictionary maps a
        /// driver to the label shown for it; each of the 28 drivers appears in exactly one group.
        /// </summary>
        public Dictionary<string, Dictionary<EnumScDriver, string>> ProductList;

        public Dictionary<EnumScDriver, bool> ProductCheckStatus;    // ある製品を接続したか。Disconnectの対象か

        /// <summary>
        /// The constructor leaves this null, and ToVoxFamilyUris is the only code here that assigns
        /// it.
        /// </summary>
        public Dictionary<EnumScDriver, string> VoxFamilyURIs;   // 製品ごとの接続先URI

        // 設定へ書き込む用にちょっと変換が必要
        public string ToStringCheckData
        {
            get
            {
                // DataContractJsonSerializer writes a Dictionary as an array of
                // {"Key":…,"Value":…} objects and writes enum keys as their numeric values, so the
                // stored string depends on EnumScDriver's numbering.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Dictionary<EnumScDriver, bool>));
                MemoryStream ms = new MemoryStream();
                ser.WriteObject(ms, this.ProductCheckStatus);
                // GetBuffer returns the whole internal buffer, which can be longer than the data
                // written, so only the first Length bytes are decoded.
                string s = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Close();
                return s;
            }
        }

        // 設定から読み込む
        public string ToCheckData
        {
            set
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Dictionary<EnumScDriver, bool>));
                // Null or "" means no saved setting and yields an empty dictionary, not the
                // all-false set from the constructor; a non-empty string that is not valid JSON
                // for this type throws from ReadObject to the caller.
                if (value != null && value != "")
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(value));
                    // Replaces the whole dictionary, so a driver missing from the saved string has
                    // no entry afterward, and indexing it would throw KeyNotFoundException.
                    this.ProductCheckStatus = (Dictionary<EnumScDriver, bool>)ser.ReadObject(ms);
                    ms.Close();
                }
                else
                { this.ProductCheckStatus = new Dictionary<EnumScDriver, bool>(); }  // ドライバチェックデータ

            }
        }
        // 設定へ書き込む用にちょっと変換が必要
        public string ToStringVoxFamilyUris
        {
            get
            {
                // Same array-of-Key/Value JSON with numeric enum keys as ToStringCheckData, with
                // string values.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Dictionary<EnumScDriver, string>));
                MemoryStream ms = new MemoryStream();
                ser.WriteObject(ms, this.VoxFamilyURIs);
                string s = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Close();
                return s;
            }
        }

        // 設定から読み込む
        public string ToVoxFamilyUris
        {
            set
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Dictionary<EnumScDriver, string>));
                // Same empty-input rule as ToCheckData: null or "" gives an empty dictionary, and
                // any other text must parse.
                if (value != null && value != "")
                {
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(value));
                    this.VoxFamilyURIs = (Dictionary<EnumScDriver, string>)ser.ReadObject(ms);
                    ms.Close();
                }
                else
                { VoxFamilyURIs = new Dictionary<EnumScDriver, string>(); }

            }
        }


        public ProductOptions()
        {

            this.ProductList = new Dictionary<string, Dictionary<EnumScDriver, string>>
            {
                {
                    "VOICEROID",
                    new Dictionary<EnumScDriver, string>()
                    {
                        { EnumScDriver.V2_64, "VOICEROID2(64bit)" },
                        { EnumScDriver.V6_64, "VOICEROID+ EX" },
                        { EnumScDriver.ND_64,"ガイノイドTalk"}

                    }
                }, {
                    "AITALK",
                    new Dictionary<EnumScDriver, string>()
                    {
                        { EnumScDriver.AIVOICE1_64,"A.I.VOICE" },
                        { EnumScDriver.AIVOICE5_64,"かんたん！ AITalk5"},
                        { EnumScDriver.AI_32,     "かんたん！ AITalk3" },
                        { EnumScDriver.AI_32_Ver6, "かんたん！ AITalk3 関西風"}

                    }
                }, {
                    "CeVIO",
                    new Dictionary<EnumScDriver, string>()
                    {
                        { EnumScDriver.CeVIO_64_V4, "CeVIO AI 8.1以降" },
                        { EnumScDriver.CEVIO_64,"CeVIO CS6.1 / CS7"}

                    }
                }, {
                    "OTHER",
                    new Dictionary<EnumScDriver, string>()
                    {
                        { EnumScDriver.VPK_64,"VOICEPEAK 1.2.1以降"},
                        { EnumScDriver.BOUYOMICHAN,"棒読みちゃん" },
                        { EnumScDriver.SOFTALK,"SofTalk" } 
                    }
                },                { "VOICEVOX", new Dictionary<EnumScDriver, string>() { 
                        { EnumScDriver.API_VOICEVOX, "VOICEVOX" },
                        { EnumScDriver.API_COEIROINK,"VOICEVOX Nemo" },
                        { EnumScDriver.API_COEIROINK_V2,"COEIROINKv2"},
                        { EnumScDriver.API_LMROID,"LMROID"},
                        { EnumScDriver.API_SHAREVOX,"SHAREVOX"},
                        { EnumScDriver.API_ITVOICE,"ITVOICE"},
                        { EnumScDriver.API_AIVIS_SPEECH, "Aivis-Speech Engine" }
                    }
                }, {
                    "VOICEVOX2ND",
                    new Dictionary<EnumScDriver, string>()
                    {
                        { EnumScDriver.API_VOICEVOX_2ND, "VOICEVOX 2nd" },
                        { EnumScDriver.API_COEIROINK_2ND,"VOICEVOX Nemo 2nd" },
                        { EnumScDriver.API_COEIROINK_V2_2ND,"COEIROINKv2 2nd"},
                        { EnumScDriver.API_LMROID_2ND,"LMROID 2nd"},
                        { EnumScDriver.API_SHAREVOX_2ND,"SHAREVOX 2nd"},
                        { EnumScDriver.API_ITVOICE_2ND,"ITVOICE 2nd"},
                        { EnumScDriver.API_AIVIS_SPEECH_2ND, "Aivis-Speech Engine 2nd" }
                    }
                },
                {
                    "SYSTEM",
                    new Dictionary<EnumScDriver, string>()
                    {
                        // SAPI5標準対応
                        { EnumScDriver.SAPI_32, "SAPI5 32bit" },
                        { EnumScDriver.SAPI_64, "SAPI5 64bit" }
                    }
                }
            };

            // Starts each of the same 28 drivers listed in ProductList as not connected, so
            // lookups by any listed driver succeed until ToCheckData replaces the dictionary.
            this.ProductCheckStatus = new Dictionary<EnumScDriver, bool>()
            {
                { EnumScDriver.V6_64, false },
                { EnumScDriver.V2_64, false },
                { EnumScDriver.CEVIO_64, false },
                { EnumScDriver.CeVIO_64_V4, false },
                { EnumScDriver.ND_64, false },
                { EnumScDriver.AIVOICE1_64, false },
                { EnumScDriver.AI_32, false },
                { EnumScDriver.AI_32_Ver6, false },
                { EnumScDriver.AIVOICE5_64, false },
                { EnumScDriver.VPK_64, false },
                { EnumScDriver.BOUYOMICHAN, false },
                { EnumScDriver.SOFTALK, false },
                { EnumScDriver.SAPI_32, false },
                { EnumScDriver.SAPI_64, false },
                { EnumScDriver.API_VOICEVOX, false },
                { EnumScDriver.API_COEIROINK, false },
                { EnumScDriver.API_COEIROINK_V2, false },
                { EnumScDriver.API_LMROID, false },
                { EnumScDriver.API_SHAREVOX, false },
                { EnumScDriver.API_ITVOICE, false },
                { EnumScDriver.API_AIVIS_SPEECH, false },
                { EnumScDriver.API_VOICEVOX_2ND, false },
                { EnumScDriver.API_COEIROINK_2ND, false },
                { EnumScDriver.API_COEIROINK_V2_2ND, false },
                { EnumScDriver.API_LMROID_2ND, false },
                { EnumScDriver.API_SHAREVOX_2ND, false },
                { EnumScDriver.API_ITVOICE_2ND, false },
                { EnumScDriver.API_AIVIS_SPEECH_2ND, false },
            };    // ドライバチェックデータ
        }
    }
}
