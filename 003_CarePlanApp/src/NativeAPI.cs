/*
 * Exposes a COM-visible bridge object that a WebView2 page calls to run desktop-side work: login
 * and logout, file checks, batch operations, native dialogs, clipboard, logging and transactions.
 * Most methods take and return strings, so arrays and records cross the boundary as JSON and file
 * contents cross as Base64. Each batch call creates its batch object in a using block and disposes
 * it before returning, so no batch instance lives between calls. Dialog and message-box methods
 * hand their work to the UI thread and report back by running a script in the page, while results
 * are left in properties the page reads afterwards. The nested interceptor wraps every virtual
 * method call in a request context.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Castle.DynamicProxy;
using CarePlanApp.batch.B0008;
using CarePlanApp.batch.B0010;
using CarePlanApp.batch.B0012;
using CarePlanApp.batch.B0015;
using CarePlanApp.batch.B0017;
using CarePlanApp.batch.B0018;
using CarePlanApp.batch.B0020;
using CarePlanApp.batch.B0022;
using CarePlanApp.batch.B0026;
using CarePlanApp.batch.B0030;
using CarePlanApp.batch.B0033;
using CarePlanApp.batch.B0034;
using CarePlanApp.batch.B0035;
using CarePlanApp.batch.B0040;
using CarePlanApp.batch.B0042;
using CarePlanApp.batch.B0043;
using CarePlanApp.batch.B0044;
using CarePlanApp.batch.B0045;
using CarePlanApp.batch.B0048;
using CarePlanApp.batch.B0052;
using CarePlanApp.batch.B0054;
using CarePlanApp.batch.B0055;
using CarePlanApp.batch.B0056;
using CarePlanApp.batch.B0061;
using CarePlanApp.batch.B0064;
using CarePlanApp.batch.B0073;
using CarePlanApp.batch.B0088;
using CarePlanApp.batch.B0089;
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using Microsoft.Web.WebView2.WinForms;
using model;
using NLog;
using NLoggerEx = CarePlanAppCommon.util.NLoggerEx;
using MessageSource = CarePlanAppCommon.util.MessageSource;
using CarePlanApp.model;

namespace CarePlanApp
{

    /// <summary>
    /// Members are virtual so the Castle proxy built with the nested Interceptor can wrap each
    /// call; ClassInterfaceType.None leaves only the IDispatch view for the script side.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class NativeAPI
    {

        /// <summary>
        /// Logger for the bridge's own warnings, separate from the per-view loggers that
        /// GetViewLogger builds for messages coming from the page.
        /// </summary>
        private readonly ILogger log = NLogAdapter.GetCurrentClassLogger();

        /// <summary>
        /// Runs script in the page's current document and returns the script result as JSON text;
        /// callers here ignore the task, so the call is fire-and-forget.
        /// </summary>
        public virtual Task<string> ExecuteScriptAsync(string javascript)
        {
            return _webView.CoreWebView2.ExecuteScriptAsync(javascript);
        }

        /// <summary>
        /// The hosting control; it stays null when the parameterless constructor is used, and then
        /// GetViewLogger falls back to the base logger name and the script and proxy paths have no
        /// view to use.
        /// </summary>
        private WebView2 _webView;

        public NativeAPI()
        {
        }

        public NativeAPI(WebView2 webView)
        {
            _webView = webView;
        }

        public virtual UserInfo CurrentUser { get; set; }

        public virtual string ConvertServerURL(string path)
        {
            // Only the path part of the server URL is kept, so the result is a server-relative
            // path and not a full URL with scheme and host.
            return new StringBuilder(new Uri(CarePlanServer.SERVER_URL).AbsolutePath).PathCombine(path).ToString();
        }

        public virtual void 個人ユーザログイン(string 個人ユーザID, string パスワード)
        {
            AP_LOGIN_02Controller.ログイン(個人ユーザID, パスワード);
        }

        public virtual void 個人ユーザログアウト()
        {
            AP_LOGIN_02Controller.ログアウト();
        }

        public virtual string AP_FC002(string パスワード文字列)
        {
            return CarePlanApp.common.AP_FC002.パスワードハッシュ化(パスワード文字列);
        }

        public virtual string AP_FC007_添付時組み合わせチェック(string ファイル名, string CSVバージョン, bool CSVファイルのみチェックフラグ)
        {
            // Both arguments arrive as JSON string arrays; a JSON null turns into an empty array
            // so the check never gets a null list.
            return CarePlanApp.common.AP_FC007.添付時組み合わせチェック(JsonSerializer.Deserialize<string[]>(ファイル名) ?? Array.Empty<string>(), JsonSerializer.Deserialize<string[]>(CSVバージョン) ?? Array.Empty<string>(), CSVファイルのみチェックフラグ);
        }

        public virtual string AP_FC007_送信データ組み合わせチェック(string ファイル名, string CSVバージョン)
        {
            return CarePlanApp.common.AP_FC007.送信データ組み合わせチェック(JsonSerializer.Deserialize<string[]>(ファイル名) ?? Array.Empty<string>(), JsonSerializer.Deserialize<string[]>(CSVバージョン) ?? Array.Empty<string>());
        }

        public virtual string AP_FC007_ファイル名情報取得(string ファイル名)
        {
            // The parsed file-name information is serialized back to JSON because only strings go
            // back to the page.
            var fileInfo = CarePlanApp.common.AP_FC007.ファイル名情報取得(JsonSerializer.Deserialize<string[]>(ファイル名) ?? Array.Empty<string>());

            return JsonSerializer.Serialize(fileInfo);
        }

        public virtual string AP_FC007_CSVバージョン取得(string ファイル名, string ファイル)
        {
            // When the page sends the file body as Base64, it is written into a fresh work
            // directory under just its base name, and the check then reads that copy instead of
            // the path the page gave.
            if (!string.IsNullOrEmpty(ファイル))
            {
                var file = Path.Combine(WorkFile.CreateDirectory(), Path.GetFileName(ファイル名));
                File.WriteAllBytes(file, Convert.FromBase64String(ファイル));
                ファイル名 = file;
            }
            return CarePlanApp.common.AP_FC007.CSVバージョン取得(ファイル名);
        }

        public virtual void ログパラメータ設定(string key, string value)
        {
            // Sets a variable for the whole process, so any later reader of the environment in
            // this process sees the new value.
            Environment.SetEnvironmentVariable(key, value);
        }

        public virtual long B0020()
        {
            using (var batch = new B0020Batch())
            {
                return batch.通知バッチ();
            }
        }

        /// <summary>
        /// Results arrive through SelectedFolder, and `then` is script the page wants run once the
        /// dialog closes, whether it was confirmed or cancelled.
        /// </summary>
        public virtual void FolderBrowserDialog(string then)
        {
            // Cleared before the dialog opens, so a cancel leaves the page reading an empty string
            // instead of an older choice.
            SelectedFolder = string.Empty;
            // Posting returns control to the script caller at once; if the posted work is not on
            // the UI thread, it re-enters this method through Invoke so the dialog is built on the
            // form's thread.
            SynchronizationContextUtil.Post(_ =>
            {
                if (MainForm.Current.InvokeRequired)
                {
                    MainForm.Current.Invoke(() => {
                        FolderBrowserDialog(then);
                    });
                }
                else
                {
                    using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        dialog.Description = "保存先フォルダ選択";
                        dialog.RootFolder = Environment.SpecialFolder.MyDocuments;
                        dialog.ShowNewFolderButton = true;
                        dialog.SelectedPath = SelectedFolder;
                        if (dialog.ShowDialog(MainForm.Current) == System.Windows.Forms.DialogResult.OK)
                        {
                            SelectedFolder = dialog.SelectedPath;
                        }
                        // The callback runs on both OK and cancel; the page tells them apart by
                        // SelectedFolder being empty or not.
                        ExecuteScriptAsync(then);
                    }
                }
            }, null);
        }

        public virtual string SelectedFolder { get; set; } = string.Empty;

        /// <summary>
        /// Read-once: the zip path set by the B0008 batch is read into memory and then cleared, so
        /// a second read returns an empty array until the batch makes a new zip.
        /// </summary>
        public virtual byte[] Zipファイル
        {
            get
            {
                if (string.IsNullOrEmpty(B0008Batch.Zipファイル))
                {
                    return Array.Empty<byte>();
                }
                var content = File.ReadAllBytes(B0008Batch.Zipファイル);
                B0008Batch.Zipファイル = string.Empty;
                return content;
            }
        }

        public virtual void Zipファイル削除()
        {
            B0008Batch.Zipファイル = string.Empty;
        }

        /// <summary>
        /// Read-once like Zipファイル: the signature is handed over once and the shared field is
        /// emptied.
        /// </summary>
        public virtual string 電子署名
        {
            get
            {
                var result = B0008Batch.電子署名;
                B0008Batch.電子署名 = string.Empty;
                return result;
            }
        }

        public virtual void B0008_zip化_署名付与(string 送信元事業所番号, string 送信先事業所番号, string 新規送信データ, string メッセージ)
        {
            using (var batch = new B0008Batch())
            {
                batch.ケアプランデータ連携_zip化_署名付与(送信元事業所番号, 送信先事業所番号, 新規送信データ, メッセージ);
            }
        }

        public virtual void B0008_下書きデータ編集_添付ファイル削除(string 下書きID, string 受信ID, string 受信日時, string 送信先事業所番号, string 送信先事業所名称, string 添付ファイル名, string メッセージ, string 送信先サービスコード, string 送信先サービス名称)
        {
            using (var batch = new B0008Batch())
            {
                // The comma-separated name list is split and empty entries dropped, so
                // "a.pdf,,b.csv" becomes two names and an empty string becomes an empty list.
                batch.ケアプランデータ連携_下書きデータ編集_添付ファイル削除(下書きID, 受信ID, 受信日時, 送信先事業所番号, 送信先事業所名称, 添付ファイル名.Split(",").Where(name => !string.IsNullOrEmpty(name)).ToList(), メッセージ, 送信先サービスコード, 送信先サービス名称);
            }
        }

        public virtual void B0010_データ復号_解凍_登録(string 受信結果情報, string 事業所番号)
        {
            using (var batch = new B0010Batch())
            {
                batch.ケアプランデータ一覧連携_データ復号_解凍_登録(受信結果情報, 事業所番号);
            }
        }

        public virtual bool B0022_添付データ取得処理(string 受信ID一覧, string データ格納用フォルダの作成場所のパス)
        {
            using (var batch = new B0022Batch())
            {
                // Unlike the other list splits, empty entries are kept here, so an empty string
                // passes one empty ID; the batch's out value is discarded.
                return batch.添付データ取得処理(
                    受信ID一覧.Split(','),
                    データ格納用フォルダの作成場所のパス,
                    out _, 
                    false);
            }
        }

        public virtual string B0012_開封済み受信IDリスト取得()
        {
            using (var batch = new B0012Batch())
            {
                return batch.開封済み受信IDリスト取得();
            }
        }

        public virtual void B0012_受信結果情報判定(string 受信結果情報)
        {
            using (var batch = new B0012Batch())
            {
                batch.受信結果情報判定(受信結果情報);
            }
        }

        public virtual void B0015_開封情報受信連携(string 開封結果情報)
        {
            using (var batch = new B0015Batch())
            {
                batch.開封情報受信連携(開封結果情報);
            }
        }

        public virtual void B0017(string 稼働状況ステータスJson)
        {
            using (var batch = new B0017Batch())
            {
                batch.稼働状況ステータス登録(稼働状況ステータスJson);
            }
        }

        public virtual string B0018_受信再送対象受信IDリスト取得()
        {
            using (var batch = new B0018Batch())
            {
                return batch.受信再送対象受信IDリスト取得();
            }
        }

        public virtual void B0018_受信再送対象受信IDリスト更新(string 受信IDリスト)
        {
            using (var batch = new B0018Batch())
            {
                batch.受信再送対象受信IDリスト更新(受信IDリスト);
            }
        }

        public virtual string B0026()
        {
            using (var batch = new B0026Batch())
            {
                ServerHealthStatus? status = batch.稼働状況ステータス取得();
                if (status == null)
                {
                    // With no status, the page gets an empty JSON object instead of the text
                    // "null".
                    return "{}";
                }
                return JsonSerializer.Serialize(status);
            }
        }

        public virtual string B0030(string 端末名)
        {
            using (var batch = new B0030Batch())
            {
                return JsonSerializer.Serialize(batch.下書き一覧データ取得(端末名));
            }
        }

        /// <summary>
        /// Same pattern as FolderBrowserDialog: SelectedFileNames is cleared first, filled with a
        /// JSON array of full paths only on OK, and `then` runs after either outcome.
        /// </summary>
        public virtual void 添付ファイル選択(string then)
        {
            SelectedFileNames = string.Empty;
            SynchronizationContextUtil.Post(_ =>
            {
                if (MainForm.Current.InvokeRequired)
                {
                    MainForm.Current.Invoke(() => {
                        添付ファイル選択(then);
                    });
                }
                else
                {
                    using (var dialog = new System.Windows.Forms.OpenFileDialog())
                    {
                        dialog.Title = "添付ファイル選択";
                        dialog.Filter =
                            "文書ファイル(*.csv;*.pdf;*.txt)|*.csv;*.pdf;*.txt|画像ファイル(*.jpeg;*.jpg;*.gif;*.png)|*.jpeg;*.jpg;*.gif;*.png|すべての添付可能ファイル|*.csv;*.pdf;*.txt;*.jpeg;*.jpg;*.gif;*.png";
                        // FilterIndex is 1-based, so 3 picks the third filter, the combined list
                        // of every attachable extension.
                        dialog.FilterIndex = 3;
                        dialog.Multiselect = true;
                        dialog.CheckFileExists = true;
                        // Starts in the folder last left in SelectedFolder, which
                        // FolderBrowserDialog empties when it opens.
                        dialog.InitialDirectory = SelectedFolder;
                        if (dialog.ShowDialog(MainForm.Current) == System.Windows.Forms.DialogResult.OK)
                        {
                            SelectedFileNames = JsonSerializer.Serialize(dialog.FileNames);
                        }
                        ExecuteScriptAsync(then);
                    }
                }
            }, null);
        }

        public virtual string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public virtual long GetFileSize(string path)
        {
            // Throws if the file does not exist, and that exception goes back to the calling
            // script.
            return new FileInfo(path).Length;
        }

        public virtual void B0033_添付ファイル登録(string ファイル名, string ファイル)
        {
            // Without the single-send work directory the call does nothing at all, so the page
            // gets no sign that the file was not registered.
            if (AP_SEND_01Controller.WorkDirectory == null)
            {
                return;
            }
            using (var batch = new B0033Batch())
            {
                // A null body reaches the batch as null bytes, not as an empty array.
                batch.添付ファイル登録(ファイル名, ファイル != null ? Convert.FromBase64String(ファイル) : null);
            }
        }

        public virtual long B0033_合計サイズ取得()
        {
            using (var batch = new B0033Batch())
            {
                return batch.合計ファイルサイズ取得();
            }
        }

        public virtual int B0034(string 添付ファイル名)
        {
            using (var batch = new B0034Batch())
            {
                return batch.添付ファイル削除(添付ファイル名);
            }
        }

        /// <summary>
        /// Returns -1 when there is no work directory, otherwise the batch's result; the new draft
        /// ID is left in the 下書きID property for the page to read afterwards.
        /// </summary>
        public virtual int B0035(string 下書きID, string 送信先事業所番号, string 添付ファイル名, string メッセージ)
        {
            // Cleared first, so a failed or skipped save never leaves an older ID for the page to
            // read.
            this.下書きID = string.Empty;
            if (AP_SEND_01Controller.WorkDirectory == null)
            {
                return -1;
            }
            var streams = new List<Stream>();
            try
            {
                // Each listed name is opened read-only from the work directory in order, so
                // streams and names stay paired by index for the batch.
                var ファイル名 = 添付ファイル名.Split(",").Where(name => !string.IsNullOrEmpty(name)).ToList();
                foreach (var name in ファイル名)
                {
                    streams.Add(new FileStream(Path.Combine(AP_SEND_01Controller.WorkDirectory, name), FileMode.Open, FileAccess.Read));
                }
                using (var batch = new B0035Batch())
                {
                    var result = batch.下書き保存(下書きID, 送信先事業所番号, streams, ファイル名, メッセージ);
                    this.下書きID = batch.下書きID;
                    return result;
                }
            }
            finally
            {
                // Runs even when opening a later file throws, so every stream opened before the
                // failure is still closed; a failure while closing is only logged so the other
                // streams still get closed.
                foreach (var stream in streams)
                {
                    try
                    {
                        stream.Dispose();
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex);
                    }
                }
            }
        }

        public virtual string 下書きID { get; set; } = string.Empty;

        public virtual string B0042_一時ファイル作成(string ファイル名, string ファイル)
        {
            using (var batch = new B0042Batch())
            {
                // Unlike B0043, a null body is not allowed through here, because it goes to Base64
                // decoding directly.
                return batch.一時ファイル作成(ファイル名, Convert.FromBase64String(ファイル));
            }
        }

        public virtual string B0042_添付ファイル登録(string 送信ID, string ファイルパス)
        {
            using (var batch = new B0042Batch())
            {
                return batch.添付ファイル登録(送信ID, ファイルパス);
            }
        }

        public virtual void B0042_一時ファイル削除()
        {
            using (var batch = new B0042Batch())
            {
                batch.一時ファイル削除();
            }
        }

        public virtual string B0043_一時ファイル作成(string ファイル名, string ファイル)
        {
            using (var batch = new B0043Batch())
            {
                return batch.一時ファイル作成(ファイル名, ファイル != null ? Convert.FromBase64String(ファイル) : null);
            }
        }

        public virtual string B0043_添付ファイル登録(string ファイル名)
        {
            if (AP_SENDALL_02Controller.WorkDirectory == null)
            {
                // Unlike the single-send path, a missing bulk-send work directory is an error that
                // goes back to the caller.
                throw new Exception("AP_SENDALL_02Controller.WorkDirectory is null.");
            }
            using (var batch = new B0043Batch())
            {
                return batch.添付ファイル登録(ファイル名);
            }
        }

        public virtual string B0044(string 添付ファイル名)
        {
            using (var batch = new B0044Batch())
            {
                return batch.一括送信編集ファイル削除(添付ファイル名);
            }
        }

        public virtual string B0045_添付ファイル登録(string 送信ID, string ファイルパス)
        {
            using (var batch = new B0045Batch())
            {
                return batch.添付ファイル登録(送信ID, ファイルパス);
            }
        }

        public virtual void B0048_添付ファイルクリア()
        {
            using (var batch = new B0048Batch())
            {
                batch.添付ファイルクリア();
            }
        }

        public virtual void 一括送信_送信ID単位_ワークディレクトリ削除(string 送信ID)
        {
            AP_SENDALL_01Controller.DeleteWorkDirectory(送信ID);
        }

        public virtual void ワークディレクトリ削除()
        {
            AP_SEND_01Controller.WorkDirectory = null;
            AP_SENDALL_01Controller.WorkDirectory = null;
            AP_SENDALL_01Controller.TemporaryDirectory = null;
            AP_SENDALL_02Controller.WorkDirectory = null;
            AP_SENDALL_02Controller.TemporaryDirectory = null;
        }

        public virtual string 事業所名称取得(string 事業所番号)
        {
            var data = B0040Batch.GetOfficeMasterData(事業所番号);
            // A missing record and a blank office name both give an empty string, so the page
            // never receives null.
            if (string.IsNullOrWhiteSpace(data?.office_name))
            {
                return string.Empty;
            }
            return data.office_name;
        }

        public virtual void 事業所マスタデータ削除()
        {
            B0040Batch.WorkDirectory = null;
        }

        public virtual void B0040_Zipファイル解凍(string Zipファイル文字列)
        {
            // A null argument is passed on as null bytes, while any other string must be valid
            // Base64.
            byte[]? zipファイル = null;
            if (Zipファイル文字列 != null)
            {
                zipファイル = Convert.FromBase64String(Zipファイル文字列);
            }
            B0040Batch.Zipファイル解凍(zipファイル);
        }

        public virtual void B0052_下書き削除(string 下書きID)
        {
            using (var batch = new B0052Batch())
            {
                batch.下書き削除(下書きID);
            }
        }

        public virtual void B0054_クリップボード設定(string メッセージ)
        {
            using (var batch = new B0054Batch())
            {
                batch.クリップボード設定(メッセージ);
            }
        }

        public virtual string B0055_クリップボード取得()
        {
            using (var batch = new B0055Batch())
            {
                return batch.クリップボード取得();
            }
        }

        public virtual void B0056_クリップボード初期化()
        {
            using (var batch = new B0056Batch())
            {
                batch.クリップボード初期化();
            }
        }

        public virtual string B0061_クライアントアプリバージョン取得()
        {
            using (var batch = new B0061Batch())
            {
                return batch.クライアントアプリバージョン取得();
            }
        }

        public virtual string 証明書情報取得(string 事業所番号)
        {
            using (var batch = new B0064Batch())
            {
                return JsonSerializer.Serialize(batch.証明書情報取得(事業所番号));
            }
        }

        public virtual string B0073_B0029実行(string 下書きID)
        {
            using (var batch = new B0073Batch())
            {
                return batch.B0029実行(下書きID);
            }
        }

        public virtual string B0073_添付ファイル出力先変更(string 送信ID)
        {
            using (var batch = new B0073Batch())
            {
                return batch.添付ファイル出力先変更(送信ID);
            }
        }

        public virtual void B0073_添付ファイル出力先復元()
        {
            using (var batch = new B0073Batch())
            {
                batch.添付ファイル出力先復元();
            }
        }

        public virtual void B0088_サービスコードマスタ情報登録(string サービスマスタ情報)
        {
            using (var batch = new B0088Batch())
            {
                // The master list comes as a JSON array; a JSON null becomes an empty array before
                // registration.
                batch.サービスコードマスタ情報登録(JsonSerializer.Deserialize<ServiceCodeMasterJson[]>(サービスマスタ情報) ?? Array.Empty<ServiceCodeMasterJson>());
            }
        }

        public virtual string B0089_サービス名称取得(string サービスコード)
        {
            using (var batch = new B0089Batch())
            {
                return batch.サービス名称取得(サービスコード);
            }
        }

        public virtual string EscapeForListTable(string str, int len, int perLineLength, bool removeLineBreak = true)
        {
            return HTMLUtil.EscapeForListTable(str, len, perLineLength, removeLineBreak);
        }

        public virtual string EscapeEllipsisMiddleForFileName(string filename)
        {
            return HTMLUtil.EscapeEllipsisMiddleForFileName(filename);
        }

        /// <summary>
        /// Null when there is no view or no loaded source, which GetViewLogger then handles.
        /// </summary>
        private string? SourceAbsolutePath => _webView?.Source?.AbsolutePath;

        public string? ViewName { get; set; }

        /// <summary>
        /// Derives the logger name from the page path: "/send/list" becomes
        /// "CarePlanApp.webapp.send.list". At the root path "/" it uses ViewName, then the
        /// controller's default view; with no path at all the name is just "CarePlanApp.webapp".
        /// </summary>
        private ILogger GetViewLogger()
        {
            var path = SourceAbsolutePath;
            string view;
            if (path != "/")
            {
                view = path?.Replace('/', '.') ?? string.Empty;
            }
            else
            {
                view = "." + (ViewName ?? BaseController.GetDefaultView(path) ?? string.Empty);
            }
            return NLogAdapter.GetLogger("CarePlanApp.webapp" + view);
        }

        /// <summary>
        /// Nesting record of page batches, with the most recently begun one on top.
        /// </summary>
        private Stack<string> _batchIds = new Stack<string>();

        public virtual string CurrentBatchId
        {
            get
            {
                // With nothing begun, an empty string is returned instead of throwing.
                if (_batchIds.TryPeek(out string? batchId))
                {
                    return batchId;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Begin and end must be paired from the page; each begin pushes and logs START with the
        /// ID.
        /// </summary>
        public virtual void BatchBegin(string batchId)
        {
            _batchIds.Push(batchId);
            Debug("START (" + batchId + ")");
        }

        public virtual void BatchEnd()
        {
            // Pop throws if BatchEnd comes without a matching BatchBegin, so extra end calls fail
            // instead of being ignored.
            var batchId = _batchIds.Pop();
            Debug("END (" + batchId + ")");
        }

        /// <summary>
        /// Each log method writes to the view's logger at its own level and sets the member name to
        /// "js", so entries show they came from page script; passing NativeAPI as the wrapper type
        /// keeps this class out of the caller lookup.
        /// </summary>
        public virtual void Trace(string message)
        {
            var logger = GetViewLogger();
            var logEventInfo = new LogEventInfo(LogLevel.Trace, logger.Name, message);
            var callerInfo = NLoggerEx.GetCallerInfo(logger, -1);
            callerInfo.MemberName = "js";
            NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
            logger.Log(typeof(NativeAPI), logEventInfo);
        }

        public virtual void Debug(string message)
        {
            var logger = GetViewLogger();
            var logEventInfo = new LogEventInfo(LogLevel.Debug, logger.Name, message);
            var callerInfo = NLoggerEx.GetCallerInfo(logger, -1);
            callerInfo.MemberName = "js";
            NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
            logger.Log(typeof(NativeAPI), logEventInfo);
        }

        public virtual void Info(string message)
        {
            var logger = GetViewLogger();
            var logEventInfo = new LogEventInfo(LogLevel.Info, logger.Name, message);
            var callerInfo = NLoggerEx.GetCallerInfo(logger, -1);
            callerInfo.MemberName = "js";
            NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
            logger.Log(typeof(NativeAPI), logEventInfo);
        }

        public virtual void Warn(string message)
        {
            var logger = GetViewLogger();
            var logEventInfo = new LogEventInfo(LogLevel.Warn, logger.Name, message);
            var callerInfo = NLoggerEx.GetCallerInfo(logger, -1);
            callerInfo.MemberName = "js";
            NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
            logger.Log(typeof(NativeAPI), logEventInfo);
        }

        public virtual void Error(string message)
        {
            var logger = GetViewLogger();
            var logEventInfo = new LogEventInfo(LogLevel.Error, logger.Name, message);
            var callerInfo = NLoggerEx.GetCallerInfo(logger, -1);
            callerInfo.MemberName = "js";
            NLoggerEx.SetCallerInfo(logEventInfo, callerInfo);
            logger.Log(typeof(NativeAPI), logEventInfo);
        }

        public virtual string GetErrorMessage(string id)
        {
            // Found messages are serialized as JSON; an unknown ID yields a small JSON object with
            // the ID as the main message and "unknown error" as the sub message.
            var message = MessageSource.GetErrorMessage(id);
            if (message == null)
            {
                return "{\"メインメッセージ\": \"" + id + "\", \"サブメッセージ\": \"unknown error\"}";
            }
            return JsonSerializer.Serialize(message);
        }

        public virtual string GetMessage(string id)
        {
            return MessageSource.GetMessage(id);
        }

        public virtual void ConfirmMessageBox(string caption, string message)
        {
            // Each message-box method only chooses buttons and icon; the choice is delivered later
            // through MessageBox.onclose in the page.
            MessageBox(caption, message, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);
        }

        public virtual void InfoMessageBox(string caption, string message)
        {
            MessageBox(caption, message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        public virtual void WarnMessageBox(string caption, string message)
        {
            MessageBox(caption, message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }

        public virtual void ErrorMessageBox(string caption, string message)
        {
            MessageBox(caption, message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        private void MessageBox(string caption, string message, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            // Posted so the script call returns before the modal box blocks; off the UI thread it
            // re-enters through Invoke, like the dialog methods.
            SynchronizationContextUtil.Post(_ =>
            {
                if (MainForm.Current.InvokeRequired)
                {
                    MainForm.Current.Invoke(() =>
                    {
                        MessageBox(caption, message, buttons, icon);
                    });
                }
                else
                {
                    // An empty caption falls back to the main window's title.
                    caption = !string.IsNullOrEmpty(caption) ? caption : MainForm.Current.Text;

                    System.Windows.Forms.DialogResult result;
                    // Only the plain OK plus Error combination goes to the app's own error box;
                    // every other mix uses the standard box, centred over the main form first.
                    if (buttons != System.Windows.Forms.MessageBoxButtons.OK || icon != System.Windows.Forms.MessageBoxIcon.Error)
                    {
                        PrepareCenterDialog();
                        result = System.Windows.Forms.MessageBox.Show(MainForm.Current, message, caption, buttons, icon);
                    }
                    else
                    {
                        result = CarePlanApp.util.ErrorMessageBox.Show(MainForm.Current, message, caption);
                    }
                    // The result is sent as its numeric DialogResult value, for example 1 for OK
                    // and 2 for Cancel, and posted again so the page call runs after the box has
                    // fully closed.
                    SynchronizationContextUtil.Post(_ =>
                    {
                        ExecuteScriptAsync($"MessageBox.onclose({((int)result)})");
                    }, null);
                }
            }, null);
        }

        /// <summary>
        /// The proxy skips cleanup for this method only, so the context that holds the begun
        /// transaction outlives the call and later calls share it.
        /// </summary>
        public virtual void BeginTransaction()
        {
            var logger = GetViewLogger();
            WebRequestContext.BeginTransaction(logger, NLoggerEx.GetCallerInfo(logger, -1));
        }

        public void Commit()
        {
            var logger = GetViewLogger();
            WebRequestContext.Commit(logger, NLoggerEx.GetCallerInfo(logger, -1));
        }

        public void Rollback()
        {
            var logger = GetViewLogger();
            WebRequestContext.Rollback(logger, NLoggerEx.GetCallerInfo(logger, -1));
        }

        /// <summary>
        /// The transaction is ended before the current context is cleaned up, and this cleanup
        /// stands in for the one BeginTransaction skipped.
        /// </summary>
        public void EndTransaction()
        {
            var logger = GetViewLogger();
            var callerInfo = NLoggerEx.GetCallerInfo(logger, -1);
            WebRequestContext.EndTransaction(logger, callerInfo);
            WebRequestContext.Current?.Cleanup(logger, callerInfo);
        }

        public virtual string? GetException()
        {
            // Reading the Exception property clears it, so only the first call after a failure
            // gets the message and later calls get null.
            return Exception?.Message;
        }

        public virtual void Exit()
        {
            // Ends the process at once with exit code 0, without closing the form in the normal
            // way.
            Environment.Exit(0);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThreadId();
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HOOKPROC lpfn, IntPtr hMod, IntPtr dwThreadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hHook);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Matches the native rectangle layout field for field; Width and Height are derived, so a
        /// rectangle from 100 to 400 across is 300 wide.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            public int Width => Right - Left;
            public int Height => Bottom - Top;
        }
        private delegate IntPtr HOOKPROC(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>フックに渡したデリゲート (ネイティブ側が呼ぶ間、回収されないように保持する)</summary>
        private static HOOKPROC? hookProc;

        /// <summary>
        /// Installs a one-shot hook on the current thread just before a standard message box is
        /// shown. At the chosen hook code it takes wParam as the dialog window, measures it and
        /// moves it over the main form's centre, then unhooks. With the form at Left 100 and 800
        /// wide and a dialog 300 wide, x is 100 + (800 − 300) / 2 = 350.
        /// </summary>
        private static void PrepareCenterDialog()
        {
            // Declared before the lambda so the callback captures the variable, and it sees the
            // handle once SetWindowsHookEx returns.
            IntPtr HHook = IntPtr.Zero;
            // Storing the delegate in the static field keeps it alive while native code may still
            // call it, even after this method returns.
            HHook = SetWindowsHookEx(5, hookProc = (nCode, wParam, lParam) =>
            {
                if (nCode == 5)
                {
                    Rectangle currentBounds = MainForm.Current.DesktopBounds;
                    RECT dialogRect;
                    GetWindowRect(wParam, out dialogRect);
                    SetWindowPos(wParam, 0, currentBounds.Left + (currentBounds.Width - dialogRect.Width) / 2, currentBounds.Top + (currentBounds.Height - dialogRect.Height) / 2, 0, 0, 0x0015);
                    UnhookWindowsHookEx(HHook);
                }
                // Every hook event, including the one handled above, is passed on down the hook
                // chain.
                return CallNextHookEx(HHook, nCode, wParam, lParam);
            }, GetWindowLong(MainForm.Current.Handle, -6), GetCurrentThreadId());
        }

        /// <summary>
        /// Marshalled to the UI thread like the dialogs, then the main form is focused and
        /// activated.
        /// </summary>
        public virtual void Activate()
        {
            SynchronizationContextUtil.Post(_ =>
            {
                if (MainForm.Current.InvokeRequired)
                {
                    MainForm.Current.Invoke(() =>
                    {
                        Activate();
                    });
                }
                else
                {
                    MainForm.Current.Focus();
                    MainForm.Current.Activate();
                }
            }, null);
        }

        public virtual void OpenURL(string url)
        {
            // Mono's shell execute cannot hand a URL to the desktop; xdg-open does.
            if (Type.GetType("Mono.Runtime") != null)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                return;
            }
            // On the normal runtime the shell opens the URL with whatever handler the system has
            // set for it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Resolves through the current request context, so it only works while a context exists,
        /// as it does inside a proxied call.
        /// </summary>
        public static NativeAPI Current => WebRequestContext.Current.NativeAPI;

        public virtual string SelectedFileNames { get; set; } = string.Empty;

        private Exception? _exception;

        /// <summary>
        /// Read-once: the getter returns the stored exception and the finally block clears it after
        /// the value is taken, so the next read returns null.
        /// </summary>
        public virtual Exception? Exception
        {
            get
            {
                if (_exception != null)
                {
                    try
                    {
                        return _exception;
                    }
                    finally
                    {
                        _exception = null;
                    }
                }
                return null;
            }
            set
            {
                _exception = value;
            }
        }

        /// <summary>
        /// Wraps every virtual call on the proxied bridge in its own request context tied to this
        /// bridge's WebView2.
        /// </summary>
        public class Interceptor : IInterceptor
        {
            private readonly ILogger log = NLogAdapter.GetCurrentClassLogger();
            public void Intercept(IInvocation invocation)
            {
                // A copy of the current context shares a transaction the page has begun.
                var newContext = WebRequestContext.Current?.Duplicate() ?? WebRequestContext.Create();
                // The target is the real object behind the proxy, which is why its private view
                // can be read here.
                newContext.WebView = ((NativeAPI)invocation.InvocationTarget)._webView;
                try
                {
                    invocation.Proceed();
                }
                finally
                {
                    // After every call except BeginTransaction the context is cleaned up, even
                    // when the call threw; BeginTransaction's context is left for EndTransaction
                    // to clean up.
                    if (invocation.Method.Name != nameof(NativeAPI.BeginTransaction))
                    {
                        newContext.Cleanup(log, null);
                    }
                }
            }
        }
    }
}
