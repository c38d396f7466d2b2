using Produire;
using Texts;

namespace Produire
{
	/// <summary>
	/// デバック時のメッセージ表示用クラス
	/// </summary>
	public class CGINotifier : IMessageNotifier, IIreHostService
	{
		CGI応答 response;
		
		
		/// <summary>
		/// Attach must be called before any message is shown, or ShowMessage dereferences a null
		/// response.
		/// </summary>
		public CGINotifier ()
		{
		}
		//デバック用出力ストリーム
		internal void Attach (CGI応答 response)
		{
			this.response = response;
		}
		/// <summary>
		/// エラーを表示
		/// </summary>
		/// <param name="メッセージ">メッセージ本文</param>
		public bool ShowError (string メッセージ)
		{
			// The title is passed along but never shown. Every kind of message becomes an HTML
			// error block.
			ShowMessage (メッセージ, StringTable.ErrorTitle());
			return false;
		}
		/// <summary>
		/// メッセージを表示
		/// </summary>
		/// <param name="メッセージ">メッセージ本文</param>
		public void ShowMessage (string メッセージ, string タイトル)
		{
			this.response.SendError(メッセージ);
		}
		/// <summary>
		/// 警告を表示
		/// </summary>
		/// <param name="メッセージ">メッセージ本文</param>
		public void ShowWarning (string メッセージ, string タイトル)
		{
			ShowMessage (メッセージ, タイトル);
		}
	}
}
