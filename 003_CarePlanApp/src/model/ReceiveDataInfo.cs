using System;
using System.Collections.Generic;
using System.Data.Common;
using CarePlanApp.util;

namespace CarePlanApp.model;

/// <summary>
/// 指示受信
/// </summary>
public record ReceiveDataInfo
{
    /// <summary>
    /// データ送信ID
    /// </summary>
    public string RECEIVE_ID { get; set; }

    /// <summary>
    /// 送信事業所ID
    /// </summary>
    public string SEND_FROM_OFFICE_ID { get; set; }

    /// <summary>
    /// 受信日時
    /// </summary>
    public DateTime RECEIVE_DATE { get; set; }

    /// <summary>
    /// 受信再通知フラグ
    /// <list type="bullet">
    /// <item>0:再通知要求なし</item>
    /// <item>1:再通知要求あり</item>
    /// <item>9:通知済み</item>
    /// </list>
    /// </summary>
    public int RESEND_RECEIVE_NOTIFICATION_FLAG { get; set; }

    /// <summary>
    /// 既読処理を行ったかどうか
    /// <list type="bullet">
    /// <item>0:未読</item>
    /// <item>1:既読</item>
    /// </list>
    /// </summary>
    public int OPEN_FLAG { get; set; }

    /// <summary>
    /// 既読再通知フラグ
    /// <list type="bullet">
    /// <item>0:再通知要求なし</item>
    /// <item>1:再通知要求あり</item>
    /// <item>9:通知済み</item>
    /// </list>
    /// </summary>
    public int OPEN_RE_NOTIFICATION_FLAG { get; set; }

    /// <summary>
    /// 連絡事項欄
    /// </summary>
    public string MESSAGES { get; set; }

    /// <summary>
    /// 様式バージョン
    /// </summary>
    public string CSV_VERSION { get; set; }

    /// <summary>
    /// 送信事業所名
    /// </summary>
    public string SEND_FROM_OFFICE_NAME { get; set; }

    /// <summary>
    /// サービスコード
    /// </summary>
    public string SEND_TO_SERVICE_CODE { get; set; }

    /// <summary>
    /// サービス名称
    /// </summary>
    public string SEND_TO_SERVICE_NAME { get; set; }

    /// <summary>
    /// Starts empty and the reader constructor never fills it, so file lookups return empty until a
    /// list is assigned.
    /// </summary>
    /// <summary>
    /// 受信データ情報リスト
    /// </summary>
    public List<ReceiveItemDataInfo> ReceiveItemDataInfoList { get; set; } = new();

    /// <summary>
    /// 指定されたインデックスのファイル名を返す。
    /// </summary>
    /// <param name="idx">ファイルインデックス</param>
    /// <returns>ファイル名、存在しない場合は空文字列</returns>
    public string GetFileName(int idx)
    {
        // idx must be non-negative; an index at or past Count returns empty, while a negative one
        // reaches the indexer, which throws.
        if (idx < ReceiveItemDataInfoList.Count)
        {
            return ReceiveItemDataInfoList[idx].FILE_NAME;
        }
        return string.Empty;
    }

    /// <summary>
    /// 指定されたインデックスのファイルタイプを返す。
    /// </summary>
    /// <param name="idx">ファイルインデックス</param>
    /// <returns>ファイルタイプ</returns>
    public string GetFileType(int idx)
    {
        string fileName = GetFileName(idx);
        if (string.IsNullOrEmpty(fileName))
        {
            return string.Empty;
        }
        else
        {
            // The extension check ignores case, so "a.CSV" counts as CSV; any other name,
            // including one without an extension, is classed "PDF等".
            if (!fileName.EndsWith(".csv", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PDF等";
            }
            else
            {
                // The prefix check is case-sensitive: "DLT_1.csv" gives "削除", while "dlt_1.csv"
                // and "1.csv" give "登録".
                if (fileName.StartsWith("DLT"))
                {
                    return "削除";
                }
                else
                {
                    return "登録";
                }
            }
        }
    }

    /// <summary>
    /// 指示受信データのデータリーダからの生成。
    /// </summary>
    /// <param name="reader">指示受信データのデータリーダ</param>
    public ReceiveDataInfo(DbDataReader reader)
    {
        // These columns are required; a NULL value makes the direct cast throw
        // InvalidCastException.
        RECEIVE_ID = (string)reader["RECEIVE_ID"];
        SEND_FROM_OFFICE_ID = (string)reader["SEND_FROM_OFFICE_ID"];
        RECEIVE_DATE = (DateTime)reader["RECEIVE_DATE"];
        // SQLite returns integer columns boxed as long, so unbox to long before narrowing;
        // unboxing straight to int throws. Flag values 0, 1 and 9 fit in int.
        RESEND_RECEIVE_NOTIFICATION_FLAG = (int)(long)reader["RESEND_RECEIVE_NOTIFICATION_FLAG"];
        OPEN_FLAG = (int)(long)reader["OPEN_FLAG"];
        OPEN_RE_NOTIFICATION_FLAG = (int)(long)reader["OPEN_RE_NOTIFICATION_FLAG"];
        MESSAGES = (string)reader["MESSAGES"];
        CSV_VERSION = (string)reader["CSV_VERSION"];

        // Optional columns: a null result is replaced by empty, so these properties are never null
        // after construction.
        SEND_FROM_OFFICE_NAME = reader.GetStringNullable("SEND_FROM_OFFICE_NAME") ?? string.Empty;
        SEND_TO_SERVICE_CODE = reader.GetStringNullable("SEND_TO_SERVICE_CODE") ?? string.Empty;
        SEND_TO_SERVICE_NAME = reader.GetStringNullable("SEND_TO_SERVICE_NAME") ?? string.Empty;
    }
}
