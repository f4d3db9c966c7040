using System;

/// <summary>
/// A device polled with Update; MotorCount is the number of force-feedback motors it drives.
/// </summary>
internal interface IPollableDevice : IDisposable
{
    int MotorCount { get; }

    void Update();
}
