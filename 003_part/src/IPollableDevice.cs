using System;

/// <summary>
/// A device polled with Update; StateVersion lets callers see whether its state has changed.
/// </summary>
internal interface IPollableDevice : IDisposable
{
    int StateVersion { get; }

    void Update();
}
