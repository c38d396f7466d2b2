// Stand-in for the outside script engine's web page classes, session store and cookie type.
// Not the real library: only the members that src/ calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Produire.Network;

namespace Produire.Network
{
	public class HTTPクッキー
	{
		public HTTPクッキー(Cookie cookie) { Cookie = cookie; }
		public Cookie Cookie { get; private set; }

		/// <summary>The Set-Cookie value; a discarded cookie gets an expiry date in the past.</summary>
		public static string GetHeaderString(Cookie cookie, Encoding encoding)
		{
			string header = HttpUtility.UrlEncode(cookie.Name, encoding) + "=" + HttpUtility.UrlEncode(cookie.Value, encoding);
			return cookie.Discard ? header + "; expires=Thu, 01 Jan 1970 00:00:00 GMT" : header;
		}
	}
}

namespace Produire.WebServer
{
	/// <summary>Cookies by name, in the order they were set; a missing name gives null.</summary>
	public class CookieTable : Dictionary<string, Cookie>
	{
		public new Cookie this[string name]
		{
			get { Cookie cookie; TryGetValue(name, out cookie); return cookie; }
			set { base[name] = value; }
		}
	}

	public abstract class ページ要求
	{
		protected string postBody;
		protected NameValueCollection postValues;
		protected CookieTable cookies = new CookieTable();
		public CookieTable Cookies { get { return cookies; } }

		public abstract string クエリ引数を得る(string 名前);
		public abstract string フィールド値を得る(string 名前);
		public abstract HTTPクッキー クッキーを取得(string クッキー名);
		public abstract string ヘッダを取得(string ヘッダ名);
		public abstract string 参照元 { get; }
		public abstract string ユーザエージェント { get; }
		public abstract string IPアドレス { get; }
		public abstract string ホスト名 { get; }
		public abstract string 要求アドレス { get; }
		public abstract string クエリ { get; }
		public abstract string HTTPメソッド { get; }
		public abstract Encoding 文字コード { get; }
		public abstract string[] ヘッダ一覧 { get; }
		public abstract string クッキー文字列 { get; }
		public abstract string[] クッキー一覧 { get; }
		public abstract string[] 引数一覧 { get; }
	}

	public abstract class ページ応答
	{
		protected CookieTable cookies = new CookieTable();
		protected internal PSession session;

		protected abstract void Send(byte[] data);
		protected abstract void Send(string 内容);
		public void 送る(string 内容) { Send(内容); }
		public void 送る(byte[] data) { Send(data); }
		public void SetCookie(Cookie cookie) { cookies[cookie.Name] = cookie; }

		public abstract void リダイレクトする(string アドレス);
		public abstract void クッキーへ設定(HTTPクッキー cookie);
		public abstract HTTPクッキー クッキーへ設定(string クッキー名, string 値);
		public abstract void クッキーを削除(string クッキー名);
		public abstract void ヘッダへ設定(string ヘッダ名, string 値);
		public abstract string ContentType { get; set; }
		public abstract long ContentLength { get; set; }
		public abstract Encoding 文字コード { get; set; }
	}

	/// <summary>
	/// Sessions kept in one plain text file at Path: a line with the id for each session, then a
	/// line for each item with the id, the key and the value, tab-separated and URL-escaped.
	/// </summary>
	public class PSession
	{
		public static string Path;
		const string CookieName = "PSESSIONID";
		static readonly Dictionary<string, PSession> sessions = new Dictionary<string, PSession>();
		readonly string id;
		public readonly Dictionary<string, object> Data = new Dictionary<string, object>();

		PSession(string id)
		{
			this.id = id;
			sessions[id] = this;
		}

		public static bool LoadAllSession()
		{
			if (!File.Exists(Path))
				return false;
			foreach (string line in File.ReadAllLines(Path)) {
				string[] fields = line.Split('\t');
				PSession session;
				if (!sessions.TryGetValue(fields[0], out session))
					session = new PSession(fields[0]);
				if (fields.Length == 3)
					session.Data[Uri.UnescapeDataString(fields[1])] = Uri.UnescapeDataString(fields[2]);
			}
			return true;
		}

		public static void SaveAllSession()
		{
			List<string> lines = new List<string>();
			foreach (PSession session in sessions.Values) {
				lines.Add(session.id);
				foreach (KeyValuePair<string, object> item in session.Data)
					lines.Add(session.id + "\t" + Uri.EscapeDataString(item.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(item.Value)));
			}
			File.WriteAllLines(Path, lines);
		}

		/// <summary>Hands the response the request's session, or a new one with its id cookie.</summary>
		public static void SetSession(ページ要求 request, ページ応答 response)
		{
			Cookie cookie = request.Cookies[CookieName];
			PSession session;
			if (cookie == null || !sessions.TryGetValue(cookie.Value, out session)) {
				session = new PSession(Guid.NewGuid().ToString("N"));
				response.SetCookie(new Cookie(CookieName, session.id));
			}
			response.session = session;
		}
	}
}
