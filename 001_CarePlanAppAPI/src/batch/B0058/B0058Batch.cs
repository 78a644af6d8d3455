/*
 * Builds a draft of outgoing linkage data from two folders and hands it to the remote B0059
 * process. The caller's count is checked against a cap. Every file directly inside the CSV folder
 * and the attachment folder is read whole and Base64-encoded in file-name order. The destination
 * office number, message and configured device name are added. A non-"0" remote result is passed
 * back unchanged, and exceptions become code "1" responses.
 */
using CarePlanAppAPI.client;
using CarePlanAppAPI.model;
using CarePlanAppAPI.response;
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using CarePlanAppCommon.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CarePlanAppAPI.batch.B0058
{
    /// <summary>
    /// ファイル送信
    /// </summary>
    public class B0058Batch : BaseBatch
    {
        /// <summary>
        /// Upper bound for 送信件数; for example, 101 is rejected before any folder is read.
        /// </summary>
        private const int 最大送信可能件数 = 100;

        /// <summary>
        /// データ連携送信機能
        /// </summary>
        /// <param name="送信件数"></param>
        /// <param name="送信先事業所番号"></param>
        /// <param name="CSVファイル"></param>
        /// <param name="添付ファイル"></param>
        /// <param name="メッセージ"></param>
        /// <returns></returns>
        public OUT_PUSH_02Response 連携データ送信(int 送信件数, string 送信先事業所番号, string CSVファイル, string 添付ファイル, string メッセージ)
        {
            BeginLog();

            try
            {
                //送信件数チェック
                if (送信件数 > 最大送信可能件数)
                {
                    throw new BatchError("ERR-0005-0009");
                }
                DraftDataInfo draftData = new DraftDataInfo();
                //ファイル一覧取得
                List<DraftDataInfo.AttachFile> csvFiles = new List<DraftDataInfo.AttachFile>();
                // An empty or null path leaves the list empty instead of failing. GetFiles takes
                // only top-level files, and ordering by name keeps the send order stable.
                if (!String.IsNullOrEmpty(CSVファイル))
                {
                    var csvFileList = Directory.GetFiles(CSVファイル).OrderBy(f => Path.GetFileName(f));
                    foreach (var f in csvFileList)
                    {
                        DraftDataInfo.AttachFile attachFile = new DraftDataInfo.AttachFile();
                        string base64String = Convert.ToBase64String(File.ReadAllBytes(f));
                        attachFile.file_name = Path.GetFileName(f);
                        attachFile.contents = base64String;
                        csvFiles.Add(attachFile);
                    }
                }
                draftData.csv_files = csvFiles;

                List<DraftDataInfo.AttachFile> attachFiles = new List<DraftDataInfo.AttachFile>();
                // Handled the same way as the CSV folder, but kept in a separate list so CSVs and
                // attachments stay distinguishable in the draft.
                if (!String.IsNullOrEmpty(添付ファイル))
                {
                    var attachFileList = Directory.GetFiles(添付ファイル).OrderBy(f => Path.GetFileName(f));
                    foreach (var f in attachFileList)
                    {
                        DraftDataInfo.AttachFile attachFile = new DraftDataInfo.AttachFile();
                        string base64String = Convert.ToBase64String(File.ReadAllBytes(f));
                        attachFile.file_name = Path.GetFileName(f);
                        attachFile.contents = base64String;
                        attachFiles.Add(attachFile);
                    }
                }
                draftData.attach_files = attachFiles;

                // 送信元設備名は、app.configより取得する
                string 送信元設備名 = Config.Get("API", "DeviceName", "");

                draftData.send_to_office_number = 送信先事業所番号;
                // A null message is sent as an empty string.
                draftData.messages = メッセージ ?? string.Empty;
                draftData.device_name = 送信元設備名;

                //リモート呼出し
                LocalClient localClient = new LocalClient();
                Response response = localClient.RemoteInvoke("B0059", draftData);

                //リモート先戻り値判定
                if (!response.result_code.Equals("0"))
                {
                    return new OUT_PUSH_02Response(response.result_code, response.result_message);
                }
            }
            catch (BatchError e)
            {
                log.Error(e);
                MessageSource.ErrorMessage 異常終了 = MessageSource.GetErrorMessage(e.Code);
                // If the code has no registered message, both parts are null and the text is a
                // single space.
                string message = 異常終了?.メインメッセージ + " " + 異常終了?.サブメッセージ;
                return new OUT_PUSH_02Response("1", message);
            }
            catch (Exception e)
            {
                log.Error(e);
                return new OUT_PUSH_02Response("1", e.Message);
            }

            EndLog();
            return new OUT_PUSH_02Response("0", "下書き保存に成功しました。");
        }
    }
}
