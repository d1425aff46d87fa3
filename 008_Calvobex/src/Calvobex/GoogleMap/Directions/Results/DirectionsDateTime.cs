namespace Calvobex.GoogleMap.Directions.Results
{
	/// <summary>
	/// 出発日時、到着日時の表現
	/// </summary>
	public class DirectionsDateTime
	{
        /// <summary>
        /// フォーマット済み時刻.
        /// </summary>
		public string Text { get; set; }

        /// <summary>
        /// タイムゾーンのidenfifier.
        /// </summary>
		public string TimeZone { get; set; }

		/// <summary>
        /// Javascript Dateオブジェクトの値.
        /// </summary>
		public System.DateTime Value { get; set; }

        /// <summary>
        /// 既定値で初期化します.
        /// </summary>
		public DirectionsDateTime()
		{
			Text = null;
			TimeZone = null;
			Value = DateHelpers.GetBaseDate();
		}
	}
}
