// Page script for WEBVIEW2_USER_SCRIPT: dialogs, clipboard, page logging and transactions after
// login as user01. Each dialog's callback opens the next one; close each with its default
// button (Enter) or Escape.
function show(label, value) { console.log('[' + label + '] ' + value); }
login('user01', 'password');

nativeAPI.B0054_クリップボード設定('クリップボードのテキスト');
show('B0055', nativeAPI.B0055_クリップボード取得());
nativeAPI.B0056_クリップボード初期化();
try { nativeAPI.B0055_クリップボード取得(); } catch (e) { show('B0055 empty', errorMessage(e)); }

nativeAPI.ログパラメータ設定('CAREPLAN_TRY', 'dialogs');
nativeAPI.BatchBegin('T0001');
show('CurrentBatchId', nativeAPI.CurrentBatchId);
nativeAPI.Info('page message from dialogs.js');
nativeAPI.Warn('page warning from dialogs.js');
nativeAPI.BatchEnd();

// a page transaction over several calls, rolled back: the draft it saved is gone
nativeAPI.BeginTransaction();
location.href = 'AP_SEND_01';
nativeAPI.B0033_添付ファイル登録('note.pdf', 'bm90ZQ==');
nativeAPI.B0035('', '0987654321', 'note.pdf', 'ロールバックされる下書き');
var draft = nativeAPI.下書きID;
nativeAPI.Rollback();
nativeAPI.EndTransaction();
try { nativeAPI.B0073_B0029実行(draft); } catch (e) { show('draft ' + draft + ' after rollback', errorMessage(e)); }

var steps = [
    function () { nativeAPI.InfoMessageBox('', 'お知らせです。'); },
    function () { nativeAPI.WarnMessageBox('', '警告です。'); },
    function () { nativeAPI.ConfirmMessageBox('', '実行しますか？'); },
    function () { nativeAPI.ErrorMessageBox('', 'エラーです。詳しくは<A href="https://localhost/help">ヘルプ</A>を見てください。'); },
    function () { nativeAPI.FolderBrowserDialog('show("FolderBrowserDialog", nativeAPI.SelectedFolder); next();'); },
    function () { nativeAPI.添付ファイル選択('show("添付ファイル選択", nativeAPI.SelectedFileNames); next();'); },
    function () { nativeAPI.Activate(); show('done', 'exit'); nativeAPI.Exit(); }
];
function next() { steps.shift()(); }
MessageBox.onclose = function (result) { show('MessageBox.onclose', result); next(); };
next();
