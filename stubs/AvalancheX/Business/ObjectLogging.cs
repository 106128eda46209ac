// Stand-in for the AvalancheX framework: object logging (the kind of change log an object asks for, history keys of properties).
using System;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Business.ObjectLogging
{
    public enum LogType { None, Change, Update, PartnerLink }

    /// <summary>An object that tells the change log how to record it.</summary>
    public interface ILogChange
    {
        LogType LogType { get; }
    }

    /// <summary>Marks a property whose changes go to the history under a key, for the object the key property and the getter name.</summary>
    public class LogHistory : IPropertyMetadata
    {
        public LogHistory(string key, IPropertyInfo keyProperty, Func<object, IPropertyInfo, object> getValue) { }
    }
}
