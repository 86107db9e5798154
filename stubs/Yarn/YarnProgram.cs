// Stand-in for Yarn Spinner's compiled program and markup result: a parser for the script subset the game uses (not Yarn Spinner's code).
using System;
using System.Collections.Generic;

namespace Yarn
{
    /// <summary>
    /// Program.Parse reads a title line before ---, then keeps each body line up to === with its
    /// indent (a tab counts as four). It builds those lines into a statement tree in which each
    /// -&gt; option takes the more-indented lines after it as its body, and consecutive options at
    /// one indent share an Options statement.
    /// </summary>
    public class MarkupParseResult
    {
        public string Text { get; }
        public MarkupParseResult(string text) { Text = text; }
        public override string ToString() => Text;
    }

    public enum StatementKind { Line, Options, Option, Set, Jump, Command }

    public class Statement
    {
        public StatementKind Kind;
        public string Text;
        public int Indent;
        public List<Statement> Body = new List<Statement>();
    }

    public class Node
    {
        public string Title;
        public List<Statement> Body = new List<Statement>();
    }

    public class Program
    {
        public Dictionary<string, Node> Nodes { get; } = new Dictionary<string, Node>();

        public static Program Parse(string source)
        {
            var program = new Program();
            var lines = (source ?? "").Replace("\r", "").Split('\n');
            string title = null;
            List<(int, string)> body = null;
            foreach (var raw in lines)
            {
                var t = raw.Trim();
                if (body == null)
                {
                    if (t == "---") body = new List<(int, string)>();
                    else if (t.StartsWith("title:")) title = t.Substring(6).Trim();
                    continue;
                }
                if (t == "===")
                {
                    if (string.IsNullOrEmpty(title)) throw new FormatException("Yarn node without a title");
                    int i = 0;
                    program.Nodes[title] = new Node { Title = title, Body = ParseBlock(body, ref i, 0) };
                    title = null;
                    body = null;
                    continue;
                }
                if (t.Length == 0 || t.StartsWith("//")) continue;
                int indent = 0;
                while (indent < raw.Length && char.IsWhiteSpace(raw[indent])) indent += raw[indent] == '\t' ? 4 : 1;
                body.Add((indent, t));
            }
            if (body != null) throw new FormatException($"Yarn node '{title}' is missing its ===");
            return program;
        }

        static List<Statement> ParseBlock(List<(int indent, string text)> lines, ref int i, int minIndent)
        {
            var list = new List<Statement>();
            while (i < lines.Count && lines[i].indent >= minIndent)
            {
                var (indent, t) = lines[i++];
                if (t.StartsWith("->"))
                {
                    var option = new Statement { Kind = StatementKind.Option, Text = t.Substring(2).Trim(), Indent = indent };
                    option.Body = ParseBlock(lines, ref i, indent + 1);
                    if (list.Count > 0 && list[^1].Kind == StatementKind.Options && list[^1].Indent == indent) list[^1].Body.Add(option);
                    else list.Add(new Statement { Kind = StatementKind.Options, Indent = indent, Body = { option } });
                }
                else if (t.StartsWith("<<") && t.EndsWith(">>"))
                {
                    var inner = t.Substring(2, t.Length - 4).Trim();
                    var word = inner.Split(' ', 2)[0];
                    var rest = inner.Substring(word.Length).Trim();
                    // Set and jump keep only the text after the keyword, while any other command
                    // keeps the whole inner text.
                    var kind = word == "set" ? StatementKind.Set : word == "jump" ? StatementKind.Jump : StatementKind.Command;
                    list.Add(new Statement { Kind = kind, Text = kind == StatementKind.Command ? inner : rest, Indent = indent });
                }
                else list.Add(new Statement { Kind = StatementKind.Line, Text = t, Indent = indent });
            }
            return list;
        }
    }
}
