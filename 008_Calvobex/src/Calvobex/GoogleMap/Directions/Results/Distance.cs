namespace Calvobex.GoogleMap.Directions.Results
{
	/// <summary>
	/// 区分の距離の表現
 	/// </summary>
 	public class Distance
 	{
         /// <summary>
         /// 距離（人間が読める表示,フォーマット済み文字列）
         /// </summary>
 		public string Text { get; set; }

         /// <summary>
         /// 距離（メートル）.
         /// </summary>
 		public double? Value { get; set; }

         /// <summary>
         /// 既定値で初期化します.
         /// </summary>
 		public Distance()
 		{
 			Text = null;
 			Value = null;
 		}
 	}
 }
