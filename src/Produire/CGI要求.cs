/*
 * Builds the CGI request from the state of the process. The body comes from CgiHost.RequestBody,
 * the cookies come from the cookie variable, and the query string and client details come from
 * environment variables that are read again on each access. The constructor fills the cookie and
 * header collections once. Query and form lookups parse their source when called, match names
 * case-insensitively by the current culture, and return null when no key matches. 引数一覧 merges the
 * names found in the body and in the query.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using Produire.Network;
using Produire.TypeModel;
using Produire.WebServer;
using Texts;

namespace Produire
{
	/// <summary>
	/// CGI用リクエストクラス
	/// </summary>
	public class CGI要求 : ページ要求
	{
		internal NameValueCollection ReqHeaderValues = new NameValueCollection();
		public CGI要求 ()
		{
			// The body is copied once, at construction, so the request must be created only after
			// the reader thread has finished.
			postBody = Launcher.CgiHost.RequestBody;
			SetCookies ();
			// The server hands the request's headers over as prefixed environment variables, '-' as '_'.
			foreach (System.Collections.DictionaryEntry variable in Environment.GetEnvironmentVariables())
			{
				string name = (string)variable.Key;
				// Only variables that start with the prefix are kept, and the prefix is cut off.
				// For example, a variable named with the prefix followed by ACCEPT_LANGUAGE is
				// stored as ACCEPT-LANGUAGE.
				if (name.StartsWith(StringTable.HeaderVariablePrefix(), StringComparison.Ordinal))
					ReqHeaderValues[name.Substring(StringTable.HeaderVariablePrefix().Length).Replace('_', '-')] = (string)variable.Value;
			}
		}
		
		[自分("から"), 補語("クエリ引数を"), 動詞(new string[] { "取得", "得る" })]
		public override string クエリ引数を得る([というAttribute]string 名前)
		{
			string query = Environment.GetEnvironmentVariable(StringTable.QueryStringVariable());
			// The first key that matches 名前 wins. If a name appears more than once, the indexer
			// returns all its values joined by commas, so a=1&a=2 gives "1,2".
			if (! string.IsNullOrEmpty(query))
			{
				//Query
				NameValueCollection nvs = HttpUtility.ParseQueryString(query);
				//取り出し
				foreach (string key in nvs.AllKeys)
				if (key.Equals(名前, StringComparison.CurrentCultureIgnoreCase))
				{
					// ParseQueryString has already decoded the value.
					return nvs[key];
				}
			}
			return null;
		}
		[自分("から"), 補語("フィールド値を"), 動詞(new string[] { "取得", "得る" })]
		public override string フィールド値を得る([というAttribute]string 名前)
		{
			// The body is parsed on first use and the result is reused by later calls. A request
			// with no body, such as a GET, has no fields.
			if (postValues == null)
				postValues = HttpUtility.ParseQueryString(postBody ?? string.Empty);
			//取り出し
			foreach (string key in postValues.AllKeys)
			if (key.Equals(名前, StringComparison.CurrentCultureIgnoreCase))
			return postValues[key];

			return null;
		}
		[自分("から"), 補語("クッキーを"), 手順("取得")]
		public override HTTPクッキー クッキーを取得([というAttribute]string クッキー名)
		{
			Cookie value;
			if (base.Cookies.TryGetValue(クッキー名, out value))
				return new HTTPクッキー(value);
			return null;
		}
		[自分("から"), 補語("ヘッダを"), 手順("取得")]
		public override string ヘッダを取得([というAttribute]string ヘッダ名)
		{
			// A NameValueCollection built with the default constructor compares keys without
			// regard to case. A lookup of Accept-Language therefore finds ACCEPT-LANGUAGE, and an
			// unknown name gives null.
			return ReqHeaderValues[ヘッダ名];
		}
		
		public override string 参照元 {
			get { return Environment.GetEnvironmentVariable(StringTable.ReferrerVariable());}
		}
		public override string ユーザエージェント {
			get { return Environment.GetEnvironmentVariable(StringTable.UserAgentVariable());}
		}
		public override string IPアドレス {
			get { return Environment.GetEnvironmentVariable(StringTable.RemoteAddrVariable());}
		}
		public override string ホスト名 {
			get { return Environment.GetEnvironmentVariable(StringTable.HostNameVariable());}
		}
		public override string 要求アドレス {
			get { return Environment.GetEnvironmentVariable(StringTable.RequestAddressVariable());}
		}
		public override string クエリ {
			get { return Environment.GetEnvironmentVariable(StringTable.QueryStringVariable());}
		}
		public override string HTTPメソッド {
			get { return Environment.GetEnvironmentVariable(StringTable.MethodVariable());}
		}
		public override Encoding 文字コード {
			get { return Encoding.Default;}
		}
		public override string[] ヘッダ一覧 {
			get{
				List<string> list = new List<string>();
				foreach (object key in ReqHeaderValues.Keys)
					list.Add (key.ToString());
				return  list.ToArray();
			}
		}
		public override string クッキー文字列 {
			get { return Environment.GetEnvironmentVariable(StringTable.CookieVariable());}
		}
		public override string[] クッキー一覧 {
			get {
				List<string> list = new List<string>();
				foreach (string key in cookies.Keys)
					list.Add (key);
				return list.ToArray();
			}
		}
		public override string[] 引数一覧 {
			get {
				NameValueCollection list;
				// The body is parsed again on every read, and postValues is not reused. Add
				// appends the query's values, so a name present in both sources appears once; a
				// body of a=1 with a query of a=2&b=3 gives the keys a and b.
				if (!string.IsNullOrEmpty(postBody)) list =HttpUtility.ParseQueryString(postBody);
				else list = new NameValueCollection();
				string query = Environment.GetEnvironmentVariable(StringTable.QueryStringVariable());
				//Query
				if (! string.IsNullOrEmpty(query)) {
					NameValueCollection nvs = HttpUtility.ParseQueryString(query);
					list.Add(nvs);
				}
				return list.AllKeys;
			}
		}
		
		void SetCookies()
		{
			string cookieString = クッキー文字列;
			if (! string.IsNullOrEmpty(cookieString)){
				// The string is split on CookieSeparator with empty pieces dropped, and each piece
				// is then split only at its first '='. So x=a=b gives the name x and the value
				// a=b, and a piece with no '=' gets an empty value. Names and values are
				// URL-decoded with the output writer's encoding, so CgiHost.Output must already be
				// set. A later cookie with the same name replaces an earlier one.
				string[] cs = cookieString.Split(new string[]{StringTable.CookieSeparator()}, StringSplitOptions.RemoveEmptyEntries);
				Encoding enc = Launcher.CgiHost.Output.Encoding;
				foreach (string c in cs) {
					string[] entry = c.Split(new char[]{'='}, 2);
					string key = HttpUtility.UrlDecode(entry[0], enc);
					string value = entry.Length > 1 ? HttpUtility.UrlDecode(entry[1], enc) : string.Empty;
					Cookies[key] = new Cookie(key, value);
				}
			}
		}
	}
}
