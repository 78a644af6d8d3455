namespace CarePlanAppAPI.types
{
    /// <summary>
    /// ファイル名一覧取得で返される受信データ1件分のファイル名一覧
    /// </summary>
    public record File_name_list
    {
        /// <summary>
        /// 送付元を表す機関番号
        /// </summary>
        public string send_from_office_number { get; set; } = string.Empty;
        /// <summary>
        /// CSVファイル名
        /// </summary>
        public List<string> csv_file_name { get; set; } = new List<string>();
        /// <summary>
        /// 添付ファイル名
        /// </summary>
        public List<string> attach_file_name { get; set; } = new List<string>();
    }
}
