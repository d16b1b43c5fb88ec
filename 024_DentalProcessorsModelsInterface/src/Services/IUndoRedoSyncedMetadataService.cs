using System.Runtime.CompilerServices;

namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Holds the state (host object, undo handle, additional parts and metadata-tag subscriptions)
/// for one control participating in metadata-backed undo.
/// </summary>
public interface IUndoRedoSyncMetadataModel : IDisposable
{
    /// <summary>
    /// The active host object whose metadata is synchronized.
    /// </summary>
    ViewerObject SyncObject { get; }

    /// <summary>
    /// Undo handle currently valid for the active host object.
    /// </summary>
    IUndoRedoControlInformationDotNet UndoRedo { get; }

    /// <summary>
    /// Additional parts whose metadata is also synchronized.
    /// </summary>
    IList<ViewerObject> AdditionalSyncParts { get; }

    /// <summary>
    /// Metadata tags currently subscribed, kept as tag/property-name pairs.
    /// </summary>
    IDictionary<string, string> UsedTagsWithPropertiesToNotify { get; }
}

/// <summary>
/// Keeps a control's bound value synchronized with a metadata value on its host object
/// and handles metadata-backed undo redo.
/// </summary>
public interface IUndoRedoSyncedMetadataService
{
    /// <summary> Default time in milliseconds after which the apply action is executed.</summary>
    public const int DefaultTimerApplyAfterMiliseconds = 200;

    /// <summary> Default time in milliseconds after which the change is finalized.</summary>
    public const int DefaultTimerFinalizeAfterMiliseconds = 1000;

    /// <summary> Creates <see cref="IUndoRedoSyncMetadataModel"/>.</summary>
    /// <param name="iundoRedo">Initial host object's undo handle.</param>
    /// <param name="actionOnTagValueChanged">Applies the metadata string onto the control's bound value.</param>
    IUndoRedoSyncMetadataModel CreateSyncObject(IUndoRedoControlInformationDotNet iundoRedo, Action<string> actionOnTagValueChanged);

    /// <summary>
    /// Switches the sync model's undo-redo host to a new undo handle.
    /// </summary>
    /// <param name="syncModel">Sync model to switch host on.</param>
    /// <param name="newIUndoRedo">The new undo handle.</param>
    void SwitchUndoRedoControlInformation(IUndoRedoSyncMetadataModel syncModel, IUndoRedoControlInformationDotNet newIUndoRedo);

    /// <summary>
    /// When tag is omitted, the compiler passes the calling member's name, so a call inside a
    /// property named Opacity uses "Opacity" as the metadata key. Renaming that property changes
    /// the key and leaves older values unread. The returned IDisposable belongs to the caller.
    /// </summary>
    IDisposable SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, bool value, [CallerMemberName] string? tag = null, string? propertyName = null);
    IDisposable SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, int value, [CallerMemberName] string? tag = null, string? propertyName = null);
    IDisposable SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, double value, [CallerMemberName] string? tag = null, string? propertyName = null);
    IDisposable SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, Matrix4 value, [CallerMemberName] string? tag = null, string? propertyName = null);
    IDisposable SetSyncedValue(IUndoRedoSyncMetadataModel syncModel, Vec3 value, [CallerMemberName] string? tag = null, string? propertyName = null);

    /// <summary>
    /// Same tagging rule as above, but these return a bool instead of an IDisposable, so there is
    /// nothing to dispose.
    /// </summary>
    bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, bool value, [CallerMemberName] string? tag = null, string? propertyName = null);
    bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, int value, [CallerMemberName] string? tag = null, string? propertyName = null);
    bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, double value, [CallerMemberName] string? tag = null, string? propertyName = null);
    bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, Matrix4 value, [CallerMemberName] string? tag = null, string? propertyName = null);
    bool SetSyncedValueWithoutSynchronizer(IUndoRedoSyncMetadataModel syncModel, Vec3 value, [CallerMemberName] string? tag = null, string? propertyName = null);

    /// <summary>
    /// The type of the default picks the overload: passing 0 reads an int and 0.0 reads a double,
    /// so match the type used when the value was set.
    /// </summary>
    bool GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, bool defaultValue, [CallerMemberName] string? tag = null);
    int GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, int defaultValue, [CallerMemberName] string? tag = null);
    double GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, double defaultValue, [CallerMemberName] string? tag = null);
    Vec3 GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, Vec3 defaultValue, [CallerMemberName] string? tag = null);
    Matrix4 GetSyncedValueOrDefault(IUndoRedoSyncMetadataModel syncModel, Matrix4 defaultValue, [CallerMemberName] string? tag = null);

    /// <summary>
    /// When tag is omitted, this is also keyed by the calling member's name.
    /// </summary>
    bool IsValueSet(IUndoRedoSyncMetadataModel syncModel, [CallerMemberName] string? tag = null);

    /// <summary>
    /// By default the apply action runs after 200 ms and the change is finalized after 1000 ms.
    /// finalizeAfter is nullable.
    /// </summary>
    bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, bool value, Action applyAction, [CallerMemberName] string? tag = null, int executeAfter = DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = DefaultTimerFinalizeAfterMiliseconds, string? propertyName = null);
    bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, int value, Action applyAction, [CallerMemberName] string? tag = null, int executeAfter = DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = DefaultTimerFinalizeAfterMiliseconds, string? propertyName = null);
    bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, double value, Action applyAction, [CallerMemberName] string? tag = null, int executeAfter = DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = DefaultTimerFinalizeAfterMiliseconds, string? propertyName = null);
    /// <summary>
    /// Unlike its siblings, this overload puts executeAfter and finalizeAfter before tag, so named
    /// arguments keep calls valid across the overloads.
    /// </summary>
    bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, Matrix4 value, Action applyAction, int executeAfter = DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = DefaultTimerFinalizeAfterMiliseconds, [CallerMemberName] string? tag = null, string? propertyName = null);
    bool SetSyncedValueWithTimer(IUndoRedoSyncMetadataModel syncModel, Vec3 value, Action applyAction, [CallerMemberName] string? tag = null, int executeAfter = DefaultTimerApplyAfterMiliseconds, int? finalizeAfter = DefaultTimerFinalizeAfterMiliseconds, string? propertyName = null);

    void EndCurrentTimedSynchronization(IUndoRedoSyncMetadataModel syncModel);
    bool IsTimedUpdatePending(IUndoRedoSyncMetadataModel syncModel);
    /// <summary>
    /// Takes tag explicitly with no caller-name default, so pass the same key the setter used.
    /// </summary>
    bool IsTimedUpdatePendingForTag(IUndoRedoSyncMetadataModel syncModel, string tag);
}
