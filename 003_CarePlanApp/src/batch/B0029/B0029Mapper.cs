/*
 * Reads a draft header from SEND_DATA by DRAFT_ID and, in a separate method, the draft's
 * SEND_DATA_ITEM rows in item-ID order. The item query selects the FILES column only when an
 * output directory is given. In that case each row's stored content is streamed to a file in that
 * directory, named from the row's FILE_NAME, while the reader is still on that row. B0029Batch
 * calls the header method first and the item method only for an existing draft.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon;
using System;
using System.Collections.Generic;
using System.IO;

namespace CarePlanApp.batch.B0029
{
    public class B0029Mapper : BaseMapper
    {
        /// <summary>
        /// 下書きデータ取得
        /// </summary>
        /// <param name="下書きID"></param>
        /// <returns></returns>
        public SendDataInfo? データ取得(string 下書きID)
        {
            using (var cmd = GetConnection().CreateCommand())
            {
                //下書きデータ取得
                cmd.CommandText = "SELECT * FROM SEND_DATA WHERE DRAFT_ID = @下書きID";
                DAOUtil.AddParameterWithValue(cmd, "@下書きID", 下書きID);

                SendDataInfo? data = null;
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first matching row is mapped; no match returns null.
                    if (reader.Read())
                    {
                        data = new SendDataInfo(reader);
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// 明細データ取得
        /// </summary>
        /// <param name="下書きID"></param>
        /// <param name="添付ファイル出力ディレクトリ">添付ファイルを出力する際はディレクトリを指定</param>
        /// <returns></returns>
        public List<SendDataItemInfo> 明細データ取得(string 下書きID, string? 添付ファイル出力ディレクトリ)
        {
            // A null or empty directory turns off both the FILES column and the file writing, so
            // stored content is neither fetched nor written.
            bool is添付ファイル出力 = !string.IsNullOrEmpty(添付ファイル出力ディレクトリ);

            using (var cmd = GetConnection().CreateCommand())
            {
                //下書きデータ明細取得
                cmd.CommandText = "SELECT SEND_ITEM_ID,DRAFT_ID,RECEIVE_ID,FILE_NAME " + (is添付ファイル出力 ? ",FILES " : string.Empty) + "FROM SEND_DATA_ITEM WHERE DRAFT_ID = @下書きID ORDER BY SEND_ITEM_ID";
                DAOUtil.AddParameterWithValue(cmd, "@下書きID", 下書きID);

                var list = new List<SendDataItemInfo>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new SendDataItemInfo(reader));

                        //添付ファイル出力
                        if (is添付ファイル出力)
                        {
                            // A null stream, checked below, means no file is written for that row.
                            using (Stream stream = DbDataReaderEx.GetStreamNullable(reader, "FILES"))
                            {
                                if (stream != null)
                                {
                                    // FileMode.Create overwrites an existing file, so two items
                                    // with the same FILE_NAME leave only the later row's content
                                    // on disk.
                                    using (var fileStream = new FileStream(Path.Combine(添付ファイル出力ディレクトリ!, (string)reader["FILE_NAME"]), FileMode.Create, FileAccess.Write))
                                    {
                                        stream.CopyTo(fileStream);
                                    }
                                }
                            }
                        }
                    }
                }

                return list;
            }
        }
    }
}
