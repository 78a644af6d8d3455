/*
 * Prepares outgoing care-plan data and edits drafts. The first method copies the named attachments
 * into a fresh work directory, writes a JSON manifest beside them, zips the directory and signs
 * the zip with the sender office's first certificate. It leaves the results in the static Zipファイル
 * and 電子署名 properties for later readers. The second method inserts or updates a draft row and
 * replaces its attachment rows inside one transaction through B0008Mapper. Both map failures to
 * BatchError codes and reach EndLog only when no exception escapes.
 */
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using CarePlanAppCommon.batch;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace CarePlanApp.batch.B0008
{
    public class B0008Batch : BaseBatch
    {

        public static string Zipファイル
        {
            get
            {
                return _zipファイル;
            }
            // Assigning a different value deletes the previous zip if it still exists, so each new
            // run or a reset to empty removes the last archive. A failed delete is only logged as
            // a warning, and the new value is still stored.
            set
            {
                if ((_zipファイル != value) &&
                    (!string.IsNullOrEmpty(_zipファイル)) &&
                    (File.Exists(_zipファイル)))
                {
                    try
                    {
                        File.Delete(_zipファイル);
                    }
                    catch (Exception e)
                    {
                        NLogAdapter.GetCurrentClassLogger().Warn("failed to delete work file. " + _zipファイル + " " + e.Message);
                    }
                }

                _zipファイル = value;
            }
        }
        private static String _zipファイル = string.Empty;

        public static string 電子署名 { get; set; } = string.Empty;

        static B0008Batch()
        {
            // Clearing the property at process exit runs the setter, which deletes whichever zip
            // the last run left behind.
            AppDomain.CurrentDomain.ProcessExit += (object? o, EventArgs e) =>
            {
                Zipファイル = string.Empty;
            };
        }

        public void ケアプランデータ連携_zip化_署名付与(string 送信元事業所番号, string 送信先事業所番号, string 添付ファイル, string メッセージ)
        {
            BeginLog();

            // Resetting first deletes the previous archive, so a failure below leaves no stale zip
            // path or signature from an earlier run.
            Zipファイル = string.Empty;
            電子署名 = string.Empty;

            try
            {
                string 作業ディレクトリ = WorkFile.CreateDirectory();

                SendInformation informations = new SendInformation();
                informations.送信元事業所番号 = 送信元事業所番号;
                informations.送信先事業所番号 = 送信先事業所番号;
                informations.メッセージ = メッセージ;

                int 明細ID = 1;
                // Empty names are skipped, so "a.csv,,b.csv" yields item 1 a.csv and item 2 b.csv,
                // and the IDs stay consecutive. A listed file that is missing from the
                // controller's work directory aborts the run with ERR-0005-0012.
                foreach (string name in 添付ファイル.Split(",", StringSplitOptions.None).Where(name => !string.IsNullOrEmpty(name)))
                {
                    SendDetailInformation 情報 = new SendDetailInformation();
                    情報.送信明細ID = 明細ID++;
                    情報.ファイル名 = name;
                    informations.明細情報.Add(情報);
                    if (File.Exists(Path.Combine(AP_SEND_01Controller.WorkDirectory ?? string.Empty, name)))
                    {
                        File.Copy(Path.Combine(AP_SEND_01Controller.WorkDirectory ?? string.Empty, name), Path.Combine(作業ディレクトリ, name));

                    }
                    else
                    {
                        throw new BatchError("ERR-0005-0012");
                    }
                }

                using (FileStream stream = new FileStream(Path.Combine(作業ディレクトリ, "send_detail_information.json"), FileMode.Create, FileAccess.Write))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SendInformation));
                    serializer.WriteObject(stream, informations);
                }

                Zipファイル = AP_FC003.Zip圧縮(作業ディレクトリ);
                // After Unmanage, this class deletes the zip only through the Zipファイル setter, on
                // the next assignment or at process exit.
                WorkFile.Unmanage(Zipファイル);
            }
            catch (BatchError)
            {
                throw;
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0006-0008");
            }

            try
            {
                // Only the first certificate returned for the sender office is used to sign. If
                // none is found, a BatchError carrying a message rather than a code is thrown, and
                // it passes the catch below unchanged.
                var certificates = CryptoUtil.FindCertificates(送信元事業所番号);
                if (certificates.Count == 0)
                {
                    throw new BatchError { ErrorMessage = "署名に使用する証明書が見つかりませんでした。" };
                }

                var certificate = certificates[0];
                if (log.IsDebugEnabled)
                {
                    log.Debug($"電子署名生成証明書={{issuer={certificate.Issuer} serialNumber={certificate.GetSerialNumberString()} subject={certificate.Subject}}}");
                }

                using (FileStream target = new FileStream(Zipファイル, FileMode.Open, FileAccess.Read))
                {
                    電子署名 = CryptoUtil.Sign(certificate, target);
                }
            }
            catch (BatchError)
            {
                throw;
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0006-0004");
            }

            EndLog();
        }


        [DataContract]
        private class SendInformation
        {
            [DataMember(Name = "send_from_office_number")]
            public string? 送信元事業所番号 { get; set; }
            [DataMember(Name = "send_to_office_number")]
            public string? 送信先事業所番号 { get; set; }
            [DataMember(Name = "messages")]
            public string? メッセージ { get; set; }
            [DataMember(Name = "item_data")]
            public List<SendDetailInformation> 明細情報 { get; set; } = new List<SendDetailInformation>();
        }

        [DataContract]
        private class SendDetailInformation
        {
            [DataMember(Name = "send_item_id")]
            public int 送信明細ID { get; set; }
            [DataMember(Name = "file_name")]
            public string? ファイル名 { get; set; }
        }

        /// <summary>
        /// A non-empty 下書きID means update. Otherwise a new draft row is inserted, and its generated
        /// ID is used for the attachment rows. On update, the existing attachment rows are deleted
        /// before the list is reinserted, so the stored list matches 添付ファイル名. The received
        /// timestamp must match yyyy/MM/dd HH:mm:ss.fff exactly and is stored as the send date. A
        /// mismatch, like any mapper failure, skips Commit and surfaces as ERR-0006-0004.
        /// </summary>
        public void ケアプランデータ連携_下書きデータ編集_添付ファイル削除(string 下書きID, string 受信ID, string 受信日時, string 送信先事業所番号, string 送信先事業所名称, List<string> 添付ファイル名, string メッセージ, string 送信先サービスコード, string 送信先サービス名称)
        {
            BeginLog();

            BeginTransaction();

            try
            {
                bool 更新あり = !string.IsNullOrEmpty(下書きID);

                DateTime 送信日時 = DateTime.ParseExact(受信日時, "yyyy/MM/dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);

                if (更新あり)
                {
                    mapper.下書きデータ編集_更新(下書きID, 受信ID, 送信先事業所番号, 送信先事業所名称, 送信日時, メッセージ, 送信先サービスコード, 送信先サービス名称);
                }
                else
                {
                    下書きID = mapper.下書きデータ編集_登録(受信ID, 送信先事業所番号, 送信先事業所名称, 送信日時, メッセージ, 送信先サービスコード, 送信先サービス名称);
                }

                if (!更新あり)
                {
                    mapper.添付ファイル削除_登録(下書きID, 受信ID, 添付ファイル名);
                }
                else
                {
                    mapper.添付ファイル削除(下書きID);
                    mapper.添付ファイル削除_登録(下書きID, 受信ID, 添付ファイル名);
                }

                Commit();
            }
            catch (Exception e)
            {
                log.Error(e);
                throw new BatchError("ERR-0006-0004");
            }
            finally
            {
                EndTransaction();
            }

            EndLog();
        }

        private B0008Mapper mapper = new B0008Mapper();

    }
}
