/*
 * Receives linkage data through the remote B0071 process in one of two modes. Mode "0" returns the
 * file-name list JSON as the message. Mode "1" first fetches that list, then downloads a Base64
 * zip and unpacks it into a work folder. It then deletes every unpacked folder whose sender and
 * file names do not exactly match a list entry, and moves the rest to the destination path. The
 * work folder is cleared in finally on every exit.
 */
using CarePlanAppAPI.client;
using CarePlanAppAPI.common;
using CarePlanAppAPI.model;
using CarePlanAppAPI.response;
using CarePlanAppAPI.types;
using CarePlanAppAPI.util;
using CarePlanAppCommon.batch;
using CarePlanAppCommon.util;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CarePlanAppAPI.batch.B0070
{
    /// <summary>
    /// ファイル受信
    /// </summary>
    public class B0070Batch : BaseBatch
    {
        /// <summary>
        /// Accepted mode values: "0" requests the name list and "1" requests the zip download. Any
        /// other value is rejected at the start with code "1".
        /// </summary>
        private readonly string 受信対象判定区分_ファイル名一覧取得 = "0";
        private readonly string 受信対象判定区分_ファイルダウンロード = "1";

        public OUT_PULL_02Response ファイル受信(string 受信対象判定区分, string[] 送信元事業所番号, string[] 送信先サービスコード, string 対象年月, string 受信ファイル格納先パス)
        {
            BeginLog();

            LocalClient localClient = new LocalClient();
            Response response;
            // Filled only in download mode and keyed by list index. Matched entries are removed,
            // so one list entry can account for at most one unpacked folder.
            Dictionary<int, File_name_list> 受信済み = new Dictionary<int, File_name_list>();
            List<string> 受信対象判定区分一覧 = new List<string> { 受信対象判定区分_ファイル名一覧取得, 受信対象判定区分_ファイルダウンロード };

            try
            {
                //入力パラメータチェック
                if (!受信対象判定区分一覧.Contains(受信対象判定区分))
                {
                    return new OUT_PULL_02Response("1", "受信対象判定区分が不正です。");
                }

                LinkageReceiveDataInfo 受信対象情報 = new LinkageReceiveDataInfo
                {
                    receive_target_judgement_category = 受信対象判定区分,
                    send_from_office_number = 送信元事業所番号,
                    send_to_service_code = 送信先サービスコード,
                    target_year_month = 対象年月
                };

                string fullPathDestDirectory;

                //受信済み情報取得
                try
                {
                    // Download mode first makes a list-mode call with the same filters, so that
                    // folders in the zip can later be checked against what the server listed.
                    if (受信対象判定区分_ファイルダウンロード.Equals(受信対象判定区分))
                    {
                        //受信済み情報取得
                        LinkageReceiveDataInfo 受信済み情報取得 = new LinkageReceiveDataInfo
                        {
                            receive_target_judgement_category = 受信対象判定区分_ファイル名一覧取得,
                            send_from_office_number = 送信元事業所番号,
                            send_to_service_code = 送信先サービスコード,
                            target_year_month = 対象年月
                        };

                        //ファイル受信API(ファイル名一覧取得)呼出し
                        Response 受信済み応答 = localClient.RemoteInvoke("B0071", 受信済み情報取得);
                        if (!受信済み応答.result_code.Equals("0"))
                        {
                            return new OUT_PULL_02Response(受信済み応答.result_code, 受信済み応答.result_message);
                        }

                        string 受信済み一覧 = 受信済み応答.attach_datas[0].ToString();
                        // attach_datas[0] holds the list as JSON text. An empty array ends
                        // download mode as a success before the zip is requested.
                        if (受信済み一覧 == "[]")
                        {
                            return new OUT_PULL_02Response("0", "ダウンロード対象が存在しません。");
                        }

                        //受信済み一覧作成
                        List<File_name_list> ファイル名一覧 = JsonSerializer.Deserialize<List<File_name_list>>(受信済み一覧);

                        for (int i = 0; i < ファイル名一覧.Count; i++)
                        {
                            受信済み.Add(i, ファイル名一覧[i]);
                        }
                    }

                    //ファイル受信API(判定区分別)呼出し
                    response = localClient.RemoteInvoke("B0071", 受信対象情報);
                }
                catch (Exception ex)
                {
                    // Failures in either remote call or in the JSON parse return the raw exception
                    // text, without a message-table lookup.
                    return new OUT_PULL_02Response("1", ex.Message);
                }

                if (!response.result_code.Equals("0"))
                {
                    return new OUT_PULL_02Response(response.result_code, response.result_message);
                }

                //ファイル名一覧取得の場合は戻り値としてファイル名一覧を返却
                //ファイルダウンロードの場合は、データ連携アプリから受取ったzipファイルの解凍を行ってファイルを置いて処理を終了する
                if (受信対象判定区分_ファイル名一覧取得.Equals(受信対象判定区分))
                {
                    // In list mode, the JSON text itself becomes the message. "[]" is replaced by
                    // a readable no-files message.
                    response.result_message = response.attach_datas[0].ToString();
                    if (response.result_message == "[]")
                    {
                        return new OUT_PULL_02Response("0", "表示対象のファイル名一覧が存在しません。");
                    }
                    return new OUT_PULL_02Response("0", response.result_message);
                }

                try
                {
                    //ファイルダウンロードの場合は、データ連携アプリから受取ったzipファイルの解凍を行ってファイルを取得する
                    string zipFile = WorkFile.CreateDirectory() + "\\" + "tmp.zip";
                    // The zip arrives Base64-encoded in result_message and is written as tmp.zip
                    // in a fresh work folder before unpacking.
                    byte[] binaryDatas = Convert.FromBase64String(response.result_message);
                    File.WriteAllBytes(zipFile, binaryDatas);

                    //Zip解凍
                    fullPathDestDirectory = AP_FC004.Zip解凍(zipFile);

                    //受信済みと一致しないものを除外する
                    string[] 受信データフォルダパス = Directory.GetDirectories(fullPathDestDirectory, "*");
                    // 各受信データフォルダのフォルダ名を「最終更新日時_送信元事業所番号」としておき、
                    // ファイル名一覧取得機能と実際に受信したデータの突合をしやすくするため
                    // 最終更新降順でソートを行う
                    Array.Sort(受信データフォルダパス);
                    // Folder names start with the last-update timestamp, so sorting and then
                    // reversing puts the newest first. This order decides which folder claims a
                    // list entry when two folders share a sender and file set.
                    Array.Reverse(受信データフォルダパス);
                    foreach (var directory in 受信データフォルダパス)
                    {
                        bool 完全一致 = false;
                        //受信データフォルダ配下の格納ファイル名一覧取得
                        string 送信元事業所番号_チェック用 = Path.GetFileName(directory).Split("_", StringSplitOptions.None)[1].Substring(0, 10);
                        string[] 受信データフォルダファイルパス = Directory.GetFiles(directory, "*");
                        string[] チェック対象ファイル名 = new string[受信データフォルダファイルパス.Length];
                        for (int i = 0; i < 受信データフォルダファイルパス.Length; i++)
                        {
                            チェック対象ファイル名[i] = Path.GetFileName(受信データフォルダファイルパス[i]);
                        }
                        // Both name sets are sorted before SequenceEqual. The match therefore
                        // ignores directory order but requires identical names with no extras.
                        Array.Sort(チェック対象ファイル名);
                        foreach (var key in 受信済み.Keys)
                        {
                            if(送信元事業所番号_チェック用.Equals(受信済み[key].send_from_office_number))
                            {
                                //受信データフォルダ配下のファイル名一覧と受信済データファイル名一覧を比較
                                string[] 受信済みファイル = 受信済み[key].csv_file_name.Concat(受信済み[key].attach_file_name).ToArray();
                                Array.Sort(受信済みファイル);
                                if (受信済みファイル.Length == チェック対象ファイル名.Length
                                    && 受信済みファイル.SequenceEqual(チェック対象ファイル名))
                                {
                                    完全一致 = true;
                                    // The removal is followed at once by break, so enumeration of
                                    // Keys does not continue after the dictionary changes.
                                    受信済み.Remove(key); //受信済み一覧から削除
                                    break;
                                }
                            }
                        }
                        // Folders without an exact match are removed so they are never moved to
                        // the destination.
                        if (!完全一致 && Directory.Exists(directory))
                            Directory.Delete(directory, true);
                    }

                    // 格納対象がなければ正常系終了させる
                    if (!Directory.EnumerateFileSystemEntries(fullPathDestDirectory).Any())
                    {
                        return new OUT_PULL_02Response("0", "ダウンロード対象が存在しません。");
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                    MessageSource.ErrorMessage 異常終了 = MessageSource.GetErrorMessage("ERR-0006-0013");
                    string message = 異常終了?.メインメッセージ + " " + 異常終了?.サブメッセージ;
                    return new OUT_PULL_02Response("1", message);
                }

                // データ連携クライアントとの連携処理
                try
                {
                    // Move failures arrive as BatchError. The message tells the user to take the
                    // files from the data linkage client's backup folder.
                    受信ファイル格納(fullPathDestDirectory, 受信ファイル格納先パス);
                }
                catch (BatchError be)
                {
                    MessageSource.ErrorMessage 異常終了 = MessageSource.GetErrorMessage(be.Code);
                    string message = 異常終了?.メインメッセージ + " " + 異常終了?.サブメッセージ + " データ連携クライアントの退避フォルダからファイルを取得してください。";
                    return new OUT_PULL_02Response("1", message);
                }
            }
            finally
            {
                //一時フォルダを削除
                WorkFile.DeleteAll();

                EndLog();
            }

            // Reached only after a download that stored files. A status of "処理完了", or none at all,
            // gives the plain success message. Any other value adds a note that unlinked received
            // data remains.
            string サーバー制限エラー = response.attach_datas?[0]?.ToString();
            string 表示メッセージ;

            if (サーバー制限エラー == "処理完了" || string.IsNullOrEmpty(サーバー制限エラー))
            {
                表示メッセージ = "データ連携に成功しました。";
            }
            else
            {
                表示メッセージ = "データ連携に成功しました。未連携の受信データが存在します。";
            }

            //戻り値作成
            return new OUT_PULL_02Response("0", 表示メッセージ);
        }

        /// <summary>
        /// 受信ファイル格納
        /// </summary>
        /// <param name="受信ファイル格納元パス"></param>
        /// <param name="受信ファイル格納先パス"></param>
        private void 受信ファイル格納(string 受信ファイル格納元パス, string 受信ファイル格納先パス)
        {
            // The destination must already exist and is not created. If it is missing,
            // ERR-0006-0011 is raised before anything moves.
            if (!Directory.Exists(受信ファイル格納先パス))
            {
                throw new BatchError("ERR-0006-0011");
            }

            try
            {
                // 移動対象のフォルダを取得
                List<string> moveTargetDirs = Directory.GetDirectories(受信ファイル格納元パス, "*", System.IO.SearchOption.TopDirectoryOnly).ToList();
                foreach (var 格納元パス in moveTargetDirs)
                {
                    //フォルダ格納先のパスがすでにある場合は、フォルダ名 (2) などのように連番を付ける
                    DirectoryInfo dirInfo = new DirectoryInfo(格納元パス);
                    string 格納先パス = Path.Combine(受信ファイル格納先パス, dirInfo.Name);
                    // Name clashes get a numeric suffix with no space: if "A" and "A(1)" both
                    // exist, the folder goes to "A(2)".
                    if (Directory.Exists(格納先パス))
                    {
                        int i = 1;
                        while (Directory.Exists(格納先パス + "(" + i.ToString() + ")"))
                        {
                            i++;
                        }
                        格納先パス = 格納先パス + "(" + i.ToString() + ")";
                    }
                    //ファイル格納
                    FileSystem.MoveDirectory(格納元パス, 格納先パス);
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0006-0010");
            }
        }
    }
}
