// Stand-in for the Spine runtime (spine-csharp): skeleton data, skeletons and the animation state that plays tracks through time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[4];
        public int Count;

        public void Add(T item)
        {
            EnsureCapacity(Count + 1);
            Items[Count++] = item;
        }

        public void EnsureCapacity(int min)
        {
            if (Items.Length < min)
            {
                Array.Resize(ref Items, Math.Max(min, Items.Length * 2));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // The named parts of skeleton data (event kinds, skins, animations) show as their names.
    public abstract class NamedData
    {
        public string Name { get; private set; }

        protected NamedData(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class EventData : NamedData
    {
        public EventData(string name) : base(name)
        {
        }
    }

    public class Event
    {
        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public override string ToString()
        {
            return Data.Name;
        }
    }

    public class Skin : NamedData
    {
        public Skin(string name) : base(name)
        {
        }
    }

    public class Animation : NamedData
    {
        public float Duration { get; set; }
        // The key frames of the event timeline, in time order.
        internal readonly List<Event> events = new List<Event>();

        public Animation(string name, float duration) : base(name)
        {
            Duration = duration;
        }
    }

    // No skeleton files exist here, so the data makes what is asked for: each animation lasts
    // DefaultDuration and, unless it is an idle loop, carries a "hit" event at its midpoint (the
    // event the characters' attack logic waits for).
    public class SkeletonData
    {
        public const float DefaultDuration = 1f;

        public string Name { get; set; }
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public ExposedList<EventData> Events { get; } = new ExposedList<EventData>();
        public Skin DefaultSkin { get; private set; }

        public SkeletonData(string name)
        {
            Name = name;
            DefaultSkin = FindSkin("default");
        }

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null)
            {
                throw new ArgumentNullException(nameof(animationName));
            }
            // spine-csharp's FindAnimation returns null for a name it lacks; here such a name is
            // answered by a new animation added to the data.
            return FindOrAdd(Animations, animationName, name =>
            {
                Animation created = new Animation(name, DefaultDuration);
                if (!name.StartsWith("idle", StringComparison.OrdinalIgnoreCase))
                {
                    created.events.Add(new Event(DefaultDuration * 0.5f, FindEvent("hit")));
                }
                return created;
            });
        }

        /// <summary>
        /// An unknown name gives a new empty skin here, and a null name gives a skin named null;
        /// spine-csharp's FindSkin returns null for an unknown name and throws on a null one.
        /// </summary>
        public Skin FindSkin(string skinName)
        {
            return FindOrAdd(Skins, skinName, name => new Skin(name));
        }

        /// <summary>
        /// As with skins, an unknown event name is added here, where spine-csharp returns null.
        /// </summary>
        public EventData FindEvent(string eventDataName)
        {
            return FindOrAdd(Events, eventDataName, name => new EventData(name));
        }

        private static T FindOrAdd<T>(ExposedList<T> list, string name, Func<string, T> create) where T : NamedData
        {
            foreach (T item in list)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            T created = create(name);
            list.Add(created);
            return created;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Skeleton
    {
        // Attachments set by name per slot; the setup pose has none set.
        private readonly Dictionary<string, string> attachments = new Dictionary<string, string>();

        public SkeletonData Data { get; private set; }
        public Skin Skin { get; private set; }
        public float A { get; set; } = 1f;
        public bool FlipX { get; set; }

        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Skin = data.DefaultSkin;
        }

        /// <summary>
        /// An unknown skin name is added to the data and set here; spine-csharp throws an
        /// ArgumentException when the skin is not found.
        /// </summary>
        public void SetSkin(string skinName)
        {
            SetSkin(Data.FindSkin(skinName));
        }

        /// <summary>
        /// A null skin falls back to the default skin here; spine-csharp stores null as the
        /// skeleton's skin.
        /// </summary>
        public void SetSkin(Skin newSkin)
        {
            Skin = newSkin ?? Data.DefaultSkin;
        }

        /// <summary>
        /// Any slot and attachment name is stored as given here; spine-csharp throws when the slot
        /// or the attachment cannot be found.
        /// </summary>
        public void SetAttachment(string slotName, string attachmentName)
        {
            attachments[slotName] = attachmentName;
        }

        public void SetToSetupPose()
        {
            SetSlotsToSetupPose(null);
        }

        /// <summary>
        /// Empty here, as this skeleton has no bones; spine-csharp resets each bone to its setup
        /// transform.
        /// </summary>
        public void SetBonesToSetupPose()
        {
        }

        // Resets every slot's attachment except those of the slots named in keep.
        public void SetSlotsToSetupPose(IEnumerable<string> keep)
        {
            HashSet<string> kept = keep == null ? null : new HashSet<string>(keep);
            foreach (string slot in new List<string>(attachments.Keys))
            {
                if (kept == null || !kept.Contains(slot))
                {
                    attachments.Remove(slot);
                }
            }
        }
    }

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float Time { get; set; }
        public TrackEntry Next { get; internal set; }
        public bool IsComplete => Time >= Animation.Duration;
        // The time played up to by the last update; below zero before the first.
        internal float LastTime = -1f;

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    // Plays one entry per track through time; each Update fires the entry's events that fall in
    // the elapsed span, Complete at the end of every loop, and moves on to queued entries.
    // Handlers may change the tracks while they run; the update then stops with that track.
    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate Start, End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        public SkeletonData Data { get; private set; }
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        public AnimationState(SkeletonData data)
        {
            Data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Data.FindAnimation(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            TrackEntry entry = new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop };
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, Data.FindAnimation(animationName), loop, delay);
        }

        // A delay of zero or less counts from the end of the entry it follows.
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            TrackEntry entry = new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop };
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                entry.Delay = Math.Max(0f, delay);
                return entry;
            }
            while (last.Next != null)
            {
                last = last.Next;
            }
            last.Next = entry;
            entry.Delay = delay > 0f ? delay : delay + (last.Loop ? last.Animation.Duration : Math.Max(last.Animation.Duration, last.Time));
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current != null)
            {
                Tracks.Items[trackIndex] = null;
                FireEnd(current);
            }
        }

        public void ClearTracks()
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                ClearTrack(i);
            }
        }

        /// <summary>
        /// Event and Complete fire from Update here; in spine-csharp they come from Apply, which
        /// poses a skeleton and has no counterpart in this stub.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                TrackEntry entry = Tracks.Items[i];
                if (entry != null)
                {
                    UpdateEntry(i, entry, delta);
                }
            }
        }

        private void UpdateEntry(int trackIndex, TrackEntry entry, float delta)
        {
            // An entry added to an empty track with a delay waits before it starts playing.
            if (entry.LastTime < 0f && entry.Delay > 0f)
            {
                entry.Delay -= delta;
                if (entry.Delay > 0f)
                {
                    return;
                }
                delta = -entry.Delay;
                entry.Delay = 0f;
            }

            float start = entry.LastTime;
            float end = entry.Time + delta;
            entry.Time = end;
            entry.LastTime = end;
            float duration = entry.Animation.Duration;

            int lastCycle = !entry.Loop || duration <= 0f ? 0 : (int)(end / duration);
            for (int cycle = start < 0f || duration <= 0f ? 0 : (int)(start / duration); cycle <= lastCycle; cycle++)
            {
                float offset = cycle * duration;
                foreach (Event e in entry.Animation.events)
                {
                    float t = offset + e.Time;
                    if (t > start && t <= end)
                    {
                        Event?.Invoke(this, trackIndex, e);
                        if (GetCurrent(trackIndex) != entry)
                        {
                            return;
                        }
                    }
                }
                float cycleEnd = offset + duration;
                if (cycleEnd > start && cycleEnd <= end)
                {
                    Complete?.Invoke(this, trackIndex, cycle + 1);
                    if (GetCurrent(trackIndex) != entry)
                    {
                        return;
                    }
                }
            }

            TrackEntry next = entry.Next;
            if (next != null && entry.Time >= next.Delay)
            {
                next.Delay = 0f;
                SetCurrent(trackIndex, next);
            }
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            Tracks.EnsureCapacity(trackIndex + 1);
            Tracks.Count = Math.Max(Tracks.Count, trackIndex + 1);
            TrackEntry current = Tracks.Items[trackIndex];
            Tracks.Items[trackIndex] = entry;
            if (current != null)
            {
                FireEnd(current);
            }
            if (Tracks.Items[trackIndex] == entry)
            {
                Start?.Invoke(this, trackIndex);
            }
        }

        private void FireEnd(TrackEntry entry)
        {
            End?.Invoke(this, entry.TrackIndex);
        }
    }

    // Spine's JSON reader: objects become Dictionary<string, object>, arrays List<object>,
    // numbers float.
    public static class Json
    {
        public static object Deserialize(TextReader text)
        {
            using (JsonDocument document = JsonDocument.Parse(text.ReadToEnd()))
            {
                return Convert(document.RootElement);
            }
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = Convert(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetSingle();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
