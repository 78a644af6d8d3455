/*
 * Defines the request body for sending draft data: a destination office number, two lists of
 * AttachFile entries (one for linkage CSV files, one for attachments), a personal message and a
 * device name, each bound to a snake_case key through DataMember. The constructor gives every
 * string an empty value and every list an empty list, so a freshly built request has no null
 * members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CarePlanAppAPI.model
{
    /// <summary>
    /// 下書きデータ送信のリクエストデータ
    /// </summary>
    [DataContract]
    public record DraftDataInfo
    {
        /// <summary>
        /// Each entry in both csv_files and attach_files uses this type: a file name paired with
        /// its contents held as a string.
        /// </summary>
        [DataContract]
        public class AttachFile
        {
            [DataMember(Name ="file_name")]
            public string file_name { get; set; } = string.Empty;
            [DataMember(Name ="contents")]
            public string contents { get; set; } = string.Empty;
        }
        /// <summary>
        /// 送付先事業所番号
        /// </summary>
        [DataMember(Name ="send_to_office_number")]
        public string send_to_office_number { get; set; }
        /// <summary>
        /// 連携対象ファイル一覧
        /// </summary>
        [DataMember(Name = "csv_files")]
        public List<AttachFile> csv_files { get; set; }
        /// <summary>
        /// 添付ファイル一覧
        /// </summary>
        [DataMember(Name = "attach_files")]
        public List<AttachFile> attach_files { get; set; }
        /// <summary>
        /// 個人宛メッセージ
        /// </summary>
        [DataMember(Name = "messages")]
        public string messages { get; set; }
        /// <summary>
        /// デバイス名（スマートフォンの機種名称）
        /// </summary>
        [DataMember(Name = "device_name")]
        public string device_name { get; set; }
        /// <summary>
        /// DraftDataInfo クラスのコンストラクタ
        /// </summary>
        public DraftDataInfo()
        {
            // These defaults let callers append to the lists or read the strings without checking
            // for null first.
            send_to_office_number = string.Empty;
            csv_files = new List<AttachFile>();
            attach_files = new List<AttachFile>();
            messages = string.Empty;
            device_name = string.Empty;
        }
    }
}
