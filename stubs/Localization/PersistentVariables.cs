// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables (Unity Localization package): variables a LocalizedString hands to SmartFormat by name.
using SmartFormat.Core.Extensions;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue(ISelectorInfo selector);
    }

    public class Variable<T> : IVariable
    {
        /// <summary>
        /// Setting Value raises no ValueChanged event here, unlike the Localization package.
        /// </summary>
        public T Value { get; set; }

        public object GetSourceValue(ISelectorInfo selector)
        {
            return Value;
        }

        public override string ToString()
        {
            return Value?.ToString();
        }
    }

    public class StringVariable : Variable<string>
    {
    }

    public class IntVariable : Variable<int>
    {
    }
}
