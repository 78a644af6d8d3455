// 画面共通スクリプト
var nativeAPI = chrome.webview.hostObjects.sync.nativeAPI;

// NativeAPI のメッセージボックスを閉じたときに呼ばれる
var MessageBox = {
    onclose: function (result) {
        console.log('MessageBox.onclose ' + result);
    }
};

// 例外のメッセージ (BatchError はエラーコードのメッセージ) を返す
function errorMessage(error) {
    var text = String(error && error.message || error);
    var code = /"Code":"([^"]+)"/.exec(text);
    if (!code) {
        return text;
    }
    var message = JSON.parse(nativeAPI.GetErrorMessage(code[1]));
    return message.メインメッセージ + ' ' + message.サブメッセージ;
}

// ログイン (失敗したらエラーメッセージを表示する)
function login(id, password) {
    try {
        nativeAPI.個人ユーザログイン(id, password);
    } catch (e) {
        var message = errorMessage(e);
        console.log('LOGIN FAILED ' + message);
        nativeAPI.ErrorMessageBox('', message);
        return false;
    }
    location.href = 'AP_MAIN_01';
    return true;
}

// 画面のエラーがあれば表示する
function showException() {
    var exception = nativeAPI.GetException();
    if (exception) {
        var message = errorMessage(exception);
        console.log('ERROR ' + message);
        nativeAPI.ErrorMessageBox('', message);
    }
}
