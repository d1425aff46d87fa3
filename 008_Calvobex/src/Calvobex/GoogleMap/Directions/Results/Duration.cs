namespace Calvobex.GoogleMap.Directions.Results
{
    /// <summary>
    /// 所要時間の表現.
    /// </summary>
	public class Duration
	{
        /// <summary>
        /// 時刻（人間が読める表示,フォーマット済み文字列）
        /// </summary>
		public string Text { get; set; }

        /// <summary>
        /// 時刻（秒）.
        /// </summary>
		public double? Value { get; set; }
	}
}
