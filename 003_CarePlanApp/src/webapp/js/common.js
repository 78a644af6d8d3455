// 画面共通スクリプト
var nativeAPI = chrome.webview.hostObjects.sync.nativeAPI;

// NativeAPI のメッセージボックスを閉じたときに呼ばれる
var MessageBox = {
    onclose: function (result) {
        console.log('MessageBox.onclose ' + result);
    }
};

// 例外のメッセージ (BatchError はエラーコードのメッセージか、その ErrorMessage) を返す
function errorMessage(error) {
    var text = String(error && error.message || error);
    var batchError = /BatchError:(\{.*\})/.exec(text);
    if (!batchError) {
        return text;
    }
    var detail = JSON.parse(batchError[1]);
    if (!detail.Code) {
        return detail.ErrorMessage;
    }
    var message = JSON.parse(nativeAPI.GetErrorMessage(detail.Code));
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
