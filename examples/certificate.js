// Page script for WEBVIEW2_USER_SCRIPT: the office certificate jobs after login as user01, with
// an office certificate of 1234567890 in Mono's store (README). `received` (Base64 of data
// encrypted for that certificate, CryptoUtil.Decrypt's format) is defined before this script.
function show(label, value) { console.log('[' + label + '] ' + value); }
login('user01', 'password');
show('証明書情報取得', nativeAPI.証明書情報取得('1234567890'));
location.href = 'AP_SEND_01';
nativeAPI.B0048_添付ファイルクリア();
nativeAPI.B0033_添付ファイル登録('note.pdf', 'bm90ZQ==');
nativeAPI.B0008_zip化_署名付与('1234567890', '0987654321', 'note.pdf', '署名のテスト');
show('B0008 Zipファイル bytes', nativeAPI.Zipファイル.length);
show('B0008 電子署名', nativeAPI.電子署名.substring(0, 160) + '...');
try {
    nativeAPI.B0008_zip化_署名付与('9999999999', '0987654321', 'note.pdf', '');
} catch (e) {
    show('B0008 other office', errorMessage(e));
}
nativeAPI.B0010_データ復号_解凍_登録(received, '1234567890');
location.href = 'AP_RECEIVE_01';
show('AP_RECEIVE_01', document.body.innerText.replace(/\s+/g, ' '));
try {
    nativeAPI.B0010_データ復号_解凍_登録('bm90IGVuY3J5cHRlZA==', '1234567890');
} catch (e) {
    show('B0010 not for this key', errorMessage(e));
}
nativeAPI.Exit();
