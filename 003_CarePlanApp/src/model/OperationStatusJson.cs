using System;

namespace CarePlanApp.model;

public record OperationStatusJson
{
    private int _operation_id;

    /// <summary>
    /// 運用ID
    /// </summary>
    public int operation_id
    {
        get => _operation_id;
        set => _operation_id = value;
    }

    private bool _maintenance_flag;

    /// <summary>
    /// メンテナンスフラグ
    /// </summary>
    public bool maintenance_flag
    {
        get => _maintenance_flag;
        set => _maintenance_flag = value;
    }

    private string _operation_title;

    /// <summary>
    /// 運用情報タイトル
    /// </summary>
    public string operation_title
    {
        get => _operation_title;
        set => _operation_title = value;
    }

    private string _operation_message;

    /// <summary>
    /// 運用情報メッセージ
    /// </summary>
    public string operation_message
    {
        get => _operation_message;
        set => _operation_message = value;
    }

    private string _operation_add_date;

    /// <summary>
    /// 日付
    /// </summary>
    public string operation_add_date
    {
        get => _operation_add_date;
        set => _operation_add_date = value;
    }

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
        _operation_title = string.Empty;
        _operation_message = string.Empty;
        _operation_add_date = string.Empty;
    }
}
