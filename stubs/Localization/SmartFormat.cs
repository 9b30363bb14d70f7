// Stand-in for UnityEngine.Localization.SmartFormat (com.unity.localization's copy of SmartFormat): the smart formatter, its parser and parsed format, and the persistent variables (IVariable, IntVariable, StringVariable). The formatting itself is handed on to the SmartFormat package.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat.Core.Parsing;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.SmartFormat
{
    /// <summary>
    /// Formats smart strings: {0} for arguments, {NAME} for a LocalizedString's local variables, and
    /// the formatter extensions of SmartFormat (plural, choose, conditional, list ...).
    /// </summary>
    public class SmartFormatter
    {
        private readonly global::SmartFormat.SmartFormatter m_Formatter;
        private readonly LocalVariablesSource m_LocalVariables = new LocalVariablesSource();

        public SmartFormatter()
        {
            m_Formatter = global::SmartFormat.Smart.CreateDefaultSmartFormat();
            // Local variables come first, so {NAME} finds a variable before anything else.
            m_Formatter.InsertExtension(0, m_LocalVariables);
            Parser = new Parser(m_Formatter.Parser);
        }

        public Parser Parser { get; }

        /// <summary>The names of the formatter extensions that can be called by name, e.g. "plural" or "choose".</summary>
        public List<string> GetNotEmptyFormatterExtensionNames()
        {
            List<string> names = new List<string>();
            foreach (global::SmartFormat.Core.Extensions.IFormatter formatter in m_Formatter.GetFormatterExtensions())
            {
                if (!string.IsNullOrEmpty(formatter.Name))
                {
                    names.Add(formatter.Name);
                }
            }
            return names;
        }

        internal string FormatWithVariables(IFormatProvider provider, string format, IList<object> args, IReadOnlyDictionary<string, IVariable> localVariables)
        {
            IReadOnlyDictionary<string, IVariable> outer = m_LocalVariables.Current;
            m_LocalVariables.Current = localVariables;
            try
            {
                return m_Formatter.Format(provider, format, args ?? Array.Empty<object>());
            }
            finally
            {
                m_LocalVariables.Current = outer;
            }
        }

        /// <summary>Evaluates a placeholder's first selector against the local variables of the string being formatted.</summary>
        private sealed class LocalVariablesSource : global::SmartFormat.Core.Extensions.ISource
        {
            [ThreadStatic] private static IReadOnlyDictionary<string, IVariable> t_Current;

            public IReadOnlyDictionary<string, IVariable> Current
            {
                get => t_Current;
                set => t_Current = value;
            }

            public bool TryEvaluateSelector(global::SmartFormat.Core.Extensions.ISelectorInfo selectorInfo)
            {
                if (t_Current == null || selectorInfo.SelectorIndex != 0 || selectorInfo.SelectorText == null)
                {
                    return false;
                }
                if (t_Current.TryGetValue(selectorInfo.SelectorText, out IVariable variable) && variable != null)
                {
                    selectorInfo.Result = variable.GetSourceValue(selectorInfo);
                    return true;
                }
                return false;
            }
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.Core.Parsing
{
    /// <summary>Splits a smart string into literal text and placeholders.</summary>
    public class Parser
    {
        private readonly global::SmartFormat.Core.Parsing.Parser m_Parser;

        internal Parser(global::SmartFormat.Core.Parsing.Parser parser)
        {
            m_Parser = parser;
        }

        /// <summary>
        /// Parses a format string. The formatter names are accepted for the caller's sake; the
        /// parser recognises the registered formatters itself.
        /// </summary>
        public Format ParseFormat(string format, IList<string> formatterExtensionNames)
        {
            Format result = new Format();
            using (global::SmartFormat.Core.Parsing.Format parsed = m_Parser.ParseFormat(format ?? ""))
            {
                foreach (global::SmartFormat.Core.Parsing.FormatItem item in parsed.Items)
                {
                    if (item is global::SmartFormat.Core.Parsing.LiteralText)
                    {
                        result.Items.Add(new LiteralText(item.RawText));
                    }
                    else
                    {
                        result.Items.Add(new Placeholder(item.RawText));
                    }
                }
            }
            return result;
        }
    }

    /// <summary>A parsed smart string: its items in order.</summary>
    public class Format
    {
        public List<FormatItem> Items { get; } = new List<FormatItem>();
    }

    public abstract class FormatItem
    {
        protected FormatItem(string rawText)
        {
            RawText = rawText;
        }

        public string RawText { get; }

        public override string ToString() => RawText;
    }

    /// <summary>Text outside any placeholder.</summary>
    public class LiteralText : FormatItem
    {
        public LiteralText(string rawText) : base(rawText)
        {
        }
    }

    /// <summary>A {...} placeholder.</summary>
    public class Placeholder : FormatItem
    {
        public Placeholder(string rawText) : base(rawText)
        {
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    /// <summary>A value that a smart string can name, e.g. a LocalizedString's local variable.</summary>
    public interface IVariable
    {
        object GetSourceValue(global::SmartFormat.Core.Extensions.ISelectorInfo selector);
    }

    [Serializable]
    public class Variable<T> : IVariable
    {
        [SerializeField] private T m_Value;

        public T Value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public object GetSourceValue(global::SmartFormat.Core.Extensions.ISelectorInfo selector) => Value;

        public override string ToString() => Value?.ToString() ?? "";
    }

    [Serializable]
    public class IntVariable : Variable<int>
    {
    }

    [Serializable]
    public class StringVariable : Variable<string>
    {
    }
}
