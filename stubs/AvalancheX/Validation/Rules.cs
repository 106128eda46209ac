// Stand-in for the AvalancheX framework: validation rules, checked per property and kept as broken rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Validation
{
    public delegate RuleResult RuleHandler(object target, RuleArgs e);

    public class RuleArgs
    {
        public RuleArgs(IPropertyInfo propertyInfo) { PropertyInfo = propertyInfo; }
        public IPropertyInfo PropertyInfo { get; }
        public string PropertyName => PropertyInfo.Name;
    }

    /// <summary>A rule's outcome: true, or false with a message. A string converts to a failure with that message.</summary>
    public class RuleResult
    {
        public RuleResult(bool result, string description = null) { Result = result; Description = description; }
        public bool Result { get; }
        public string Description { get; }
        public static RuleResult Success => new RuleResult(true);
        public static implicit operator RuleResult(bool result) => new RuleResult(result);
        public static implicit operator RuleResult(string description) => new RuleResult(false, description);
    }

    public class BrokenRule
    {
        public string Property { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The rules of one object: AddRule per property, ordered by priority; CheckRules runs them.</summary>
    public class ValidationRules
    {
        private readonly object _target;
        private readonly List<(RuleHandler Handler, RuleArgs Args, int Priority)> _rules = new List<(RuleHandler, RuleArgs, int)>();
        private readonly List<(string Property, string Dependent)> _dependencies = new List<(string, string)>();
        private readonly Dictionary<string, string> _broken = new Dictionary<string, string>();

        public ValidationRules(object target) { _target = target; }

        public void AddRule(RuleHandler handler, RuleArgs args, int priority = 0) => _rules.Add((handler, args, priority));

        public void AddDependentProperty(IPropertyInfo property, IPropertyInfo dependent, bool bidirectional = false)
        {
            _dependencies.Add((property.Name, dependent.Name));
            if (bidirectional) _dependencies.Add((dependent.Name, property.Name));
        }

        public void CheckRules()
        {
            foreach (var name in _rules.Select(r => r.Args.PropertyName).Distinct().ToList()) Check(name);
        }


        public void CheckRules(string propertyName)
        {
            Check(propertyName);
            foreach (var d in _dependencies.Where(d => d.Property == propertyName).Select(d => d.Dependent).Distinct().ToList())
                Check(d);
        }

        private void Check(string propertyName)
        {
            _broken.Remove(propertyName);
            foreach (var rule in _rules.Where(r => r.Args.PropertyName == propertyName).OrderBy(r => r.Priority))
            {
                var result = rule.Handler(_target, rule.Args);
                if (!result.Result)
                {
                    _broken[propertyName] = result.Description ?? (rule.Args.PropertyInfo.FriendlyName + " is not valid.");
                    return;
                }
            }
        }

        public bool IsValid => _broken.Count == 0;
        public IEnumerable<BrokenRule> BrokenRules => _broken.Select(b => new BrokenRule { Property = b.Key, Description = b.Value });
        public string GetError(string propertyName) => _broken.TryGetValue(propertyName ?? "", out var d) ? d : null;
    }

    /// <summary>Common rules; each reads the property through the target's field values.</summary>
    public static class CommonRules
    {
        public static class RegExPatterns
        {
            public const string EmailPattern = @"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}$";
        }

        public class MaxLengthRuleArgs : RuleArgs
        {
            public MaxLengthRuleArgs(IPropertyInfo pi, int maxLength) : base(pi) { MaxLength = maxLength; }
            public int MaxLength { get; }
        }

        public class MinLengthRuleArgs : RuleArgs
        {
            public MinLengthRuleArgs(IPropertyInfo pi, int minLength) : base(pi) { MinLength = minLength; }
            public int MinLength { get; }
        }

        public class MinValueRuleArgs<T> : RuleArgs
        {
            public MinValueRuleArgs(IPropertyInfo pi, T minValue, bool invalidIfEqual = false) : base(pi) { MinValue = minValue; InvalidIfEqual = invalidIfEqual; }
            public T MinValue { get; }
            public bool InvalidIfEqual { get; }
        }

        public class RegExRuleArgs : RuleArgs
        {
            public enum NullResultOptions { Failure, Success }
            public RegExRuleArgs(IPropertyInfo pi, string pattern, NullResultOptions nullResult = NullResultOptions.Failure) : base(pi) { Pattern = pattern; NullResult = nullResult; }
            public string Pattern { get; }
            public NullResultOptions NullResult { get; }
        }

        private static object Value(object target, RuleArgs e) => ((IPropertyValueSource)target).GetPropertyValue(e.PropertyInfo);

        public static RuleResult ValueRequired<T>(object target, RuleArgs e)
        {
            var v = Value(target, e);
            bool ok = !Data.DataValue.IsNotSet(v) && !(v is string s && s.Trim().Length == 0);
            return ok ? RuleResult.Success : (RuleResult)(e.PropertyInfo.FriendlyName + " is required.");
        }

        public static RuleResult StringMaxLength(object target, RuleArgs e)
        {
            var a = (MaxLengthRuleArgs)e;
            return ((string)Value(target, e) ?? "").Length <= a.MaxLength ? RuleResult.Success
                : (RuleResult)string.Format("{0} may have at most {1} characters.", e.PropertyInfo.FriendlyName, a.MaxLength);
        }

        public static RuleResult StringMinLength(object target, RuleArgs e)
        {
            var a = (MinLengthRuleArgs)e;
            return ((string)Value(target, e) ?? "").Length >= a.MinLength ? RuleResult.Success
                : (RuleResult)string.Format("{0} must have at least {1} characters.", e.PropertyInfo.FriendlyName, a.MinLength);
        }

        public static RuleResult MinValue<T>(object target, RuleArgs e) where T : IComparable
        {
            var a = (MinValueRuleArgs<T>)e;
            var v = Value(target, e);
            if (Data.DataValue.IsNotSet(v)) return RuleResult.Success; // a value not set is the required rule's work
            int c = ((T)v).CompareTo(a.MinValue);
            return (c > 0 || (c == 0 && !a.InvalidIfEqual)) ? RuleResult.Success
                : (RuleResult)string.Format("{0} must be at least {1}.", e.PropertyInfo.FriendlyName, a.MinValue);
        }

        public static RuleResult RegExMatch(object target, RuleArgs e)
        {
            var a = (RegExRuleArgs)e;
            var v = Value(target, e) as string;
            if (v == null) return a.NullResult == RegExRuleArgs.NullResultOptions.Success;
            return Regex.IsMatch(v, a.Pattern) ? RuleResult.Success : (RuleResult)(e.PropertyInfo.FriendlyName + " has a wrong format.");
        }
    }

    /// <summary>Lets the common rules read a property of the target.</summary>
    public interface IPropertyValueSource
    {
        object GetPropertyValue(IPropertyInfo propertyInfo);
    }
}
