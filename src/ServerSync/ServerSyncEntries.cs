/*
 * Wraps BepInEx config entries and custom values so a value assigned locally can either go live at
 * once or be stored aside in LocalBaseValue. The AssignLocalValue methods choose between the two,
 * one by checking whether a local base value is already held, the other by checking localIsOwner.
 */
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
    public object? LocalBaseValue;

    public abstract ConfigEntryBase BaseConfig { get; }

    public bool SynchronizedConfig = true;
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
    public readonly ConfigEntry<T> SourceConfig;

    public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

    public override ConfigEntryBase BaseConfig => SourceConfig;

    public T Value
    {
        get => SourceConfig.Value;
        set => SourceConfig.Value = value;
    }

    public void AssignLocalValue(T value)
    {
        // With no stored local value the live config entry is written; otherwise only
        // LocalBaseValue changes and the live value stays as it is.
        if (LocalBaseValue == null)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
    public T Value
    {
        get => (T)BoxedValue!;
        set => BoxedValue = value;
    }

    /// <summary>
    /// The base receives typeof(T), and the initial value is then stored through the Value setter
    /// into BoxedValue.
    /// </summary>
    public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!, int priority = 0) : base(configSync, identifier, typeof(T), priority)
    {
        Value = value;
    }

    public void AssignLocalValue(T value)
    {
        if (localIsOwner)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}

internal class ConfigurationManagerAttributes
{
    [UsedImplicitly] public bool? ReadOnly = false;
}
