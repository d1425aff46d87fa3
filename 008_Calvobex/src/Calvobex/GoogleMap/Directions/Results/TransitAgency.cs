namespace Calvobex.GoogleMap.Directions.Results
{
	/// <summary>
	/// トランジット事業者の情報
	/// </summary>
	public class TransitAgency
	{
        /// <summary>
        /// 事業者名.
        /// </summary>
		public string Name { get; set; }

        /// <summary>
        /// 事業者Webサイト
        /// </summary>
		public string Url { get; set; }

        /// <summary>
        /// 事業者の電話番号.
        /// </summary>
		public string Phone { get; set; }
	}
}
