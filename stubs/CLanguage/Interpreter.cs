// Stand-in for CLanguage's C interpreter, which can't be had here. It is not a C compiler: it
// reads functions whose bodies are calls, such as an Arduino sketch's setup() and loop()
//
//     void loop() { digitalWrite(13, HIGH); delay(1000); digitalWrite(13, digitalRead(2)); }
//
// with whole numbers, named constants, string literals and calls as arguments, and runs them
// one call at a time. Everything else (variables, operators, control flow) is reported as an
// error through the Printer, so a sketch beyond this subset says so instead of misbehaving.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CLanguage.Interpreter
{
	/// <summary>
	/// What the program can call and name beyond its own functions: the machine's functions
	/// (each gets its arguments as int or string and returns an int) and its constants.
	/// </summary>
	public class Machine
	{
		public Dictionary<string, Func<object[], int>> InternalFunctions { get; } = new Dictionary<string, Func<object[], int>> ();
		public Dictionary<string, int> Constants { get; } = new Dictionary<string, int> ();

		public void AddInternalFunction (string name, Func<object[], int> function) => InternalFunctions[name] = function;
	}

	/// <summary>
	/// A compiled program and where it is in its run.
	/// </summary>
	public class CallInterpreter
	{
		abstract class Node { public int Line; }
		class Number : Node { public int Value; }
		class Text : Node { public string Value; }
		class Call : Node { public string Name; public List<Node> Args = new List<Node> (); }

		readonly Dictionary<string, List<Call>> functions = new Dictionary<string, List<Call>> ();
		readonly Machine machine;
		readonly Stack<(List<Call> Body, int Next)> frames = new Stack<(List<Call>, int)> ();

		public bool HasErrors { get; private set; }

		/// <summary>
		/// Compiles code; each error goes to printer and leaves the program unable to run.
		/// </summary>
		public CallInterpreter (string code, Machine machine, Report.Printer printer)
		{
			this.machine = machine;
			try {
				new Parser (code ?? "", this).ParseProgram ();
			}
			catch (CompileError e) {
				HasErrors = true;
				printer?.Print (new Report.AbstractMessage ("Error", e.Line, e.Message));
			}
		}

		public bool HasFunction (string name) => functions.ContainsKey (name);

		/// <summary>
		/// Starts running the named function from its first call.
		/// </summary>
		public void Reset (string function)
		{
			frames.Clear ();
			if (!HasErrors && functions.TryGetValue (function, out var body))
				frames.Push ((body, 0));
		}

		/// <summary>
		/// Runs the next call; a call of the program's own function enters it. Returns false when
		/// nothing is left to run.
		/// </summary>
		public bool Step ()
		{
			while (frames.Count > 0 && frames.Peek ().Next >= frames.Peek ().Body.Count)
				frames.Pop ();
			if (frames.Count == 0)
				return false;
			var (body, next) = frames.Pop ();
			frames.Push ((body, next + 1));
			var call = body[next];
			if (functions.TryGetValue (call.Name, out var callee))
				frames.Push ((callee, 0));
			else
				Evaluate (call);
			return true;
		}

		object Evaluate (Node node)
		{
			switch (node) {
			case Number n: return n.Value;
			case Text t: return t.Value;
			case Call c:
				var args = new object[c.Args.Count];
				for (int i = 0; i < args.Length; i++)
					args[i] = Evaluate (c.Args[i]);
				return machine.InternalFunctions[c.Name] (args);
			}
			return 0;
		}

		class CompileError : Exception
		{
			public readonly int Line;
			public CompileError (int line, string message) : base (message) { Line = line; }
		}

		class Parser
		{
			readonly string src;
			readonly CallInterpreter owner;
			int pos, line = 1;
			readonly List<Call> calls = new List<Call> ();

			public Parser (string src, CallInterpreter owner)
			{
				this.src = src;
				this.owner = owner;
			}

			public void ParseProgram ()
			{
				SkipSpace ();
				while (pos < src.Length) {
					var type = Identifier ();
					if (type != "void" && type != "int")
						throw new CompileError (line, "only functions are supported here, found '" + type + "'");
					var name = Identifier ();
					Expect ('(');
					SkipSpace ();
					if (Peek () != ')' && Identifier () != "void")
						throw new CompileError (line, "function parameters are not supported ('" + name + "')");
					Expect (')');
					Expect ('{');
					var body = new List<Call> ();
					owner.functions[name] = body;
					SkipSpace ();
					while (Peek () != '}') {
						if (pos >= src.Length)
							throw new CompileError (line, "missing '}' at the end of '" + name + "'");
						if (Peek () == ';') { pos++; SkipSpace (); continue; }
						var expr = Expression ();
						if (!(expr is Call call))
							throw new CompileError (expr.Line, "a statement must be a call");
						body.Add (call);
						Expect (';');
						SkipSpace ();
					}
					pos++;
					SkipSpace ();
				}
				foreach (var c in calls)
					if (!owner.functions.ContainsKey (c.Name) && !owner.machine.InternalFunctions.ContainsKey (c.Name))
						throw new CompileError (c.Line, "'" + c.Name + "' undeclared");
			}

			Node Expression ()
			{
				SkipSpace ();
				int at = line;
				char ch = Peek ();
				if (ch == '"') {
					pos++;
					var sb = new StringBuilder ();
					while (pos < src.Length && src[pos] != '"') {
						if (src[pos] == '\\' && pos + 1 < src.Length) {
							pos++;
							sb.Append (src[pos] == 'n' ? '\n' : src[pos] == 't' ? '\t' : src[pos]);
						}
						else
							sb.Append (src[pos]);
						pos++;
					}
					Expect ('"');
					return new Text { Value = sb.ToString (), Line = at };
				}
				if (char.IsDigit (ch) || ch == '-') {
					int start = pos++;
					while (pos < src.Length && char.IsLetterOrDigit (src[pos]))
						pos++;
					var s = src.Substring (start, pos - start).TrimEnd ('L', 'l', 'U', 'u');
					int value;
					bool ok = s.StartsWith ("0x", StringComparison.OrdinalIgnoreCase)
						? int.TryParse (s.Substring (2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)
						: int.TryParse (s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
					if (!ok)
						throw new CompileError (at, "'" + s + "' is not a whole number");
					return new Number { Value = value, Line = at };
				}
				var name = Identifier ();
				SkipSpace ();
				if (Peek () == '(') {
					pos++;
					var call = new Call { Name = name, Line = at };
					SkipSpace ();
					if (Peek () != ')') {
						call.Args.Add (Expression ());
						SkipSpace ();
						while (Peek () == ',') {
							pos++;
							call.Args.Add (Expression ());
							SkipSpace ();
						}
					}
					Expect (')');
					calls.Add (call);
					return call;
				}
				if (owner.machine.Constants.TryGetValue (name, out var constant))
					return new Number { Value = constant, Line = at };
				throw new CompileError (at, "'" + name + "' undeclared (variables are not supported here)");
			}

			string Identifier ()
			{
				SkipSpace ();
				int start = pos;
				while (pos < src.Length && (char.IsLetterOrDigit (src[pos]) || src[pos] == '_' || src[pos] == '.'))
					pos++;
				if (pos == start)
					throw new CompileError (line, pos < src.Length ? "unexpected '" + src[pos] + "'" : "unexpected end of program");
				return src.Substring (start, pos - start);
			}

			char Peek () => pos < src.Length ? src[pos] : '\0';

			void Expect (char ch)
			{
				SkipSpace ();
				if (Peek () != ch)
					throw new CompileError (line, "expected '" + ch + "'" + (pos < src.Length ? " before '" + src[pos] + "'" : " at the end"));
				pos++;
			}

			void SkipSpace ()
			{
				while (pos < src.Length) {
					if (src[pos] == '\n') { line++; pos++; }
					else if (char.IsWhiteSpace (src[pos])) pos++;
					else if (src[pos] == '/' && pos + 1 < src.Length && src[pos + 1] == '/') {
						while (pos < src.Length && src[pos] != '\n') pos++;
					}
					else if (src[pos] == '/' && pos + 1 < src.Length && src[pos + 1] == '*') {
						int end = src.IndexOf ("*/", pos + 2, StringComparison.Ordinal);
						end = end < 0 ? src.Length : end + 2;
						for (int i = pos; i < end; i++) if (src[i] == '\n') line++;
						pos = end;
					}
					else if (src[pos] == '#') {
						// Preprocessor lines (#include and the like) are skipped.
						while (pos < src.Length && src[pos] != '\n') pos++;
					}
					else break;
				}
			}
		}
	}
}
