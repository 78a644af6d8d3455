// Page script for WEBVIEW2_USER_SCRIPT: received data, server status and masters after login as
// user01. `officeMaster` (Base64 of a zip holding office_master.json) and `outFolder` are defined
// before this script.
function show(label, value) { console.log('[' + label + '] ' + value); }
function attempt(label, call) { try { show(label, call()); } catch (e) { show(label, errorMessage(e)); } }
login('user01', 'password');

attempt('B0017 new', function () { return nativeAPI.B0017('{"operation_id":1,"maintenance_flag":false,"operation_title":"稼働中","operation_message":"通常稼働","operation_add_date":"2026-12-13 09:00:00"}'); });
show('B0026', nativeAPI.B0026());
attempt('B0017 changed', function () { return nativeAPI.B0017('{"operation_id":2,"maintenance_flag":true,"operation_title":"メンテナンス","operation_message":"夜間停止","operation_add_date":"2026-12-13 20:00:00"}'); });
show('B0026', nativeAPI.B0026());
attempt('B0017 broken', function () { return nativeAPI.B0017('not json'); });
show('B0020', nativeAPI.B0020());

show('B0012 開封済み', nativeAPI.B0012_開封済み受信IDリスト取得());
attempt('B0012 判定 OK', function () { return nativeAPI.B0012_受信結果情報判定('[{"receive_id":"R0001","result":"OK"}]'); });
attempt('B0012 判定 ERROR', function () { return nativeAPI.B0012_受信結果情報判定('[{"receive_id":"R0002","result":"ERROR"}]'); });
attempt('B0015', function () { return nativeAPI.B0015_開封情報受信連携('{"receive_id":["S0001"]}'); });
show('B0018 一覧', nativeAPI.B0018_受信再送対象受信IDリスト取得());
attempt('B0018 更新', function () { return nativeAPI.B0018_受信再送対象受信IDリスト更新('[{"receive_id":"R0002","result":"OK"}]'); });
show('B0018 一覧', nativeAPI.B0018_受信再送対象受信IDリスト取得());
attempt('B0022', function () { return nativeAPI.B0022_添付データ取得処理('R9001', outFolder); });

attempt('B0040 zip', function () { return nativeAPI.B0040_Zipファイル解凍(officeMaster); });
show('事業所名称取得 0987654321', nativeAPI.事業所名称取得('0987654321'));
attempt('B0040 broken zip', function () { return nativeAPI.B0040_Zipファイル解凍('bm90IGEgemlw'); });
show('事業所名称取得 after broken', '"' + nativeAPI.事業所名称取得('0987654321') + '"');
attempt('B0040 null', function () { return nativeAPI.B0040_Zipファイル解凍(null); });
nativeAPI.B0040_Zipファイル解凍(officeMaster);
nativeAPI.事業所マスタデータ削除();
show('事業所名称取得 after 削除', '"' + nativeAPI.事業所名称取得('0987654321') + '"');

attempt('B0088', function () { return nativeAPI.B0088_サービスコードマスタ情報登録('[{"service_code":"15","service_name":"訪問介護"},{"service_code":"43","service_name":"居宅介護支援"}]'); });
show('B0089 15', nativeAPI.B0089_サービス名称取得('15'));
attempt('B0088 duplicated', function () { return nativeAPI.B0088_サービスコードマスタ情報登録('[{"service_code":"15","service_name":"a"},{"service_code":"15","service_name":"b"}]'); });
show('B0089 15 after', nativeAPI.B0089_サービス名称取得('15'));
show('B0089 99', nativeAPI.B0089_サービス名称取得('99'));

show('B0061', nativeAPI.B0061_クライアントアプリバージョン取得());
show('EscapeForListTable', nativeAPI.EscapeForListTable('一行目\r\n二行目<b>とても長いメッセージ</b>', 12, 12, true));
show('EscapeEllipsisMiddleForFileName', nativeAPI.EscapeEllipsisMiddleForFileName('PLAN1_202404_1234567890_43_0987654321_15_001_とても長いファイル名.CSV'));
show('ConvertServerURL', nativeAPI.ConvertServerURL('AP_MAIN_01'));
show('GetFileName', nativeAPI.GetFileName(outFolder + '/x/note.pdf'));
show('GetFileSize', nativeAPI.GetFileSize('/etc/hostname'));
nativeAPI.Exit();
