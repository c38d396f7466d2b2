/*
 * Routes a script's printed output into the CGI response. Both write methods pass the text to the
 * response's 送る method, and the line form adds the platform newline first. Each reports success by
 * returning true, and Clear does nothing.
 */
using System;
using Produire;
using Produire.TypeModel;

namespace Produire
{

	/// <summary>
	/// プロダイレーションスクリプトの実行状態を出力するクラス
	/// </summary>
	public class CGILogger : IMessagePrinter, IIreHostService
	{
		CGI応答 response;
		
		public CGILogger(CGI応答 pResponse)
		{
			this.response = pResponse;
		}
		/// <summary>表示窓を綺麗にする</summary>
		public void Clear()
		{
			
		}
		/// <summary>文字列を出力窓に書き込む</summary>
		/// <param name="メッセージ">出力する文字列</param>
		public bool Write (string メッセージ)
		{
			this.response.送る(メッセージ);
			return true;
		}
		/// <summary>文字列を出力窓に改行付きで書き込む</summary>
		/// <param name="メッセージ">出力する文字列</param>
		public bool WriteLine (string メッセージ)
		{
			this.response.送る(メッセージ + Environment.NewLine);
			return true;
		}
	}
}
