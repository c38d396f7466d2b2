// Stand-in for the outside script engine and its plug-in manager: not the real engine or its
// language. It runs a plain call-by-name language, one statement a line:
//   名前 = 式            sets a root-scope variable
//   名前.メンバー = 式    sets a public property (a string is converted to the property's type)
//   式を表示              writes the value and a line break through every IMessagePrinter service
//   式                    is evaluated for its effect
// An expression is a 「…」 string, a variable, 名前.メンバー (a property) or
// 名前.メンバー(式, …) (the public method whose parameters take those arguments).
// Blank lines and lines that start with // are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Produire.Debugger;

namespace Produire.Debugger
{
	public class BreakPoint { }
	public class InspectorScope { }
}

namespace Produire
{
	public interface IIreHostService { }
	public interface IreHost { void AddService(IIreHostService service); }
	public interface IMessagePrinter
	{
		void Clear();
		bool Write(string メッセージ);
		bool WriteLine(string メッセージ);
	}
	public interface IMessageNotifier
	{
		bool ShowError(string メッセージ);
		void ShowMessage(string メッセージ, string タイトル);
		void ShowWarning(string メッセージ, string タイトル);
	}
	[Flags]
	public enum RequireActions { CallByName = 1, LooseCall = 2, FuzzyMatch = 4 }
	public delegate bool RuntimeErrorHandler(string message, BreakPoint breakPoint, InspectorScope scope);

	public class ProduireFile
	{
		internal string[] Lines;
		public Encoding TextEncoding { get; private set; }

		/// <summary>The encoding is what the byte-order mark says, else Encoding.UTF8 itself.</summary>
		public static ProduireFile Load(string path)
		{
			using (StreamReader reader = new StreamReader(path, Encoding.UTF8, true)) {
				ProduireFile file = new ProduireFile();
				file.Lines = reader.ReadToEnd().Split('\n');
				file.TextEncoding = reader.CurrentEncoding;
				return file;
			}
		}
	}

	public class PluginManager
	{
		static readonly List<Assembly> standard = new List<Assembly>();
		public PluginManager(string[] paths) { }
		public static Assembly Load(Assembly assembly) { return assembly; }
		public static void AddStandard(Assembly assembly) { standard.Add(assembly); }
	}

	public class Scope
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public void SetVariableValue(string name, object value) { Values[name] = value; }
	}

	public class ScriptEngine : IreHost
	{
		static IMessageNotifier notifier;
		readonly List<IIreHostService> services = new List<IIreHostService>();
		RequireActions dreamer;
		string text;
		int pos;
		public string[] ApplicationArguments { get; set; }
		public Scope RootScope { get; } = new Scope();
		public event RuntimeErrorHandler RuntimeError;

		public static void SetMessageNotifier(IMessageNotifier value) { notifier = value; }
		public void SetDreamer(RequireActions actions) { dreamer = actions; }
		public void AddService(IIreHostService service) { services.Add(service); }

		/// <summary>Runs the script's statements in order once the callback returns true.</summary>
		public void Start(ProduireFile file, Func<ScriptEngine, bool> prepare)
		{
			if (!prepare(this))
				return;
			foreach (string line in file.Lines) {
				string statement = line.Trim();
				if (statement.Length == 0 || statement.StartsWith("//"))
					continue;
				try {
					Execute(statement);
				} catch (Exception ex) {
					string message = ex is TargetInvocationException ? ex.InnerException.Message : ex.Message;
					if (!(RuntimeError != null ? RuntimeError(message, null, null) : notifier.ShowError(message)))
						return;
				}
			}
		}

		void Execute(string statement)
		{
			bool show = statement.EndsWith("を表示");
			text = show ? statement.Substring(0, statement.Length - 3) : statement;
			pos = 0;
			string name = ReadName();
			string member = name != null && Take('.') ? ReadName() ?? "" : null;
			if (!show && name != null && Take('=')) {
				object value = ReadExpression();
				CheckEnd(statement);
				if (member == null) {
					RootScope.Values[name] = value;
				} else {
					object target = Variable(name);
					PropertyInfo property = Property(target, member);
					property.SetValue(target, value is string ? Convert.ChangeType(value, property.PropertyType) : value);
				}
				return;
			}
			pos = 0;
			object result = ReadExpression();
			CheckEnd(statement);
			if (show)
				foreach (IIreHostService service in services)
					if (service is IMessagePrinter)
						((IMessagePrinter)service).WriteLine(Format(result));
		}

		object ReadExpression()
		{
			if (Take('「')) {
				int end = text.IndexOf('」', pos);
				if (end < 0)
					throw new FormatException("cannot read: " + text);
				string value = text.Substring(pos, end - pos);
				pos = end + 1;
				return value;
			}
			string name = ReadName();
			if (name == null)
				throw new FormatException("cannot read: " + text);
			object target = Variable(name);
			if (!Take('.'))
				return target;
			string member = ReadName() ?? "";
			if (!Take('('))
				return Property(target, member).GetValue(target);
			List<object> args = new List<object>();
			if (!Take(')')) {
				do args.Add(ReadExpression()); while (Take(','));
				if (!Take(')'))
					throw new FormatException("cannot read: " + text);
			}
			return Call(target, member, args.ToArray());
		}

		string ReadName()
		{
			Skip();
			int start = pos;
			while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && ".,()=「」".IndexOf(text[pos]) < 0)
				pos++;
			return pos > start ? text.Substring(start, pos - start) : null;
		}

		void Skip()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		bool Take(char c)
		{
			Skip();
			if (pos < text.Length && text[pos] == c) {
				pos++;
				return true;
			}
			return false;
		}

		void CheckEnd(string statement)
		{
			Skip();
			if (pos < text.Length)
				throw new FormatException("cannot read: " + statement);
		}

		object Variable(string name)
		{
			object value;
			if (!RootScope.Values.TryGetValue(name, out value))
				throw new MissingMemberException("unknown name: " + name);
			return value;
		}

		static PropertyInfo Property(object target, string name)
		{
			PropertyInfo property = target.GetType().GetProperty(name);
			if (property == null)
				throw new MissingMemberException("unknown name: " + name);
			return property;
		}

		static object Call(object target, string name, object[] args)
		{
			foreach (MethodInfo method in target.GetType().GetMethods()) {
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name != name || parameters.Length != args.Length)
					continue;
				int i = 0;
				while (i < args.Length && (args[i] == null ? !parameters[i].ParameterType.IsValueType : parameters[i].ParameterType.IsInstanceOfType(args[i])))
					i++;
				if (i == args.Length)
					return method.Invoke(target, args);
			}
			throw new MissingMemberException("unknown name: " + name);
		}

		static string Format(object value)
		{
			Array array = value as Array;
			if (array == null)
				return Convert.ToString(value);
			string[] items = new string[array.Length];
			for (int i = 0; i < items.Length; i++)
				items[i] = Convert.ToString(array.GetValue(i));
			return string.Join(", ", items);
		}
	}
}
