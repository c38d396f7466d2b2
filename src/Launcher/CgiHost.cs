using System;
using System.IO;
using System.Text;
using System.Threading;
using Produire;
using Produire.TypeModel;
using Produire.WebServer;
using Texts;

namespace Launcher {
internal class CgiHost : MarshalByRefObject {
	internal static string ContentType = StringTable.DefaultContentType();
	internal static string RequestBody;
	static int remainingLength;//内容の長さ
	internal static StreamWriter Output;
	[STAThread]
	private static void Main(string[] pCommandLine) {
		Stream oStandardOutput = Console.OpenStandardOutput();
		SetOutput(oStandardOutput, new UTF8Encoding(false));
	
		// The session file sits beside the executable, not in the current directory, which may be
		// changed below for a single-argument call.
		PSession.Path = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), StringTable.SessionFileName());
		// Sessions load before anything else, so a load failure is written straight to standard
		// output as the first text.
		LoadSessions();
	
	
	
//プラグイン取り込み
		new PluginManager((string[])null);
		PluginManager.AddStandard(PluginManager
			.Load(typeof(ページ要求).Assembly));
		PluginManager.AddStandard(PluginManager
			.Load(typeof(CGI要求).Assembly));
	
//引数作成
		string filename;
		string[] args;
		ProduireFile file = null;
		if (pCommandLine.Length > 1) {
			filename = pCommandLine[0];
			// Example: for the arguments script, a and b, args becomes a and b, a length of 3 - 1
			// = 2.
			args = new string[pCommandLine.Length -1];
			Array.Copy(pCommandLine, 1, args, 0, args.Length);
		}
		else if (pCommandLine.Length == 0) {
			return;
		}
		else {//pCommandLine.Length==1
			// A full path, so that the script is still found once the directory has changed.
			filename = Path.GetFullPath(pCommandLine[0]);
			args = null;
			//Produireスクリプト旧仕様に対応
			Environment.CurrentDirectory = Path.GetDirectoryName(filename);
		}
		
//## 標準入力から読み込む
		Thread InputThread = new Thread(標準入力読み);
		// A missing variable converts to 0, so no reader thread is started. A value that is not a
		// number throws here, before any output.
		remainingLength=Convert.ToInt32(Environment.GetEnvironmentVariable(StringTable.ContentLengthVariable()));
		if(remainingLength > 0) {
			InputThread.Start();
			// The wait lasts until the reader has the whole body or the input has ended, however
			// slowly the body arrives.
			InputThread.Join();
		}
		if(file == null) {
			file = ProduireFile.Load(filename);
		}
		// The writer is recreated only when the script's encoding differs from UTF-8, so
		// everything written after this point uses the script's own encoding.
		SetOutput(oStandardOutput, file.TextEncoding);
		try {
			Run(args, file);
		} finally {
			// Flush and close happen even when Run throws, so buffered output still reaches the
			// server.
			Output.Flush();
			Output.Close();
		}
	}
	
	/// <summary>
	/// Errors from setup or from the engine become an HTML error report. The header is always sent
	/// afterwards, and sessions are always saved last.
	/// </summary>
	private static void Run(string[] pArgs, ProduireFile pProduireFile) {
	
	//## リクエストを作成。使わない処理もあるけど下がやっている処理は実施する
		CGI応答 response = new CGI応答();
		try {
	
//## 実行環境を作る
			CGINotifier notifier = new CGINotifier();
			notifier.Attach(response);
			ScriptEngine.SetMessageNotifier(notifier);
			//スクリプト実行環境
			ScriptEngine engine = new ScriptEngine();
			engine.ApplicationArguments = pArgs;
			engine.SetDreamer(RequireActions.CallByName | RequireActions.LooseCall | RequireActions.FuzzyMatch);
			//CGI用要求プロパティ作成
			CGI要求 request = new CGI要求();
			// This must run before Start, because the script sees the request and response objects
			// only through the variables set in the callback.
			PSession.SetSession(request, response);
			//エラー時イベント
			engine.RuntimeError += delegate(string pMessage, Produire.Debugger.BreakPoint pBreakPoint, Produire.Debugger.InspectorScope scope) {
				notifier.ShowError(pMessage);
				// Returning true lets the engine carry on after reporting the error.
				return true;
			};
//## プロデュールスクリプトを実行する
			((IreHost)engine).AddService(new CGILogger(response));
			engine.Start(pProduireFile, delegate(ScriptEngine pEngine) {
//## プロデュールスクリプト実行用の環境を整える 　
	//プロデュールスクリプトが使用できるオブジェクト等の宣言
				engine.RootScope.SetVariableValue(StringTable.RequestVariable(), request);
				engine.RootScope.SetVariableValue(StringTable.ResponseVariable(), response);
				response.encoding = pProduireFile.TextEncoding;

//## 実行開始
				return true;
			});
		} catch (Exception ex) {
			// Each line of the stack trace is indented the same way as the first line.
			string message = StringTable.ErrorPrefix() + ex.Message + StringTable.Indent() 
				+ ex.StackTrace.Replace(Environment.NewLine, Environment.NewLine + StringTable.Indent());
			response.SendError(message);
		}
//## 実行結果をHTML出力
		response.SendHeader();
		
		SaveSessions();
	}

	private static void SaveSessions() {
		try {
				PSession.SaveAllSession();
			
		} catch (UnauthorizedAccessException ex) {
			WriteLine(StringTable.SaveErrorPrefix() + ex.Message);
		} catch (IOException ex) {
			WriteLine(StringTable.SaveErrorPrefix() + ex.Message);
		} catch (Exception ex) {
			WriteLine(StringTable.SaveErrorPrefix() + ex.Message);
		}
	}

	private static void LoadSessions() {
		bool isInit = false;
		try {
	
			isInit = PSession.LoadAllSession();
	
		} catch (UnauthorizedAccessException ex) {
			WriteLine(StringTable.LoadErrorPrefix() + ex.Message);
		} catch (IOException ex) {
			WriteLine(StringTable.LoadErrorPrefix() + ex.Message);
		} catch (Exception ex) {
			WriteLine(StringTable.LoadErrorPrefix() + ex.Message);
		}
		// If the load did not report a usable session store, including when it threw, an empty
		// store is saved at once so that the file exists.
		if (!isInit) {
			SaveSessions();
		}
	
	}


//## 標準入力を読み込む
	static void 標準入力読み () {
		// At most 2048 bytes are read. Anything beyond that is left unread and is not part of
		// RequestBody.
		if(remainingLength > 2048)remainingLength=2048;
		MemoryStream 入力 = new MemoryStream();
		Stream 標準入力 = Console.OpenStandardInput();
		while(remainingLength > 0) {
			// Bytes are counted, as CONTENT_LENGTH counts them, and decoded by Console's input
			// encoding once all have been read.
			int ch = 標準入力.ReadByte();
			if(ch < 0)break;
			入力.WriteByte((byte)ch);
			remainingLength--;
		}
		RequestBody = Console.InputEncoding.GetString(入力.ToArray());
	}


	internal static void SetOutput(Stream pOutputStream, Encoding pEncoding) {
		// Replacing the writer does not flush the old one, so text still buffered in it is lost.
		// The code page is compared, so a UTF-8 script keeps the first writer, which writes no
		// byte-order mark.
		if (Output == null || Output.Encoding.CodePage != pEncoding.CodePage) {
			Output = new StreamWriter(pOutputStream, pEncoding);
		}
	}
	
	internal static void WriteLine(string pString) {
		Output.WriteLine(pString);
	}
	
	internal static void Write(string pString) {
		Output.Write(pString);
	}
}

}
