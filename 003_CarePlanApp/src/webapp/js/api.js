// APIビューのスクリプト: 結果を apiVersionCheckResult / attachFileCheckResult に置き、
// RequestDispatcher と B0059 がそれを読み取る。
var apiVersionCheckResult = null;
var attachFileCheckResult = null;

// 呼び出し元のAPIバージョンがクライアントアプリのバージョンと一致するか
function apiVersionCheck(request) {
    try {
        var version = nativeAPI.B0061_クライアントアプリバージョン取得();
        if (request.apiVersion !== version) {
            apiVersionCheckResult = 'APIのバージョン(' + request.apiVersion + ')がクライアントアプリのバージョン(' + version + ')と一致しません。';
            return;
        }
        apiVersionCheckResult = { version_check_result: '0', main_message: '', sub_message: '' };
    } catch (e) {
        apiVersionCheckResult = String(e && e.message || e);
    }
}

// 送信ファイルの名前とCSVバージョンが添付できる組み合わせか ("0" または エラーコード)
function attachFileCheck(request) {
    try {
        var names = [];
        var versions = [];
        request.files.split('|').forEach(function (text) {
            var file = JSON.parse(text);
            names.push(file.name);
            versions.push(file.CSVバージョン);
        });
        var result = nativeAPI.AP_FC007_添付時組み合わせチェック(JSON.stringify(names), JSON.stringify(versions), false);
        attachFileCheckResult = result === '0' ? '0' : 'ERR-0005-0011';
    } catch (e) {
        var code = /"Code":"([^"]+)"/.exec(String(e && e.message || e));
        attachFileCheckResult = code ? code[1] : String(e && e.message || e);
    }
}
