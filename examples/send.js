// Page script for WEBVIEW2_USER_SCRIPT: the send and bulk-send screens after login as user01.
function show(label, value) { console.log('[' + label + '] ' + value); }
async function page(path, body) {
    // a form post of the page, as its 詳細 button sends it
    var response = await fetch(path, { method: 'POST', body: body });
    return (await response.text()).replace(/<[^>]+>/g, ' ').replace(/\s+/g, ' ');
}
(async function () {
login('user01', 'password');
location.href = 'AP_SEND_01';
show('AP_SEND_01', document.body.innerText.split('\n')[0]);
nativeAPI.B0048_添付ファイルクリア();
nativeAPI.B0033_添付ファイル登録('PLAN1_202404_1234567890_43_0987654321_15_001.CSV', 'MS4wLGENCg==');
nativeAPI.B0033_添付ファイル登録('note.pdf', 'bm90ZQ==');
show('B0033 total size', nativeAPI.B0033_合計サイズ取得());
show('B0034 note.pdf', nativeAPI.B0034('note.pdf'));
show('B0033 total size', nativeAPI.B0033_合計サイズ取得());
show('B0035', nativeAPI.B0035('', '0987654321', 'PLAN1_202404_1234567890_43_0987654321_15_001.CSV', '送信のテスト'));
var draft = nativeAPI.下書きID;
show('B0030', nativeAPI.B0030(''));
show('B0073_B0029実行', nativeAPI.B0073_B0029実行(draft));
show('AP_SEND_01 送信ID=1', await page('AP_SEND_01', '送信ID=1'));
show('B0035 memo.txt', (nativeAPI.B0033_添付ファイル登録('memo.txt', 'bWVtbw=='), nativeAPI.B0035('', '0987654321', 'PLAN1_202404_1234567890_43_0987654321_15_001.CSV,memo.txt', '')));
var bulkDraft = nativeAPI.下書きID;
show('B0052 ' + draft, nativeAPI.B0052_下書き削除(draft));
show('B0030 after B0052', nativeAPI.B0030(''));

location.href = 'AP_SENDALL_02';
show('AP_SENDALL_02', document.body.innerText.split('\n')[0]);
var temporary = nativeAPI.B0043_一時ファイル作成('RESULT_202404_1234567890_43_0987654321_15_001.CSV', 'MS4wLGINCg==');
show('B0043 一時ファイル作成', temporary);
show('B0043 添付ファイル登録', nativeAPI.B0043_添付ファイル登録(temporary));
show('B0044', nativeAPI.B0044('RESULT_202404_1234567890_43_0987654321_15_001.CSV'));

location.href = 'AP_SENDALL_01';
show('AP_SENDALL_01', document.body.innerText.split('\n')[0]);
var file = nativeAPI.B0042_添付ファイル登録('S1', nativeAPI.B0042_一時ファイル作成('PLAN2_202404_1234567890_43_0987654321_15_001.CSV', 'MS4wLGMNCg=='));
show('B0042 添付ファイル登録', file);
nativeAPI.B0042_一時ファイル削除();
show('B0045 添付ファイル登録', nativeAPI.B0045_添付ファイル登録('S2', file));
show('B0073 添付ファイル出力先変更', nativeAPI.B0073_添付ファイル出力先変更('S7'));
show('B0073_B0029実行 S7', nativeAPI.B0073_B0029実行(bulkDraft));
nativeAPI.B0073_添付ファイル出力先復元();
nativeAPI.一括送信_送信ID単位_ワークディレクトリ削除('S1');
show('S1 after ワークディレクトリ削除', nativeAPI.GetFileName(file) + ' ' + (function () { try { return nativeAPI.GetFileSize(file); } catch (e) { return 'gone'; } })());
show('AP_RECEIVE_01 受信ID=R0001', await page('AP_RECEIVE_01', '受信ID=R0001'));
nativeAPI.Exit();
})();
