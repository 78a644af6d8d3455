/*
 * Loads a draft and its items. When an output directory is given, B0029Mapper also writes each
 * item's stored file there. This method then reads each written file back to set the item's CSV
 * version and size. A missing draft throws ERR-0006-0002. The mapper's file output must finish
 * before the loop, because the loop reads the same paths.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace CarePlanApp.batch.B0029
{
    public class B0029Batch : BaseBatch
    {
        private B0029Mapper mapper = new B0029Mapper();

        /// <summary>
        /// 下書きデータ取得
        /// </summary>
        /// <param name="下書きID"></param>
        /// <param name="添付ファイル出力ディレクトリ">添付ファイルを出力する際はディレクトリを指定</param>
        /// <returns></returns>
        /// <exception cref="CarePlanAppCommon.batch.BatchError"></exception>
        public SendDataInfo 下書きデータ取得(string 下書きID, string? 添付ファイル出力ディレクトリ)
        {
            BeginLog();

            var data = mapper.データ取得(下書きID);
            // Checking the header first makes an unknown draft ID fail before any item query or
            // file output.
            if (data == null)
            {
                throw new CarePlanAppCommon.batch.BatchError("ERR-0006-0002");
            }

            //明細データ取得
            data.SendDataItemInfoList = mapper.明細データ取得(下書きID, 添付ファイル出力ディレクトリ);

            // Without a directory no files were written, so CSV version and size are left as the
            // mapper set them.
            if (!string.IsNullOrEmpty(添付ファイル出力ディレクトリ))
            {
                //CSVバージョン取得
                //ファイルサイズ取得
                foreach (var item in data.SendDataItemInfoList)
                {
                    string csvバージョン = string.Empty;

                    // A null file name combines to the directory path itself, which File.Exists
                    // reports as false, so that item's size becomes 0.
                    var filePath = Path.Combine(添付ファイル出力ディレクトリ, (item.FILE_NAME ?? string.Empty));
                    try
                    {
                        // Only BatchError is caught here; any other exception from the version
                        // read propagates.
                        csvバージョン = AP_FC007.CSVバージョン取得(filePath) ?? string.Empty;
                    }
                    catch (CarePlanAppCommon.batch.BatchError)
                    {
                        //取得に失敗した場合はバージョンなし
                    }

                    item.CSVバージョン = csvバージョン;
                    // An item with no stored file content has no file written by the mapper, and
                    // its size is 0.
                    item.ファイルサイズ = File.Exists(filePath) ? (new FileInfo(filePath)).Length : 0;
                }
            }

            EndLog();
            return data;
        }
    }
}
