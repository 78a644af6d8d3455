/*
 * Imports a care-plan download. The Base64 payload is decrypted into a zip with the office's
 * certificates and then unzipped. Each subdirectory's JSON manifest and listed files are written
 * to RECEIVE_DATA and RECEIVE_ITEM_DATA through B0010Mapper. The three stages run in order, and
 * each maps failure to its own code: decryption to ERR-0006-0007, unzip to ERR-0006-0008 and
 * database work to ERR-0009-0001. All inserts share one transaction, so one bad directory leaves
 * the whole batch uncommitted.
 */
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CarePlanApp.batch.B0010
{
    public class B0010Batch : BaseBatch
    {
        private B0010Mapper mapper = new B0010Mapper();

        public void ケアプランデータ一覧連携_データ復号_解凍_登録(string 受信結果情報, string 事業所番号)
        {

            BeginLog();

            string zipファイル = WorkFile.Create();

            try
            {
                // Invalid Base64 throws here and is also reported as ERR-0006-0007.
                byte[] バイナリ = Convert.FromBase64String(受信結果情報);
                List<X509Certificate2> 証明書 = CryptoUtil.FindCertificates(事業所番号);
                bool 完了 = false;

                // Certificates are tried in turn until one decrypts. Each attempt reopens the zip
                // with FileMode.Create, which truncates any output a failed attempt wrote, and the
                // failed attempt's exception is discarded.
                foreach (var item in 証明書)
                {
                    using (FileStream stream = new FileStream(zipファイル, FileMode.Create, FileAccess.Write))
                    {
                        try
                        {
                            CryptoUtil.Decrypt(item, new MemoryStream(バイナリ), stream);
                            完了 = true;
                            break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Reached when no certificate succeeds, including when none were found. The outer
                // catch maps the exception thrown below to ERR-0006-0007.
                if (!完了)
                {
                    // 例外を発生させる前にログ出力する
                    if (log.IsWarnEnabled)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var item in 証明書)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }
                            sb.Append($"{{issuer={item.Issuer} serialNumber={item.GetSerialNumberString()} subject={item.Subject}}}");
                        }
                        sb.Insert(0, "復号を試行した証明書=[").Append("]");

                        log.Warn(sb.ToString());
                    }

                    throw new Exception("データの復号に失敗しました。");
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0006-0007");
            }

            string 一時ディレクトリ = string.Empty;

            try
            {
                一時ディレクトリ = AP_FC004.Zip解凍(zipファイル);
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0006-0008");
            }

            BeginTransaction();

            try
            {
                // Each subdirectory of the unzipped tree is one received item, and its directory
                // name becomes the receive ID.
                foreach (var item in Directory.EnumerateDirectories(一時ディレクトリ))
                {
                    string receiveID = Path.GetFileName(item);

                    ReceiveInformation informations;
                    // A missing manifest throws and aborts the whole transaction. So does a null
                    // receive_date: it becomes an empty string, which fails ParseExact with the
                    // yyyy-MM-dd HH:mm:ss.fff format under the current culture.
                    using (FileStream stream = new FileStream(Path.Combine(item, "receive_detail_information.json"), FileMode.Open, FileAccess.Read))
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ReceiveInformation));
                        informations = (ReceiveInformation)serializer.ReadObject(stream);
                    }

                    // 受信データ登録
                    mapper.受信データ_登録(
                        receiveID,
                        informations.送信元事業所番号 ?? string.Empty,
                        DateTime.ParseExact(informations.受信日時 ?? string.Empty, "yyyy-MM-dd HH:mm:ss.fff", null),
                        informations.メッセージ ?? string.Empty,
                        informations.CSVバージョン ?? string.Empty,
                        informations.送信元事業所名称 ?? string.Empty,
                        informations.送信先サービスコード ?? string.Empty,
                        informations.送信先サービス名称 ?? string.Empty
                        );

                    // A manifest without item_data registers only the header row.
                    if (informations.明細情報 != null)
                    {
                        foreach (var 明細 in informations.明細情報)
                        {
                            // 受信データ明細登録
                            mapper.受信データ明細_登録(
                                明細.受信明細ID ?? string.Empty,
                                receiveID,
                                明細.ファイル名 ?? string.Empty,
                                明細ファイルパス(item, 明細.ファイル名 ?? string.Empty));
                        }
                    }
                }

                // Commit is reached only after every directory is stored. Any exception skips it
                // and is reported as ERR-0009-0001.
                Commit();
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0009-0001");
            }
            finally
            {
                EndTransaction();
            }

            EndLog();
        }

        /// <summary>
        /// Resolves a manifest file name against its directory and rejects any result outside it,
        /// comparing case-insensitively. With directory /w/r1, "a.csv" gives /w/r1/a.csv, while
        /// "../x" resolves to /w/x and throws. Appending the separator keeps a sibling such as
        /// /w/r10 from passing the prefix check.
        /// </summary>
        private static string 明細ファイルパス(string ディレクトリ, string ファイル名)
        {
            string 基底 = Path.GetFullPath(ディレクトリ);
            string パス = Path.GetFullPath(Path.Combine(基底, ファイル名));
            string 接頭辞 = Path.EndsInDirectorySeparator(基底) ? 基底 : 基底 + Path.DirectorySeparatorChar;
            if (!パス.StartsWith(接頭辞, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("明細ファイル名が不正です。ファイル名=" + ファイル名);
            }
            return パス;
        }

        /// <summary>
        /// DataMember names are the JSON keys read from receive_detail_information.json. Absent
        /// keys leave properties null, which the caller replaces with empty strings.
        /// </summary>
        [DataContract]
        private class ReceiveInformation
        {
            [DataMember(Name = "send_from_office_number")]
            public string? 送信元事業所番号 { get; set; }
            [DataMember(Name = "send_to_office_number")]
            public string? 送信先事業所番号 { get; set; }
            [DataMember(Name = "receive_date")]
            public string? 受信日時 { get; set; }
            [DataMember(Name = "messages")]
            public string? メッセージ { get; set; }
            [DataMember(Name = "csv_version")]
            public string? CSVバージョン { get; set; }
            [DataMember(Name = "send_from_office_name")]
            public string? 送信元事業所名称 { get; set; }
            [DataMember(Name = "send_to_service_code")]
            public string? 送信先サービスコード { get; set; }
            [DataMember(Name = "send_to_service_name")]
            public string? 送信先サービス名称 { get; set; }
            [DataMember(Name = "item_data")]
            public List<ReceiveDetailInformation>? 明細情報 { get; set; }
        }

        [DataContract]
        private class ReceiveDetailInformation
        {
            [DataMember(Name = "receive_item_id")]
            public string? 受信明細ID { get; set; }
            [DataMember(Name = "file_name")]
            public string? ファイル名 { get; set; }
        }
    }


}
