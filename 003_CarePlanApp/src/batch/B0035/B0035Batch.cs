/*
 * Saves a draft. An empty draft ID inserts a new draft; otherwise the existing draft is updated
 * and its items are replaced. The destination service code comes from AP_FC007's analysis of the
 * attachment names. A false or empty result from the mapper becomes ERR-0009-0001. The ID used or
 * issued is copied into the 下書きID property before that check, so it is set even when the save
 * fails.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanAppCommon;
using System.Collections.Generic;
using System.IO;

namespace CarePlanApp.batch.B0035
{
    public class B0035Batch : BaseBatch
    {
        /// <summary>
        /// 発行された下書きID
        /// </summary>
        public string 下書きID { get; private set; } = string.Empty;

        private B0035Mapper mapper = new B0035Mapper();

        public int 下書き保存(
            string 下書きID, 
            string 送信先事業所番号, 
            List<Stream> 添付ファイル, 
            List<string> 添付ファイル名, 
            string メッセージ)
        {
            BeginLog();

            bool ret;
            // fileParam may be null, in which case a null service code is passed on and the mapper
            // stores it as DBNull.
            var fileParam = AP_FC007.ファイル名情報取得(添付ファイル名.ToArray());

            //データベース登録/更新
            if (!string.IsNullOrEmpty(下書きID))
            {
                ret = mapper.DB更新(
                    下書きID, 
                    送信先事業所番号, 
                    fileParam?.送信先サービスコード, 
                    添付ファイル, 
                    添付ファイル名, 
                    メッセージ);
            }
            else
            {
                下書きID = mapper.DB登録(
                    送信先事業所番号, 
                    fileParam?.送信先サービスコード, 
                    添付ファイル, 
                    添付ファイル名, 
                    メッセージ) ?? string.Empty;
                // A failed insert returns null, which became an empty ID here, so ret is false.
                ret = !string.IsNullOrEmpty(下書きID);
            }
            
            this.下書きID = 下書きID;

            if (!ret)
            {
                throw new CarePlanAppCommon.batch.BatchError("ERR-0009-0001");
            }

            EndLog();
            return 0;
        }
    }
}
