// Stand-in for Yarn Spinner's Yarn.Unity types: attributes, lines, options, presenters, variable storage, project (not Yarn Spinner's code).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Yarn.Unity
{
    /// <summary>
    /// YarnProject.FromSource builds a project from raw script text, with a base localization plus
    /// one localization for each extra locale code, each named after its code. GetLocalization
    /// falls back to the base localization for an unknown code. The Program property parses the
    /// source again whenever it differs from the last parsed text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class YarnCommandAttribute : Attribute
    {
        public string Name { get; }
        public YarnCommandAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class YarnFunctionAttribute : Attribute
    {
        public string Name { get; }
        public YarnFunctionAttribute(string name) { Name = name; }
    }

    public class LocalizedLine
    {
        public string CharacterName { get; set; }
        public MarkupParseResult Text { get; set; }
        public MarkupParseResult TextWithoutCharacterName { get; set; }
    }

    public class DialogueOption
    {
        public int DialogueOptionID { get; set; }
        public LocalizedLine Line { get; set; }
        public bool IsAvailable { get; set; } = true;
    }

    public readonly struct LineCancellationToken
    {
        public CancellationToken HurryUpToken { get; }
        public CancellationToken NextLineToken { get; }
        public LineCancellationToken(CancellationToken hurryUp, CancellationToken nextLine) { HurryUpToken = hurryUp; NextLineToken = nextLine; }
    }

    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public virtual YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;
        public virtual YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;
        public abstract YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token);
        public abstract YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] options, CancellationToken cancellationToken);
    }

    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract void Clear();
        public abstract bool Contains(string variableName);
        public abstract (Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools) GetAllVariables();
        public abstract void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true);
        public abstract void SetValue(string variableName, string stringValue);
        public abstract void SetValue(string variableName, float floatValue);
        public abstract void SetValue(string variableName, bool boolValue);
        public abstract bool TryGetValue<T>(string variableName, out T result);
    }

    public class Localization : ScriptableObject
    {
        [SerializeField] string localeCode;
        public string LocaleCode { get => localeCode; set => localeCode = value; }
    }

    public class YarnProject : ScriptableObject
    {
        [SerializeField] string source;
        [SerializeField] List<Localization> localizations = new List<Localization>();
        public Localization baseLocalization;
        Program program;
        string parsedSource;

        public static YarnProject FromSource(string yarnSource, string baseLocale = "en", params string[] otherLocales)
        {
            var project = CreateInstance<YarnProject>();
            project.source = yarnSource;
            project.baseLocalization = NewLocalization(baseLocale);
            foreach (var code in otherLocales) project.localizations.Add(NewLocalization(code));
            return project;
        }

        static Localization NewLocalization(string code)
        {
            var l = CreateInstance<Localization>();
            l.LocaleCode = code;
            l.name = code;
            return l;
        }

        public Localization GetLocalization(string localeCode)
        {
            if (baseLocalization != null && baseLocalization.LocaleCode == localeCode) return baseLocalization;
            foreach (var l in localizations) if (l != null && l.LocaleCode == localeCode) return l;
            return baseLocalization;
        }

        internal Program Program
        {
            get
            {
                if (program == null || parsedSource != source) { program = Program.Parse(source); parsedSource = source; }
                return program;
            }
        }
    }
}
