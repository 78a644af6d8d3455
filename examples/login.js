// Page script for WEBVIEW2_USER_SCRIPT: does a page's part in the running program.
// Logs in as user01 (see README), opens the workspace and the receive screen, prints what each
// page shows, then ends the program.
console.log('[login page] ' + document.body.innerText);
if (login('user01', 'password')) {
    console.log('[' + location.href + '] ' + document.body.innerText);
    location.href = 'AP_RECEIVE_01';
    console.log('[' + location.href + '] ' + document.body.innerText);
}
console.log('[wrong password] ' + login('user01', 'wrong'));
console.log('[ERR-0001-0001] ' + nativeAPI.GetErrorMessage('ERR-0001-0001'));
// CSV version of a file handed over as Base64 ("1.0,x" and a line break)
console.log('[CSV version] ' + nativeAPI.AP_FC007_CSVバージョン取得('sample.csv', 'MS4wLHgNCg=='));
nativeAPI.Exit();
