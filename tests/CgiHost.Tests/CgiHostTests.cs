using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Texts;
using Xunit;

// Every test runs the program, and the program keeps its session file beside CgiHost.dll.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CgiHost.Tests
{
	public class CgiHostTests
	{
		static readonly string Folder = Path.GetDirectoryName(typeof(CgiHostTests).Assembly.Location);

		/// <summary>Runs CgiHost.dll on the script as a web server does and returns its standard output.</summary>
		static string Run(string script, Dictionary<string, string> environment = null, string body = null, params string[] arguments)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rdr");
			File.WriteAllText(path, script);
			ProcessStartInfo info = new ProcessStartInfo("dotnet") {
				RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
				StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = new UTF8Encoding(false),
			};
			info.ArgumentList.Add(Path.Combine(Folder, "CgiHost.dll"));
			info.ArgumentList.Add(path);
			foreach (string argument in arguments)
				info.ArgumentList.Add(argument);
			foreach (KeyValuePair<string, string> pair in environment ?? new Dictionary<string, string>())
				info.Environment[pair.Key] = pair.Value;
			if (body != null)
				info.Environment[StringTable.ContentLengthVariable()] = Encoding.UTF8.GetByteCount(body).ToString();
			using (Process process = Process.Start(info)) {
				process.StandardInput.Write(body ?? "");
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				File.Delete(path);
				// The UTF-8 writer puts a byte-order mark ahead of the body.
				return output.Replace("\uFEFF", "");
			}
		}

		static string Body(string output)
		{
			return output.Substring(output.IndexOf(StringTable.HeaderEnd()) + StringTable.HeaderEnd().Length);
		}

		static string Request { get { return StringTable.RequestVariable(); } }
		static string Response { get { return StringTable.ResponseVariable(); } }

		[Fact]
		public void RunsScriptAfterHeaderBlock()
		{
			string output = Run(Response + ".送る(「<p>sent</p>」)\n" + Request + ".クエリ引数を得る(「name」)を表示\n",
				new Dictionary<string, string> { [StringTable.QueryStringVariable()] = "name=Taro" });
			Assert.EndsWith(StringTable.ContentTypeHeader() + StringTable.DefaultContentType() + StringTable.HeaderEnd()
				+ "<p>sent</p>Taro" + Environment.NewLine, output);
		}
	}
}
