/*
 * Exports the attached files of received data into folders under a base path. For each receive ID
 * it opens a transaction, loads the header and details, creates a uniquely named folder and writes
 * each detail's bytes as a file. Unless 処理制御フラグ is true, it then clears the stored binaries and
 * sets OPEN_FLAG before committing. A failure on one ID is logged and sets the returned flag,
 * while the remaining IDs still run.
 */
using CarePlanAppCommon.batch;
using CarePlanAppCommon.util;
using CarePlanApp.model;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0022;
public class B0022Batch : BaseBatch {

    private B0022Mapper mapper = new B0022Mapper();

    private const string エラーコード = "ERR-0006-0005";

    /// <summary>
    /// 添付データ取得処理
    /// </summary>
    /// <param name="受信IDリスト">受信IDリスト</param>
    /// <param name="データ格納用フォルダの作成場所のパス">デスクトップのパス</param>
    /// <param name="データ格納ディレクトリList">作成したディレクトリ一覧</param>
    /// <param name="処理制御フラグ">確認済み通知処理呼び出しのバッチフラグ
    ///                    　trueの場合はバイナリデータ削除、開封フラグ更新を実施しない</param>
    /// <returns>添付ファイル出力の正常/異常フラグ</returns>
    public bool 添付データ取得処理(string[] 受信IDリスト, string データ格納用フォルダの作成場所のパス
        , out List<string> データ格納ディレクトリList, bool 処理制御フラグ = false) {

        BeginLog();
        bool 添付ファイル出力エラーフラグ = false;
        データ格納ディレクトリList = new List<string>();

        // ファイル格納用フォルダ存在確認
        データ格納用フォルダ存在確認(データ格納用フォルダの作成場所のパス);

        foreach (string item in 受信IDリスト) {
            // Null or empty IDs are skipped without opening a transaction.
            if (!string.IsNullOrEmpty(item)) {
                BeginTransaction();
                try {
                    // 受信データ取得
                    ReceiveDataInfo 受信データ情報 = 受信データ取得(item);

                    // 受信データ明細取得
                    受信データ情報.ReceiveItemDataInfoList = 受信データ明細取得(item);

                    // 添付ファイル格納先フォルダ作成
                    DirectoryInfo フォルダ情報 = ファイル格納用フォルダ作成(受信データ情報, データ格納用フォルダの作成場所のパス);

                    try {
                        // ファイル格納
                        ファイル格納(フォルダ情報, 受信データ情報.ReceiveItemDataInfoList);

                        if (処理制御フラグ == false) {
                            // 送信元事務所情報連携時に実施し確認済み通知時は実施しない処理
                            // バイナリデータ削除
                            バイナリデータ削除(受信データ情報);

                            // 開封フラグ更新
                            開封フラグ更新(受信データ情報);
                        }
                        // Commit comes before the path is added, so the output list only holds
                        // folders whose work was committed.
                        Commit();
                        データ格納ディレクトリList.Add(フォルダ情報.FullName);
                    } catch {
                        // ファイル出力中にエラーが発生した場合、ダウンロード用フォルダを削除する。
                        try {
                            // Recursive delete removes the partial files. A failed delete only
                            // logs a warning, so the original exception still propagates through
                            // throw.
                            Directory.Delete(フォルダ情報.FullName, true);
                        } catch (Exception ex) {
                            log.Warn("delete directory failed. " + フォルダ情報.FullName + ". " + ex.Message);
                        }

                        throw;
                    }
                } catch (Exception e) {
                    // A BatchError already carries its message, while other exceptions are logged
                    // with the message for ERR-0006-0005.
                    log.Error(e, e is BatchError ? e.Message : MessageSource.GetMessage(エラーコード));
                    添付ファイル出力エラーフラグ = true;
                } finally {
                    EndTransaction();
                }
            }
        }
        EndLog();

        return 添付ファイル出力エラーフラグ;
    }

    /// <summary>
    /// 受信データ取得
    /// </summary>
    /// <param name="受信ID">受信ID</param>
    /// <returns>受信データ情報</returns>
    private ReceiveDataInfo 受信データ取得(string 受信ID) {

        return mapper.受信データ取得(受信ID);
    }

    /// <summary>
    /// 受信データ明細取得
    /// </summary>
    /// <param name="受信ID">受信ID</param>
    /// <returns>受信データ明細情報</returns>
    private List<ReceiveItemDataInfo> 受信データ明細取得(string 受信ID) {

        return mapper.受信データ明細取得(受信ID);
    }

    /// <summary>
    /// 受信データ格納用フォルダ存在確認
    /// </summary>
    /// <param name="データ格納用フォルダの作成場所のパス">データ格納用フォルダの作成場所のパス</param>
    private void データ格納用フォルダ存在確認(string データ格納用フォルダの作成場所のパス) {

        log.Debug("データ確認用フォルダ: " + データ格納用フォルダの作成場所のパス);

        if (!Directory.Exists(データ格納用フォルダの作成場所のパス)) {

            throw new BatchError(エラーコード);
        }
    }

    /// <summary>
    /// 添付ファイル格納用フォルダ作成
    /// </summary>
    /// <param name="受信データ情報">受信データ情報</param>
    /// <param name="データ格納用フォルダの作成場所のパス">デスクトップのパス</param>
    private DirectoryInfo ファイル格納用フォルダ作成(ReceiveDataInfo 受信データ情報, string データ格納用フォルダの作成場所のパス) {

        // The folder name is the receive date as yyyyMMddHHmmss, an underscore and the sender
        // office ID.
        string 受信日 = 受信データ情報.RECEIVE_DATE.ToString("yyyyMMddHHmmss");
        string 送信元事務所ID = 受信データ情報.SEND_FROM_OFFICE_ID;

        string フォルダパス = Path.Combine(データ格納用フォルダの作成場所のパス, 受信日 + "_" + 送信元事務所ID);
        string base_フォルダパス = フォルダパス;

        int i = 0;
        // Suffixes start at (2): if D_O exists it tries D_O(2), then D_O(3), and so on until a
        // free name is found.
        while (Directory.Exists(base_フォルダパス)) {
            base_フォルダパス = フォルダパス + "(" + (i + 2) + ")";
            i++;
        }

        DirectoryInfo フォルダ情報 = Directory.CreateDirectory(base_フォルダパス);
        log.Debug("ファイル格納用フォルダ作成: " + フォルダ情報.FullName);

        return フォルダ情報;
    }

    /// <summary>
    /// ファイル格納
    /// </summary>
    /// <param name="フォルダ情報">フォルダ情報</param>
    /// <param name="受信データ明細情報">受信データ明細情報</param>
    private void ファイル格納(DirectoryInfo フォルダ情報, List<ReceiveItemDataInfo> 受信データ明細情報) {

        // Appending the separator makes the prefix test below match only paths inside this folder,
        // not a sibling such as D_O(2) that shares the D_O prefix.
        string 格納先フォルダ = Path.TrimEndingDirectorySeparator(Path.GetFullPath(フォルダ情報.FullName)) + Path.DirectorySeparatorChar;

        foreach (ReceiveItemDataInfo item in 受信データ明細情報) {
            string path = Path.GetFullPath(Path.Combine(格納先フォルダ, item.FILE_NAME));
            log.Debug("ファイル出力先パス: " + path);
            // A FILE_NAME with ".." segments or a rooted path resolves outside the folder and
            // fails the whole ID with BatchError, after which the folder is deleted.
            if (!path.StartsWith(格納先フォルダ, StringComparison.OrdinalIgnoreCase)) {
                throw new BatchError(エラーコード);
            }
            // A detail whose FILES is null produces an empty file.
            File.WriteAllBytes(path, item.FILES ?? Array.Empty<byte>());
        }
    }

    /// <summary>
    /// バイナリデータ削除
    /// </summary>
    /// <param name="受信データ情報">受信データ情報</param>
    private void バイナリデータ削除(ReceiveDataInfo 受信データ情報) {
        string 受信ID = 受信データ情報.RECEIVE_ID;
        List<string> 受信明細IDリスト = 受信データ情報.ReceiveItemDataInfoList.Select(item => item.RECEIVE_ITEM_ID).ToList();

        int バイナリデータ削除件数 = mapper.バイナリデータ削除(受信ID, 受信明細IDリスト);
        log.Debug($"バイナリデータ削除件数: {バイナリデータ削除件数}");
    }

    /// <summary>
    /// 開封フラグ更新
    /// </summary>
    /// <param name="受信データ情報">受信データ情報</param>
    private void 開封フラグ更新(ReceiveDataInfo 受信データ情報) {

        string 受信ID = 受信データ情報.RECEIVE_ID;

        int 開封フラグ更新件数 = mapper.開封フラグ更新(受信ID);
        log.Debug($"開封フラグ更新件数: {開封フラグ更新件数}");

        // Zero updated rows means no RECEIVE_DATA row matched the ID, so the ID fails and Commit
        // is skipped.
        if (開封フラグ更新件数 <= 0) {
            throw new BatchError(エラーコード);
        }
    }
}
