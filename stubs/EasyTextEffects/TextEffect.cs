// Stand-in for EasyTextEffects.TextEffect (Easy Text Effects package): holds its effect entries and which manual ones are started; no rendering.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EasyTextEffects
{
    public enum TextEffectType
    {
        Global
    }

    [Serializable]
    public class TextEffectEntry
    {
        public enum TriggerWhen
        {
            Manual
        }

        public string tag;
        public TextEffectType effectType;
        public TriggerWhen triggerWhen;
    }

    public class TextEffectStatus
    {
        public string Tag { get; }
        public bool Started { get; }

        public TextEffectStatus(string tag, bool started)
        {
            Tag = tag;
            Started = started;
        }
    }

    public class TextEffect : MonoBehaviour
    {
        [SerializeField] private List<TextEffectEntry> effects = new List<TextEffectEntry>();

        [NonSerialized] private HashSet<string> startedTags = new HashSet<string>();

        public void StartManualEffect(string tag)
        {
            foreach (TextEffectEntry entry in effects)
            {
                if (entry.tag == tag && entry.triggerWhen == TextEffectEntry.TriggerWhen.Manual)
                {
                    startedTags.Add(tag);
                }
            }
        }

        public void StopManualEffects()
        {
            startedTags.Clear();
        }

        public List<TextEffectStatus> QueryEffectStatuses(TextEffectType effectType, TextEffectEntry.TriggerWhen triggerWhen)
        {
            List<TextEffectStatus> statuses = new List<TextEffectStatus>();
            foreach (TextEffectEntry entry in effects)
            {
                if (entry.effectType == effectType && entry.triggerWhen == triggerWhen)
                {
                    statuses.Add(new TextEffectStatus(entry.tag, startedTags.Contains(entry.tag)));
                }
            }
            return statuses;
        }
    }
}
