namespace CarePlanApp.util {

	/// <summary>
	///  設定情報
	/// </summary>
	public static class SettingInformation {
		/// <summary>
		/// 警告表示判定用日数
		/// </summary>
		public const int 警告表示判定用日数 = 1;
	}
}
