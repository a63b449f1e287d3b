/*
 * Keeps one process-wide, string-keyed store of object settings that the parts share through
 * DataBucket. Every read, write and key check locks the inner dictionary, so threads may use the
 * store at once. A write notes whether the key already existed, stores the value, and then raises
 * SettingsBucketChanged with Add or Set. Reads raise no event.
 */
#region

using System.Collections.Generic;

#endregion

namespace Bible.Common.Data
{
    /// <summary>
    /// What happened to a shared setting.
    /// </summary>
    public enum SettingsBucketActionType
    {
        None,
        Read,
        ReadByte,
        ReadObject,
        Add,
        Set,
        AddRange,
        SetAll,
    }

    public class SettingsBucketChangedEvantArgs
    {
        public SettingsBucketChangedEvantArgs(string key, SettingsBucketActionType actionType)
        {
            Key = key;
            ActionType = actionType;
        }

        public string Key { get; private set; }

        public SettingsBucketActionType ActionType { get; private set; }
    }

    public delegate void SettingsBucketChangedHandler(object sender, SettingsBucketChangedEvantArgs e);

    /// <summary>
    /// In-memory settings that the parts share while the program runs. A write raises
    /// SettingsBucketChanged (Add for a new key, Set otherwise); a read raises nothing.
    /// </summary>
    public class SettingsBucket
    {
        /// <summary>
        /// The single shared instance that DataBucket returns; it is created once, when the class
        /// is first used.
        /// </summary>
        private static readonly SettingsBucket _dataBucket = new SettingsBucket();

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event SettingsBucketChangedHandler SettingsBucketChanged;

        public static SettingsBucket DataBucket
        {
            get { return _dataBucket; }
        }

        public object this[string key]
        {
            get
            {
                lock (_values)
                {
                    // A missing key throws KeyNotFoundException, so GetObjectFromSettingsBucket
                    // calls ContainsKey first.
                    return _values[key];
                }
            }
            set
            {
                SettingsBucketActionType actionType;
                lock (_values)
                {
                    // The existence check happens under the same lock as the write, so only one
                    // writer can report Add for a key. Writing "x" twice reports Add and then Set.
                    actionType = _values.ContainsKey(key) ? SettingsBucketActionType.Set : SettingsBucketActionType.Add;
                    _values[key] = value;
                }

                // The event is raised after the lock is released, so a subscriber may use the
                // bucket again. Copying the handler to a local means an unsubscribe between the
                // check and the call cannot make it null.
                SettingsBucketChangedHandler handler = SettingsBucketChanged;
                if (handler != null)
                {
                    handler(this, new SettingsBucketChangedEvantArgs(key, actionType));
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }
    }
}
