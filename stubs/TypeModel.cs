// Stand-in for the outside script engine's type model: the attributes that give a method its words.
// Not the real library; the stand-in engine calls members by name and does not read them.
using System;

namespace Produire.TypeModel
{
	public abstract class 語Attribute : Attribute
	{
		public readonly string[] Words;
		protected 語Attribute(params string[] words) { Words = words; }
	}
	public class 自分Attribute : 語Attribute { public 自分Attribute(string 助詞) : base(助詞) { } }
	public class 動詞Attribute : 語Attribute { public 動詞Attribute(params string[] 動詞) : base(動詞) { } }
	public class 補語Attribute : 語Attribute { public 補語Attribute(string 補語) : base(補語) { } }
	public class 手順名Attribute : 語Attribute { public 手順名Attribute(string[] 手順名) : base(手順名) { } }
	public class 手順Attribute : 語Attribute { public 手順Attribute(string 手順) : base(手順) { } }
	[AttributeUsage(AttributeTargets.Parameter)] public class へAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)] public class をAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Parameter)] public class というAttribute : Attribute { }
}
