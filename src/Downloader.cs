/*
 * Downloads a JSON index of versioned content from the configured base URL. For each of the
 * message list, the avatar fix list and the character-ID replacement map, it keeps the copy cached
 * under LocalApplicationData unless the index lists a newer version or nothing is cached. Load
 * fills the four public fields, reports messages and the avatar list version through events, and
 * always ends by writing all four fields back to disk with SaveASContents. When the index cannot
 * be fetched, Load uses only the cached files. The data contract classes below define the JSON
 * shape shared by the downloads and the cache files.
 */
using System.Net;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace AssistantSeika
{
    /// <summary>
    /// Load is the entry point that sets the four public fields; SaveASContents, DeleteAsContents
    /// and PushAvatorInfo can also be called on their own.
    /// </summary>
    internal class Downloader : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares the client made by the latest constructor, and Dispose
        /// on any instance sets it to null for all of them. Each request sets the User-Agent header
        /// on it before sending.
        /// </summary>
        private static WebClient Client;

        /// <summary>
        /// Filled by Load, and may stay null when both the download and the cache fail;
        /// SaveASContents writes these fields to disk as they are.
        /// </summary>
        public AsInfo2 MyAsInfo;
        public AsInfoMessages2 MyAsMessages;
        public ASAvatorFixList2 MyAvatorLookups;
        public ASAvatorCidMap2 MyAsCidLookups;

        private string StartVersion01 = "";
        private string UserAgentFetcherStr = "AssistantSeikaFetch-5.0";
        private string UserAgentPublisherStr = "AssistantSeikaPush-5.0";

        /// <summary>
        /// Read from application settings when the instance is built; the URL formats below append
        /// "/asinfo.json" or "/ascontent-{id}.json" to it.
        /// </summary>
        private readonly string urlbase = AssistantSeika.Properties.Settings.Default.ContentsBaseURL;
        private const string urlbaseRepo = @"https://updates.example/echoseika/dummy/";

        /// <summary>
        /// {0} is urlbase and {1} is the Id of an AsInfoEntry2, so an Id of "abc" gives urlbase
        /// followed by "/ascontent-abc.json".
        /// </summary>
        private const string urlAsInfo = "{0}/asinfo.json";
        private const string urlAsContent = "{0}/ascontent-{1}.json";

        /// <summary>
        /// Base folder for the four cache paths; the constructor creates its fendaLio subfolder
        /// before any file there is opened.
        /// </summary>
        private string basepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// {0} is LocalApplicationData, giving %LOCALAPPDATA%\fendaLio\asinfo.dat and so on. The
        /// constructor creates the fendaLio folder.
        /// </summary>
        private string pathAsInfo = "{0}\\fendaLio\\asinfo.dat";
        private string pathAsInfoMessages = "{0}\\fendaLio\\message.dat";
        private string pathAvatorFixList = "{0}\\fendaLio\\avatorsdef.dat";
        private string pathReplaceCidmap = "{0}\\fendaLio\\cidmap.dat";

        public delegate void CallEventHandlerLogMessage(ScFunctions.MessageEventArgs e);
        public delegate void CallEventHandlerMessage(string mess);
        public delegate void CallEventHandlerVersion(string verstr);

        /// <summary>
        /// Log, AddMessage and Version raise these events without a null check, so each needs a
        /// subscriber before Load or any loader that can log is called.
        /// </summary>
        public event CallEventHandlerLogMessage OnLog;
        public event CallEventHandlerMessage OnAddMessage;
        public event CallEventHandlerVersion OnVersion;

        /// <summary>
        /// Replaces the shared WebClient and creates the cache folder; CreateDirectory does nothing
        /// when the folder already exists.
        /// </summary>
        public Downloader(string startinfover)
        {
            Client = new WebClient();
            StartVersion01 = startinfover;
            Directory.CreateDirectory(string.Format("{0}\\fendaLio", basepath));
        }

        /// <summary>
        /// After this, a download through any instance hits the null Client; the loaders catch that
        /// exception, log it and return null.
        /// </summary>
        public void Dispose()
        {
            if (Client != null)
            {
                Client.Dispose();
                Client = null;
            }
        }

        /// <summary>
        /// Wraps the text with code 0 in MessageEventArgs and raises OnLog.
        /// </summary>
        private void Log(string text)
        {
            OnLog(new ScFunctions.MessageEventArgs(0, text));
        }

        private void AddMessage(string mess)
        {
            OnAddMessage(mess);
        }

        private void Version(string verstr)
        {
            OnVersion(verstr);
        }

        /// <summary>
        /// 情報をロードする
        /// </summary>
        public void Load()
        {
            //本体情報Download
            this.MyAsInfo = LoadAsInfo();
            // The index fetch failed, and the error was already logged, so Load falls back to the
            // cached files.
            if (this.MyAsInfo == null)
            {
                //Infoが何らかの理由で取れなかったら、
                // ローカルファイルからもとりあえずロードして続ける。
                try
                {
                    // All four local loads share one try, so an exception stops the rest and
                    // leaves the later fields unchanged; the empty catch lets Load go on to
                    // SaveASContents.
                    this.MyAsMessages = LoadLocalAsInfoMessages();
                    this.MyAvatorLookups = LoadLocalAvatorFixList();
                    this.MyAsCidLookups = LoadLocalReplaceCidmap();
                    this.MyAsInfo = LoadLocalAsInfo();
                }
                catch (Exception) { }
            }
            else
            {
                //ローカル現存バージョン
                AsInfoMessages2 localInfoMessages = LoadLocalAsInfoMessages();

                //過去バージョンチェック
                string infoKey = "MESSAGE";
                // No cached message file exists, so Load fetches by the index's MESSAGE Id without
                // checking that the key is present. An index without MESSAGE throws
                // KeyNotFoundException out of Load, and the same holds for AVATORLIST and
                // REPLACECIDMAP below.
                if (localInfoMessages == null)
                {
                    //今のがなかった
                    this.MyAsMessages = LoadAsInfoMessages(MyAsInfo.AsContents[infoKey].Id);
                    // A failed download leaves MyAsMessages null, so nothing is logged here or
                    // shown to the host below.
                    if (this.MyAsMessages != null)
                    {
                        foreach (AsInfoMessageEntry2 entry in this.MyAsMessages.Messages)
                        {
                            // Culture names starting with "ja-", such as ja-JP, log the Japanese
                            // text, and any other culture logs Message_en; the display loop below
                            // makes the same choice.
                            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("ja-"))
                            { Log(string.Format("{0} - {1}", entry.ComDate, entry.Message)); }
                            else
                            { Log(string.Format("{0} - {1}", entry.ComDate, entry.Message_en)); }
                        }
                    }
                }
                else
                {
                    //バージョンチェック
                    if (MyAsInfo.AsContents.ContainsKey(infoKey) && MyAsInfo.AsContents[infoKey].Version01.CompareTo(localInfoMessages.Version01) > 0)
                    {
                        // Reached only when the index lists MESSAGE with a Version01 that sorts
                        // after the cached one by string comparison, for example "002" against
                        // "001"; an equal or earlier version keeps the cache.
                        this.MyAsMessages = LoadAsInfoMessages(MyAsInfo.AsContents[infoKey].Id);
                        if (this.MyAsMessages != null)
                        {
                            foreach (AsInfoMessageEntry2 entry in this.MyAsMessages.Messages)
                            {
                                if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("ja-"))
                                { Log(string.Format("{0} - {1}", entry.ComDate, entry.Message)); }
                                else
                                { Log(string.Format("{0} - {1}", entry.ComDate, entry.Message_en)); }
                            }
                             
                        }
                        else
                        {
                            // 取得失敗はローカルのまま
                            this.MyAsMessages = localInfoMessages;
                        }
                    } else
                    {
                        //更新なし
                        this.MyAsMessages = localInfoMessages;
                    }
                }
                // メッセージを表示
                if (this.MyAsMessages != null)
                {
                    // Runs whether the messages came from the server or the cache, so the host is
                    // shown the full list on every Load. The Log calls above fire only for freshly
                    // downloaded lists.
                    foreach (AsInfoMessageEntry2 entry in this.MyAsMessages.Messages)
                    {
                        if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("ja-"))
                        { AddMessage(string.Format("{0} - {1}", entry.ComDate, entry.Message)); }
                        else
                        { AddMessage(string.Format("{0} - {1}", entry.ComDate, entry.Message_en)); }
                    }
                }

                // アバターリスト
                ASAvatorFixList2 localAvatorFixList = LoadLocalAvatorFixList();
                string avatorKey = "AVATORLIST";
                if (localAvatorFixList == null)
                {
                    //今のがなかった
                    this.MyAvatorLookups = LoadAvatorFixList(MyAsInfo.AsContents[avatorKey].Id);
                    // The log shows "Built-in" as the old version because no cached list existed.
                    if (this.MyAvatorLookups != null) { Log(string.Format("Avator Update : Built-in -> {0}", this.MyAvatorLookups.Version01)); }
                }
                else
                {
                    //バージョンチェック
                    if (MyAsInfo.AsContents.ContainsKey(avatorKey) && MyAsInfo.AsContents[avatorKey].Version01.CompareTo(localAvatorFixList.Version01) > 0)
                    {
                        // A null result falls back to the cached list, so a server error in this
                        // branch keeps a usable cache.
                        this.MyAvatorLookups = LoadAvatorFixList(MyAsInfo.AsContents[avatorKey].Id);
                        if (this.MyAvatorLookups != null)
                        {
                            Log(string.Format("Avator Update : {0} -> {1}", localAvatorFixList.Version01, this.MyAvatorLookups.Version01));
                        }
                        else
                        {
                            // 取得失敗はローカルのまま
                            this.MyAvatorLookups = localAvatorFixList;
                        }
                    }
                    else
                    {
                        //更新なし
                        this.MyAvatorLookups = localAvatorFixList;
                    }
                }
                // バージョン情報
                if (this.MyAvatorLookups != null)
                {
                    // Tells the host which avatar list version is in use, cached or downloaded; it
                    // is skipped when both sources gave null.
                    Version(this.MyAvatorLookups.Version01);
                }
                // cidreplace

                ASAvatorCidMap2 localReplaceCidmap = LoadLocalReplaceCidmap();
                string replaceCidmapKey = "REPLACECIDMAP";
                // Same pattern as the two lists above, without logging; the ?? keeps the cache
                // when the download returns null.
                if (localReplaceCidmap == null)
                {
                    //今のがなかった
                    this.MyAsCidLookups = LoadReplaceCidmap(MyAsInfo.AsContents[replaceCidmapKey].Id);
                }
                else
                {
                    //バージョンチェック
                    if (MyAsInfo.AsContents.ContainsKey(replaceCidmapKey) && MyAsInfo.AsContents[replaceCidmapKey].Version01.CompareTo(localReplaceCidmap.Version01) > 0)
                    {
                        // 取得失敗はローカルのまま
                        this.MyAsCidLookups = LoadReplaceCidmap(MyAsInfo.AsContents[replaceCidmapKey].Id) ?? localReplaceCidmap;
                    }
                    else
                    {
                        //更新なし
                        this.MyAsCidLookups = localReplaceCidmap;
                    }
                }
            }

            // Runs on both branches and rewrites all four cache files from the current fields,
            // even when nothing changed.
            SaveASContents();
        }

        private AsInfo2 LoadAsInfo()
        {
            DataContractJsonSerializer ser;
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            string url;
            AsInfo2 robj = null;

            // False keeps dictionaries in the serializer's array-of-Key/Value form, which is also
            // its default, so downloaded and cached JSON share one shape.
            settings.UseSimpleDictionaryFormat = false;

            url = string.Format(urlAsInfo, urlbase);
            ser = new DataContractJsonSerializer(typeof(AsInfo2), settings);

            robj = null;

            try
            {
                // Set before each request because the same shared client also sends
                // PushAvatorInfo.
                Client.Headers[HttpRequestHeader.UserAgent] = this.UserAgentFetcherStr;
                // The whole response is read into memory before parsing; HTTP errors, network
                // errors and JSON that does not fit AsInfo2 all end in the catch.
                robj = (AsInfo2)ser.ReadObject(new MemoryStream(Client.DownloadData(url)));
            }
            catch (Exception e)
            {
                // Logs the exception message and up to two levels of inner messages; the
                // null-conditional operators leave blanks where there is no inner exception.
                Log(string.Format("** Download info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message));
                robj = null;
            }

            return robj;
        }

        private AsInfo2 LoadLocalAsInfo()
        {
            DataContractJsonSerializer ser;
            string filepath = string.Format(pathAsInfo, basepath);
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            ser = new DataContractJsonSerializer(typeof(AsInfo2), settings);
            AsInfo2 robj = null;
            // Set after the serializer is built, but false is the default, so the format is the
            // same either way.
            settings.UseSimpleDictionaryFormat = false;

            // A missing file returns null without logging, which Load treats as nothing cached and
            // answers with a download.
            if (File.Exists(filepath))
            {
                try
                {
                    using (FileStream fin = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        robj = (AsInfo2)ser.ReadObject(fin);
                    }
                }
                catch (Exception e)
                {
                    Log(string.Format("** Load info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message));
                    // A cache file that fails to parse is deleted, so the next Load fetches it
                    // again instead of failing on it again.
                    File.Delete(filepath);
                    robj = null;
                } 
            }

            return robj;
        }

        private AsInfoMessages2 LoadAsInfoMessages(string key)
        {
            DataContractJsonSerializer ser;
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            string url;
            AsInfoMessages2 robj = null;

            settings.UseSimpleDictionaryFormat = false;

            // key is the Id taken from the index entry, not the MESSAGE key itself.
            url = string.Format(urlAsContent, urlbase, key);
            ser = new DataContractJsonSerializer(typeof(AsInfoMessages2), settings);


            try
            {
                Client.Headers[HttpRequestHeader.UserAgent] = this.UserAgentFetcherStr;
                robj = (AsInfoMessages2)ser.ReadObject(new MemoryStream(Client.DownloadData(url)));
            }
            catch (Exception e)
            {
                Log(string.Format("** Download info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message));
                robj = null;
            }

            return robj;
        }

        private AsInfoMessages2 LoadLocalAsInfoMessages()
        {
            DataContractJsonSerializer ser;
            string filepath = string.Format(pathAsInfoMessages, basepath);
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            AsInfoMessages2 robj = null;
            ser = new DataContractJsonSerializer(typeof(AsInfoMessages2), settings);

            settings.UseSimpleDictionaryFormat = false;

            if (File.Exists(filepath))
            {
                try
                {
                    using (FileStream fin = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        robj = (AsInfoMessages2)ser.ReadObject(fin);
                    }
                }
                catch (Exception e)
                { 
                    Log(string.Format("** Load info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message)); 
                    File.Delete(filepath);
                    robj = null;
                } 
            }

            return robj;
        }

        // AvatorFixList を読む
        private ASAvatorFixList2 LoadAvatorFixList(string key)
        {
            // Same download pattern as LoadAsInfo, for the avatar list type; it returns null on
            // any failure so Load can keep the cached list.
            DataContractJsonSerializer ser;
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            string url;
            ASAvatorFixList2 robj = null;

            settings.UseSimpleDictionaryFormat = false;

            url = string.Format(urlAsContent, urlbase, key);
            ser = new DataContractJsonSerializer(typeof(ASAvatorFixList2), settings);

            robj = null;

            try
            {
                Client.Headers[HttpRequestHeader.UserAgent] = this.UserAgentFetcherStr;
                robj = (ASAvatorFixList2)ser.ReadObject(new MemoryStream(Client.DownloadData(url)));
            }
            catch (Exception e)
            {
                Log(string.Format("** Download info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message));
                robj = null;
            }

            return robj;
        }

        private ASAvatorFixList2 LoadLocalAvatorFixList()
        {
            DataContractJsonSerializer ser;
            string filepath = string.Format(pathAvatorFixList, basepath);
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();

            ser = new DataContractJsonSerializer(typeof(ASAvatorFixList2), settings);
            ASAvatorFixList2 robj = null;
            settings.UseSimpleDictionaryFormat = false;

            if (File.Exists(filepath))
            {
                try
                {
                    using (FileStream fin = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        robj = (ASAvatorFixList2)ser.ReadObject(fin);
                    }
                }
                catch (Exception e)
                {
                    // Unlike the other cache loaders, this one logs only the top-level exception
                    // message before deleting the file.
                    Log(string.Format("Initial Data error : {0}", e.Message));
                    File.Delete(filepath);
                    robj = null;
                }
            }

            return robj;
        }


        /// <summary>
        /// Cid置き換えマップを読む
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private ASAvatorCidMap2 LoadReplaceCidmap(string key)
        {
            DataContractJsonSerializer ser;
            string url;

            DataContractJsonSerializerSettings jsonSerializerSettings = new DataContractJsonSerializerSettings();
            jsonSerializerSettings.UseSimpleDictionaryFormat = false;

            // Built from the REPLACECIDMAP entry's Id, like the other content downloads.
            url = string.Format(urlAsContent, urlbase, key);
            ser = new DataContractJsonSerializer(typeof(ASAvatorCidMap2), jsonSerializerSettings);

            ASAvatorCidMap2 robj = null;

            robj = null;

            try
            {
                Client.Headers[HttpRequestHeader.UserAgent] = this.UserAgentFetcherStr;
                robj = (ASAvatorCidMap2)ser.ReadObject(new MemoryStream(Client.DownloadData(url)));
            }
            catch (Exception e)
            {
                Log(string.Format("** Download info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message));
                robj = null;
            }

            return robj;
        }


        /// <summary>
        /// ローカルのCid置き換えマップを読む
        /// </summary>
        /// <returns></returns>
        private ASAvatorCidMap2 LoadLocalReplaceCidmap()
        {
            DataContractJsonSerializer ser;
            string filepath = string.Format(pathReplaceCidmap, basepath);
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            ser = new DataContractJsonSerializer(typeof(ASAvatorCidMap2), settings);

            settings.UseSimpleDictionaryFormat = false;
            ASAvatorCidMap2 robj = null;
            

            if (File.Exists(filepath))
            {
                try
                {
                    using (FileStream fin = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        robj = (ASAvatorCidMap2)ser.ReadObject(fin);
                    }
                }
                catch (Exception e)
                { 
                    Log(string.Format("** Load info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message));
                    // As with the other caches, an unreadable map is removed so that Load
                    // downloads a fresh one.
                    File.Delete(filepath);
                    robj = null;
                    
                }
            }

            return robj;
        }

        /// <summary>
        /// デバック時などインフォをクリアする
        /// </summary>
        public void DeleteAsContents()
        {
            // File.Delete does not throw for an absent file.
            File.Delete(string.Format(pathAsInfo, basepath));
            File.Delete(string.Format(pathAsInfoMessages, basepath));
            File.Delete(string.Format(pathAvatorFixList, basepath));
            File.Delete(string.Format(pathReplaceCidmap, basepath));
        }

        /// <summary>
        /// ローカルに保存しておく
        /// </summary>
        public void SaveASContents()
        {
            DataContractJsonSerializer ser;
            string filepath;

            DataContractJsonSerializerSettings jsonSerializerSettings = new DataContractJsonSerializerSettings();
            jsonSerializerSettings.UseSimpleDictionaryFormat = false;

            // Each file has its own try, so a failure on one, such as a locked file, is logged
            // with its number 1 to 4 and the others are still written.
            try
            {
                filepath = string.Format(pathAsInfo, basepath);
                ser = new DataContractJsonSerializer(typeof(AsInfo2), jsonSerializerSettings);
                // FileMode.Create truncates an existing file, so the old cache is replaced rather
                // than appended to; a write that fails partway can leave a partial file, which the
                // matching loader later deletes as unreadable.
                using (FileStream fout = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                {
                    ser.WriteObject(fout, this.MyAsInfo);
                }
            }
            catch (Exception e) { Log(string.Format("Save failer 1: {0}", e.Message)); }

            //メッセージ
            try
            {
                filepath = string.Format(pathAsInfoMessages, basepath);
                ser = new DataContractJsonSerializer(typeof(AsInfoMessages2), jsonSerializerSettings);
                using (FileStream fout = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                {

                    ser.WriteObject(fout, this.MyAsMessages);
                }
            }
            catch (Exception e) { Log(string.Format("Save failer 2: {0}", e.Message)); }

            //アバターリスト
            try
            {
                filepath = string.Format(pathAvatorFixList, basepath);
                ser = new DataContractJsonSerializer(typeof(ASAvatorFixList2), jsonSerializerSettings);
                using (FileStream fout = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                {

                    ser.WriteObject(fout, this.MyAvatorLookups);
                }
            }
            catch (Exception e) { Log(string.Format("Save failer 3: {0}", e.Message)); }

            //キャラ置き換え用マップ
            try
            {
                filepath = string.Format(pathReplaceCidmap, basepath);
                ser = new DataContractJsonSerializer(typeof(ASAvatorCidMap2), jsonSerializerSettings);
                using (FileStream fout = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                {

                    ser.WriteObject(fout, this.MyAsCidLookups);
                }

            }
            catch (Exception e) { Log(string.Format("Save failer 4: {0}", e.Message)); }

        }

        /// <summary>
        /// 不明なアバターを提案する
        /// </summary>
        public void PushAvatorInfo()
        {
            String sendtext = "{\"key\":\"bebebe\",\"value\":\"abcdefg\"}";

            try
            {
                // Sends with the same fetcher User-Agent as the downloads.
                Client.Headers[HttpRequestHeader.UserAgent] = this.UserAgentFetcherStr;
                Client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                // The account comes from the settings, and both headers leave the shared client
                // after the request, so the downloads that follow do not carry them.
                Client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + Convert.ToBase64String(Encoding.GetEncoding("utf-8").GetBytes(string.Format("{0}:{1}", AssistantSeika.Properties.Settings.Default.PushUserid, AssistantSeika.Properties.Settings.Default.PushPassword))));
                // Posts to the repository base URL with "provingnewavatorinfo" appended; the
                // response body is discarded, and errors are logged in the download message
                // format.
                Client.UploadString(urlbaseRepo + "provingnewavatorinfo", "POST", sendtext);
            }
            catch (Exception e) { Log(string.Format("** Download info error: {0},{1},{2}", e.Message, e.InnerException?.Message, e.InnerException?.InnerException?.Message)); }
            finally
            {
                Client.Headers.Remove(HttpRequestHeader.ContentType);
                Client.Headers.Remove(HttpRequestHeader.Authorization);
            }
        }
    }

    // リソース取得用のクラス・・・ここから

    [DataContract]
    public class AsInfo2
    {
        // MESSAGE, AVATORLIST, REPLACECIDMAP
        [DataMember]
        public Dictionary<string, AsInfoEntry2> AsContents { get; set; }

    }

  
    /// <summary>
    /// One index entry per content kind: Id selects the file name to download, and Version01 is
    /// compared as a string with the cached copy's Version01.
    /// </summary>
    [DataContract]
    public class AsInfoEntry2
    {
        [DataMember]
        public string Version01 { get; set; }

        [DataMember]
        public string Id { get; set; }
    }

    /// <summary>
    /// お知らせメッセージ
    /// </summary>
    [DataContract]
    public class AsInfoMessages2
    {
        //バージョン
        [DataMember]
        public string Version01 { get; set; }

        // 時系列メッセージ
        [DataMember]
        public List<AsInfoMessageEntry2> Messages { get; set; }
    }

    /// <summary>
    /// メッセージのエントリー
    /// </summary>
    [DataContract]
    public class AsInfoMessageEntry2
    {
        private string comDate = "";
        /// <summary>
        /// Deserialization goes through this setter, so surrounding whitespace is trimmed, and a
        /// null comDate throws inside Trim, which the loaders catch. The "" initializer applies
        /// only to objects made with new, because the serializer does not run field initializers,
        /// so a JSON entry without comDate leaves the field null.
        /// </summary>
        [DataMember(Name = "comDate")] public string ComDate { 
            get {
                return comDate;
            }
            set { 
                comDate = value.Trim();
            } 
        }
        /// <summary>
        /// The JSON names are ja_message and en_message; Load picks one of them by the current
        /// culture.
        /// </summary>
        [DataMember(Name = "ja_message")] public string Message { get; set; }
        [DataMember(Name = "en_message")] public string Message_en { get; set; }
    }


    [DataContract]
    public class ASAvatorFixList2
    {
        [DataMember]
        public string Version01 { get; set; }

        /// <summary>
        /// Maps a string key to its avatar entries; the list's Version01 is what Load compares and
        /// what the OnVersion event reports.
        /// </summary>
        [DataMember]
        public Dictionary<string, ASAvatorFixListEntry2[]> CidTable { get; set; }
    }


    [DataContract]
    public class ASAvatorFixListEntry2
    {
        [DataMember]
        public int Preset { get; set; }

        [DataMember]
        public string AvatorName { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public int DisplayIndex { get; set; }

        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Deserialization does not need a parameterless constructor, since the serializer creates
        /// the object without calling any constructor; this one builds entries in code.
        /// </summary>
        public ASAvatorFixListEntry2(int preset, string title, string avatorname, int index, int dispidx)
        {
            this.Preset = preset;
            this.Title = title;
            this.AvatorName = avatorname;
            this.Index = index;
            this.DisplayIndex = dispidx;
        }

    }


    [DataContract]
    public class ASAvatorCidMap2
    {
        // 旧Cid → 現行Cid
        [DataMember]
        public string Version01 { get; set; }

        [DataMember]
        public Dictionary<int, int> CidMap { get; set; }

        /// <summary>
        /// Deserialization skips this constructor, so a loaded map's CidMap holds whatever the JSON
        /// had and is null when that member is absent; only maps built with new start empty.
        /// </summary>
        public ASAvatorCidMap2()
        {
            CidMap = new Dictionary<int, int>();
        }

        /// <summary>
        /// Maps every old ID to currentCid and overwrites any earlier target. For example, Add(5,
        /// [1, 2]) followed by Add(9, 2) leaves 1→5 and 2→9, and a duplicate inside oldCids writes
        /// the same pair twice.
        /// </summary>
        public void Add(int currentCid, List<int> oldCids)
        {
            foreach(int key in oldCids)
            {
                if (!CidMap.ContainsKey(key))
                {
                    CidMap.Add(key, currentCid);
                } else
                {
                    CidMap[key] = currentCid;
                }
            }
        }

        /// <summary>
        /// Single-ID form with the same overwrite rule.
        /// </summary>
        public void Add(int currentCid, int oldCid)
        {
            if (!CidMap.ContainsKey(oldCid))
            {
                CidMap.Add(oldCid, currentCid);
            }
            else
            {
                CidMap[oldCid] = currentCid;
            }
        }
    }
}
