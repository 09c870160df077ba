/*
 * Runs the main window. Window_Initialized loads the downloader's avatar lookup tables into
 * avator2driver and cidmap, creates the APIBridge GateCon with them, and builds one product
 * checkbox per EnumScDriver entry plus a URL row for each entry of the "VOICEVOX" and
 * "VOICEVOX2ND" groups. Window_Loaded then restores saved Settings into those controls and into
 * GateCon, syncs the REST URL table held by UriManager, starts a ten-second timer that copies
 * driver messages into the log, and calls GateCon.BootHttpService. Scans run on a pool thread, go
 * back through the Dispatcher for every control change, and end by filling the avatar grid.
 * Window_Closing writes the control state back to Settings, and Window_Closed shuts GateCon down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using ScDriver;
using ScDriver.VvoxBase;
using ScFunctions;
using H.NotifyIcon;

namespace AssistantSeika
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        // アプリケーション名
        private static readonly string AppName = "AssistantSeika";
        // アプリケーションバージョン
        private static readonly string Version00 = "20250113/a";
        // ダウンローダに渡すバージョン
        private static readonly string Version01 = "20240101-0000";
        // ウインドウ背景色
        private static readonly string BgColor = "#FFB1F79C";
        // グリッドヘッダのグラデーション開始色
        private static readonly string GridStartColor = "#FF08F929";
        // グリッドヘッダのグラデーション終了色
        private static readonly string GridEndColor = "#FFDFFFD6";

        // ゲートウェイコントローラ
        private ScFunctions.APIBridge GateCon;

        // RESTUri管理クラス取得
        private readonly ScDriver.VvoxBase.UriManage UriManager = ScDriver.VvoxBase.UriManage.GetInstance();
        // 製品選択状態保持クラス
        private readonly ProductOptions Prods = new ProductOptions();
        // 製品番号-チェックボックス管理リスト
        private readonly Dictionary<EnumScDriver, System.Windows.Controls.CheckBox> ProdCheckBoxList = new Dictionary<EnumScDriver, System.Windows.Controls.CheckBox>();
        // 製品番号-デバイス起動リスト
        private readonly Dictionary<EnumScDriver, bool> BootDeviceList = new Dictionary<EnumScDriver, bool>();
        // family製品FamilyURI変更欄リスト
        private readonly Dictionary<EnumScDriver, System.Windows.Controls.TextBox> VoiceVoxFamilyUris = new Dictionary<EnumScDriver, System.Windows.Controls.TextBox>();
        // データ入れ替え連結Ver.2 アバター用ディクショナリ
        private Dictionary<string, ScApplicationBus.ScProdAvator2Driver[]> avator2driver;
        // アバター情報と台詞側紐づけCIDの紐づけディクショナリ
        private Dictionary<int, int> cidmap;

        // ドライバログ読み出しタイマー
        private readonly System.Windows.Threading.DispatcherTimer KickDrvLogsRead = new System.Windows.Threading.DispatcherTimer();

        // Downloader
        private Downloader downloader;

        // WebServerパラメタ
        private string[] WebSrvParams;

        // SAPIデバイス指定用ファイルデバイス名
        private string SAPIDevName;
        // VoiceVOXデバイス指定用ファイルデバイス名
        private string VoiceVoxDevName;
        // VoiceVOXNemoデバイス指定用ファイルデバイス名
        private string VoiceVoxNemoDevName;
        // COEIROINKv2デバイス指定用ファイルデバイス名
        private string CoeiroInkV2DevName;
        // LMROIDデバイス指定用ファイルデバイス名
        private string LmRoidDevName;
        // SHAREVOXデバイス指定用ファイルデバイス名
        private string SharevoxDevName;
        // ITVOICEデバイス指定用ファイルデバイス名
        private string ItvoiceDevName;
        // VOICEPEAKデバイス指定用ファイルデバイス名
        private string VoicePeakDevName;
        // AIVISSPEECHデバイス指定用ファイルデバイス名
        private string AivisSpeechDevName;

        // ログ表示切替用ダブルクリックカウンタ
        private static int LogViewCount = 0;
        /// <summary>
        /// LogViewSw flips after every seventh double-click on LabelWebAppURL, counted in
        /// LogViewCount, and is handed to WebGateOpen, so it only affects a web gate started after
        /// the toggle. Both fields are static, so every MainWindow instance shares them.
        /// </summary>
        private static bool LogViewSw = false;
        /// <summary>
        /// Only builds the XAML controls; all other setup runs later in Window_Initialized and
        /// Window_Loaded, which need those controls and GateCon in place.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Serves as the log handler for both the downloader and GateCon. Dispatcher.Invoke is
        /// synchronous, so the raising thread waits until the line has been appended.
        /// </summary>
        private void MessageLog(MessageEventArgs e) =>
            // イベントハンドラが別スレッドで動作するため、Dispatcherを使用してメインスレッドから操作する。
            Dispatcher.Invoke(new Action(() =>
            {
                // The cid is padded to four digits, so cid 7 prints as "0007"; a cid with five or
                // more digits prints in full.
                textBoxLog.Text += $"{DateTime.Now} {e.cid:0000}: {e.message}" + Environment.NewLine;
            }));

        /// <summary>
        /// Unlike MessageLog and AddAvatorFixListVersion, this writes to the control without the
        /// Dispatcher, so the downloader's OnAddMessage event has to be raised on the UI thread.
        /// </summary>
        private void AddMessage(String mess)
        {
            TextBoxDownloadMessage.AppendText($"{mess}" + Environment.NewLine);
        }

        /// <summary>
        /// Each version string reported through the downloader's OnVersion event is appended as its
        /// own line.
        /// </summary>
        private void AddAvatorFixListVersion(String verstr) =>
            // イベントハンドラが別スレッドで動作するため、Dispatcherを使用してメインスレッドから操作する。
            Dispatcher.Invoke(new Action(() =>
            {
                TextBoxAvatorFixListApplyVersion.Text += $"{verstr}" + Environment.NewLine;
            }));


        // ウインドウ初期化
        private void Window_Initialized(object sender, EventArgs e)
        {
            // ウインドウタイトル
            LabelVersion.Content = $"Version : {Version00}";
            // The same "name version" text is reused as the tray tooltip and is put back into
            // Title at the end of every scan.
            Title = $"{AppName} {Version00}";

            // ディクショナリ初期化
            avator2driver = new Dictionary<string, ScApplicationBus.ScProdAvator2Driver[]>();
            // Both dictionaries are created empty before the download step, so GateCon gets
            // non-null maps even when loading fails; entries added before an exception stay in
            // place.
            cidmap = new Dictionary<int, int>();


            // Downloader Init
            downloader = new Downloader(Version01);

            // The handlers are attached before Load, so messages and versions reported during Load
            // already reach the window.
            try
            {
                // calledback event handlers
                downloader.OnLog += new Downloader.CallEventHandlerLogMessage(MessageLog);
                downloader.OnAddMessage += new Downloader.CallEventHandlerMessage(AddMessage);
                downloader.OnVersion += new Downloader.CallEventHandlerVersion(AddAvatorFixListVersion);

                // Load fills MyAvatorLookups and MyAsCidLookups, which the two loops below copy;
                // an exception anywhere from here skips the remaining copying and jumps to the
                // catch.
                downloader.Load();

                foreach (String cid in downloader.MyAvatorLookups.CidTable.Keys)
                {
                    // Each lookup entry becomes an ScProdAvator2Driver built from its Preset,
                    // Title, AvatorName, Index and DisplayIndex, stored as an array under the same
                    // cid string. Add throws on a key that is already present, which would also
                    // land in the catch.
                    avator2driver.Add(cid, downloader.MyAvatorLookups.CidTable[cid].Select(v => new ScApplicationBus.ScProdAvator2Driver(v.Preset, v.Title, v.AvatorName, v.Index, v.DisplayIndex)).ToArray());
                }

                foreach (int cid in downloader.MyAsCidLookups.CidMap.Keys)
                {
                    // The integer pairs are copied as given; nothing here checks that either side
                    // appears in avator2driver.
                    cidmap.Add(cid, downloader.MyAsCidLookups.CidMap[cid]);
                }
            }
            catch (Exception)
            {
                // downloader failer
                MessageLog(new MessageEventArgs(0, "AssistantSeika failer:Download Contents"));
                // Both messages use cid 0, so they show as "0000" in the log. After the download
                // contents are deleted, startup continues with whatever the two dictionaries
                // already hold.
                MessageLog(new MessageEventArgs(0, AssistantSeika.Properties.Resources.StringMessage01));

                // 失敗した場合はダウンロードコンテンツを破棄する
                downloader.DeleteAsContents();
            }

            // Runs before GateCon exists; a failure here ends initialization early.
            try
            {
                // ゾンビキラー
                ZombiKiller.ZombiKill();
            }
            catch (Exception xe)
            {
                // The exception message is used as the message box caption and the resource string
                // as its body.
                System.Windows.MessageBox.Show(AssistantSeika.Properties.Resources.MesFailZombieKill, xe.Message, MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.MainWindow.Close();
                // This return leaves GateCon null and the product and URL controls unbuilt, which
                // is why Window_Closed calls GateCon through the null-conditional operator.
                return;
            }


            // ゲートウェイコントローラ初期化
            GateCon = new APIBridge(Version00, avator2driver, cidmap);
            // All four GateCon events are wired before anything else calls into GateCon;
            // MessageLog, ProdScan, BootHttpSrv and ShutdownSrv run whenever GateCon raises them.
            GateCon.OnMessage += MessageLog;
            GateCon.OnProductScan += ProdScan;
            GateCon.OnBootHttpService += BootHttpSrv;
            GateCon.OnShutdownService += ShutdownSrv;

            // 製品選択チェックボックス作成
            foreach (KeyValuePair<string, Dictionary<EnumScDriver, string>> prod in Prods.ProductList)
            {
                // コントロールの動的追加

                // ドライバのカテゴリで製品グループボックスを作る
                System.Windows.Controls.GroupBox productListGroupBox = new System.Windows.Controls.GroupBox();

                // 横並びで製品名とチェックボックスを配置するWrapPanel
                System.Windows.Controls.WrapPanel prodWrapModule = new System.Windows.Controls.WrapPanel();

                // 製品リストにグループボックスを配置
                StackPanelProductList.Children.Add(productListGroupBox);


                // Known category keys get a localized header from resources; any other key is
                // shown as its raw string.
                switch (prod.Key)
                {
                    case "VOICEROID":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameVOICEROID;
                        break;
                    case "VOICEVOX":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameVOICEVOX;
                        break;
                    case "VOICEVOX2ND":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameVOICEVOX2ND;
                        break;
                    case "AITALK":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameAITALK;
                        break;
                    case "CeVIO":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameCeVIO;
                        break;
                    case "OTHER":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameOTHER;
                        break;
                    case "SYSTEM":
                        productListGroupBox.Header = AssistantSeika.Properties.Resources.ProdCategoryNameSYSTEM;
                        break;
                    default:
                        productListGroupBox.Header = prod.Key;
                        break;
                }
                // The group box margin matches the checkbox and spacer margins so the boxes and
                // their contents line up.
                productListGroupBox.Margin = new Thickness(1, 1, 4, 1);
                productListGroupBox.Content = prodWrapModule;

                //　製品数空白を作るので空白製品数分並ぶようにする
                foreach (KeyValuePair<EnumScDriver, string> prodName in prod.Value)
                {
                    // A real product gets a checkbox, is registered with GateCon as not to boot,
                    // and is recorded in ProdCheckBoxList. Registering every product here gives
                    // GetBootDeviceList a key for each one before saved state is applied.
                    // ProdCheckBoxList.Add throws if the same enum value appears in two groups.
                    if (prodName.Key != EnumScDriver.ENM_TYPE_NONE)
                    {
                        // チェックボックスをWrapPanelに配置
                        System.Windows.Controls.CheckBox cb = new System.Windows.Controls.CheckBox();
                        cb.IsChecked = false;
                        // The enum name becomes the element name, which WPF requires to be a valid
                        // identifier; enum member names satisfy that.
                        cb.Name = prodName.Key.ToString();
                        cb.Width = 150;
                        cb.HorizontalAlignment = HorizontalAlignment.Left;
                        cb.Content = prodName.Value;
                        cb.Margin = new Thickness(1, 1, 4, 1);
                        // CheckBox_Click casts Tag back to EnumScDriver, so Tag must hold the enum
                        // value rather than the display name.
                        cb.Tag = prodName.Key;
                        cb.Click += new RoutedEventHandler(CheckBox_Click);
                        prodWrapModule.Children.Add(cb);

                        // 製品デバイス選択チェックボックス連想配列
                        GateCon.SetBootDevice(prodName.Key, false);

                        // 製品起動チェックボックスディクショナリ
                        ProdCheckBoxList.Add(prodName.Key, cb);
                    }
                    else
                    {
                        // 「製品数空白を作るので空白製品数分並ぶようにする」のための空白チェックボックス
                        System.Windows.Controls.TextBlock spacer = new System.Windows.Controls.TextBlock();
                        // ENM_TYPE_NONE entries become empty blocks with the checkbox width and
                        // margin, so each placeholder leaves exactly one blank slot in the
                        // WrapPanel. For a group listed as A, NONE, B, the second slot stays
                        // empty.
                        spacer.Text = "";
                        spacer.Width = 150;
                        spacer.HorizontalAlignment = HorizontalAlignment.Left;
                        spacer.Margin = new Thickness(1, 1, 4, 1);
                        prodWrapModule.Children.Add(spacer);
                    }
                }
            }

            // サウンドデバイスをデフォルト音声再生キャプチャを取る
            SearchDevice();
            // SearchDevice fills the capture device list first, then capture is switched on as the
            // default; Window_Loaded later replaces this with the saved switch.
            GateCon.SetMMDeviceCapture(true);
            CheckBoxCapture.IsChecked = true;
            // LabelDefaultDev2 starts with the default device name; each engine's search rewrites
            // it.
            LabelDefaultDev2.Content = GateCon.GetMMDeviceDefaultName();

            // 各製品url入力欄作成
            System.Windows.Controls.StackPanel uriPanel = new System.Windows.Controls.StackPanel();
            System.Windows.Controls.Grid uriGrid = new System.Windows.Controls.Grid();
            // curtab starts as "VOICEVOX", so no spacer row is added before the first group; a
            // spacer is added only when a group with another key begins.
            string curtab = "VOICEVOX";
            // rowindex counts grid rows across both groups, spacer rows included.
            int rowindex = 0;

            // The converter turns "*" into a star width and "150" into a fixed pixel width.
            GridLengthConverter gridLengthConverter = new GridLengthConverter();

            StackPanelURIOption.Children.Add(uriPanel);
            // 製品名、URL、リセットボタンの3カラム
            uriGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            uriGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            uriGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());

            uriPanel.Children.Add(uriGrid);

            // Columns 0 and 1 share the free width equally, and column 2 stays 150 wide for the
            // reset button.
            uriGrid.ColumnDefinitions[0].Width = (GridLength)gridLengthConverter.ConvertFrom("*");
            uriGrid.ColumnDefinitions[1].Width = (GridLength)gridLengthConverter.ConvertFrom("*");
            uriGrid.ColumnDefinitions[2].Width = (GridLength)gridLengthConverter.ConvertFrom("150");

            // Only entries of the "VOICEVOX" and "VOICEVOX2ND" groups get a URL row; every other
            // group has no case in the switch and adds nothing.
            foreach (KeyValuePair<string, Dictionary<EnumScDriver, string>> prod in Prods.ProductList)
            {
                switch (prod.Key)
                {
                    case "VOICEVOX":
                    case "VOICEVOX2ND":
                        //　製品数空白を作るので空白製品数分並ぶようにする
                        foreach (KeyValuePair<EnumScDriver, string> prodName in prod.Value)
                        {
                            // The spacer is added once per group change. For example, with three
                            // entries in "VOICEVOX" in rows 0 to 2, the first "VOICEVOX2ND" entry
                            // first puts a blank label in row 3, updates curtab, and then lands in
                            // row 4.
                            if (curtab != prod.Key)
                            {
                                uriGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                                System.Windows.Controls.Label spacerLabel = new System.Windows.Controls.Label();
                                spacerLabel.Content = " ";
                                System.Windows.Controls.Grid.SetRow(spacerLabel, rowindex);
                                System.Windows.Controls.Grid.SetColumn(spacerLabel, 0);
                                uriGrid.Children.Add(spacerLabel);
                                curtab = prod.Key;
                                rowindex++;
                            }
                            // Each entry adds one row: name in column 0, URL box in column 1,
                            // reset button in column 2, all at the current rowindex.
                            uriGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                            System.Windows.Controls.Label prodNameLabel = new System.Windows.Controls.Label();
                            prodNameLabel.Content = prodName.Value;
                            System.Windows.Controls.Grid.SetRow(prodNameLabel, rowindex);
                            System.Windows.Controls.Grid.SetColumn(prodNameLabel, 0);
                            uriGrid.Children.Add(prodNameLabel);

                            System.Windows.Controls.TextBox uriTextBox = new System.Windows.Controls.TextBox();
                            // The box's Tag holds the EnumScDriver so
                            // TextBoxVoiceVoxFamilyRESTURL_TextChanged knows which UriManager
                            // entry to change.
                            uriTextBox.Tag = prodName.Key;
                            // Text is set before the TextChanged handler is attached below, so
                            // filling the box here does not write back into UriManager.
                            uriTextBox.Text = UriManager.GetURIString(prodName.Key);
                            uriTextBox.VerticalContentAlignment = VerticalAlignment.Center;
                            System.Windows.Controls.Grid.SetRow(uriTextBox, rowindex);
                            System.Windows.Controls.Grid.SetColumn(uriTextBox, 1);
                            uriGrid.Children.Add(uriTextBox);

                            System.Windows.Controls.Button resetButton = new System.Windows.Controls.Button();
                            // This Tag is replaced a few statements below by the text box itself.
                            resetButton.Tag = prodName.Key;
                            resetButton.Content = AssistantSeika.Properties.Resources.ButtonnameResetURL;
                            resetButton.VerticalContentAlignment = VerticalAlignment.Center;
                            resetButton.Width = 100;

                            // ButtonVoiceVoxFamilyRESTURLReset_Click casts Tag to TextBox and
                            // reads the enum from that box's Tag, so the button must carry the
                            // box.
                            resetButton.Tag = uriTextBox;
                            System.Windows.Controls.Grid.SetRow(resetButton, rowindex);
                            System.Windows.Controls.Grid.SetColumn(resetButton, 2);
                            uriGrid.Children.Add(resetButton);

                            uriTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(TextBoxVoiceVoxFamilyRESTURL_TextChanged);
                            resetButton.Click += new System.Windows.RoutedEventHandler(ButtonVoiceVoxFamilyRESTURLReset_Click);

                            // Window_Loaded indexes this map with every key from UriManager or the
                            // saved settings without checking, so each such key needs a URL row
                            // here.
                            VoiceVoxFamilyUris.Add(prodName.Key, uriTextBox);
                            rowindex++;
                        }
                        uriGrid.UpdateLayout();
                        break;
                }
            }
        }

        // ウインドウ表示前処理
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 初回起動でログイン情報保存データがなければ値を作る
            if (AssistantSeika.Properties.Settings.Default.UpgradeRequired)
            {
                // ApplicationSettingsBase.Upgrade copies user settings from the previous
                // application version. Clearing UpgradeRequired and saving means the copy happens
                // only on the first run after an upgrade.
                AssistantSeika.Properties.Settings.Default.Upgrade();
                AssistantSeika.Properties.Settings.Default.UpgradeRequired = false;
                AssistantSeika.Properties.Settings.Default.Save();
            }

            // The saved check string is handed to Prods before the loop below reads
            // Prods.ProductCheckStatus.
            Prods.ToCheckData = AssistantSeika.Properties.Settings.Default.ProductCheckStatus;

            // 動的な製品リストに対して製品チェック状態を反映する
            foreach (KeyValuePair<EnumScDriver, bool> v in Prods.ProductCheckStatus)
            {
                // A saved key with no checkbox belongs to a product no longer listed. Two such
                // keys pass their state on to a successor; any other unknown key is ignored here
                // and removed from ProductCheckStatus after the loop.
                if (!ProdCheckBoxList.ContainsKey(v.Key))
                {
                    // 製品リストにない旧製品番号のチェック状態は後継製品に引き継ぐ

                    switch (v.Key)
                    {
                        // KsQsmMsSapi
                        case EnumScDriver.ENM_TYPE_KS_QSM_MSSAPI:
                            // The indexer throws KeyNotFoundException if the successor has no
                            // checkbox, so each successor product must still be in
                            // Prods.ProductList.
                            ProdCheckBoxList[EnumScDriver.ENM_TYPE_KS_QSM_MSSAPI_GRADE2].IsChecked = v.Value;
                            GateCon.SetBootDevice(EnumScDriver.ENM_TYPE_KS_QSM_MSSAPI_GRADE2, v.Value);
                            break;
                        // CoeiroInk
                        case EnumScDriver.ENM_TYPE_COEIROINK:
                            ProdCheckBoxList[EnumScDriver.ENM_TYPE_COEIROINKV2].IsChecked = v.Value;
                            GateCon.SetBootDevice(EnumScDriver.ENM_TYPE_COEIROINKV2, v.Value);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Sets both the visible box and GateCon's boot flag. Setting IsChecked in code
                    // does not raise Click, so CheckBox_Click and its combo box updates do not run
                    // here.
                    ProdCheckBoxList[v.Key].IsChecked = v.Value;
                    GateCon.SetBootDevice(v.Key, v.Value);
                }
            }

            // 製品選択チェックボックスが一つもONじゃなければスキャンを押せなくする
            ButtonScan.IsEnabled = GateCon.GetBootDeviceList().ContainsValue(true);

            // 動的産製品リストにない前回チェックされていた製品リストを削除する
            Prods.ProductCheckStatus = Prods.ProductCheckStatus.Where(c => ProdCheckBoxList.ContainsKey(c.Key)).Select(k => k.Key).ToDictionary(v => v, v => Prods.ProductCheckStatus[v]);

            // 前回サウンドデバイスの再生状態を復元する
            CheckBoxCapture.IsChecked = AssistantSeika.Properties.Settings.Default.BasicAudioCaptureSwitch;
            // IsChecked.Value expects a two-state checkbox; a null IsChecked would throw here.
            GateCon.SetMMDeviceCapture(CheckBoxCapture.IsChecked.Value);
            CheckBoxDelayCapture.IsChecked = AssistantSeika.Properties.Settings.Default.BasicDelayCapture;
            TextBoxDelayTime.Text = AssistantSeika.Properties.Settings.Default.BasicDelayTime.ToString();
            CheckBoxTrimBlankData.IsChecked = AssistantSeika.Properties.Settings.Default.BasicTrimBlankData;
            CheckBoxResetAfterPlay.IsChecked = AssistantSeika.Properties.Settings.Default.BasicResetAfterPlay;
            // The restored values are pushed to GateCon here because the Click handlers that
            // normally send them do not fire for values set in code.
            GateCon.SetParamResetAfterPlay(CheckBoxResetAfterPlay.IsChecked.Value);
            GateCon.MMDDelayCaptureStop(CheckBoxDelayCapture.IsChecked.Value);
            // The delay is taken straight from Settings here, not through CheckDelayTime.
            GateCon.MMDDelayCaptureStopTime(AssistantSeika.Properties.Settings.Default.BasicDelayTime);
            GateCon.MMDTrimSilentData(CheckBoxTrimBlankData.IsChecked.Value);
            GateCon.MMDUse16bitWav(AssistantSeika.Properties.Settings.Default.BasicUse16bitwav);
            // Exactly one of the two radio buttons ends up checked, matching the 16-bit flag just
            // sent to GateCon.
            if (AssistantSeika.Properties.Settings.Default.BasicUse16bitwav)
            {
                RadioButton16wav.IsChecked = true;
                RadioButton32wav.IsChecked = false;
            }
            else
            {
                RadioButton16wav.IsChecked = false;
                RadioButton32wav.IsChecked = true;
            }

            // 前回のキャプチャデバイスを選択する
            for (int i = ComboBoxMMDevList.Items.Count == 0 ? 0 : (ComboBoxMMDevList.Items.Count - 1); i > -1; i--)
            {
                // The search walks from the last item down and stops at the first match, so a name
                // listed twice selects the later entry. With no match, the selection SearchDevice
                // made stays.
                String nam = (String)ComboBoxMMDevList.Items[i];
                if (nam == AssistantSeika.Properties.Settings.Default.BasicCaptureDevice)
                {
                    ComboBoxMMDevList.SelectedIndex = i;
                    break;
                }
            }

            // Mirrors CheckBoxCapture_Click with the flag off, so with capture disabled every
            // dependent option starts disabled.
            if (CheckBoxCapture.IsChecked == false)
            {
                ComboBoxMMDevList.IsEnabled = false;
                ButtonSearchDevice.IsEnabled = false;
                CheckBoxDelayCapture.IsEnabled = false;
                TextBoxDelayTime.IsEnabled = false;
                CheckBoxTrimBlankData.IsEnabled = false;
                RadioButton32wav.IsEnabled = false;
                RadioButton16wav.IsEnabled = false;
            }


            // 前回起動時サウンドデバイス
            SAPIDevName = AssistantSeika.Properties.Settings.Default.SAPIOutputDevice;
            // These saved names are only stored here; each engine's search method compares the
            // devices it finds against its field and selects a match.
            VoiceVoxDevName = AssistantSeika.Properties.Settings.Default.VoiceVoxOutputDevice;
            VoiceVoxNemoDevName = AssistantSeika.Properties.Settings.Default.VoiceVoxNemoOutputDevice;
            CoeiroInkV2DevName = AssistantSeika.Properties.Settings.Default.CoeiroInkV2OutputDevice;
            LmRoidDevName = AssistantSeika.Properties.Settings.Default.LmRoidOutputDevice;
            SharevoxDevName = AssistantSeika.Properties.Settings.Default.SharevoxOutputDevice;
            ItvoiceDevName = AssistantSeika.Properties.Settings.Default.ItvoiceOutputDevice;
            VoicePeakDevName = AssistantSeika.Properties.Settings.Default.VoicePeakOutputDevice;
            AivisSpeechDevName = AssistantSeika.Properties.Settings.Default.AivisSpeechOutputDevice;

            // HTTPサーバオプションパラメタ
            CheckBoxHTTP.IsChecked = AssistantSeika.Properties.Settings.Default.HttpUseService;
            // Setting these Text values may fire TextBoxListenAddrOrPort_TextChanged. The handler
            // is also called once directly after them with null arguments, which it ignores, so
            // the four link labels show the restored address and port.
            TextBoxListenAddr.Text = AssistantSeika.Properties.Settings.Default.HttpListenAddr;
            TextBoxListenPort.Text = AssistantSeika.Properties.Settings.Default.HttpListenPort;
            TextBoxDocRoot.Text = AssistantSeika.Properties.Settings.Default.HttpDocRoot;
            TextBoxWorkDir.Text = AssistantSeika.Properties.Settings.Default.HttpWork;
            TextBoxCORSAllowOrigin.Text = AssistantSeika.Properties.Settings.Default.HttpHeadAllowOrigin;
            TextBoxCORSAllowHeader.Text = AssistantSeika.Properties.Settings.Default.HttpHeadAllowHeader;
            TextBoxUserID.Text = AssistantSeika.Properties.Settings.Default.HttpUserid;
            TextBoxPassword.Text = AssistantSeika.Properties.Settings.Default.HttpPassword;

            // This flag later becomes the ninth web gate parameter, as the string form of
            // IsChecked.
            CheckboxUniquename.IsChecked = AssistantSeika.Properties.Settings.Default.Uniqname;

            // データバインド信号用関数呼び出し直接例
            TextBoxListenAddrOrPort_TextChanged(null, null);

            // WebGateの操作可能範囲をオプションで変更する
            ButtonHTTP.IsEnabled = (bool)CheckBoxHTTP.IsChecked;

            // VoiceVoxFamilyのRESTURIを取得する
            Prods.ToVoxFamilyUris = AssistantSeika.Properties.Settings.Default.VOICEVOXFamilyInfo;
            // With no saved URLs, the defaults in UriManager are copied into Prods and shown.
            // Otherwise the saved URLs are pushed into UriManager and shown. In both cases,
            // setting a box's Text fires its TextChanged handler, which writes the text back to
            // UriManager with leading and trailing slashes trimmed.
            if (Prods.VoxFamilyURIs.Count == 0)
            {
                foreach (KeyValuePair<EnumScDriver, string> v in UriManager.GetURIs)
                {
                    Prods.VoxFamilyURIs.Add(v.Key, v.Value);
                    // Indexing VoiceVoxFamilyUris throws KeyNotFoundException if UriManager lists
                    // a key that has no URL row.
                    VoiceVoxFamilyUris[v.Key].Text = v.Value;
                }
            }
            else
            {
                foreach (KeyValuePair<EnumScDriver, string> v in Prods.VoxFamilyURIs)
                {
                    UriManager.ChangeURIString(v.Key, v.Value);
                    // The same indexing applies to saved keys, so a saved key with no URL row
                    // throws here.
                    VoiceVoxFamilyUris[v.Key].Text = v.Value;
                }
            }

            // 固定値初期化
            TaskBarIconSeika.Icon = AssistantSeika.Properties.Resources.seika512;
            // The tray icon stays hidden while the window is shown. Window_StateChanged and
            // Window_SizeChanged show it on minimize, and WindowNormalMenuEvent hides it again.
            TaskBarIconSeika.ToolTipText = $"{AppName} {Version00}";
            // After the tray menu handler is attached, OnStateChanged raises StateChanged for the
            // current WindowState, so a window that opens minimized moves to the tray.
            TaskBarIconSeika.Visibility = Visibility.Hidden;

            // タスクトレイメニューイベントハンドル作成
            WindowNormalMenu.Click += WindowNormalMenuEvent;

            // タスクトレイに最小化
            OnStateChanged(new EventArgs());

            // Setting Topmost briefly and activating brings the window in front of others without
            // leaving it pinned on top.
            Topmost = true;
            Activate();
            Topmost = false;

            // ウインドウ、
            BrushConverter brushConverter = new BrushConverter();
            // BgColor is an ARGB hex string; the same brush instance is shared by the window, the
            // tabs, the log, the grid rows and the parameter box.
            Brush brush = brushConverter.ConvertFromString(BgColor) as SolidColorBrush;
            Background = brush;

            // タブコントロール
            tabControl.Background = brush;
            // タブ
            foreach (object obj in tabControl.Items)
            {
                // Each entry in Items must be a TabItem; any other item makes item null and the
                // next line throw.
                System.Windows.Controls.TabItem item = obj as System.Windows.Controls.TabItem;
                item.Background = brush;
            }

            // ログ
            textBoxLog.Background = brush;

            // アバターリスト
            DataGridSpeaker.Background = brush;
            // The two header lines that follow assume the grid's ColumnHeaderStyle has a
            // LinearGradientBrush as its first setter value, with at least two gradient stops;
            // they recolor stops 0 and 1.
            DataGridSpeaker.RowBackground = brush;
            ((DataGridSpeaker.ColumnHeaderStyle.Setters[0] as System.Windows.Setter).Value as LinearGradientBrush).GradientStops[0].Color = (Color)ColorConverter.ConvertFromString(GridStartColor);
            ((DataGridSpeaker.ColumnHeaderStyle.Setters[0] as System.Windows.Setter).Value as LinearGradientBrush).GradientStops[1].Color = (Color)ColorConverter.ConvertFromString(GridEndColor);

            // アバターパラメタガイド
            TextBoxParamList.Background = brush;

            // ドライバログ読み出しタイマー
            KickDrvLogsRead.Tick += new EventHandler(KickDrvLogsRead_Tick);
            // Every ten seconds KickDrvLogsRead_Tick copies driver messages into the log. ProdScan
            // and ScanProc stop the timer while they clear and refill the log.
            KickDrvLogsRead.Interval = new TimeSpan(0, 0, 0, 10, 0);
            // Setting IsEnabled to true already starts a DispatcherTimer, so the Start call that
            // follows changes nothing further.
            KickDrvLogsRead.IsEnabled = true;
            // The HTTP service is booted last, after CheckBoxHTTP and the HTTP text boxes hold
            // their restored values, which BootHttpSrv reads when GateCon raises
            // OnBootHttpService.
            KickDrvLogsRead.Start();

            // 前回HTTPサービスを使っていたら起動する(ハンドラは別スレッドで動く)
            GateCon.BootHttpService();
        }

        // タスクトレイメニューイベントハンドラ(ウインドウを元に戻す)
        private void WindowNormalMenuEvent(object sender, RoutedEventArgs e)
        {
            // Reverses the minimize handling: hides the tray icon, restores the window and shows
            // it in the taskbar again.
            TaskBarIconSeika.Visibility = Visibility.Hidden;

            WindowState = WindowState.Normal;

            ShowInTaskbar = true;
        }

        // ウインドウの状態変更イベントハンドラ
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing swaps the taskbar button for the tray icon; restoring is left to
            // WindowNormalMenuEvent. The icon is reassigned on each minimize.
            if (WindowState == WindowState.Minimized)
            {
                TaskBarIconSeika.Icon = AssistantSeika.Properties.Resources.seika512;
                TaskBarIconSeika.Visibility = Visibility.Visible;

                ShowInTaskbar = false;
            }
        }

        // ウインドウの状態変更イベントハンドラ
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same steps as Window_StateChanged, but run on resizes, so the taskbar button is
            // hidden by whichever event arrives first while minimized.
            if (WindowState == WindowState.Minimized)
            {
                TaskBarIconSeika.Icon = AssistantSeika.Properties.Resources.seika512;
                TaskBarIconSeika.Visibility = Visibility.Visible;

                ShowInTaskbar = false;
            }
        }

        // ウインドウ終了前処理
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ToStringCheckData serializes ProductCheckStatus, which CheckBox_Click keeps current
            // and Window_Loaded pruned to listed products.
            AssistantSeika.Properties.Settings.Default.ProductCheckStatus = Prods.ToStringCheckData;
            AssistantSeika.Properties.Settings.Default.BasicAudioCaptureSwitch = CheckBoxCapture.IsChecked.Value;
            AssistantSeika.Properties.Settings.Default.BasicDelayCapture = CheckBoxDelayCapture.IsChecked.Value;
            // The delay goes through CheckDelayTime, so box text left as "" or "2000" is stored as
            // 5 or 999.
            AssistantSeika.Properties.Settings.Default.BasicDelayTime = CheckDelayTime();
            AssistantSeika.Properties.Settings.Default.BasicTrimBlankData = CheckBoxTrimBlankData.IsChecked.Value;
            AssistantSeika.Properties.Settings.Default.BasicResetAfterPlay = CheckBoxResetAfterPlay.IsChecked.Value;
            // SelectedItem is null when nothing is selected, and null is then stored.
            AssistantSeika.Properties.Settings.Default.BasicCaptureDevice = (string)ComboBoxMMDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.BasicUse16bitwav = (bool)RadioButton16wav.IsChecked;
            // An empty combo stores an empty string; a filled combo with no selection stores null.
            // These names are read back into the DevName fields on the next start.
            AssistantSeika.Properties.Settings.Default.SAPIOutputDevice = (ComboBoxSAPIDevList.Items.Count == 0) ? "" : (string)ComboBoxSAPIDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.VoiceVoxOutputDevice = (ComboBoxVoiceVoxDevList.Items.Count == 0) ? "" : (string)ComboBoxVoiceVoxDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.VoiceVoxNemoOutputDevice = (ComboBoxVoiceVoxNemoDevList.Items.Count == 0) ? "" : (string)ComboBoxVoiceVoxNemoDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.CoeiroInkV2OutputDevice = (ComboBoxCoeiroInkV2DevList.Items.Count == 0) ? "" : (string)ComboBoxCoeiroInkV2DevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.LmRoidOutputDevice = (ComboBoxLmRoidDevList.Items.Count == 0) ? "" : (string)ComboBoxLmRoidDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.SharevoxOutputDevice = (ComboBoxShareVoxDevList.Items.Count == 0) ? "" : (string)ComboBoxShareVoxDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.ItvoiceOutputDevice = (ComboBoxItvoiceDevList.Items.Count == 0) ? "" : (string)ComboBoxItvoiceDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.VoicePeakOutputDevice = (ComboBoxVoicepeakDevList.Items.Count == 0) ? "" : (string)ComboBoxVoicepeakDevList.SelectedItem;
            AssistantSeika.Properties.Settings.Default.AivisSpeechOutputDevice = (ComboBoxAivisSpeechDevList.Items.Count == 0) ? "" : (string)ComboBoxAivisSpeechDevList.SelectedItem;

            AssistantSeika.Properties.Settings.Default.HttpUseService = CheckBoxHTTP.IsChecked.Value;
            AssistantSeika.Properties.Settings.Default.HttpListenAddr = TextBoxListenAddr.Text;
            AssistantSeika.Properties.Settings.Default.HttpListenPort = TextBoxListenPort.Text;
            AssistantSeika.Properties.Settings.Default.HttpDocRoot = TextBoxDocRoot.Text;
            AssistantSeika.Properties.Settings.Default.HttpWork = TextBoxWorkDir.Text;
            AssistantSeika.Properties.Settings.Default.HttpHeadAllowOrigin = TextBoxCORSAllowOrigin.Text;
            AssistantSeika.Properties.Settings.Default.HttpHeadAllowHeader = TextBoxCORSAllowHeader.Text;
            AssistantSeika.Properties.Settings.Default.HttpUserid = TextBoxUserID.Text;
            AssistantSeika.Properties.Settings.Default.HttpPassword = TextBoxPassword.Text;

            // A null IsChecked is saved as false.
            AssistantSeika.Properties.Settings.Default.Uniqname = CheckboxUniquename.IsChecked.HasValue && CheckboxUniquename.IsChecked.Value;

            // VOICEVOXFamily REST URL変更保持
            foreach (var v in UriManager.GetURIs)
            {
                // Every URL UriManager currently holds overwrites or adds its entry, so text box
                // edits and resets are saved, including keys that were never saved before.
                if (Prods.VoxFamilyURIs.ContainsKey(v.Key))
                {
                    Prods.VoxFamilyURIs[v.Key] = v.Value;
                }
                else
                {
                    Prods.VoxFamilyURIs.Add(v.Key, v.Value);
                }
            }
            AssistantSeika.Properties.Settings.Default.VOICEVOXFamilyInfo = Prods.ToStringVoxFamilyUris;

            // UseProducts is reset to an empty dictionary on every close.
            AssistantSeika.Properties.Settings.Default.UseProducts = new Dictionary<string, bool>();
            // Settings are saved before the downloader step, so a downloader failure cannot stop
            // them being written.
            AssistantSeika.Properties.Settings.Default.Save();

            // Download contents are saved last; any exception is swallowed so closing continues.
            try
            {
                // downloader 設定情報保存
                downloader.SaveASContents();
            }
            catch (Exception)
            {
                // downloader 設定保存失敗は保存だけのトラブル
            }
        }

        // ウインドウ終了処理
        private void Window_Closed(object sender, EventArgs e)
        {
            // GateCon is null when initialization stopped at the ZombiKiller step, hence the
            // null-conditional calls. The web gate is closed before GateCon itself.
            GateCon?.WebGateClose();
            GateCon?.Close();
        }

        // ドライバログ読み出し
        private void KickDrvLogsRead_Tick(object sender, EventArgs e)
        {
            // A null GateCon and a null result both end the tick without touching the log; each
            // returned message is appended as its own line.
            List<String> mess = GateCon?.DrvMessages();
            if (mess == null)
            {
                return;
            }
            foreach (var str in mess)
            {
                textBoxLog.AppendText(str + Environment.NewLine);
            }
        }

        // 製品選択クリックイベントハンドラ
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Every generated product checkbox uses this handler and carries its EnumScDriver in
            // Tag.
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            // An indeterminate state counts as unchecked.
            bool flag = cb.IsChecked.HasValue && cb.IsChecked.Value;

            // GateCon's boot flag and the saved check state in Prods are updated together; the
            // Prods indexer adds the key if it is not there yet.
            GateCon.SetBootDevice((EnumScDriver)cb.Tag, flag);
            Prods.ProductCheckStatus[(EnumScDriver)cb.Tag] = flag;
            switch ((EnumScDriver)cb.Tag)
            {
                // SAPIデバイス選択
                case EnumScDriver.ENM_TYPE_KS_SAPI:
                case EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY:
                    // Checking a product only enables its output combo box; the list itself is
                    // filled by the next scan. Unchecking also disables the search button and
                    // empties the list, so an old device list is not left selectable.
                    ComboBoxSAPIDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxSAPIDevList.IsEnabled = false;
                        ButtonSearchSAPIDevice.IsEnabled = false;
                        ComboBoxSAPIDevList.ItemsSource = null;
                    }
                    break;
                // VoiceVoxデバイス選択
                case EnumScDriver.ENM_TYPE_VOICEVOX:
                    ComboBoxVoiceVoxDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxVoiceVoxDevList.IsEnabled = false;
                        ButtonSearchVoiceVoxDevice.IsEnabled = false;
                        ComboBoxVoiceVoxDevList.ItemsSource = null;
                    }
                    break;
                // AivisSpeechデバイス選択
                case EnumScDriver.ENM_TYPE_AIVISSPEECH:
                    ComboBoxAivisSpeechDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxAivisSpeechDevList.IsEnabled = false;
                        ButtonSearchAivisSpeechDevice.IsEnabled = false;
                        ComboBoxAivisSpeechDevList.ItemsSource = null;
                    }
                    break;
                // VoiceVoxNemoデバイス選択
                case EnumScDriver.ENM_TYPE_VOICEVOXNEMO:
                    ComboBoxVoiceVoxNemoDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxVoiceVoxNemoDevList.IsEnabled = false;
                        ButtonSearchVoiceVoxNemoDevice.IsEnabled = false;
                        ComboBoxVoiceVoxNemoDevList.ItemsSource = null;
                    }
                    break;
                // CoeiroInkV2デバイス選択
                case EnumScDriver.ENM_TYPE_COEIROINKV2:
                    ComboBoxCoeiroInkV2DevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxCoeiroInkV2DevList.IsEnabled = false;
                        ButtonSearchCoeiroInkV2Device.IsEnabled = false;
                        ComboBoxCoeiroInkV2DevList.ItemsSource = null;
                    }
                    break;

                // LMROIDデバイス選択
                case EnumScDriver.ENM_TYPE_LMROID:
                    ComboBoxLmRoidDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxLmRoidDevList.IsEnabled = false;
                        ButtonSearchLmRoidDevice.IsEnabled = false;
                        ComboBoxLmRoidDevList.ItemsSource = null;
                    }
                    break;
                // SHAREVOXデバイス選択
                case EnumScDriver.ENM_TYPE_SHAREVOX:
                    ComboBoxShareVoxDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxShareVoxDevList.IsEnabled = false;
                        ButtonSearchShareVoxDevice.IsEnabled = false;
                        ComboBoxShareVoxDevList.ItemsSource = null;
                    }
                    break;
                // ITVOICEデバイス選択
                case EnumScDriver.ENM_TYPE_ITVOICE:
                    ComboBoxItvoiceDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxItvoiceDevList.IsEnabled = false;
                        ButtonSearchItvoiceDevice.IsEnabled = false;
                        ComboBoxItvoiceDevList.ItemsSource = null;
                    }
                    break;
                // VoicepeakWeb用デバイス選択
                case EnumScDriver.ENM_TYPE_VOICEPEAK_WEB:
                    ComboBoxVoicepeakDevList.IsEnabled = flag;
                    if (!flag)
                    {
                        ComboBoxVoicepeakDevList.IsEnabled = false;
                        ButtonSearchVoicepeakDevice.IsEnabled = false;
                        ComboBoxVoicepeakDevList.ItemsSource = null;
                    }
                    break;
            }
            // Scan stays disabled while no product is flagged to boot.
            ButtonScan.IsEnabled = GateCon.GetBootDeviceList().ContainsValue(true);
        }

        // スキャンボタン
        private void ButtonScan_Click(object sender, RoutedEventArgs e)
        {
            // The parameter text is cleared before the scan; the grid refresh at the end of the
            // scan refills it through DataGridSpeaker_SelectionChanged.
            TextBoxParamList.Clear();
            ScanProc();
        }

        // ドライバーのラインアップスキャン
        private void ProdScan()
        {
            // ドライバログ読み出しタイマー停止
            KickDrvLogsRead.Stop();
            // 重いタスクは別スレッドでやる
            Task t = Task.Run(() =>
            {
                // Runs when GateCon raises OnProductScan. Every control change inside the task
                // goes through Dispatcher.Invoke because the task runs on a pool thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    groupBoxProduct.IsEnabled = false;
                    Title = $"{AppName} {Version00} {AssistantSeika.Properties.Resources.TitlestrScan}";
                    textBoxLog.Text = "";
                    TextBoxParamList.Clear();
                }));

                // VOICEVOXFamilyのRESTURIをセットする
                foreach (KeyValuePair<string, Dictionary<EnumScDriver, string>> prod in Prods.ProductList)
                {
                    switch (prod.Key)
                    {
                        case "VOICEVOX":
                        case "VOICEVOX2ND":
                            foreach (KeyValuePair<EnumScDriver, string> prodName in prod.Value)
                            {
                                // The current URL of every entry in the two groups is pushed to
                                // GateCon before the scan, so URL edits made since the last scan
                                // take effect. ScanDevice then receives the avatar table built at
                                // startup.
                                GateCon.SetVoicevoxFamilyUri(prodName.Key, UriManager.GetURIString(prodName.Key));
                            }
                            break;
                    }
                }

                // ドライバー側でアタッチされたVOICEROIDの起動とかのスキャン  
                GateCon.ScanDevice(avator2driver);

                // 起動中デバイスの再生デバイスを取り直す
                Dictionary<EnumScDriver, bool> bootdev = GateCon.GetBootDeviceList();

                // SAPIデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI)
                        && bootdev[EnumScDriver.ENM_TYPE_KS_SAPI] == true
                    || bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY)
                        && bootdev[EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY] == true)
                {
                    // After ScanDevice, GateCon's boot list decides which engine device lists are
                    // refreshed. Each search runs on the UI thread because it fills combo boxes.
                    // The SAPI search runs once if either SAPI variant is flagged.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchSAPIDevice();
                    }));
                }
                // VoiceVoxデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_VOICEVOX)
                    && bootdev[EnumScDriver.ENM_TYPE_VOICEVOX] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchVoiceVoxDevice();
                    }));
                }
                // VoiceVoxNemoデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_VOICEVOXNEMO)
                    && bootdev[EnumScDriver.ENM_TYPE_VOICEVOXNEMO] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchVoiceVoxNemoDevice();
                    }));
                }
                // CoeiroInkV2デバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_COEIROINKV2)
                    && bootdev[EnumScDriver.ENM_TYPE_COEIROINKV2] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchCoeiroInkV2Device();
                    }));
                }
                // LMROIDデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_LMROID)
                    && bootdev[EnumScDriver.ENM_TYPE_LMROID] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchLmRoidDevice();
                    }));
                }
                // SHAREVOXデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_SHAREVOX)
                    && bootdev[EnumScDriver.ENM_TYPE_SHAREVOX] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchShareVoxDevice();
                    }));
                }
                // ITVOICEデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_ITVOICE)
                    && bootdev[EnumScDriver.ENM_TYPE_ITVOICE] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchItvoiceDevice();
                    }));
                }
                // VOICEPEAKデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_VOICEPEAK_WEB)
                    && bootdev[EnumScDriver.ENM_TYPE_VOICEPEAK_WEB] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchVoicePeakDevice();
                    }));
                }
                // AIVISSPEECHデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_AIVISSPEECH)
                    && bootdev[EnumScDriver.ENM_TYPE_AIVISSPEECH] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchAivisSpeechDevice();
                    }));
                }

                // Alias entries are dropped, and the rest are copied into AvatorViewEntry rows for
                // the grid.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // スピーカーリスト取得
                    List<ScApplicationBus.AvatorViewEntry> reslist = GateCon.GetAvatorList().Where(v => !v.IsAlias).Select(v => new ScApplicationBus.AvatorViewEntry { cid = v.cid, AvatorName = v.AvatorName, ProdName = v.ProdName, Platform = v.Platform}).ToList();

                    // スピーカーデータグリッドおよびパラメタアップデート
                    Title = $"{AppName} {Version00}";
                    // スピーカーデータ
                    DataGridSpeaker.AutoGenerateColumns = false;
                    // Clearing ItemsSource first makes the grid drop its old rows before binding
                    // the new list.
                    DataGridSpeaker.ItemsSource = null;
                    DataGridSpeaker.ItemsSource = reslist;

                    // Selecting row 0 shows the first avatar's parameters through
                    // DataGridSpeaker_SelectionChanged. An empty list selects -1 and leaves the
                    // parameter text as cleared.
                    DataGridSpeaker.SelectedIndex = (reslist.Count > 0) ? 0 : -1;

                    // スキャンボタン
                    ButtonScan.IsEnabled = true;
                    TabItemAvatorList.IsSelected = true;
                    // タブ下コントロール
                    groupBoxProduct.IsEnabled = true;
                }));
            });
            // Blocks the thread that raised OnProductScan until the scan and the final grid update
            // are done, so the log timer restarts only afterwards.
            t.Wait();

            KickDrvLogsRead.Start();
        }

        // スキャンボタン表示
        private void ScanProc()
        {
            // ドライバログ読み出しタイマー停止
            KickDrvLogsRead.Stop();
            // ボタン連打防止動けなくする
            ButtonScan.IsEnabled = false;
            // 重いタスクは別スレッドでやる
            Task t = Task.Run(() =>
            {
                // Same steps as ProdScan, except that the caller does not wait and
                // TextBoxParamList is cleared by ButtonScan_Click instead.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    groupBoxProduct.IsEnabled = false;
                    Title = $"{AppName} {Version00} {AssistantSeika.Properties.Resources.TitlestrScan}";
                    textBoxLog.Text = "";
                }));

                // VOICEVOXFamilyのRESTURIをセットする
                foreach (KeyValuePair<string, Dictionary<EnumScDriver, string>> prod in Prods.ProductList)
                {
                    switch (prod.Key)
                    {
                        case "VOICEVOX":
                        case "VOICEVOX2ND":
                            foreach (KeyValuePair<EnumScDriver, string> prodName in prod.Value)
                            {
                                // As in ProdScan, URLs are pushed before ScanDevice so the scan
                                // uses the current text box values.
                                GateCon.SetVoicevoxFamilyUri(prodName.Key, UriManager.GetURIString(prodName.Key));
                            }
                            break;
                    }
                }

                // ドライバー側でアタッチされたVOICEROIDの起動とかのスキャン  
                GateCon.ScanDevice(avator2driver);

                // 起動中デバイスの再生デバイスを取り直す
                Dictionary<EnumScDriver, bool> bootdev = GateCon.GetBootDeviceList();

                // SAPIデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI)
                        && bootdev[EnumScDriver.ENM_TYPE_KS_SAPI] == true
                    || bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY)
                        && bootdev[EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchSAPIDevice();
                    }));
                }
                // VoiceVoxデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_VOICEVOX)
                    && bootdev[EnumScDriver.ENM_TYPE_VOICEVOX] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchVoiceVoxDevice();
                    }));
                }
                // VoiceVoxNemoデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_VOICEVOXNEMO)
                    && bootdev[EnumScDriver.ENM_TYPE_VOICEVOXNEMO] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchVoiceVoxNemoDevice();
                    }));
                }
                // CoeiroInkV2デバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_COEIROINKV2)
                    && bootdev[EnumScDriver.ENM_TYPE_COEIROINKV2] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchCoeiroInkV2Device();
                    }));
                }
                // LMROIDデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_LMROID)
                    && bootdev[EnumScDriver.ENM_TYPE_LMROID] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchLmRoidDevice();
                    }));
                }
                // SHAREVOXデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_SHAREVOX)
                    && bootdev[EnumScDriver.ENM_TYPE_SHAREVOX] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchShareVoxDevice();
                    }));
                }
                // ITVOICEデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_ITVOICE)
                    && bootdev[EnumScDriver.ENM_TYPE_ITVOICE] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchItvoiceDevice();
                    }));
                }
                // VOICEPEAKデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_VOICEPEAK_WEB)
                    && bootdev[EnumScDriver.ENM_TYPE_VOICEPEAK_WEB] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchVoicePeakDevice();
                    }));
                }
                // AIVISSPEECHデバイス検索
                if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_AIVISSPEECH)
                    && bootdev[EnumScDriver.ENM_TYPE_AIVISSPEECH] == true)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SearchAivisSpeechDevice();
                    }));
                }


                // This final Invoke re-enables ButtonScan, which was disabled before the task
                // started, so a second click cannot start an overlapping scan.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // スピーカーリスト取得
                    List<ScApplicationBus.AvatorViewEntry> reslist = GateCon.GetAvatorList().Where(v => !v.IsAlias).Select(v => new ScApplicationBus.AvatorViewEntry { cid = v.cid, AvatorName = v.AvatorName, ProdName = v.ProdName, Platform = v.Platform }).ToList();

                    // スピーカーデータグリッドおよびパラメタアップデート
                    Title = $"{AppName} {Version00}";
                    // スピーカーデータ
                    DataGridSpeaker.AutoGenerateColumns = false;
                    DataGridSpeaker.ItemsSource = null;
                    DataGridSpeaker.ItemsSource = reslist;

                    DataGridSpeaker.SelectedIndex = (reslist.Count > 0) ? 0 : -1;

                    // スキャンボタン
                    ButtonScan.IsEnabled = true;
                    TabItemAvatorList.IsSelected = true;

                    // タブ下コントロール
                    groupBoxProduct.IsEnabled = true;
                }));
            });

            // Runs as soon as the task is queued; ScanProc returns without waiting, so the UI
            // thread stays free to serve the task's Invoke calls.
            KickDrvLogsRead.Start();
        }

        // HTTP起動ボタン
        private void ButtonHTTP_Click(object sender, RoutedEventArgs e)
        {
            // The nine slots, in the same order BootHttpSrv uses: listen address, port, work
            // directory, user ID, password, CORS origin, CORS headers, document root, then the
            // unique-name flag as "True", "False", or "" when null.
            WebSrvParams = new string[] { TextBoxListenAddr.Text, TextBoxListenPort.Text, TextBoxWorkDir.Text, TextBoxUserID.Text, TextBoxPassword.Text, TextBoxCORSAllowOrigin.Text, TextBoxCORSAllowHeader.Text, TextBoxDocRoot.Text, CheckboxUniquename.IsChecked.ToString() };

            // Both controls stay disabled until the open finishes, so the gate cannot be started
            // twice or toggled while starting.
            CheckBoxHTTP.IsEnabled = false;
            ButtonHTTP.IsEnabled = false;
            LabelHttpStatus.Content = AssistantSeika.Properties.Resources.CellnameHTTPStatusStartup;
            // Any running gate is closed on the UI thread before the new one opens, so the button
            // also works as a restart.
            GateCon.WebGateClose();
            // ここ重いので別スレッド
            Task.Run(() =>
            {
                // LogViewSw is read at this moment, so a later toggle needs another start to take
                // effect.
                GateCon.WebGateOpen(WebSrvParams, LogViewSw);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // After the first start, the button shows the restart caption.
                    ButtonHTTP.Content = AssistantSeika.Properties.Resources.ButtonameHTTPRestart;
                    LabelHttpStatus.Content = AssistantSeika.Properties.Resources.CellnameHTTPStatusStart;
                    CheckBoxHTTP.IsEnabled = true;
                    ButtonHTTP.IsEnabled = true;
                }));
            });
        }

        // HTTPサービス自動ブート
        private void BootHttpSrv()
        {
            // Runs when GateCon raises OnBootHttpService. The body runs on a pool thread and
            // reaches controls only through the Dispatcher.
            Task t = Task.Run(() =>
            {
                // 前回起動時のCHECKボックス状態保持
                bool bootservice = false;
                // The checkbox value is copied out through a synchronous Invoke, so bootservice is
                // set before the test below.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    bootservice = CheckBoxHTTP.IsChecked.Value;
                }));

                // 前回起動時HTTPサービスを使うにチェックしていなければ帰る
                if (bootservice != true)
                {
                    // With CheckBoxHTTP unchecked, only a log line is written and the service
                    // stays off.
                    MessageLog(new MessageEventArgs(0, "HTTP Feature not booted."));
                    return;
                }

                // WebServerパラメタ
                WebSrvParams = new string[9];

                // 前回HTTP起動チェックボックスが値入っていたら
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Same slot order as ButtonHTTP_Click.
                    WebSrvParams[0] = TextBoxListenAddr.Text;
                    WebSrvParams[1] = TextBoxListenPort.Text;
                    WebSrvParams[2] = TextBoxWorkDir.Text;
                    WebSrvParams[3] = TextBoxUserID.Text;
                    WebSrvParams[4] = TextBoxPassword.Text;
                    WebSrvParams[5] = TextBoxCORSAllowOrigin.Text;
                    WebSrvParams[6] = TextBoxCORSAllowHeader.Text;
                    WebSrvParams[7] = TextBoxDocRoot.Text;
                    // The flag is stored as the string form of a nullable bool: "True", "False",
                    // or "" when null.
                    WebSrvParams[8] = CheckboxUniquename.IsChecked.ToString();

                    CheckBoxHTTP.IsEnabled = false;
                    ButtonHTTP.IsEnabled = false;
                    LabelHttpStatus.Content = AssistantSeika.Properties.Resources.CellnameHTTPStatusStartup;
                    // As in the button handler, any open gate is closed before reopening.
                    GateCon.WebGateClose();
                    // ここ重いので別スレッド
                    Task.Run(() =>
                    {
                        // This inner task is not awaited. t.Wait below returns once the parameters
                        // are gathered and the open is queued, while WebGateOpen continues on its
                        // own.
                        GateCon.WebGateOpen(WebSrvParams, LogViewSw);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ButtonHTTP.Content = AssistantSeika.Properties.Resources.ButtonameHTTPRestart;
                            LabelHttpStatus.Content = AssistantSeika.Properties.Resources.CellnameHTTPStatusStart;
                            CheckBoxHTTP.IsEnabled = true;
                            ButtonHTTP.IsEnabled = true;
                        }));
                    });
                }));
            });
            // Blocks the raising thread until the checkbox test and parameter copy are done.
            t.Wait();
        }

        // HTTPサービスの終了
        private void ShutdownSrv()
        {
            // Shutdown runs on the UI thread through a synchronous Invoke, so GateCon can raise
            // this event from a worker thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Application.Current.Shutdown();
            }));
        }

        // HTTP起動チェック
        private void CheckBoxHTTP_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking stops the gate at once and resets the button and status. Checking only
            // re-enables the button; nothing starts until the button is pressed.
            if (CheckBoxHTTP.IsChecked == false)
            {
                GateCon.WebGateClose();
                ButtonHTTP.IsEnabled = false;
                ButtonHTTP.Content = AssistantSeika.Properties.Resources.ButtonameHTTPStart;
                LabelHttpStatus.Content = AssistantSeika.Properties.Resources.CellnameHTTPStatusStop;
            }
            else
            {
                ButtonHTTP.IsEnabled = true;
            }

        }

        /// <summary>
        /// Each engine's search button refreshes only its own output device list; these handlers
        /// add nothing beyond the call.
        /// </summary>
        private void ButtonSearchDeviceVoiceVox_Click(object sender, RoutedEventArgs e)
        {
            SearchVoiceVoxDevice();
        }

        private void ButtonSearchDeviceVoiceVoxNemo_Click(object sender, RoutedEventArgs e)
        {
            SearchVoiceVoxNemoDevice();
        }

        private void ButtonSearchDeviceCoeiroInkV2_Click(object sender, RoutedEventArgs e)
        {
            SearchCoeiroInkV2Device();
        }

        private void ButtonSearchDeviceLmRoid_Click(object sender, RoutedEventArgs e)
        {
            SearchLmRoidDevice();
        }

        private void ButtonSearchDeviceShareVox_Click(object sender, RoutedEventArgs e)
        {
            SearchShareVoxDevice();
        }
        private void ButtonSearchDeviceItvoice_Click(object sender, RoutedEventArgs e)
        {
            SearchItvoiceDevice();
        }
        private void ButtonSearchDeviceVoicepeak_Click(object sender, RoutedEventArgs e)
        {
            SearchVoicePeakDevice();
        }
        private void ButtonSearchDeviceAivisSpeech_Click(object sender, RoutedEventArgs e)
        {
            SearchAivisSpeechDevice();
        }



        // デバイス検索ボタン押下時
        private void ButtonSearchDevice_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the capture device list on request; it also runs once during
            // Window_Initialized.
            SearchDevice();
        }

        private void ButtonSearchSAPIDevice_Click(object sender, RoutedEventArgs e)
        {
            SearchSAPIDevice();
        }

        // 再生デバイス検出
        private void SearchDevice()
        {
            // The default device name is kept so the selection can return to it after the list is
            // replaced.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            // The button is disabled for the duration and re-enabled at the end.
            ButtonSearchDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            // ItemsSource is cleared first so the combo rebinds to the new array.
            ComboBoxMMDevList.ItemsSource = null;
            ComboBoxMMDevList.ItemsSource = devices;
            // Index 0 and the first device are the fallback; devices[0] requires at least one
            // device name.
            ComboBoxMMDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetMMDeviceCaptureDev(devices[0]);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                // Example: devices ["A", "B", "C"] with default "B" select index 1 and set "B" as
                // the capture device; with no match, "A" stays.
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxMMDevList.SelectedIndex = i;
                    GateCon.SetMMDeviceCaptureDev(devices[i]);
                    break;
                }
            }

            // LabelDefaultDev shows the name that was looked for, whether or not it was found.
            LabelDefaultDev.Content = $"{oldcaptureDefaultName}";
            ButtonSearchDevice.IsEnabled = true;
        }

        // VoiceVoxデバイス検出
        private void SearchVoiceVoxDevice()
        {
            // Every engine search follows the same steps with its own numeric key, which matches
            // that engine's selection handler (50000 here). First it selects entry 0 and sends the
            // default name, then it selects the default if listed, then it selects the saved
            // VoiceVoxDevName if listed, so the saved name wins. Example: devices ["Speakers",
            // "Headset"], default "Speakers", saved "Headset" end at index 1 with "Headset".
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchVoiceVoxDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxVoiceVoxDevList.ItemsSource = null;
            ComboBoxVoiceVoxDevList.ItemsSource = devices;
            // Setting SelectedIndex can also reach ComboBoxVoiceVoxDevList_SelectionChanged, which
            // sends the selected name again only while ENM_TYPE_VOICEVOX is flagged to boot.
            ComboBoxVoiceVoxDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(50000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxVoiceVoxDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(50000, oldcaptureDefaultName);
                    break;
                }
            }
            // VoiceVoxDevName is not changed by the searches, so each later search of this list
            // returns to the saved device.
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == VoiceVoxDevName)
                {
                    ComboBoxVoiceVoxDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(50000, VoiceVoxDevName);
                    break;
                }
            }
            // The combo is enabled here even if CheckBox_Click had disabled it.
            ComboBoxVoiceVoxDevList.IsEnabled = true;

            // LabelDefaultDev2 is shared by all engine searches, so it shows the default name seen
            // by the most recent one.
            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchVoiceVoxDevice.IsEnabled = true;
        }

        // VoiceVoxNemoデバイス検出
        private void SearchVoiceVoxNemoDevice()
        {
            // Same steps as SearchVoiceVoxDevice, with key 100000 and the saved
            // VoiceVoxNemoDevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchVoiceVoxNemoDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxVoiceVoxNemoDevList.ItemsSource = null;
            ComboBoxVoiceVoxNemoDevList.ItemsSource = devices;
            ComboBoxVoiceVoxNemoDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(100000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxVoiceVoxNemoDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(100000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == VoiceVoxNemoDevName)
                {
                    ComboBoxVoiceVoxNemoDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(100000, VoiceVoxNemoDevName);
                    break;
                }
            }
            ComboBoxVoiceVoxNemoDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchVoiceVoxNemoDevice.IsEnabled = true;
        }

        // CoeiroInkV2デバイス検出
        private void SearchCoeiroInkV2Device()
        {
            // Same steps as SearchVoiceVoxDevice, with key 90000 and the saved CoeiroInkV2DevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchCoeiroInkV2Device.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxCoeiroInkV2DevList.ItemsSource = null;
            ComboBoxCoeiroInkV2DevList.ItemsSource = devices;
            ComboBoxCoeiroInkV2DevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(90000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxCoeiroInkV2DevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(90000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == CoeiroInkV2DevName)
                {
                    ComboBoxCoeiroInkV2DevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(90000, CoeiroInkV2DevName);
                    break;
                }
            }
            ComboBoxCoeiroInkV2DevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchCoeiroInkV2Device.IsEnabled = true;
        }

        // LmRoidデバイス検出
        private void SearchLmRoidDevice()
        {
            // Same steps as SearchVoiceVoxDevice, with key 30000 and the saved LmRoidDevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchLmRoidDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxLmRoidDevList.ItemsSource = null;
            ComboBoxLmRoidDevList.ItemsSource = devices;
            ComboBoxLmRoidDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(30000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxLmRoidDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(30000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == LmRoidDevName)
                {
                    ComboBoxLmRoidDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(30000, LmRoidDevName);
                    break;
                }
            }
            ComboBoxLmRoidDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchLmRoidDevice.IsEnabled = true;
        }

        // ShareVoxデバイス検出
        private void SearchShareVoxDevice()
        {
            // Same steps as SearchVoiceVoxDevice, with key 20000 and the saved SharevoxDevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchShareVoxDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxShareVoxDevList.ItemsSource = null;
            ComboBoxShareVoxDevList.ItemsSource = devices;
            ComboBoxShareVoxDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(20000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxShareVoxDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(20000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == SharevoxDevName)
                {
                    ComboBoxShareVoxDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(20000, SharevoxDevName);
                    break;
                }
            }
            ComboBoxShareVoxDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchShareVoxDevice.IsEnabled = true;
        }

        // Itvoiceデバイス検出
        private void SearchItvoiceDevice()
        {
            // Same steps as SearchVoiceVoxDevice, with key 10000 and the saved ItvoiceDevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchItvoiceDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxItvoiceDevList.ItemsSource = null;
            ComboBoxItvoiceDevList.ItemsSource = devices;
            ComboBoxItvoiceDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(10000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxItvoiceDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(10000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == ItvoiceDevName)
                {
                    ComboBoxItvoiceDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(10000, ItvoiceDevName);
                    break;
                }
            }
            ComboBoxItvoiceDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchItvoiceDevice.IsEnabled = true;
        }

        // Voicepeak(web)デバイス検出
        private void SearchVoicePeakDevice()
        {
            // Same steps as SearchVoiceVoxDevice, with key 80000 and the saved VoicePeakDevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchVoicepeakDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxVoicepeakDevList.ItemsSource = null;
            ComboBoxVoicepeakDevList.ItemsSource = devices;
            ComboBoxVoicepeakDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(80000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxVoicepeakDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(80000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == VoicePeakDevName)
                {
                    ComboBoxVoicepeakDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(80000, VoicePeakDevName);
                    break;
                }
            }
            ComboBoxVoicepeakDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchVoicepeakDevice.IsEnabled = true;
        }

        // AivisSpeechデバイス検出
        private void SearchAivisSpeechDevice()
        {
            // Same steps as SearchVoiceVoxDevice, with key 200000 and the saved
            // AivisSpeechDevName.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            string[] devices = GateCon.GetMMDeviceNames();
            ButtonSearchAivisSpeechDevice.IsEnabled = false;
            GateCon.MMDeviceSearch();
            ComboBoxAivisSpeechDevList.ItemsSource = null;
            ComboBoxAivisSpeechDevList.ItemsSource = devices;
            ComboBoxAivisSpeechDevList.SelectedIndex = 0;
            // とりあえず
            GateCon.SetPlaydevice(200000, oldcaptureDefaultName);

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxAivisSpeechDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(200000, oldcaptureDefaultName);
                    break;
                }
            }
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == AivisSpeechDevName)
                {
                    ComboBoxAivisSpeechDevList.SelectedIndex = i;
                    GateCon.SetPlaydevice(200000, AivisSpeechDevName);
                    break;
                }
            }
            ComboBoxAivisSpeechDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchAivisSpeechDevice.IsEnabled = true;
        }

        // SAPIデバイス検出
        private void SearchSAPIDevice()
        {
            // Unlike the other engines, the SAPI list comes from GateCon's play device list for
            // key 1000 or 1200, not from the system device names.
            string oldcaptureDefaultName = GateCon.GetMMDeviceDefaultName();
            // The empty array remains when neither SAPI variant is flagged, leaving the combo with
            // no entries.
            string[] devices = new string[] { };
            Dictionary<EnumScDriver, bool> bootdev = GateCon.GetBootDeviceList();
            if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI) &&
                bootdev[EnumScDriver.ENM_TYPE_KS_SAPI] == true)
            {
                // Only the values of the returned pairs are kept, sorted by name.
                devices = GateCon.GetPlaydeviceList(1000).Select(v => v.Value).OrderBy(k => k).ToArray();
                GateCon.SetPlaydevice(1000, oldcaptureDefaultName);
            }
            if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY) &&
                bootdev[EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY] == true)
            {
                // If both variants are flagged, this list replaces the one above; both keys have
                // already been sent the default name.
                devices = GateCon.GetPlaydeviceList(1200).Select(v => v.Value).OrderBy(k => k).ToArray();
                GateCon.SetPlaydevice(1200, oldcaptureDefaultName);
            }

            ButtonSearchSAPIDevice.IsEnabled = false;
            ComboBoxSAPIDevList.ItemsSource = devices;
            ComboBoxSAPIDevList.SelectedIndex = 0;

            // 再検出時再生保存デバイスがあるか確認して見つかったら指定しなおす
            for (int i = 0; i < devices.Length; i++)
            {
                // A matching default name is sent to every flagged SAPI key.
                if (devices[i] == oldcaptureDefaultName)
                {
                    ComboBoxSAPIDevList.SelectedIndex = i;
                    if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI) &&
                        bootdev[EnumScDriver.ENM_TYPE_KS_SAPI] == true)
                    {
                        GateCon.SetPlaydevice(1000, devices[i]);
                    }
                    if (bootdev.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY) &&
                        bootdev[EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY] == true)
                    {
                        GateCon.SetPlaydevice(1200, devices[i]);
                    }
                    break;
                }
            }
            // The saved name only moves the selection here; sending it to GateCon is left to the
            // combo's selection change handling.
            for (int i = 0; i < devices.Length; i++)
            {
                if (devices[i] == SAPIDevName)
                {
                    ComboBoxSAPIDevList.SelectedIndex = i;
                    // SAPIDevName is cleared after its first match, so later SAPI searches keep
                    // the default instead of the saved name.
                    SAPIDevName = "";
                    break;
                }
            }
            ComboBoxSAPIDevList.IsEnabled = true;

            LabelDefaultDev2.Content = $"{oldcaptureDefaultName}";
            ButtonSearchSAPIDevice.IsEnabled = true;
        }

        // キャプチャデバイス有効無効
        private void CheckBoxCapture_Click(object sender, RoutedEventArgs e)
        {
            // The capture switch goes to GateCon, and every capture option control follows the
            // same flag, as in Window_Loaded.
            bool flag = CheckBoxCapture.IsChecked.Value;

            GateCon.SetMMDeviceCapture(flag);

            ComboBoxMMDevList.IsEnabled = flag;
            ButtonSearchDevice.IsEnabled = flag;
            CheckBoxDelayCapture.IsEnabled = flag;
            TextBoxDelayTime.IsEnabled = flag;
            CheckBoxTrimBlankData.IsEnabled = flag;
            RadioButton32wav.IsEnabled = flag;
            RadioButton16wav.IsEnabled = flag;
        }

        // 再生デバイス選択
        private void ComboBoxMMDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;
            // When SearchDevice sets ItemsSource to null the selection clears, and null is passed
            // here.
            GateCon.SetMMDeviceCaptureDev(cb.SelectedItem as string);
        }

        // VoiceVoxデバイス選択
        private void ComboBoxVoiceVoxDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            // Each engine handler checks the boot list first and forwards the choice only while
            // that product is flagged, so choices in an unchecked product's list go nowhere. Key
            // 50000 matches SearchVoiceVoxDevice.
            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_VOICEVOX) &&
                bootlist[EnumScDriver.ENM_TYPE_VOICEVOX] == true)
            {
                GateCon.SetPlaydevice(50000, cb.SelectedItem as string);
            }
        }

        // VoiceVoxNemoデバイス選択
        private void ComboBoxVoiceVoxNemoDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_VOICEVOXNEMO) &&
                bootlist[EnumScDriver.ENM_TYPE_VOICEVOXNEMO] == true)
            {
                // Key 100000 matches SearchVoiceVoxNemoDevice and is used only while
                // ENM_TYPE_VOICEVOXNEMO is flagged.
                GateCon.SetPlaydevice(100000, cb.SelectedItem as string);
            }
        }

        // CoeiroINK(β)デバイス選択
        private void ComboBoxCoeiroInkDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_COEIROINK) &&
                bootlist[EnumScDriver.ENM_TYPE_COEIROINK] == true)
            {
                // Forwards under key 40000 only while ENM_TYPE_COEIROINK is flagged.
                GateCon.SetPlaydevice(40000, cb.SelectedItem as string);
            }
        }

        // CoeiroINKv2デバイス選択
        private void ComboBoxCoeiroInkV2DevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_COEIROINKV2) &&
                bootlist[EnumScDriver.ENM_TYPE_COEIROINKV2] == true)
            {
                // Key 90000 matches SearchCoeiroInkV2Device and is used only while
                // ENM_TYPE_COEIROINKV2 is flagged.
                GateCon.SetPlaydevice(90000, cb.SelectedItem as string);
            }
        }

        // A.I.COLBODY LMROIDデバイス選択
        private void ComboBoxLmRoidDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_LMROID) &&
                bootlist[EnumScDriver.ENM_TYPE_LMROID] == true)
            {
                // Key 30000 matches SearchLmRoidDevice and is used only while ENM_TYPE_LMROID is
                // flagged.
                GateCon.SetPlaydevice(30000, cb.SelectedItem as string);
            }
        }

        // ShareVoxデバイス選択
        private void ComboBoxShareVoxDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_SHAREVOX) &&
                bootlist[EnumScDriver.ENM_TYPE_SHAREVOX] == true)
            {
                // Key 20000 matches SearchShareVoxDevice and is used only while ENM_TYPE_SHAREVOX
                // is flagged.
                GateCon.SetPlaydevice(20000, cb.SelectedItem as string);
            }
        }

        // ITVOICEデバイス選択
        private void ComboBoxItvoiceDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_ITVOICE) &&
                bootlist[EnumScDriver.ENM_TYPE_ITVOICE] == true)
            {
                // Key 10000 matches SearchItvoiceDevice and is used only while ENM_TYPE_ITVOICE is
                // flagged.
                GateCon.SetPlaydevice(10000, cb.SelectedItem as string);
            }
        }

        // VOICEPEAKデバイス選択
        private void ComboBoxVoicePeakDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_VOICEPEAK_WEB) &&
                bootlist[EnumScDriver.ENM_TYPE_VOICEPEAK_WEB] == true)
            {
                // Key 80000 matches SearchVoicePeakDevice and is used only while
                // ENM_TYPE_VOICEPEAK_WEB is flagged.
                GateCon.SetPlaydevice(80000, cb.SelectedItem as string);
            }
        }

        // AivisSpeechデバイス選択
        private void ComboBoxAivisSpeechDevList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;

            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            if (bootlist.ContainsKey(EnumScDriver.ENM_TYPE_AIVISSPEECH) &&
                bootlist[EnumScDriver.ENM_TYPE_AIVISSPEECH] == true)
            {
                // Key 200000 matches SearchAivisSpeechDevice and is used only while
                // ENM_TYPE_AIVISSPEECH is flagged.
                GateCon.SetPlaydevice(200000, cb.SelectedItem as string);
            }
        }

        // SAPIデバイスリスト変更
        private void ComboBoxSAPIDeviceList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;
            Dictionary<EnumScDriver, bool> bootlist = GateCon.GetBootDeviceList();
            // The two checks are independent, so both SAPI keys receive the selection when both
            // variants are flagged.
            if ((bootlist.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI) &&
                bootlist[EnumScDriver.ENM_TYPE_KS_SAPI] == true))
            {
                GateCon.SetPlaydevice(1000, cb.SelectedItem as string);
            }
            if ((bootlist.ContainsKey(EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY) &&
                bootlist[EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY] == true))
            {
                GateCon.SetPlaydevice(1200, cb.SelectedItem as string);
            }
        }

        // 再生後の発話キュー消す
        private void CheckBoxResetAfterPlay_Click(object sender, RoutedEventArgs e)
        {
            // Sent on every click; Window_Loaded sends the restored value once at start.
            bool flag = CheckBoxResetAfterPlay.IsChecked.Value;
            GateCon.SetParamResetAfterPlay(flag);
        }

        // 待ち受けアドレス・ポート変更ハンドラ
        private void TextBoxListenAddrOrPort_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // コントロール生成前に呼ばれた場合は何もしない
            if (TextBoxListenAddr == null)
            {
                return;
            }

            if (TextBoxListenPort == null)
            {
                return;
            }

            // LabelListenURL is not written below; it is only checked as a sign that the XAML
            // labels already exist.
            if (LabelListenURL == null)
            {
                return;
            }

            // ローカルサーバURL
            string url = "";
            Hyperlink link = new Hyperlink();
            url = $"http://{TextBoxListenAddr.Text}:{TextBoxListenPort.Text}";
            // An address or port that gives no URL (an empty box while typing) leaves the links as they are.
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out _))
            {
                return;
            }
            // New Hyperlinks are built on every text change and replace each label's previous
            // content.
            link.RequestNavigate += new RequestNavigateEventHandler(Http_RequestNavigate);
            link.Inlines.Add(url);
            link.NavigateUri = new System.Uri(url);
            LabelListenURL2.Content = link;

            // ローカルサーバVERSIONファイルURL
            Hyperlink link2 = new Hyperlink();
            // Once the base URL parses, the longer URLs add only a fixed path, so their Uri
            // constructors get the same host and port.
            url = $"http://{TextBoxListenAddr.Text}:{TextBoxListenPort.Text}/VERSION";
            link2.RequestNavigate += new RequestNavigateEventHandler(Http_RequestNavigate);
            link2.Inlines.Add(url);
            link2.NavigateUri = new System.Uri(url);
            LabelVersionURL2.Content = link2;


            // WebUIページURL
            Hyperlink link3 = new Hyperlink();
            url = $"http://{TextBoxListenAddr.Text}:{TextBoxListenPort.Text}/webui/";
            link3.RequestNavigate += new RequestNavigateEventHandler(Http_RequestNavigate);
            link3.Inlines.Add(url);
            link3.NavigateUri = new System.Uri(url);
            LabelWebUiURL2.Content = link3;

            // ダッシュボードURL
            Hyperlink link4 = new Hyperlink();
            url = $"http://{TextBoxListenAddr.Text}:{TextBoxListenPort.Text}/app/";
            link4.RequestNavigate += new RequestNavigateEventHandler(Http_RequestNavigate);
            link4.Inlines.Add(url);
            // The "～" is display text only; NavigateUri stays the plain /app/ address.
            link4.Inlines.Add("～");
            link4.NavigateUri = new System.Uri(url);
            LabelWebAppURL2.Content = link4;
        }

        // リンククリック
        private void Http_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI string is handed to Process.Start, and the event is marked handled so no
            // other handler acts on the same click.
            System.Diagnostics.Process.Start(e.Uri.ToString());
            e.Handled = true;
        }

        // 再送再生チェック
        private void CheckBoxDelayCapture_Click(object sender, RoutedEventArgs e)
        {
            // Turning the option off only disables the time box; turning it on also resends the
            // box's current value.
            bool flag = CheckBoxDelayCapture.IsChecked.Value;
            GateCon.MMDDelayCaptureStop(flag);
            TextBoxDelayTime.IsEnabled = flag;

            if (flag)
            {
                GateCon.MMDDelayCaptureStopTime(Int32.Parse(TextBoxDelayTime.Text));
            }
        }

        // 再送時間ボックス
        private void TextBoxDelayTime_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The pattern is unanchored, so text containing any digit passes, which limits single
            // keystrokes to digits. Text that reaches the box by other routes is normalized by
            // CheckDelayTime on focus loss, on Enter or on close.
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, "[0-9]+");
        }

        // 再送時間ボックスからフォーカスが離れた
        private void TextBoxDelayTime_LostFocus(object sender, RoutedEventArgs e)
        {
            // The clamped value is written back to the box, so the box and GateCon agree.
            int delay = CheckDelayTime();
            TextBoxDelayTime.Text = delay.ToString();
            GateCon.MMDDelayCaptureStopTime(delay);
        }

        // 再送時間ボックスでエンターが押された
        private void TextBoxDelayTime_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter applies the value the same way as leaving the box; other keys do nothing here.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                int delay = CheckDelayTime();
                TextBoxDelayTime.Text = delay.ToString();
                GateCon.MMDDelayCaptureStopTime(delay);
            }
        }

        // 再送時間文字列検査
        private int CheckDelayTime()
        {
            // The result always lies within 5..999: "3" gives 5, "1500" gives 999, "120" stays
            // 120, and "" or "abc" give 5.
            int convert;
            if (Int32.TryParse(TextBoxDelayTime.Text, out convert))
            {
                if (convert < 5)
                {
                    convert = 5;
                }
                if (convert > 999)
                {
                    convert = 999;
                }
            }
            else
            {
                convert = 5;
            }
            return convert;
        }

        // 発話前に無音破棄チェック
        private void CheckBoxTrimSilentData_Click(object sender, RoutedEventArgs e)
        {
            // Sent on every click; the restored value is sent once in Window_Loaded.
            bool flag = CheckBoxTrimBlankData.IsChecked.Value;
            GateCon.MMDTrimSilentData(flag);
        }

        // ダッシュボードラベルダブルクリック検出
        private void LabelWebAppURL_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Counts double-clicks for the whole session. The seventh one (count above 6) flips
            // LogViewSw and resets the count, so each further toggle needs seven more.
            LogViewCount++;
            if (LogViewCount > 6)
            {
                // The color is chosen from the value before the flip: red when the switch turns
                // on, black when it turns off.
                if (!LogViewSw)
                {
                    LabelWebAppURL.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                }
                else
                {
                    LabelWebAppURL.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                LogViewSw = !LogViewSw;
                LogViewCount = 0;
            }
        }

        // スピーカー選択変更ハンドラ
        private void DataGridSpeaker_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // -1 occurs when the grid is emptied or rebound, and leaves the text as it was.
            if (DataGridSpeaker.SelectedIndex >= 0)
            {
                // SelectedItem is an AvatorViewEntry because ProdScan and ScanProc bind lists of
                // that type.
                ScApplicationBus.AvatorViewEntry ave = DataGridSpeaker.SelectedItem as ScApplicationBus.AvatorViewEntry;

                TextBoxParamList.Clear();
                TextBoxParamList.Text += $"{ave.cid} : {ave.AvatorName} {ave.ProdName} ({ave.Platform})\n";
                // GetDefaultParams2 maps group name to parameter name to a dictionary that must
                // hold "min", "max" and "step"; a missing key throws KeyNotFoundException below.
                foreach (KeyValuePair<String, Dictionary<string, Dictionary<string, decimal>>> paramGroup in GateCon.GetDefaultParams2(ave.cid))
                {
                    // Groups with no parameters print nothing, not even their heading.
                    if (paramGroup.Value.Count > 0)
                    {
                        TextBoxParamList.Text += $"        {paramGroup.Key}\n";
                        foreach (KeyValuePair<string, Dictionary<string, decimal>> parm in paramGroup.Value)
                        {
                            // Example: parameter p with min 0.5, max 2.0 and step 0.01 prints as
                            // "p : 0.5 ～ 2.0, Step 0.01", indented sixteen spaces under its group
                            // heading.
                            TextBoxParamList.Text += $"                {parm.Key} : {parm.Value["min"]} ～ {parm.Value["max"]}, Step {parm.Value["step"]}\n";
                        }
                    }
                }
            }
        }

        //32Bit音声でWAV出力にチェック
        private void RadioButton32wav_Click(object sender, RoutedEventArgs e)
        {
            // Only a checked button sends a value; clicking an already checked button sends the
            // same setting again.
            if (((System.Windows.Controls.RadioButton)sender).IsChecked.GetValueOrDefault())
            {
                GateCon.MMDUse16bitWav(false);
            }
        }

        //16Bit音声でWAV出力にチェック
        private void RadioButton16wav_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of RadioButton32wav_Click: the 16-bit setting is sent only while this button
            // is checked.
            if (((System.Windows.Controls.RadioButton)sender).IsChecked.GetValueOrDefault())
            {
                GateCon.MMDUse16bitWav(true);
            }
        }

        // VoiceVoxFamilyのURIテキストボックス変更ハンドラ
        private void TextBoxVoiceVoxFamilyRESTURL_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Tag holds the EnumScDriver set when the URL rows were built.
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            EnumScDriver key = (EnumScDriver)tb.Tag;
            UriManager.ChangeURIString(key, tb.Text.Trim('/'));
        }

        // VoiceVoxFamilyRESTURIリセットボタン押下時イベントハンドラ
        private void ButtonVoiceVoxFamilyRESTURLReset_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is the URL text box, and the enum comes from that box's own Tag.
            System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)((System.Windows.Controls.Button)sender).Tag;
            EnumScDriver key = (EnumScDriver)tb.Tag;
            // Setting Text fires the box's TextChanged handler, which writes the default back into
            // UriManager.
            tb.Text = UriManager.GetDefaultURIString(key); 
        }
    }
}
