using System;

namespace CarePlanApp.model;

public record OperationStatusJson
{
    /// <summary>
    /// 運用ID
    /// </summary>
    public int operation_id { get; set; }

    /// <summary>
    /// メンテナンスフラグ
    /// </summary>
    public bool maintenance_flag { get; set; }

    /// <summary>
    /// 運用情報タイトル
    /// </summary>
    public string operation_title { get; set; }

    /// <summary>
    /// 運用情報メッセージ
    /// </summary>
    public string operation_message { get; set; }

    /// <summary>
    /// 日付
    /// </summary>
    public string operation_add_date { get; set; }

    /// <summary>
    /// Parsed on every read with the current culture; an empty string, as left by the constructor,
    /// throws FormatException.
    /// </summary>
    public DateTime operation_ADD_DATE_TIME => DateTime.Parse(operation_add_date);

    /// <summary>
    /// 運用状況データクラスの生成。
    /// </summary>
    public OperationStatusJson()
    {
        // Strings start empty rather than null, so reads see null only if a setter assigns it.
        operation_title = string.Empty;
        operation_message = string.Empty;
        operation_add_date = string.Empty;
    }
}
