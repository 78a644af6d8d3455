/*
 * Deletes a staged attachment from AP_SEND_01Controller.WorkDirectory, using only the file-name
 * part of the argument, and reports any failure as ERR-0004-0005.
 */
using CarePlanApp.common;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using CarePlanAppCommon;
using System.IO;

namespace CarePlanApp.batch.B0034
{
    public class B0034Batch : BaseBatch
    {
        public int 添付ファイル削除(string 添付ファイル名)
        {
            BeginLog();

            try
            {
                // File.Delete does not treat a missing file as an error; path and access problems
                // do reach the catch.
                File.Delete(
                    Path.Combine(
                        AP_SEND_01Controller.WorkDirectory ?? string.Empty, Path.GetFileName(添付ファイル名)));
            }
            catch(System.Exception)
            {
                throw new CarePlanAppCommon.batch.BatchError("ERR-0004-0005");
            }

            EndLog();
            return 0;
        }
    }
}
