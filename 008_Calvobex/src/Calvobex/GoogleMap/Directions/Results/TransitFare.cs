namespace Calvobex.GoogleMap.Directions.Results
{
	/// <summary>
	/// トランジット時の運賃の表現
	/// </summary>
	public class TransitFare
	{
        /// <summary>
        /// 運賃の通貨単位
        /// </summary>
		public string Currency { get; set; }

        /// <summary>
        /// 運賃額
        /// </summary>
		public double? Value { get; set; }
	}
}
