/*
 * Describes a linkage receive request: whether to fetch unfetched data or fetch again, the sending
 * office numbers, the receiving service type codes and a target year-month, each bound to a
 * snake_case key through DataMember.
 */
using System.Runtime.Serialization;

namespace CarePlanAppAPI.model
{
    /// <summary>
    /// 連携受信データ情報のリクエストデータ
    /// </summary>
    [DataContract]
    public record LinkageReceiveDataInfo
    {
        /// <summary>
        /// 受信データ対象判別情報
        /// 1:未取得データ
        /// 2:再取得データ
        /// </summary>
        [DataMember(Name = "receive_target_judgement_category")]
        public string receive_target_judgement_category { get; set; }
        /// <summary>
        /// 送付元を表す機関番号
        /// </summary>
        [DataMember(Name = "send_from_office_number")]
        public string[] send_from_office_number { get; set; }
        /// <summary>
        /// 受取元を表すサービス種類コード
        /// </summary>
        [DataMember(Name = "send_to_service_code")]
        public string[] send_to_service_code { get; set; }
        /// <summary>
        /// 利用者対象年月
        /// </summary>
        [DataMember(Name = "target_year_month")]
        public string target_year_month { get; set; }
        /// <summary>
        /// LinkageReceiveDataInfo クラスのコンストラクタ
        /// </summary>
        public LinkageReceiveDataInfo()
        {
            // Only the two scalar strings get defaults here; the send_from_office_number and
            // send_to_service_code arrays stay null until they are assigned.
            receive_target_judgement_category = string.Empty;
            target_year_month = string.Empty;
        }
    }
}
