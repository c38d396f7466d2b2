/*
 * Produces the CGI response. The response headers, the cookies and the content type go out once,
 * and body text then follows through CgiHost's shared writer. Each method that writes body or
 * error text first calls SendHeader while IsSentHeader is false. Header lines go through
 * Console.Write, while body text goes through the shared writer, which SendHeader flushes before
 * it marks the headers as sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Produire.Network;
using Produire.TypeModel;
using Produire.WebServer;
using Texts;

namespace Produire
{
/// <summary>応答クラス</summary>
	public class CGI応答 : ページ応答
	{
		internal NameValueCollection ResHeaderValues = new NameValueCollection();
		internal Encoding encoding;
		/// <summary>
		/// Only SendHeader sets this flag. Once it is true, redirects do nothing, and header values
		/// or cookies set afterwards are never written.
		/// </summary>
		internal bool IsSentHeader = false;
	
		protected override void Send(byte[] data)
		{
			if (!IsSentHeader) {
				SendHeader();
			}
			// The raw stream is written directly, so text still buffered in the shared writer goes
			// out first.
			Launcher.CgiHost.Output.Flush();
			Stream CGIStdout = Console.OpenStandardOutput();
			CGIStdout.Write(data, 0, data.Length);
			CGIStdout.Close();
		}
		protected override void Send(string 内容)
		{
			if (!IsSentHeader) {
				SendHeader();
			}
			Launcher.CgiHost.Write(内容);
		}
		
		[自分("として"), 動詞("リダイレクトする")]
		public override void リダイレクトする([へAttribute]string アドレス)
		{
			// This does nothing once the headers have been sent. The cookies and custom headers
			// collected so far follow the Location line.
			if (!IsSentHeader)
			{
				Console.Write(StringTable.RedirectHeader() + アドレス + StringTable.LineBreak());
				SendHeader();
			}
		}
		[自分("として"), 動詞("設定")]
		public override void クッキーへ設定([をAttribute]HTTPクッキー cookie)
		{
			base.SetCookie(cookie.Cookie);
		}

		[自分("として"), 補語("クッキーへ"), 動詞("設定")]
		public override HTTPクッキー クッキーへ設定(
				[というAttribute]string クッキー名, [をAttribute]string 値)
		{
			Cookie cookie = new Cookie(クッキー名, 値);
			base.SetCookie(cookie);
			return new HTTPクッキー(cookie);
		}
		[自分("として"), 手順名(new string[] { "クッキーを", "削除" })]
		public override void クッキーを削除([というAttribute]string クッキー名)
		{
			// The cookie stays in the collection that SendHeader writes out, and only its Discard
			// flag changes.
			Cookie cookie = cookies[クッキー名];
			if (cookie != null)
				cookie.Discard = true;
		}
		[自分("として"), 手順名(new string[] { "セッション項目へ", "設定" })]
		public void セッション項目へ設定([というAttribute]string クッキー名
				, [をAttribute]string 値)
		{
			((Dictionary<string, object>)session.Data)[クッキー名] = 値;
		}
		[自分("として"), 手順名(new string[] { "ヘッダへ", "設定" })]
		public override void ヘッダへ設定([というAttribute]string ヘッダ名, [をAttribute]string 値)
		{
			ResHeaderValues[ヘッダ名] = 値;
		}
		public override string ContentType {
			get { return Launcher.CgiHost.ContentType; }
			set { Launcher.CgiHost.ContentType = value; }
		}

		public override long ContentLength {
			// If no value has been set, the getter parses null, which throws.
			get { return long.Parse(ResHeaderValues[StringTable.ContentLengthHeader()]);}
			set { ResHeaderValues[StringTable.ContentLengthHeader()] = value.ToString();}
		}
		
		/// <summary>CGIで出力する文章の文字コードを取得する</summary>
		public override Encoding 文字コード {
			// Returns the encoding of CgiHost's writer, which follows the script file's encoding.
			// The setter ignores any value given.
			get { return Launcher.CgiHost.Output.Encoding;}
			set { //変更できない
			}
		}

		public void SendError(string message)
		{
			if (!IsSentHeader) {
				SendHeader();
			}
			Launcher.CgiHost.WriteLine(StringTable.ErrorHtmlPrefix() + WriteTextEscape(message) + StringTable.ErrorHtmlSuffix());
		}
		
		string WriteTextEscape(string message)
		{
			// The message is HTML-encoded first, and each LineBreak is then replaced by
			// LineBreakTag, so the inserted tags are not escaped.
			return HttpUtility.HtmlAttributeEncode(message).Replace(StringTable.LineBreak(), StringTable.LineBreakTag());
		}
		
		internal void SendHeader()
		{
			if (IsSentHeader)
				return;
			foreach (string name in ResHeaderValues.AllKeys)
			{
				Console.Write(name + StringTable.HeaderSeparator() + ResHeaderValues.Get(name) + StringTable.LineBreak());
			}
			Encoding enc = 文字コード;
			foreach (Cookie cookie in cookies.Values) {
				Console.Write(StringTable.SetCookieHeader() + HTTPクッキー.GetHeaderString(cookie, enc) + StringTable.LineBreak());
			}
			// Content-Type is written last, so HeaderEnd follows every other header line and every
			// cookie line.
			Console.Write(StringTable.ContentTypeHeader() + ContentType + StringTable.HeaderEnd());
			Launcher.CgiHost.Output.Flush();
			IsSentHeader = true;
		}
	}
}
