namespace AssistantSeika.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AssistantSeika.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、
        ///   すべての検索リソースに対する現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ButtonameHTTPRestart {
            get {
                return ResourceManager.GetString("ButtonameHTTPRestart", resourceCulture);
            }
        }
        
        public static string ButtonameHTTPStart {
            get {
                return ResourceManager.GetString("ButtonameHTTPStart", resourceCulture);
            }
        }
        
        public static string ButtonnameResetURL {
            get {
                return ResourceManager.GetString("ButtonnameResetURL", resourceCulture);
            }
        }
        
        public static string ButtonnameSearchAgain {
            get {
                return ResourceManager.GetString("ButtonnameSearchAgain", resourceCulture);
            }
        }
        
        public static string ButtonnameSearchAgainAvisSpeech {
            get {
                return ResourceManager.GetString("ButtonnameSearchAgainAvisSpeech", resourceCulture);
            }
        }
        
        public static string ButtonnameSearchAgainCoeiroInk {
            get {
                return ResourceManager.GetString("ButtonnameSearchAgainCoeiroInk", resourceCulture);
            }
        }
        
        public static string ButtonnameSearchAgainVoiceVox {
            get {
                return ResourceManager.GetString("ButtonnameSearchAgainVoiceVox", resourceCulture);
            }
        }
        
        public static string ButtonnameSelectFolder {
            get {
                return ResourceManager.GetString("ButtonnameSelectFolder", resourceCulture);
            }
        }
        
        public static string ButtonnameUpdateRESTURL {
            get {
                return ResourceManager.GetString("ButtonnameUpdateRESTURL", resourceCulture);
            }
        }
        
        public static string ButtonTextproductScan {
            get {
                return ResourceManager.GetString("ButtonTextproductScan", resourceCulture);
            }
        }
        
        public static string CellnameBaseURL {
            get {
                return ResourceManager.GetString("CellnameBaseURL", resourceCulture);
            }
        }
        
        public static string CellnameCORS {
            get {
                return ResourceManager.GetString("CellnameCORS", resourceCulture);
            }
        }
        
        public static string CellnameDefaultPlaybackDevice1 {
            get {
                return ResourceManager.GetString("CellnameDefaultPlaybackDevice1", resourceCulture);
            }
        }
        
        public static string CellnameDefaultPlaybackDevice2 {
            get {
                return ResourceManager.GetString("CellnameDefaultPlaybackDevice2", resourceCulture);
            }
        }
        
        public static string CellnameDocroot {
            get {
                return ResourceManager.GetString("CellnameDocroot", resourceCulture);
            }
        }
        
        public static string CellnameHTTPStatusStart {
            get {
                return ResourceManager.GetString("CellnameHTTPStatusStart", resourceCulture);
            }
        }
        
        public static string CellnameHTTPStatusStartup {
            get {
                return ResourceManager.GetString("CellnameHTTPStatusStartup", resourceCulture);
            }
        }
        
        public static string CellnameHTTPStatusStop {
            get {
                return ResourceManager.GetString("CellnameHTTPStatusStop", resourceCulture);
            }
        }
        
        public static string CellnameListenAddr {
            get {
                return ResourceManager.GetString("CellnameListenAddr", resourceCulture);
            }
        }
        
        public static string CellnameListenPort {
            get {
                return ResourceManager.GetString("CellnameListenPort", resourceCulture);
            }
        }
        
        public static string CellnamePassword {
            get {
                return ResourceManager.GetString("CellnamePassword", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceAivisSpeech {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceAivisSpeech", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceCoeiroInk {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceCoeiroInk", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceCoeiroInkV2 {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceCoeiroInkV2", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceItvoice {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceItvoice", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceLmRoid {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceLmRoid", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceShareVox {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceShareVox", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceVoicePeak {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceVoicePeak", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceVoiceVox {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceVoiceVox", resourceCulture);
            }
        }
        
        public static string CellnamePlayDeviceVoiceVoxNemo {
            get {
                return ResourceManager.GetString("CellnamePlayDeviceVoiceVoxNemo", resourceCulture);
            }
        }
        
        public static string CellnameSAPI32 {
            get {
                return ResourceManager.GetString("CellnameSAPI32", resourceCulture);
            }
        }
        
        public static string CellnameSAPI64 {
            get {
                return ResourceManager.GetString("CellnameSAPI64", resourceCulture);
            }
        }
        
        public static string CellnameTargetCaptureDevice {
            get {
                return ResourceManager.GetString("CellnameTargetCaptureDevice", resourceCulture);
            }
        }
        
        public static string CellnameUserID {
            get {
                return ResourceManager.GetString("CellnameUserID", resourceCulture);
            }
        }
        
        public static string CellnameVersionCheckURL {
            get {
                return ResourceManager.GetString("CellnameVersionCheckURL", resourceCulture);
            }
        }
        
        public static string CellnameWebServerBaseURL {
            get {
                return ResourceManager.GetString("CellnameWebServerBaseURL", resourceCulture);
            }
        }
        
        public static string CellnameWebUIURL {
            get {
                return ResourceManager.GetString("CellnameWebUIURL", resourceCulture);
            }
        }
        
        public static string CellnameWork {
            get {
                return ResourceManager.GetString("CellnameWork", resourceCulture);
            }
        }
        
        public static string ChecknameCaptureTiming {
            get {
                return ResourceManager.GetString("ChecknameCaptureTiming", resourceCulture);
            }
        }
        
        public static string ChecknameDeleteSilentPart {
            get {
                return ResourceManager.GetString("ChecknameDeleteSilentPart", resourceCulture);
            }
        }
        
        public static string ChecknameInitVoiceparams {
            get {
                return ResourceManager.GetString("ChecknameInitVoiceparams", resourceCulture);
            }
        }
        
        public static string ChecknameUniqname {
            get {
                return ResourceManager.GetString("ChecknameUniqname", resourceCulture);
            }
        }
        
        public static string ChecknameUseHTTP {
            get {
                return ResourceManager.GetString("ChecknameUseHTTP", resourceCulture);
            }
        }
        
        public static string ChecknameUsePlaybackDevice {
            get {
                return ResourceManager.GetString("ChecknameUsePlaybackDevice", resourceCulture);
            }
        }
        
        public static string GridHeaderAvator {
            get {
                return ResourceManager.GetString("GridHeaderAvator", resourceCulture);
            }
        }
        
        public static string GridHeadernamePlatform {
            get {
                return ResourceManager.GetString("GridHeadernamePlatform", resourceCulture);
            }
        }
        
        public static string GridHeadernameProduct {
            get {
                return ResourceManager.GetString("GridHeadernameProduct", resourceCulture);
            }
        }
        
        public static string GroupnameCoeiroInkParameter {
            get {
                return ResourceManager.GetString("GroupnameCoeiroInkParameter", resourceCulture);
            }
        }
        
        public static string GroupnameHTTPSettings {
            get {
                return ResourceManager.GetString("GroupnameHTTPSettings", resourceCulture);
            }
        }
        
        public static string GroupnamePlaybackDeviceSettings {
            get {
                return ResourceManager.GetString("GroupnamePlaybackDeviceSettings", resourceCulture);
            }
        }
        
        public static string GroupnameSAPISettings {
            get {
                return ResourceManager.GetString("GroupnameSAPISettings", resourceCulture);
            }
        }
        
        public static string GroupnameSelectProducts {
            get {
                return ResourceManager.GetString("GroupnameSelectProducts", resourceCulture);
            }
        }
        
        public static string GroupnameVoicecapture {
            get {
                return ResourceManager.GetString("GroupnameVoicecapture", resourceCulture);
            }
        }
        
        public static string GroupnameVoiceParameter {
            get {
                return ResourceManager.GetString("GroupnameVoiceParameter", resourceCulture);
            }
        }
        
        public static string GroupnameVoiceVoxParameter {
            get {
                return ResourceManager.GetString("GroupnameVoiceVoxParameter", resourceCulture);
            }
        }
        
        public static string GroupnameVoiceVoxParameter1st {
            get {
                return ResourceManager.GetString("GroupnameVoiceVoxParameter1st", resourceCulture);
            }
        }
        
        public static string LabelDesc1 {
            get {
                return ResourceManager.GetString("LabelDesc1", resourceCulture);
            }
        }
        
        public static string LabelDesc10 {
            get {
                return ResourceManager.GetString("LabelDesc10", resourceCulture);
            }
        }
        
        public static string LabelDesc11 {
            get {
                return ResourceManager.GetString("LabelDesc11", resourceCulture);
            }
        }
        
        public static string LabelDesc2 {
            get {
                return ResourceManager.GetString("LabelDesc2", resourceCulture);
            }
        }
        
        public static string LabelDesc3 {
            get {
                return ResourceManager.GetString("LabelDesc3", resourceCulture);
            }
        }
        
        public static string LabelDesc4 {
            get {
                return ResourceManager.GetString("LabelDesc4", resourceCulture);
            }
        }
        
        public static string LabelDesc5 {
            get {
                return ResourceManager.GetString("LabelDesc5", resourceCulture);
            }
        }
        
        public static string LabelDesc6 {
            get {
                return ResourceManager.GetString("LabelDesc6", resourceCulture);
            }
        }
        
        public static string LabelDesc7 {
            get {
                return ResourceManager.GetString("LabelDesc7", resourceCulture);
            }
        }
        
        public static string LabelDesc8 {
            get {
                return ResourceManager.GetString("LabelDesc8", resourceCulture);
            }
        }
        
        public static string LabelDesc9 {
            get {
                return ResourceManager.GetString("LabelDesc9", resourceCulture);
            }
        }
        
        public static string LabelDisc4 {
            get {
                return ResourceManager.GetString("LabelDisc4", resourceCulture);
            }
        }
        
        public static string LabelDiscRESTURL {
            get {
                return ResourceManager.GetString("LabelDiscRESTURL", resourceCulture);
            }
        }
        
        public static string LabelDiscRESTURL2nd {
            get {
                return ResourceManager.GetString("LabelDiscRESTURL2nd", resourceCulture);
            }
        }
        
        public static string MenuitemnameWindowNormal {
            get {
                return ResourceManager.GetString("MenuitemnameWindowNormal", resourceCulture);
            }
        }
        
        public static string MesFailZombieKill {
            get {
                return ResourceManager.GetString("MesFailZombieKill", resourceCulture);
            }
        }
        
        public static string MesLaunchMultiple {
            get {
                return ResourceManager.GetString("MesLaunchMultiple", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameAITALK {
            get {
                return ResourceManager.GetString("ProdCategoryNameAITALK", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameCeVIO {
            get {
                return ResourceManager.GetString("ProdCategoryNameCeVIO", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameOTHER {
            get {
                return ResourceManager.GetString("ProdCategoryNameOTHER", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameSYSTEM {
            get {
                return ResourceManager.GetString("ProdCategoryNameSYSTEM", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameVOICEROID {
            get {
                return ResourceManager.GetString("ProdCategoryNameVOICEROID", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameVOICEVOX {
            get {
                return ResourceManager.GetString("ProdCategoryNameVOICEVOX", resourceCulture);
            }
        }
        
        public static string ProdCategoryNameVOICEVOX2ND {
            get {
                return ResourceManager.GetString("ProdCategoryNameVOICEVOX2ND", resourceCulture);
            }
        }
        
        public static string Radiobutton16wav {
            get {
                return ResourceManager.GetString("Radiobutton16wav", resourceCulture);
            }
        }
        
        public static string Radiobutton32wav {
            get {
                return ResourceManager.GetString("Radiobutton32wav", resourceCulture);
            }
        }
        
        /// <summary>
        ///   System.Drawing.Icon 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Icon seika512 {
            get {
                object obj = ResourceManager.GetObject("seika512", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        public static string StringMessage01 {
            get {
                return ResourceManager.GetString("StringMessage01", resourceCulture);
            }
        }
        
        public static string TabnameAvatorsList {
            get {
                return ResourceManager.GetString("TabnameAvatorsList", resourceCulture);
            }
        }
        
        public static string TabnameBasincSettings {
            get {
                return ResourceManager.GetString("TabnameBasincSettings", resourceCulture);
            }
        }
        
        public static string TabnameDownloadContents {
            get {
                return ResourceManager.GetString("TabnameDownloadContents", resourceCulture);
            }
        }
        
        public static string TabnameHTTPSettings {
            get {
                return ResourceManager.GetString("TabnameHTTPSettings", resourceCulture);
            }
        }
        
        public static string TabnameSAPISettings {
            get {
                return ResourceManager.GetString("TabnameSAPISettings", resourceCulture);
            }
        }
        
        public static string TabnameSelectProducts {
            get {
                return ResourceManager.GetString("TabnameSelectProducts", resourceCulture);
            }
        }
        
        public static string TabnameVoicevoxFamilySettings {
            get {
                return ResourceManager.GetString("TabnameVoicevoxFamilySettings", resourceCulture);
            }
        }
        
        public static string TitleLaunchMultiple {
            get {
                return ResourceManager.GetString("TitleLaunchMultiple", resourceCulture);
            }
        }
        
        public static string TitlestrScan {
            get {
                return ResourceManager.GetString("TitlestrScan", resourceCulture);
            }
        }
    }
}
