/*
 * Logs in an individual user by loading the stored record through B0025Mapper, converting the
 * entered password with AP_FC002.パスワードハッシュ化 and comparing it with the stored value. An unknown ID
 * and a wrong password both throw ERR-0001-0001. On success the loaded record stays in 個人ユーザ情報 for
 * later callers.
 */
using System;
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0025
{
    public class B0025Batch : BaseBatch
    {
        /// <summary>
        /// 個人ユーザ情報
        /// </summary>
        public IndividualUserInfo 個人ユーザ情報 { get; private set; }

        private B0025Mapper mapper = new B0025Mapper();

        /// <summary>
        /// 個人ユーザのログインを行う
        /// </summary>
        /// <returns></returns>
        public int 個人ユーザログイン(string 個人ユーザID, string パスワード)
        {
            BeginLog();

            // Clearing first means that if the mapper throws, the property is null rather than
            // still holding a previous user's record.
            個人ユーザ情報 = null;
            //ユーザ登録情報取得
            個人ユーザ情報 = mapper.個人ユーザ情報取得(個人ユーザID);
            if (個人ユーザ情報 == null)
            {
                throw new CarePlanAppCommon.batch.BatchError("ERR-0001-0001");
            }

            //入力されたパスワードをハッシュ化
            string inputPasswordEncrypt = AP_FC002.パスワードハッシュ化(パスワード);

            // The comparison ignores case, so values that differ only in letter case still match.
            if (!個人ユーザ情報.INDIVIDUAL_USER_PASSWORD.Equals(inputPasswordEncrypt, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new CarePlanAppCommon.batch.BatchError("ERR-0001-0001");
            }

            EndLog();
            return 0;
        }
    }
}
