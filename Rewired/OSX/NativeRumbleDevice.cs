using System;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;

internal class NativeRumbleDevice : DeviceBase, IForceFeedback
{
    private const int MAX_MOTORS = 2; // max number of motors on a device
    private const uint FF_DATA_ID_BEGIN_REPEAT_EFFECT = 1;
    private const uint FF_DATA_ID_VIBRATE = 2;
    private const uint FF_DATA_ID_BEGIN_REPEAT_NO_EFFECT = 1;
    private const uint FF_DATA_ID_END_EFFECT = 0;
    private const float VIBRATION_DURATION = 1.5f;
    private const float MIN_COMMIT_INTERVAL = 5.0f; // send commits at least this often even if they have not changed
    private const int LARGE_MOTOR_INDEX = 0; // Motor index for large motor
    private const int SMALL_MOTOR_INDEX = 1; // Motor index for small motor
    private const int COMMIT_THREAD_TIMEOUT = 60; // timeout for commit queue
    private const bool LOG_ERRORS = false;

    private enum DeviceCommand : uint {
        Start = 0u,
        Flush = 1u,
        Write = 2u,
        Stop = 3u
    }

    private enum DeviceStatus : byte {
        Ok = 0,
        Busy = 1,
        Timeout = 2,
        Disconnected = 3,
        Overflow = 4,
        InvalidArgument = 5,
        Unsupported = 6,
        Throttled = 7,
        Cancelled = 8,
        Pending = 9,
        Retry = 10,
        Unknown = 11
    }

    // The following fields may be accessed by the offloaded thread.

    // Status booleans - specifically for checking that Dispose has been called already
    private bool disposed;

    // The offloaded thread - do not stop this thread nor access it directly
    private ThreadedMessageQueue<MotorLevels> outputQueue;

    // Time at which the motor values are sent again so the device keeps vibrating
    private double stopVibrationTimeout;

    // Time at which the offloaded thread sends the next start command
    private double deviceThreadTimeout;

    // commit buffer
    private object bufferLock;
    private NativeBuffer commitData;

    // vibration header buffer. The commit buffer points to it.
    private NativeBuffer header;

    // structures for keeping and sending the values
    private struct MotorLevels {
        /// <summary>
        /// LeftMotor carries the large motor (index 0), and RightMotor carries the small motor
        /// (index 1).
        /// </summary>
        public byte LeftMotor;
        public byte RightMotor;

        public MotorLevels(byte left, byte right) {
            LeftMotor = left;
            RightMotor = right;
        }
    }

    public unsafe NativeRumbleDevice(IntPtr deviceRef, DeviceCapabilities capabilities)
        : base(deviceRef, capabilities) {
        // Init the data values
        bufferLock = new object();
        header = new NativeBuffer(2);
        commitData = new NativeBuffer(Marshal.SizeOf(typeof(HidOutputReport)));
        // The report's data pointer is aimed at the 2-byte header, so writing header bytes changes
        // what every later commit sends.
        HidOutputReport* tmpCommitData = (HidOutputReport*)(void*)(IntPtr)commitData.Pointer;
        tmpCommitData->dwSize = (uint)Marshal.SizeOf(typeof(HidOutputReport));
        tmpCommitData->lpvInBuffer = (IntPtr)header; // point commit data to header buffer
        Reset_header();

        deviceThreadTimeout = ReInput.realTime + MIN_COMMIT_INTERVAL;

        // Start the offload thread
        outputQueue = new ThreadedMessageQueue<MotorLevels>(1, COMMIT_THREAD_TIMEOUT, 0, false,
            delegate(MotorLevels packet) {
                lock (bufferLock) {

                    // get current time
                    double time = ReInput.realTime;

                    // Every MIN_COMMIT_INTERVAL seconds a start command goes out before the
                    // levels. For example, a packet at realTime 12.0 sends start and moves the
                    // next start to 17.0.
                    if(time >= deviceThreadTimeout) {
                        Reset_header();
                        deviceThreadTimeout = time + MIN_COMMIT_INTERVAL;
                    }

                    // overwrite values with new values
                    header[0] = packet.LeftMotor;
                    header[1] = packet.RightMotor;

                    // commit values
                    WriteCommitData(DeviceCommand.Flush);
                }
            }
        );
    }

    public void SetMotorLevels(float leftStrength, float rightStrength) {
        if(!HasDeviceHandle || MotorCount == 0) return;
        valueBuffer[LARGE_MOTOR_INDEX] = MathTools.Clamp01(leftStrength);
        // The small motor is stored only when at least two motors are usable.
        if(MotorCount > 1) valueBuffer[SMALL_MOTOR_INDEX] = MathTools.Clamp01(rightStrength);
        isDirty = true;
    }

    public void WriteByte(byte value) {
        if(!HasDeviceHandle) return;
        lock (bufferLock) {
            header.Write(value, 0);
            WriteCommitData(DeviceCommand.Write);
        }
    }

    public void SendStop() {
        if(!HasDeviceHandle) return;
        lock (bufferLock) {
            WriteCommitData(DeviceCommand.Stop);
        }
    }

    public override void Update() {
        base.Update();
        UpdateVibration();
    }

    protected override void Commit() {
        SendStartCommit(true);
        base.Commit();
    }

    public void SetVibration(int motor, float strength, bool stopOtherMotors) {
        // MotorCount is the count of usable motors. Indices at or above it are
        // ignored.
        if(!HasDeviceHandle || motor < 0 || motor >= MotorCount) return;
        if(stopOtherMotors) Array.Clear(valueBuffer, 0, valueBuffer.Length);
        valueBuffer[motor] = MathTools.Clamp01(strength);
        isDirty = true;
    }
    
    public void StopVibration() {
        if(!HasDeviceHandle || MotorCount == 0) return;

        // Clear all motor strengths.
        Array.Clear(valueBuffer, 0, valueBuffer.Length);
        // Commit queues a packet of all zeros to the background thread.
        Commit();// Set the new strength.
    }

    public void FlushReports() {
        if(!HasDeviceHandle || MotorCount == 0) return;

        // Clear all motor strengths.
        Array.Clear(valueBuffer, 0, valueBuffer.Length);

        lock (bufferLock) {
            base.Commit(); // Set the new strength.
            SendStartCommit(false);
        }
    }

    private void SendStartCommit(bool flushed = true) {
        if(!HasDeviceHandle || MotorCount == 0) return;

        if(flushed) {
            MotorLevels packet = new MotorLevels();
            // Strength 0 to 1 is scaled to a byte, and the cast truncates. For example, 0.5 gives
            // 127.5, which becomes 127.
            if(MotorCount > 0) { packet.LeftMotor = (byte)MathTools.Clamp((int)(valueBuffer[0] * 255.0f), 0, 255); }// LARGE_MOTOR, 
            if(MotorCount > 1) { packet.RightMotor = (byte)MathTools.Clamp((int)(valueBuffer[1] * 255.0f), 0, 255); }// SMALL_MOTOR
            outputQueue.Enqueue(packet);
        } else {
            lock (bufferLock) {
                Reset_header();
                for(int i = 0; i < valueBuffer.Length; i++) {
                    if(i >= header.Length) break; // no more available data slots
                    header.Write((byte)MathTools.Clamp((int)(valueBuffer[i] * 255.0f), 0, 255), i);
                }
                WriteCommitData(DeviceCommand.Flush);
            }
        }
        // Each send keeps vibration alive for 1.5 seconds. For example, a send at 10.0 is
        // refreshed on the first Update at or after 11.5 while any motor is above zero.
        stopVibrationTimeout = ReInput.unscaledTime + VIBRATION_DURATION; // add a decay time
    }

    private void Reset_header() {
        lock (bufferLock) {
            header[0] = 0x01;
            WriteCommitData(DeviceCommand.Start);
        }
    }

    private void UpdateVibration() {
        bool shouldSend = false;

        // Check if any motor values are > 0. If any value is >0, it needs to be continuously updated so the device doesn't shutdown.
        if(!HasDeviceHandle) return;
        if(MotorCount == 0) return;

        for(int i = 0; i < valueBuffer.Length; i++) {
            // Negative and near-zero strengths count as stopped, so they trigger no refresh.
            if(valueBuffer[i] < 0.0f || MathTools.Approximately(valueBuffer[i], 0.0f)) continue;
            shouldSend = true;
            break;
        }
        if(!shouldSend) return;

        // If vibration period is finished, resend to refresh the period
        if(ReInput.unscaledTime >= stopVibrationTimeout) {
            Commit();
        }
    }

    /// <summary>
    /// Start and Write both map to 1, Flush to 2 and Stop to 0. Any value outside the enum throws.
    /// </summary>
    private uint ConvertEscapeDataId(DeviceCommand dataId) {
        switch(dataId) {
            case DeviceCommand.Start: return 1u;
            case DeviceCommand.Flush: return 2u;
            case DeviceCommand.Write: return 1u;
            case DeviceCommand.Stop: return 0u;
            default: throw new ArgumentOutOfRangeException("dataId");
        }
    }

    // Do not accept offloaded thread to update data concurrently with other thread
    private unsafe void WriteCommitData(DeviceCommand command) {
        if(!HasDeviceHandle) return;

        lock (bufferLock) {
            HidOutputReport* tmpCommitData = (HidOutputReport*)(void*)(IntPtr)commitData.Pointer;
            // dwCommand comes from the mapping below, while cbInBuffer carries the raw command
            // number, so Write sends 1 and 2 in these fields.
            tmpCommitData->dwCommand = ConvertEscapeDataId(command);
            tmpCommitData->cbInBuffer = (uint)command;

            // Send the output report
            try {
                NativeFfApi.FFDeviceEscape(deviceHandle, (IntPtr)commitData);
            } catch(Exception) {
            }
        }
    }

    ~NativeRumbleDevice() {
        Dispose(false);
    }

    protected override void Dispose(bool calledExplicitly)
    {
        if(disposed) return; // only dispose once!

        if(calledExplicitly) {

            // COMMON: Dispose of any managed resources of this object
            if(outputQueue != null) outputQueue.Dispose();

            // The queue is already disposed here, so FlushReports writes the zero levels directly
            // instead of enqueuing them.
            FlushReports();

            // The buffers are freed under the lock so no write in progress can use them after
            // release.
            lock (bufferLock) {

                // COMMON: Dispose of unmanaged resources

                if(header != null) header.Dispose();
                if(commitData != null) commitData.Dispose();

            } // lock
        }

        // COMMON: Set disposed to true at the very end of the method.
        disposed = true;
        base.Dispose(calledExplicitly);
    }
}
