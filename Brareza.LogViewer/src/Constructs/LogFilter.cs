/*
 * Parses user-typed filter expressions into LogFilter trees and tests LogData entries against
 * them. A plain string becomes a text filter. A "$FIELD op value" string becomes a fielded filter
 * whose operand is parsed up front as an integer, date, time or regex. "AND{...}", "OR{...}" and
 * "NOT{...}" become group nodes whose Children are evaluated recursively. The static IsApplicable
 * combines a list of filters, and Filters2String and ToString write filters back in the same
 * syntax, either indented or on one line. Every field is readonly, and each constructor computes
 * the hash once; both GetHashCode and Equals use that hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;

namespace Brareza.LogViewer.Constructs {
  public class LogFilter {
    private static readonly string[] SplitArray = { ";" };
    /// <summary>
    /// Captures field name, operator and value: "$PID&gt;=100" gives PID, "&gt;=" and "100".
    /// Two-character operators are listed before their one-character prefixes so "&lt;=" is not
    /// read as "&lt;" followed by a value of "=...".
    /// </summary>
    private static readonly Regex FieldedRegex = new Regex(@"\$(\w+)(<=|>=|~=|!~|&=|!=|\^=|\?=|\?!=|=|<|>|~|&|!|\^|\?)(.+)", RegexOptions.Multiline | RegexOptions.Compiled);
    /// <summary>
    /// Matches only the upper-case keywords, with optional whitespace before the opening brace; the
    /// body is located separately by ClosingBrace.
    /// </summary>
    private static readonly Regex GroupRegex = new Regex(@"(AND|OR|NOT)\s*{", RegexOptions.Multiline | RegexOptions.Compiled);
    /// <summary>
    /// Shared cache of indent strings keyed by depth, filled by GetIndent.
    /// </summary>
    private static readonly NullableDictionary<int, string> IndentCache = new NullableDictionary<int, string>(15);

    public readonly string Text;
    private readonly bool _caseSensitive;
    public readonly EFilterField Field;
    private readonly Regex _regex;
    private readonly int _numeric;
    private readonly DateTime _dateTime;
    private readonly TimeSpan _time;
    /// <summary>
    /// Plain text filters keep this default, which means substring matching.
    /// </summary>
    private readonly EComparisonMode _comparison = EComparisonMode.Around;
    public readonly EFilterMode Mode;
    public readonly List<LogFilter> Children;
    private readonly int _hash;

    /// <summary>
    /// Sends each field to the matching LogData member. Numeric, date and time fields use their
    /// pre-parsed operands, and group fields recurse through the static IsApplicable with Field as
    /// the group mode.
    /// </summary>
    private bool ContainsField(LogData data) {
      switch (Field) {
      case EFilterField.PID:
        return Compare(data.ProcessId, _numeric, _comparison);

      case EFilterField.TID:
        return Compare(data.ThreadId, _numeric, _comparison);

      case EFilterField.PIN:
        return Compare(data.ProcessName);

      case EFilterField.MSG:
        return Compare(data.Description);

      case EFilterField.SRC:
        return Compare(data.Source);

      case EFilterField.MOD:
        return Compare(data.Module);

      case EFilterField.TXT:
        return data.ContainsString(Text, _caseSensitive, _comparison);

      case EFilterField.SZ:
        return Compare(data.EntryLength, _numeric, _comparison);

      case EFilterField.SEV:
        return Compare(data.Priority, _numeric, _comparison);

      case EFilterField.DT:
        return Compare(data.Date, _dateTime, _comparison);

      case EFilterField.TM:
        return Compare(data.Date.TimeOfDay, _time, _comparison);

      case EFilterField.AND:
      case EFilterField.OR:
      case EFilterField.NOT:
        return IsApplicable(data, Children, Field);

      default:
        return false;
      }
    }

    /// <summary>
    /// Around means within five minutes either way: 10:03 against 10:00 differs by 3 minutes and
    /// passes.
    /// </summary>
    private static bool Compare(TimeSpan source, TimeSpan value, EComparisonMode op) {
      switch (op) {
      case EComparisonMode.Around:
        return Math.Abs((source - value).TotalMinutes) <= 5.0d;

      case EComparisonMode.NotAround:
        return Math.Abs((source - value).TotalMinutes) > 5.0d;

      case EComparisonMode.Greater:
        return source > value;

      case EComparisonMode.GreaterOrEqual:
        return source >= value;

      case EComparisonMode.Less:
        return source < value;

      case EComparisonMode.LessOrEqual:
        return source <= value;

      case EComparisonMode.NotEqual:
        return source != value;

      default:
        return source == value;
      }
    }

    private static bool Compare(DateTime source, DateTime value, EComparisonMode op) {
      switch (op) {
      case EComparisonMode.Around:
        return Math.Abs((source - value).TotalMinutes) <= 5.0d;

      case EComparisonMode.NotAround:
        return Math.Abs((source - value).TotalMinutes) > 5.0d;

      case EComparisonMode.Greater:
        return source > value;

      case EComparisonMode.GreaterOrEqual:
        return source >= value;

      case EComparisonMode.Less:
        return source < value;

      case EComparisonMode.LessOrEqual:
        return source <= value;

      case EComparisonMode.NotEqual:
        return source != value;

      default:
        return source == value;
      }
    }

    /// <summary>
    /// Around allows a difference of up to a quarter of source (integer division). With source 200
    /// and value 160 the difference is 40 and the limit 50, so it passes; for source 0 to 3 only an
    /// exact match passes. And and Not test shared bits: 6 with 2 shares bit 1, so And is true.
    /// </summary>
    private static bool Compare(int source, int value, EComparisonMode op = EComparisonMode.Equal) {
      switch (op) {
      case EComparisonMode.Around:
        return Math.Abs(source - value) <= (source / 4);

      case EComparisonMode.NotAround:
        return Math.Abs(source - value) > (source / 4);

      case EComparisonMode.Greater:
        return source > value;

      case EComparisonMode.GreaterOrEqual:
        return source >= value;

      case EComparisonMode.Less:
        return source < value;

      case EComparisonMode.LessOrEqual:
        return source <= value;

      case EComparisonMode.NotEqual:
        return source != value;

      case EComparisonMode.And:
        return (source & value) != 0;

      case EComparisonMode.Not:
        return (source & value) == 0;

      default:
        return source == value;
      }
    }

    /// <summary>
    /// Uses this filter's Text and case setting. Modes other than substring and regex fall to an
    /// ordinal comparison, so Less and Greater mean ordinal order.
    /// </summary>
    private bool Compare(string source) {
      switch (_comparison) {
      case EComparisonMode.Around:
        return source.IndexOf(Text, _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;

      case EComparisonMode.NotAround:
        return source.IndexOf(Text, _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0;

      case EComparisonMode.Regex:
        return _regex.IsMatch(source);

      case EComparisonMode.NotRegex:
        return !_regex.IsMatch(source);

      default: {
        var r = string.Compare(source, Text, _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        switch (_comparison) {
        case EComparisonMode.NotEqual:
          return r != 0;

        case EComparisonMode.Less:
          return r < 0;

        case EComparisonMode.LessOrEqual:
          return r <= 0;

        case EComparisonMode.Greater:
          return r > 0;

        case EComparisonMode.GreaterOrEqual:
          return r >= 0;

        default:
          return r == 0;
        }
      }
      }
    }

    /// <summary>
    /// Public variant taking the text and case flag directly. Regex modes are not handled here and
    /// fall through to the ordinal comparison.
    /// </summary>
    public static bool Compare(string source, string text, bool sense, EComparisonMode op = EComparisonMode.Equal) {
      switch (op) {
      case EComparisonMode.Around:
        return source.IndexOf(text, sense ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;

      case EComparisonMode.NotAround:
        return source.IndexOf(text, sense ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0;

      default: {
        var r = string.Compare(source, text, sense ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        switch (op) {
        case EComparisonMode.NotEqual:
          return r != 0;

        case EComparisonMode.Less:
          return r < 0;

        case EComparisonMode.LessOrEqual:
          return r <= 0;

        case EComparisonMode.Greater:
          return r > 0;

        case EComparisonMode.GreaterOrEqual:
          return r >= 0;

        default:
          return r == 0;
        }
      }
      }
    }

    /// <summary>
    /// Checked in this order: a compiled regex first, then a fielded test, then plain text
    /// containment.
    /// </summary>
    public bool IsApplicable(LogData data) {
      if (_regex != null) {
        //unnamed regex
        var f = data.IsMatch(_regex, Field.IsEmpty() ? EFilterField.TXT : Field);
        // NotRegex shares the same regex and only inverts the match result.
        return _comparison == EComparisonMode.NotRegex ? !f : f;
      }

      //fielded filter
      if (IsFielded)
        return ContainsField(data);

      //simple text variation containting
      return data.ContainsString(Text, _caseSensitive, _comparison);
    }

    /// <summary>
    /// With a group mode: AND fails on the first miss; OR succeeds on the first hit; NOT returns
    /// false on the first hit and true only when every child misses. Without one: any Exclude hit
    /// rejects, and otherwise at least one Include must hit. An empty list passes, and so does a
    /// list holding only Exclude filters that all miss.
    /// </summary>
    public static bool IsApplicable(LogData data, IList<LogFilter> fi, EFilterField groupMode = EFilterField.None) {
      if (fi == null || fi.Count <= 0)
        return true;

      // Stays null until some filter decides; a null at the end counts as a pass.
      bool? r = null;

      foreach (var f in fi) {
        var ok = f.IsApplicable(data);
        if (groupMode.IsGrouping()) {
          if (!ok) {
            if (groupMode.IsAnd())
              return false;
            // A miss under OR stores false, so an OR group whose children all miss returns false.
            r = groupMode.IsOr() ? false : true;
          } else {
            if (!groupMode.IsAnd())
              return groupMode.IsOr();
            r = true;
          }
        } else {
          if (f.Mode == EFilterMode.Include) {
            // A later Include miss never clears an earlier hit: [Include "a" misses, Include "b"
            // hits] gives true.
            if (ok)
              r = true;
            else if (!r.HasValue)
              r = false;
          } else if (ok)
            return false;
        }
      }

      return r.HasValue ? r.Value : true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsApplicable(LogData data, PriorityFilter prio, IList<LogFilter> fi) {
      // The priority bit mask is tested first, and the filter list is only evaluated when the
      // entry's priority bit is set.
      return ((data.Priority & ((int)prio)) != 0) && IsApplicable(data, fi);
    }

    /// <summary>
    /// Writes only the filters of the given mode, in the indented multi-line form, starting at
    /// depth 0.
    /// </summary>
    public static string Filters2String(ICollection<LogFilter> li, EFilterMode mode) {
      if (li == null || li.Count == 0)
        return string.Empty;

      var sb = new StringBuilder(512);

      foreach (var f in li) {
        if (f.Mode == mode)
          f.ToString(sb, 0);
      }

      return sb.ToString();
    }

    public LogFilter(string text, EFilterMode mode, bool caseSensitive = false) {
      Mode = mode;
      _caseSensitive = caseSensitive;

      // Only text that starts with "$" and matches FieldedRegex becomes fielded. "$PID>=100" has
      // its field and operator parsed and its value trimmed to "100".
      if (text.StartsWith("$")) {
        var m = FieldedRegex.Match(text);
        if (m.Success) {
          _comparison = m.Result("$2").Deserialize();
          var fs = m.Result("$1");

          EFilterField f;
          // TryParse ignores case, so "$pid" and "$PID" give the same field.
          if (!Enum.TryParse(fs, true, out f)) throw new InvalidOperationException("Unable to parse field token: " + text);
          if (f.IsEmpty()) throw new InvalidOperationException("Token parsed to none: " + text);

          Text = m.Result("$3").Trim();
          // Regex modes are tested as flags; they are allowed only on text fields and throw on
          // numeric, date or time fields.
          if ((_comparison & (EComparisonMode.Regex | EComparisonMode.NotRegex)) != 0) {
            if (f.IsInt() || f.IsDateTime() || f.IsTime()) throw new InvalidOperationException("Regex over numeric and date/time fields is not supported: " + text);
            // The regex always ignores case, whatever the caseSensitive argument.
            _regex = new Regex(Text, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
          } else if (f.IsInt()) {
            if (!int.TryParse(Text, out _numeric)) throw new InvalidOperationException("Unable to parse integer value: " + text);
          } else if (f.IsDateTime()) {
            // Dates are parsed by LogMonitor with the current UTC year passed in.
            if (!LogMonitor.TryGetDateTime(Text, DateTime.UtcNow.Year, out _dateTime)) throw new InvalidOperationException("Unable to parse datetime value: " + text);
          } else if (f.IsTime())
            if (!TimeSpan.TryParse(Text, CultureInfo.CurrentUICulture, out _time)) {
              if (!LogMonitor.TryGetDateTime(Text, DateTime.UtcNow.Year, out _dateTime)) throw new InvalidOperationException("Unable to parse time value: " + text);
              _time = _dateTime.TimeOfDay;
            }

          // Field is only set after every operand has parsed, and each failure throws before this
          // point.
          Field = f;
          _hash = EvaluateHashCode();
          return;
        }
      }

      // Text that does not match, including a "$" string the regex rejects, is kept whole as a
      // plain filter with Field at its default value.
      Text = text;
      _hash = EvaluateHashCode();
    }

    /// <summary>
    /// Splits on ';'. A leading '+' marks Include and a leading '-' marks Exclude, so "-foo;+bar"
    /// gives Exclude "foo" and Include "bar". A sign with nothing after it is skipped, and the case
    /// setting is passed to every filter.
    /// </summary>
    public static List<LogFilter> String2FindFilters(string s, bool caseSensitive) {
      if (string.IsNullOrEmpty(s))
        return new List<LogFilter>();

      var li = new List<LogFilter>(5);

      var arr = s.Split(SplitArray, StringSplitOptions.RemoveEmptyEntries);
      foreach (var v in arr) {
        var f = v.Trim();
        if (string.IsNullOrEmpty(f))
          continue;

        var mode = EFilterMode.Include;

        switch (f[0]) {
        case '+':
          f = f.Substring(1);
          if (f.Length == 0) continue;
          break;

        case '-':
          mode = EFilterMode.Exclude;
          f = f.Substring(1);
          if (f.Length == 0) continue;
          break;
        }

        li.Add(new LogFilter(f, mode, caseSensitive));
      }

      return li;
    }

    /// <summary>
    /// start must point just after an opening brace, so the first unmatched '}' is its partner. For
    /// "a{b}c}" from 0, depth goes 1, 0, -1 and index 5 is returned; -1 means no closing brace was
    /// found.
    /// </summary>
    private static int ClosingBrace(string s, int start) {
      var cnt = 0;

      for (var i = start; i < s.Length; ++i) {
        if (s[i] == '{') {
          ++cnt;
        } else if (s[i] == '}') {
          if (--cnt < 0) return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Example: "a;AND{$PID=1;b};c" gives the plain filter "a", then an AND group holding "$PID=1"
    /// and "b", then the plain filter "c" from the remaining ";c". Group bodies are parsed
    /// recursively with the same mode.
    /// </summary>
    public static List<LogFilter> String2Filters(string s, EFilterMode mode) {
      if (string.IsNullOrEmpty(s))
        return new List<LogFilter>();

      var li = new List<LogFilter>(5);

      var m = GroupRegex.Match(s);
      while (m.Success) {
        if (m.Index > 0)
          ParseSimpleFilters(s.Substring(0, m.Index).Trim(), mode, li);

        var fs = m.Result("$1");
        // Enum.Parse is exact here; GroupRegex can only yield the three upper-case keywords.
        var field = (EFilterField)Enum.Parse(typeof(EFilterField), fs);

        var start = m.Index + m.Length;

        var end = ClosingBrace(s, start);
        // Without a closing brace the rest of the string is taken as the group body, and parsing
        // ends after it.
        var t = (end > 0 ? s.Substring(start, end - start) : s.Substring(start)).Trim();

        var gr = String2Filters(t, mode);
        // A group whose body yields no filters is dropped.
        if (gr != null && gr.Count > 0) {
          var f = new LogFilter(field, mode, gr);
          li.Add(f);
        }

        if (end <= 0)
          return li;

        // Steps past the closing brace; if nothing follows it, there are no more filters to parse.
        if (++end >= s.Length)
          return li;

        s = s.Substring(end).Trim();
        m = GroupRegex.Match(s);
      }

      return ParseSimpleFilters(s, mode, li);
    }

    /// <summary>
    /// Appends to inc and returns the same list, so callers can chain on the result.
    /// </summary>
    private static List<LogFilter> ParseSimpleFilters(string s, EFilterMode mode, List<LogFilter> inc) {
      var arr = s.Split(SplitArray, StringSplitOptions.RemoveEmptyEntries);
      foreach (var v in arr) {
        var f = v.Trim();
        if (!string.IsNullOrEmpty(f))
          inc.Add(new LogFilter(f, mode));
      }

      return inc;
    }

    /// <summary>
    /// Matches a filter by its single-line SmartText form, ignoring case, and only among filters of
    /// the given mode.
    /// </summary>
    public static bool InFilters(IList<LogFilter> li, string text, EFilterMode mode) {
      if (li == null || li.Count <= 0)
        return false;

      foreach (var f in li) {
        if (f.Mode == mode && string.Compare(f.SmartText, text, StringComparison.OrdinalIgnoreCase) == 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Indent -1 selects the single-line form, with no newlines or indentation.
    /// </summary>
    public override string ToString() {
      var sb = new StringBuilder(256);
      ToString(sb, -1);
      return sb.ToString();
    }

    /// <summary>
    /// Two spaces per level: depth 3 gives six spaces, cached after the first request.
    /// </summary>
    private static string GetIndent(int indents) {
      string s;
      if (IndentCache.TryGetValue(indents, out s))
        return s;

      s = new string(' ', indents * 2);
      IndentCache[indents] = s;
      return s;
    }

    /// <summary>
    /// A depth of 0 or more gives one filter per line with children one level deeper. AND over "a"
    /// and "b" at depth 0 becomes "AND{", "  a;", "  b;" and "}" on separate lines; at -1 it
    /// becomes "AND{a;b;}".
    /// </summary>
    private void
    ToString(StringBuilder sb, int indent) {
      if (indent > 0) sb.Append(GetIndent(indent));

      switch (Field) {
      case EFilterField.None:
        sb.Append(Text);
        sb.Append(";");
        break;

      case EFilterField.AND:
      case EFilterField.OR:
      case EFilterField.NOT:
        sb.Append(Field);
        sb.Append("{");

        if (indent >= 0) {
          sb.AppendLine();
          ++indent;
        }

        Filters2String(sb, Children, indent);

        if (indent > 0) {
          --indent;
          sb.Append(GetIndent(indent));
        }

        sb.Append("}");
        break;

      default:
        // Fielded filters are written as "$" plus field, operator token and value, the same shape
        // FieldedRegex reads back.
        sb.Append("$" + Field + _comparison.Serialize() + Text);
        sb.Append(";");
        break;
      }

      if (indent >= 0) sb.AppendLine();
    }

    private static void Filters2String(StringBuilder sb, ICollection<LogFilter> filters, int indent) {
      foreach (var f in filters)
        f.ToString(sb, indent);
    }

    /// <summary>
    /// Rebuilt by ToString on every read, not stored.
    /// </summary>
    public string SmartText {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return ToString(); }
    }

    private bool IsFielded {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      [TargetedPatchingOptOut("Performance critical")]
      get { return Field != EFilterField.None; }
    }

    private bool IsRegexFielded {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      [TargetedPatchingOptOut("Performance critical")]
      get { return (Field & (EFilterField.PIN | EFilterField.SRC | EFilterField.MOD | EFilterField.MSG | EFilterField.TXT)) != 0; }
    }

    /// <summary>
    /// Children are copied only when field is a group; for any other field they are dropped and
    /// Children is null.
    /// </summary>
    public LogFilter(
      EFilterMode mode,
      EFilterField field,
      ICollection<LogFilter> children,
      bool caseSensitive = false) {
      Mode = mode;
      Field = field;
      _caseSensitive = caseSensitive;

      Children = children != null && field.IsGrouping() ? new List<LogFilter>(children) : null;

      _hash = EvaluateHashCode();
    }

    /// <summary>
    /// Used by String2Filters for parsed groups; the list is stored as given, not copied.
    /// </summary>
    private LogFilter(EFilterField field,
      EFilterMode mode,
      List<LogFilter> subs) {
      Mode = mode;
      Field = field;
      Children = subs;
      _hash = EvaluateHashCode();
    }

    /// <summary>
    /// Mixes mode, comparison, field, numeric operand, text hash and the combined child hashes. The
    /// date, time and case settings are not part of it.
    /// </summary>
    private int EvaluateHashCode() {
      return Combine((int)Mode, (int)_comparison, (int)Field, _numeric, (Text ?? string.Empty).GetHashCode(), Combine(Children));
    }

    private static int Combine(ICollection<LogFilter> li) {
      // Starting value for the child hash, so a missing or empty child list still gives this fixed
      // value.
      var h = 0X3FDCE5;
      if (li != null && li.Count > 0) {
        foreach (var f in li)
          h = Combine(h, f.GetHashCode());
      }

      return h;
    }

    /// <summary>
    /// Multiplies by 33 and XORs in the next value: Combine(1, 2) is 33 XOR 2, which is 35.
    /// </summary>
    private static int Combine(int code1, int code2) {
      return ((code1 << 5) + code1) ^ code2;
    }

    /// <summary>
    /// The first value passed is the seed, so in EvaluateHashCode the mode starts the chain.
    /// </summary>
    private static int Combine(int seed, params int[] args) {
      var h = seed;
      foreach (var c in args)
        h = Combine(h, c);
      return h;
    }

    public override int GetHashCode() { return _hash; }

    /// <summary>
    /// Two filters are equal exactly when their stored hashes are equal; no other field is
    /// compared.
    /// </summary>
    public override bool Equals(object obj) {
      var f = obj as LogFilter;
      if (f == null) return false;
      return f._hash == _hash;
    }
  }
}
