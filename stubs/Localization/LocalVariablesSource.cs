// Stand-in for the Unity Localization package's local-variables source (UnityEngine.Localization.SmartFormat): lets SmartFormat resolve {name} from a LocalizedString's variables.
using System.Collections.Generic;
using SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.SmartFormat
{
    // Rides as the last formatting argument, after the positional Arguments.
    internal class LocalVariables
    {
        public IDictionary<string, IVariable> Variables;
    }

    internal class LocalVariablesSource : ISource
    {
        public bool TryEvaluateSelector(ISelectorInfo selectorInfo)
        {
            IList<object> args = selectorInfo.FormatDetails.OriginalArgs;
            if (selectorInfo.SelectorIndex != 0 || args == null || args.Count == 0 || !(args[args.Count - 1] is LocalVariables local))
            {
                return false;
            }
            if (!local.Variables.TryGetValue(selectorInfo.SelectorText, out IVariable variable))
            {
                return false;
            }
            selectorInfo.Result = variable.GetSourceValue(selectorInfo);
            return true;
        }
    }
}
