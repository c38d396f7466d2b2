/*
 * Runs the built CgiHost program as a separate dotnet process, once per test, the way a web server
 * runs a CGI script. The script goes into a temp file, request data into environment variables and
 * standard input, and the reply is read back from standard output. Run builds each process. Body,
 * BodyLines and SetCookies split the reply at the first header end into the header block and the
 * body. Header names, variable names and error markers all come from StringTable, so no test
 * spells them out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Texts;
using Xunit;

// Every test runs the program, and the program keeps its session file beside CgiHost.dll.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CgiHost.Tests
{
	public class CgiHostTests
	{
		/// <summary>
		/// The test assembly's own folder, where CgiHost.dll and the program's session file are
		/// looked for.
		/// </summary>
		static readonly string Folder = Path.GetDirectoryName(typeof(CgiHostTests).Assembly.Location);

		/// <summary>Runs CgiHost.dll on the script as a web server does and returns its standard output.
		/// A late body part follows the body a second later, as from a slow client.</summary>
		static string Run(string script, Dictionary<string, string> environment = null, string body = null, bool bareName = false, string lateBody = "", params string[] arguments)
		{
			// A fresh name for each call, so runs never share a script file; the file is deleted
			// once the process has exited.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rdr");
			File.WriteAllText(path, script);
			ProcessStartInfo info = new ProcessStartInfo("dotnet") {
				RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
				StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = new UTF8Encoding(false),
				WorkingDirectory = Path.GetTempPath(),
			};
			info.ArgumentList.Add(Path.Combine(Folder, "CgiHost.dll"));
			// With bareName only the file name is passed, which names the script only relative to
			// the working directory set above, the temp folder.
			info.ArgumentList.Add(bareName ? Path.GetFileName(path) : path);
			foreach (string argument in arguments)
				info.ArgumentList.Add(argument);
			foreach (KeyValuePair<string, string> pair in environment ?? new Dictionary<string, string>())
				info.Environment[pair.Key] = pair.Value;
			if (body != null)
				info.Environment[StringTable.ContentLengthVariable()] = Encoding.UTF8.GetByteCount(body + lateBody).ToString();
			using (Process process = Process.Start(info)) {
				process.StandardInput.Write(body ?? "");
				// Flushing before the pause makes the first part reach the program while the rest
				// is held back for a second.
				process.StandardInput.Flush();
				if (lateBody.Length > 0)
					Thread.Sleep(1000);
				process.StandardInput.Write(lateBody);
				// Standard input is closed before the output is read, so the program sees the end
				// of the body.
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				File.Delete(path);
				return output;
			}
		}

		static string Body(string output)
		{
			// Cuts at the first header end only, so the same text appearing later stays part of
			// the body.
			return output.Substring(output.IndexOf(StringTable.HeaderEnd()) + StringTable.HeaderEnd().Length);
		}

		static string[] BodyLines(string output)
		{
			// A body that ends in a line break splits into a trailing empty string, which is why
			// several expected arrays below end with "".
			return Body(output).Split(Environment.NewLine);
		}

		/// <summary>The name=value part of each Set-Cookie line in the header block.</summary>
		static List<string> SetCookies(string output)
		{
			List<string> cookies = new List<string>();
			foreach (string line in output.Substring(0, output.IndexOf(StringTable.HeaderEnd())).Split(StringTable.LineBreak()))
				if (line.StartsWith(StringTable.SetCookieHeader()))
					cookies.Add(line.Substring(StringTable.SetCookieHeader().Length));
			return cookies;
		}

		static string Request { get { return StringTable.RequestVariable(); } }
		static string Response { get { return StringTable.ResponseVariable(); } }

		[Fact]
		public void RunsScriptAfterHeaderBlock()
		{
			string output = Run($"{Response}.送る(「<p>sent</p>」)\n「shown」を表示\n");
			Assert.EndsWith(StringTable.ContentTypeHeader() + StringTable.DefaultContentType() + StringTable.HeaderEnd()
				+ "<p>sent</p>shown" + Environment.NewLine, output);
		}

		[Fact]
		public void ReadsQueryArguments()
		{
			// The name lookup ignores case and %2B decodes to +, so 「name」 gives Ta+ro and a
			// missing name prints as an empty line. 引数一覧 lists the form fields a, b before the
			// query's Name, and b appears once.
			string output = Run($"{Request}.クエリ引数を得る(「name」)を表示\n{Request}.クエリ引数を得る(「missing」)を表示\n{Request}.引数一覧を表示\n{Request}.クエリを表示\n",
				new Dictionary<string, string> { [StringTable.QueryStringVariable()] = "Name=Ta%2Bro&b=9" }, "a=1&b=2");
			Assert.Equal(new[] { "Ta+ro", "", "a, b, Name", "Name=Ta%2Bro&b=9", "" }, BodyLines(output));
		}

		[Fact]
		public void ReadsFormFieldsFromStandardInput()
		{
			string script = $"{Request}.フィールド値を得る(「MESSAGE」)を表示\n";
			Assert.Equal("Ta+ro" + Environment.NewLine, Body(Run(script, body: "message=Ta%2Bro&x=1")));
			// The same body, split in two around a one-second pause, must give the same field, so
			// the program has to read up to the declared length rather than stop at the first
			// chunk.
			Assert.Equal("Ta+ro" + Environment.NewLine, Body(Run(script, body: "message=Ta", lateBody: "%2Bro&x=1")));
			// No body and no length give an empty field.
			Assert.Equal(Environment.NewLine, Body(Run(script)));
		}

		[Fact]
		public void ReadsRequestDetailsFromEnvironment()
		{
			Dictionary<string, string> environment = new Dictionary<string, string> {
				[StringTable.ReferrerVariable()] = "http://localhost/from", [StringTable.UserAgentVariable()] = "Agent/1",
				[StringTable.RemoteAddrVariable()] = "127.0.0.1", [StringTable.HostNameVariable()] = "localhost",
				[StringTable.RequestAddressVariable()] = "/cgi/page", [StringTable.MethodVariable()] = "POST",
				[StringTable.HeaderVariablePrefix() + "X_TRACE_ID"] = "abc",
			};
			string[] lines = BodyLines(Run($"{Request}.参照元を表示\n{Request}.ユーザエージェントを表示\n{Request}.IPアドレスを表示\n{Request}.ホスト名を表示\n"
				+ $"{Request}.要求アドレスを表示\n{Request}.HTTPメソッドを表示\n{Request}.ヘッダを取得(「x-trace-id」)を表示\n{Request}.ヘッダ一覧を表示\n", environment));
			// A header passed as the prefix plus X_TRACE_ID is found by the lower-case hyphened
			// name and is listed as X-TRACE-ID.
			Assert.Equal(new[] { "http://localhost/from", "Agent/1", "127.0.0.1", "localhost", "/cgi/page", "POST", "abc" }, lines[..7]);
			Assert.Contains("X-TRACE-ID", lines[7].Split(", "));
		}

		[Fact]
		public void ReadsRequestCookies()
		{
			string raw = "theme=dark%20blue" + StringTable.CookieSeparator() + "lang=ja";
			// k = c.Cookie reads the property down to the System.Net.Cookie, whose %20 has been
			// decoded to a space.
			string output = Run($"c = {Request}.クッキーを取得(「theme」)\nk = c.Cookie\nk.Valueを表示\n{Request}.クッキーを取得(「missing」)を表示\n"
				+ $"{Request}.クッキー一覧を表示\n{Request}.クッキー文字列を表示\n", new Dictionary<string, string> { [StringTable.CookieVariable()] = raw });
			// The cookie list keeps the order of the raw header, and a missing cookie prints as an
			// empty line.
			Assert.Equal(new[] { "dark blue", "", "theme, lang", raw, "" }, BodyLines(output));
		}

		[Fact]
		public void SetsAndDeletesResponseCookies()
		{
			string output = Run($"c = {Request}.クッキーを取得(「kept」)\n{Response}.クッキーへ設定(c)\n{Response}.クッキーへ設定(「theme」,「dark blue」)\n"
				+ $"{Response}.クッキーを削除(「theme」)\n{Response}.クッキーへ設定(「lang」,「ja」)\n{Response}.クッキーを削除(「other」)\n",
				new Dictionary<string, string> { [StringTable.CookieVariable()] = "kept=1" + StringTable.CookieSeparator() + "other=2" });
			// A request cookie set again keeps its value. theme, set and then deleted, goes out as
			// a discarded cookie with an expiry. Deleting other, which only the client sent,
			// writes no Set-Cookie line.
			List<string> cookies = SetCookies(output);
			Assert.Contains("kept=1", cookies);
			Assert.Contains("lang=ja", cookies);
			Assert.Contains(cookies, cookie => cookie.StartsWith("theme=dark+blue; expires="));
			Assert.DoesNotContain(cookies, cookie => cookie.StartsWith("other="));
		}

		[Fact]
		public void WritesResponseHeadersInOrder()
		{
			// The string 「5」 reaches the long ContentLength property through Convert.ChangeType in
			// the engine's property assignment.
			string output = Run($"{Response}.ヘッダへ設定(「X-Frame」,「DENY」)\n{Response}.ContentType = 「text/plain」\n{Response}.ContentLength = 「5」\n{Response}.送る(「hello」)\n");
			string separator = StringTable.HeaderSeparator(), lineBreak = StringTable.LineBreak();
			// Headers come out in the order set, with the length before the Set-Cookie lines. The
			// script sets no cookie, so the Set-Cookie expected here is the new session's.
			// Content-Type is held back for the last line of the block.
			Assert.StartsWith("X-Frame" + separator + "DENY" + lineBreak + StringTable.ContentLengthHeader() + separator + "5" + lineBreak + StringTable.SetCookieHeader(), output);
			Assert.EndsWith(StringTable.ContentTypeHeader() + "text/plain" + StringTable.HeaderEnd() + "hello", output);
		}

		[Fact]
		public void RedirectsOnceWithCookiesSetBefore()
		{
			// Only the first redirect is written, and the cookie set before it still goes out.
			string output = Run($"{Response}.クッキーへ設定(「a」,「1」)\n{Response}.リダイレクトする(「/next」)\n{Response}.リダイレクトする(「/other」)\n");
			Assert.StartsWith(StringTable.RedirectHeader() + "/next" + StringTable.LineBreak(), output);
			Assert.Contains("a=1", SetCookies(output));
			Assert.DoesNotContain("/other", output);
		}

		[Fact]
		public void SendsBytesAfterTextInOrder()
		{
			// e.GetBytes runs on the response's Encoding through the engine's call by name. The
			// bytes must land between the two text parts.
			string output = Run($"{Response}.送る(「text」)\ne = {Response}.文字コード\nb = e.GetBytes(「BYTES」)\n{Response}.送る(b)\n「after」を表示\n");
			Assert.Equal("textBYTESafter" + Environment.NewLine, Body(output));
		}

		[Fact]
		public void ReportsFailingStatementEscapedAndGoesOn()
		{
			// <b> is read as an unknown variable name, so the statement fails with a message
			// containing <b>. The message must appear HTML-escaped between the error markers, and
			// the next statement still runs.
			string body = Body(Run("<b>を表示\n「next」を表示\n"));
			Assert.StartsWith(StringTable.ErrorHtmlPrefix(), body);
			Assert.Contains("&lt;b", body);
			Assert.DoesNotContain("<b>", body);
			Assert.EndsWith(StringTable.ErrorHtmlSuffix() + Environment.NewLine + "next" + Environment.NewLine, body);
		}

		[Fact]
		public void ReportsRequestThatCannotBeBuiltAndStillSaves()
		{
			string file = Path.Combine(Folder, StringTable.SessionFileName());
			// Writing the file first gives it a known time, so a later write time shows the
			// sessions were saved.
			File.WriteAllText(file, "");
			DateTime before = File.GetLastWriteTimeUtc(file);
			// System.Net.Cookie refuses a cookie name starting with $, so the request cannot be
			// built and the script never runs.
			string output = Run("「never」を表示\n", new Dictionary<string, string> { [StringTable.CookieVariable()] = "$bad=1" });
			Assert.StartsWith(StringTable.ContentTypeHeader() + StringTable.DefaultContentType() + StringTable.HeaderEnd() + StringTable.ErrorHtmlPrefix(), output);
			Assert.DoesNotContain("never", output);
			Assert.True(File.GetLastWriteTimeUtc(file) > before);
		}

		[Fact]
		public void KeepsSessionsBetweenRequests()
		{
			string file = Path.Combine(Folder, StringTable.SessionFileName());
			// With no file the first run starts without sessions, so its single Set-Cookie is the
			// new session's id. That name=value text is sent back as the cookie variable in the
			// second run.
			File.Delete(file);
			string cookie = Assert.Single(SetCookies(Run($"{Response}.セッション項目へ設定(「user」,「Taro」)\n")));
			Assert.Contains("Taro", File.ReadAllText(file));
			string output = Run($"{Response}.セッション項目へ設定(「lang」,「ja」)\n", new Dictionary<string, string> { [StringTable.CookieVariable()] = cookie });
			// The known id is reused, so no new cookie is set, and the earlier item is still in
			// the file after the second save.
			Assert.Empty(SetCookies(output));
			Assert.Contains("Taro", File.ReadAllText(file));
		}

		[Fact]
		public void RunsScriptGivenMoreArgumentsOrByBareName()
		{
			// Arguments after the script path do not change which script runs.
			Assert.Equal("ran" + Environment.NewLine, Body(Run("「ran」を表示\n", arguments: new[] { "a", "b" })));
			Assert.Equal("ran" + Environment.NewLine, Body(Run("「ran」を表示\n", bareName: true)));
		}
	}
}
